namespace MoxiEnum {
    /// <summary>
    /// device error
    /// </summary>
    public enum MoxiErrorCode {
        /// <summary>
        /// No error and command completed
        /// </summary>
        NoErrorAndCommandCompleted = 0x00,
        /// <summary>
        /// command fail
        /// </summary>
        CommandFail = 0x01,
        /// <summary>
        /// I2C comm error
        /// </summary>
        I2CError = 0x02,
        /// <summary>
        /// sensor disconnect
        /// </summary>
        SensorDisconnect = 0x03,
        /// <summary>
        /// Flash write fail
        /// </summary>
        FlashWriteFail = 0x04,
        /// <summary>
        /// any caliblation value in hub
        /// </summary>
        HubNoDefaultCalibrationValue = 0x05,
    }
}
