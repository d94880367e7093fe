namespace MoxiEnum {
    /// <summary>
    /// Result codes passed to OnDeviceConnected. Success is 0; any other value is an error, and the
    /// positions list may then be empty.
    /// </summary>
    public enum MoxiConnectionCode {
        Success = 0,                               //success
        Error_NoDevice = 1,                        //connection error (nothing device)
        Error_DeviceSensorCheckFail = 2,           //connection error (device sensor is fail)
        Error_DeviceVersionIsOld = 3,              //connection error (device firmware is old)
        Error_DeviceVersionNotSupport = 4,         //connection error (device firmware is too new)
        Error_DeviceBroken = 5,                    //connection error (device connect is failed)
        Error_UserCancel = 6,                      //connection error (cancel connection)
        Error_DeviceError = 7,                     //connection error (device error)
    
        Error_DeviceUnregistered = 8,              //connection error (unregistered device)

        Error_DeviceCrash = 9,                     //connect error (device crash when broadcasting.)
    }
}
