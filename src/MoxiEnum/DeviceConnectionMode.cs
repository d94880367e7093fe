namespace MoxiEnum {
    /// <summary>
    /// device connection mode
    /// </summary>
    public enum DeviceConnectionMode {
        /// <summary>
        /// usb connection
        /// </summary>
        Usb = 0,
        /// <summary>
        /// wifi connection
        /// </summary>
        Wifi = 1,
        /// <summary>
        /// no connection chosen yet
        /// </summary>
        None = 2
    }
}
