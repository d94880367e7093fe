namespace MoxiEnum {
    /// <summary>
    /// Moxi connection status
    /// </summary>
    public enum DeviceLinkStatus {
        /// <summary>
        /// no link device
        /// </summary>
        NoLink = 0,
        /// <summary>
        /// only upper body.
        /// </summary>
        Upper = 1,
        /// <summary>
        /// only lower body.
        /// </summary>
        Lower = 2,
        /// <summary>
        /// upper and lower bodies.
        /// </summary>
        All  = 3
    }
}
