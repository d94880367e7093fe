/*
 * Internal integer codes, 0x00 through 0x13, for device commands. Most actions come as Start/Stop
 * pairs with adjacent values, such as capture, raw data, calibration raw data and magnetic check.
 */
namespace MoxiEnum {
    internal enum Command : int {
        StartMotionCapture = 0x00,
        StopMotionCapture = 0x01,
        /// <summary>
        /// Three start variants, 0x02 to 0x04, share the single stop code 0x05.
        /// </summary>
        StartMotionData = 0x02,
        StartMotionDataRotationAngle = 0x03,
        StartMotionDataAngleGravity = 0x04,
        StopMotionData = 0x05,
        StartRawData = 0x06,
        StopRawData = 0x07,
        GetRegistrationCode = 0x08,
        StartEngineerData = 0x09,
        CheckSensor = 0x0A,
        DeviceInformation = 0x0B,
        UpdateDevice = 0x0C,
        RecoverSensorDefaultValue = 0x0D,
        Reinitialize = 0x0E,
        StartCalibrationRawData = 0x0F,
        StopCalibrationRawData = 0x10,
        StartMagCheck = 0x11,
        StopMagCheck = 0x12,
        StartRawMotion = 0x13,
    }
}
