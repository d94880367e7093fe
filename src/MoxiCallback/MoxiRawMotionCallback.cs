using MoxiEnum;

namespace MoxiCallback {
    /// <summary>
    /// callback function to receive of raw motion data.
    /// </summary>
    /// <param name="type">device type</param>
    /// <param name="dataBuffer">raw data buffer</param>
    internal delegate void OnReceivedRawMotionData(MoxiDeviceType type, byte[] dataBuffer);
}
