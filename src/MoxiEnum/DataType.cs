namespace MoxiEnum {
    /// <summary>
    /// Type codes of incoming packets. These do not match Command codes; CheckSensor happens to
    /// share 0x0A, but Reinitialize is 0x0E in Command and 0x0F here.
    /// </summary>
    internal enum DataType {
        //motion
        MotionData = 0x00,
        //raw
        RawData = 0x01,
        //motionjmex
        MotionDataDALNETRO = 0x02,
        //raw dalnetro
        RawDataDALNETRO = 0x03,
        //motionangle
        MotionDataAngle = 0x04,
        //sensorcalibration
        SensorCalibration = 0x05,
        //sensor information
        SensorInfo = 0x06,
        //registration code
        RegistrationCode = 0x07,
        //engineer data
        EngineerData = 0x08,
        //device settings
        DeviceSetting = 0x09,
        CheckSensor = 0x0A,
        //DeviceInformation
        DeviceInformation = 0x0B,
        //UpdateDevice
        UpdateDevice = 0x0C,

        Startup = 0x0D,

        DeviceErrorMessage = 0x0E,

        Reinitialize = 0x0F,

        CalibrationRawData = 0x10,

        RawMotion = 0x11,
    }
}
