/*
 * Holds per-device options: a reverse flag that defaults to false, and a sensorDisable byte for
 * each device type that defaults to 15 for Upper and Lower. Equals compares only reverseFlag.
 */
using System.Collections.Generic;

namespace MoxiSdk.Model
{
    public class DeviceSetting
    {
        public bool reverseFlag;
        public Dictionary<MoxiEnum.MoxiDeviceType, byte> sensorDisable;

        public DeviceSetting()
        {
            sensorDisable = new Dictionary<MoxiEnum.MoxiDeviceType, byte>
            {
                {MoxiEnum.MoxiDeviceType.Upper, 15},
                {MoxiEnum.MoxiDeviceType.Lower, 15}
            };
            reverseFlag = false;
        }

        public bool Equals(DeviceSetting setting)
        {
            return reverseFlag == setting.reverseFlag;
        }
    }
}
