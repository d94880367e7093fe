using MoxiEnum;

namespace MoxiCallback {
    /// <summary>
    /// callback function to receive of raw data.
    /// </summary>
    /// <param name="type">device type</param>
    /// <param name="dataBuffer">raw data buffer</param>
    internal delegate void OnReceivedRawData(MoxiDeviceType type, byte[] dataBuffer);
    /// <summary>
    /// callback function to receive of motion data.
    /// </summary>
    /// <param name="type">device type</param>
    /// <param name="dataBuffer">motion data buffer</param>
    internal delegate void OnReceivedMotionData(MoxiDeviceType type, byte[] dataBuffer);
    /// <summary>
    /// callback function to receive of sensor data.
    /// </summary>
    /// <param name="type">device type</param>
    /// <param name="dataBuffer">sensor data buffer</param>
    internal delegate void OnReceivedSensorData(MoxiDeviceType type, byte[] dataBuffer);
    /// <summary>
    /// callback function to receive of Engineer data.
    /// </summary>
    /// <param name="type">device type</param>
    /// <param name="dataBuffer">engineer data buffer</param>
    internal delegate void OnReceivedEnginnerData(MoxiDeviceType type, byte[] dataBuffer);
}
