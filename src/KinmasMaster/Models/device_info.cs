/*
 * Serializable row linking a member to a device serial number, firmware version, last time and
 * action flag.
 */
using System;

namespace KinmasMaster.Models
{
    [Serializable]
    public class device_info
    {
        public string member_id;
        public string device_serial_number;
        public string device_fw_version;
        public string last_datetime;
        public short action_flag;
    }
}
