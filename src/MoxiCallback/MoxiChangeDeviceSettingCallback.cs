/*
 * Public callback type that passes a DeviceSetting to a settings-change listener.
 */
using MoxiSdk.Model;

namespace MoxiCallback {
    public delegate void OnChangeDeviceSettingFinish(DeviceSetting setting);
}
