/*
 * Internal callback reporting a device type, an error code and one byte.
 */
using MoxiEnum;

namespace MoxiCallback {
    internal delegate void OnDeviceError(MoxiDeviceType type, MoxiErrorCode errorType, byte data);
}
