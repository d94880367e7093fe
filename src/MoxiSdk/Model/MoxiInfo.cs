/*
 * Plain container for a device's type, serial number and version string.
 */
using System;

namespace MoxiSdk.Model
{
    public class MoxiInfo
    {
        public MoxiEnum.MoxiDeviceType DeviceType { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
    }
}
