namespace MoxiEnum {
    /// <summary>
    /// device type
    /// </summary>
    public enum MoxiDeviceType {
        /// <summary>
        /// upper body.
        /// </summary>
        Upper = 0x00,
        /// <summary>
        /// lower body.
        /// </summary>
        Lower = 0x01,
        /// <summary>
        /// wearable.
        /// </summary>
        Wearable = 0x02,
        /// <summary>
        /// none body.
        /// </summary>
        None = 0x03,
    }
}
