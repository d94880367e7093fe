namespace MoxiEnum {
    /// <summary>
    /// device connect status.
    /// </summary>
    public enum DeviceStatus {
        /// <summary>
        /// connected
        /// </summary>
        Connected = 0,
        /// <summary>
        /// connecting
        /// </summary>
        Connecting = 1,
        /// <summary>
        /// device broken
        /// </summary>
        Broken = 2,
        /// <summary>
        /// device is updating
        /// </summary>
        Updating = 3
    }
}
