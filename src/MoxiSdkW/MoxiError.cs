namespace MoxiSdkW {
    /// <summary>
    /// device error
    /// </summary>
    internal enum MoxiError {
        /// <summary>
        /// No error and command completed
        /// </summary>
        NoErrorAndCmdComplete = 0x00,
        /// <summary>
        /// command fail
        /// </summary>
        CmdFail = 0x01,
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
        HubNoDefaultCalValue = 0x05
    }
}
