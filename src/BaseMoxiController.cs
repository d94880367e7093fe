using System.Collections.Generic;

/// <summary>
/// What MoxiManager drives, whatever the link: the mode, the callbacks it sets once per connect,
/// and the start, stop and setting commands. UsbMoxiController and WirelessMoxiController fill it in.
/// </summary>
internal abstract class BaseMoxiController
{
    public MoxiEnum.DeviceConnectionMode mode;

    public abstract MoxiEnum.DeviceLinkStatus DeviceLinkStatus { get; }

    public MoxiCallback.OnDeviceConnected onConnected;
    public MoxiCallback.OnDeviceDisconnected onDisconnected;
    public MoxiCallback.OnCalibrationStatusUpdate onCalibrationStatusUpdate;
    public MoxiCallback.OnChangeDeviceSettingFinish onChangeDeviceSettingFinish;
    public MoxiCallback.OnReceivedMotionData onReceivedMotionData;
    public MoxiCallback.OnDeviceError onDeviceError;
    public MoxiCallback.OnReceivedRawData onReceivedRawData;
    public MoxiCallback.OnReceivedSensorData onReceivedSensorData;
    public MoxiCallback.OnReceivedEnginnerData onReceivedEnginnerData;
    public MoxiCallback.OnReceivedRawMotionData onReceivedRawMotionData;

    /// <summary>
    /// Virtual, not abstract: the Wi-Fi controller connects through its own Connect, which returns
    /// the server address.
    /// </summary>
    public virtual void Connect()
    {
    }

    public abstract void Disconnect();

    public abstract void StartMotionCapture();

    public abstract void StopMotionCapture();

    public abstract void StartRawData();

    public abstract void StopRawData();

    public abstract void StartSensorData();

    public abstract void StopSensorData();

    public abstract void StartCalibration();

    public abstract void StartRawMotion();

    /// <summary>
    /// Engineer data exists on USB only; the Wi-Fi hub has no such stream, so by default these do
    /// nothing.
    /// </summary>
    public virtual void StartEnginnerData()
    {
    }

    public virtual void StopEnginnerData()
    {
    }

    public abstract void ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand command, Dictionary<MoxiEnum.MoxiDeviceType, byte> data = null);
}
