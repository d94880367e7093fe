/*
 * Event data and handler types for MOTi device state changes, with an optional device index.
 */
namespace ralvetro
{
    public class MOTiDeviceStateChangedEventArgs
    {
        public int DeviceIndex { get; }
        public MOTiDeviceState State { get; }

        /// <summary>
        /// Sets DeviceIndex to -1, which sets this form apart from the indexed one.
        /// </summary>
        public MOTiDeviceStateChangedEventArgs(MOTiDeviceState state)
        {
            DeviceIndex = -1;
            State = state;
        }

        public MOTiDeviceStateChangedEventArgs(int index, MOTiDeviceState state)
        {
            DeviceIndex = index;
            State = state;
        }
    }

    public enum MOTiDeviceState { Connected, NotificationsEnabled, Disconnected }

    public delegate void MOTiDeviceSearchedEventHandler(object sender, MOTiDeviceSearchedEventArgs e);
    public delegate void MOTiDeviceStateChangedEventHandler(object sender, MOTiDeviceStateChangedEventArgs e);
}
