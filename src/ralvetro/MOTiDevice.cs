/*
 * Describes a found MOTi device by MAC and name, with a position that can be set after creation.
 */
namespace ralvetro
{
    public enum MOTiCmdType { OutputStop, SensorData, CalSensorData, MotionData }

    public class MOTiDeviceSearchedEventArgs
    {
        public MOTiDevice Device { get; }

        public MOTiDeviceSearchedEventArgs(string mac, string name)
        {
            Device = new MOTiDevice(mac, name);
        }
    }

    public class MOTiDevice
    {
        public string Mac { get; }
        public string Name { get; }
        /// <summary>
        /// Only member that can be set after construction; it starts out null.
        /// </summary>
        public string Position { get; set; }

        public MOTiDevice(string mac, string name)
        {
            Mac = mac;
            Name = name;
        }
    }
}
