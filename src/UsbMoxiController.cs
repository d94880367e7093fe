/*
 * Manages USB-attached motion-capture garments through a device list that all controller instances
 * share. Connect opens one UsbKinMASDevice per discovered serial port, wires its attach, broken
 * and error callbacks, and marks ports that fail as ignored. OnUsbAttach then counts attaches
 * until every port is accounted for and reports one connection result through onConnected. After
 * that, the Start methods call the device-level start on each Connected device with the base
 * class's data callbacks. Stop, reset and sensor-check methods broadcast a command to every open
 * Connected or Connecting device, while setting changes and firmware updates go out per device,
 * and setting completions are counted across the connected set.
 */
using MoxiSdk;
using MoxiSdk.Connector;
using MoxiSdk.Model;
using System;
using System.Collections.Generic;
using System.Linq;

internal class UsbMoxiController : BaseMoxiController
{
    private const string NotSupportVersion = "B06";
    private const string VID = "0483";
    private const string PID = "5740";

    /// <summary>
    /// Ports skipped by later scans in this connection cycle: those whose Open failed and those
    /// that attached as unknown devices. Cleared at the start of each Connect, so its count can be
    /// compared against the fresh port count.
    /// </summary>
    private List<string> ignoreComPortList = new List<string>();
    /// <summary>
    /// Static, so every controller instance sees and changes the same devices; Close on any
    /// instance empties it for all of them.
    /// </summary>
    private static List<UsbKinMASDevice> deviceList = new List<UsbKinMASDevice>();
    private Queue<MoxiEnum.DeviceSettingCommand> deviceSettingCommandQueue = new Queue<MoxiEnum.DeviceSettingCommand>();

    /// <summary>
    /// Shared counter reused for two tallies: attaches during connection in OnUsbAttach and setting
    /// acknowledgements in OnChangeDeviceSettingFinish. Connect and CheckSensor reset it to zero.
    /// </summary>
    private int checkCount;

    /// <summary>
    /// Recomputed from the device statuses on every read.
    /// </summary>
    public override MoxiEnum.DeviceLinkStatus DeviceLinkStatus => GetLinkStatus();

    public UsbMoxiController()
    {
        this.mode = MoxiEnum.DeviceConnectionMode.Usb;
    }

    /// <summary>
    /// Returns true when the port should not be opened again: it is on the ignore list, or some
    /// device in the shared list already holds it open. A device that exists but is closed does not
    /// block its port.
    /// </summary>
    private bool CheckComPort(string comPort)
    {
        if (this.ignoreComPortList.Contains(comPort))
        {
            return true;
        }
        foreach (UsbKinMASDevice current in UsbMoxiController.deviceList)
        {
            if (current.IsOpen() && current.ComPort == comPort)
            {
                return true;
            }
        }
        return false;
    }

    internal UsbKinMASDevice[] GetAllConnectedDevice()
    {
        return GetDeviceByStatus(new MoxiEnum.DeviceStatus[] { MoxiEnum.DeviceStatus.Connected });
    }

    /// <summary>
    /// Keeps devices whose status equals any of the given values; with no statuses passed nothing
    /// matches and the array is empty. The result is a snapshot array, so callers can iterate it
    /// while the shared list changes.
    /// </summary>
    internal UsbKinMASDevice[] GetDeviceByStatus(params MoxiEnum.DeviceStatus[] status)
    {
        return UsbMoxiController.deviceList.Where((UsbKinMASDevice d) =>
        {
            bool matches = false;
            foreach (MoxiEnum.DeviceStatus b in status)
            {
                matches |= (d.status == b);
            }
            return matches;
        }).ToArray();
    }

    /// <summary>
    /// Exactly two active (Connecting, Connected or Updating) devices yield All. Otherwise the loop
    /// lets the last active device decide: a single Lower device gives Lower, none gives NoLink,
    /// and a clothing type other than Upper or Lower leaves the previous value.
    /// </summary>
    private MoxiEnum.DeviceLinkStatus GetLinkStatus()
    {
        MoxiEnum.DeviceLinkStatus result = MoxiEnum.DeviceLinkStatus.NoLink;
        if (GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        {
                MoxiEnum.DeviceStatus.Connecting,
                MoxiEnum.DeviceStatus.Connected,
                MoxiEnum.DeviceStatus.Updating
        }).Length == 2)
        {
            result = MoxiEnum.DeviceLinkStatus.All;
        }
        else
        {
            UsbKinMASDevice[] deviceByStatus = GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
            {
                    MoxiEnum.DeviceStatus.Connecting,
                    MoxiEnum.DeviceStatus.Connected,
                    MoxiEnum.DeviceStatus.Updating
            });
            for (int i = 0; i < deviceByStatus.Length; i++)
            {
                switch (deviceByStatus[i].clothingType)
                {
                    case MoxiEnum.MoxiDeviceType.Upper:
                        result = MoxiEnum.DeviceLinkStatus.Upper;
                        break;
                    case MoxiEnum.MoxiDeviceType.Lower:
                        result = MoxiEnum.DeviceLinkStatus.Lower;
                        break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// True if at least one device reports running; false for an empty list.
    /// </summary>
    public bool IsDeviceRunning()
    {
        bool running = false;
        foreach (UsbKinMASDevice current in UsbMoxiController.deviceList)
        {
            running |= current.isRunning;
        }
        return running;
    }

    /// <summary>
    /// Each Close is wrapped so a device that throws does not stop the remaining closes, and the
    /// shared list is cleared afterwards in every case.
    /// </summary>
    public void Close()
    {
        foreach (UsbKinMASDevice current in UsbMoxiController.deviceList)
        {
            try
            {
                current.Close();
            }
            catch (Exception)
            {
            }
        }
        UsbMoxiController.deviceList.Clear();
    }

    /// <summary>
    /// Only open devices in Connected or Connecting state receive the command; the filtered devices
    /// are copied to a list first, so the loop does not iterate the shared list directly.
    /// </summary>
    public void SendCommand(MoxiEnum.Command command)
    {
        UsbMoxiController.deviceList.Where((UsbKinMASDevice d) => (d.status == MoxiEnum.DeviceStatus.Connected || d.status == MoxiEnum.DeviceStatus.Connecting)).ToList().ForEach(delegate (UsbKinMASDevice device)
        {
            if (device.IsOpen())
            {
                device.SendCommand(command);
            }
        });
    }

    /// <summary>
    /// Unlike the Stop methods, start requests go only to Connected devices and hand each device
    /// the base class's callbacks for reporting data.
    /// </summary>
    public override void StartMotionCapture()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
    {
        d.StartMotionCapture(this.onCalibrationStatusUpdate, this.onReceivedMotionData);
    });
    }

    public override void StopMotionCapture()
    {
        this.SendCommand(MoxiEnum.Command.StopMotionCapture);
    }

    public override void StartRawData()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
        {
            d.StartRawData(this.onReceivedRawData);
        });
    }

    public override void StopRawData()
    {
        this.SendCommand(MoxiEnum.Command.StopRawData);
    }

    public override void StartSensorData()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
    {
        d.StartSensorData(this.onReceivedSensorData);
    });
    }

    public override void StopSensorData()
    {
        this.SendCommand(MoxiEnum.Command.StopCalibrationRawData);
    }

    public override void StartCalibration()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
    {
        d.StartMagCheck(this.onCalibrationStatusUpdate);
    });
    }

    public override void StartEnginnerData()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
        {
            d.StartEnginnerData(this.onReceivedEnginnerData);
        });
    }

    /// <summary>
    /// Sends the same StopMotionCapture command that StopMotionCapture sends.
    /// </summary>
    public override void StopEnginnerData()
    {
        this.SendCommand(MoxiEnum.Command.StopMotionCapture);
    }

    public override void StartRawMotion()
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice d)
    {
        d.StartRawMotion(this.onCalibrationStatusUpdate, this.onReceivedRawMotionData);
    });
    }

    /// <summary>
    /// Calls CalibrationComplete on Connected devices only; devices still Connecting are skipped.
    /// </summary>
    public void CalibrationComplete()
    {
        UsbKinMASDevice[] allConnectedDevice = this.GetAllConnectedDevice();
        for (int i = 0; i < allConnectedDevice.Length; i++)
        {
            allConnectedDevice[i].CalibrationComplete();
        }
    }

    public void FactoryReset()
    {
        this.SendCommand(MoxiEnum.Command.RecoverSensorDefaultValue);
    }

    public void Reinitialize()
    {
        this.SendCommand(MoxiEnum.Command.Reinitialize);
    }

    public int GetDeviceCountByStatus(MoxiEnum.DeviceStatus status)
    {
        return GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        { status }).Length;
    }

    /// <summary>
    /// Each open Connected device gets the completion callback before the command. With data null
    /// every device receives 0; otherwise the byte is looked up by the device's clothing type, and
    /// a type missing from the dictionary throws KeyNotFoundException inside the loop, so later
    /// devices are not sent the command.
    /// </summary>
    public override void ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand command, Dictionary<MoxiEnum.MoxiDeviceType, byte> data = null)
    {
        this.GetAllConnectedDevice().ToList().ForEach(delegate (UsbKinMASDevice device)
    {
        if (device.IsOpen())
        {
            device.onChangeDeviceSettingFinish = new MoxiCallback.OnChangeDeviceSettingFinish(this.OnChangeDeviceSettingFinish);
            if (data == null)
                device.SendCommand(command, 0);
            else
                device.SendCommand(command, data[device.clothingType]);
        }
    });
    }

    /// <summary>
    /// Runs once per device acknowledgement and goes on only when checkCount reaches the current
    /// number of Connected devices: with two devices the first call makes 1 and returns, the second
    /// makes 2 and continues. The counter then resets, and either the next queued command goes to
    /// all devices without data, or the final setting is logged and passed to the caller's
    /// callback.
    /// </summary>
    private void OnChangeDeviceSettingFinish(DeviceSetting setting)
    {
        this.checkCount++;
        if (this.checkCount < this.GetAllConnectedDevice().Length)
        {
            return;
        }
        this.checkCount = 0;
        if (this.deviceSettingCommandQueue.Count > 0)
        {
            MoxiEnum.DeviceSettingCommand command = this.deviceSettingCommandQueue.Dequeue();
            this.ChangeDeviceSetting(command, null);
        }
        else
        {
            MoxiManager.SendLog(string.Format("Device Setting : \nReverse Flag : {0}", setting.reverseFlag), true);
            if (this.onChangeDeviceSettingFinish != null)
            {
                this.onChangeDeviceSettingFinish(setting);
            }
        }
    }

    /// <summary>
    /// Resets per-cycle state before scanning. Ports already held open by a device in the shared
    /// list are skipped, neither opened again nor ignored.
    /// </summary>
    public override void Connect()
    {
        this.checkCount = 0;
        this.ignoreComPortList.Clear();
        List<string> kinmasComPort = UsbHelper.GetIxrobexComPort();
        if (kinmasComPort.Count > 0)
        {
            foreach (string current in kinmasComPort)
            {
                if (!this.CheckComPort(current))
                {
                    UsbKinMASDevice usbKinMASDevice = new UsbKinMASDevice();
                    // Only a device that opens joins the shared list and gets callbacks; its final
                    // connection result arrives later through OnUsbAttach.
                    if (usbKinMASDevice.Open(current))
                    {
                        usbKinMASDevice.onUsbAttach = new UsbKinMASDevice.OnUsbAttach(this.OnUsbAttach);
                        usbKinMASDevice.onDeviceBroken = new UsbKinMASDevice.OnDeviceBroken(this.OnDeviceBroken);
                        usbKinMASDevice.onDeviceError = new MoxiCallback.OnDeviceError(this.OnDeviceError);
                        UsbMoxiController.deviceList.Add(usbKinMASDevice);
                    }
                    else
                    {
                        this.ignoreComPortList.Add(current);
                    }
                }
            }
            // The ignore list was just cleared, so equality means every discovered port failed to
            // open: two ports that both fail give 2 == 2 and Error_NoDevice. If some ports were
            // skipped as already open, this check does not fire even when all the rest failed.
            if (this.ignoreComPortList.Count == kinmasComPort.Count && this.onConnected != null)
            {
                this.onConnected(MoxiEnum.MoxiConnectionCode.Error_NoDevice, null);
            }
        }
        else if (this.onConnected != null)
        {
            this.onConnected(MoxiEnum.MoxiConnectionCode.Error_NoDevice, null);
        }
    }

    public override void Disconnect()
    {
        this.Close();
    }

    /// <summary>
    /// Invoked per device when it finishes attaching. An unknown device is dropped: its port is
    /// ignored, and it is removed from the shared list and closed, yet the method still goes on to
    /// log and evaluate the counts. Sensor-check failures and crashes are reported at once,
    /// whatever the count.
    /// </summary>
    private void OnUsbAttach(UsbKinMASDevice device, bool isUnknownDevice, MoxiEnum.MoxiConnectionCode code = MoxiEnum.MoxiConnectionCode.Success, MoxiEnum.MoxiPosition[] positions = null)
    {
        if (isUnknownDevice)
        {
            MoxiManager.SendLog("UnknownDevice : " + device.ComPort, false);
            this.ignoreComPortList.Add(device.ComPort);
            UsbMoxiController.deviceList.Remove(device);
            device.Close();
        }
        MoxiManager.SendLog("OnDeviceAttach : " + device.clothingType.ToString(), false);
        if (code == MoxiEnum.MoxiConnectionCode.Error_DeviceSensorCheckFail)
        {
            if (this.onConnected != null)
            {
                this.onConnected(MoxiEnum.MoxiConnectionCode.Error_DeviceSensorCheckFail, positions);
            }
        }
        if (code == MoxiEnum.MoxiConnectionCode.Error_DeviceCrash)
        {
            if (this.onConnected != null)
            {
                this.onConnected(MoxiEnum.MoxiConnectionCode.Error_DeviceCrash, positions);
            }
        }
        // The pre-increment counts this attach. For example, with two ports found and one ignored,
        // the first attach makes 1 + 1 = 2, which reaches the total. An unknown device is counted
        // once, by the ignore list. The port list is queried again here rather than reused from
        // Connect.
        if (this.ignoreComPortList.Count + (isUnknownDevice ? this.checkCount : ++this.checkCount) >= UsbHelper.GetIxrobexComPort().Count)
        {
            // Every port is accounted for but no device remains, for example when every attach
            // came from an unknown device.
            if (UsbMoxiController.deviceList.Count == 0)
            {
                if (this.onConnected != null)
                {
                    this.onConnected(MoxiEnum.MoxiConnectionCode.Error_NoDevice, null);
                }
                return;
            }
            // If any Connecting or Connected device has unsupported firmware, the device whose
            // attach completed the count is closed and removed, and only the version error is
            // reported.
            if (this.CheckDeviceVersionNotSupport())
            {
                device.Close();
                UsbMoxiController.deviceList.Remove(device);
                if (this.onConnected != null)
                {
                    this.onConnected(MoxiEnum.MoxiConnectionCode.Error_DeviceVersionNotSupport, null);
                }
            }
            else if (code == MoxiEnum.MoxiConnectionCode.Success)
            {
                // Success is reported only from the attach that completes the count, with that
                // attach's positions; any other code at this point yields no further report.
                if (this.onConnected != null)
                {
                    this.onConnected(code, positions);
                }
            }
        }
    }

    /// <summary>
    /// Forwards a broken-device report without positions; the device is not removed from the shared
    /// list here.
    /// </summary>
    internal void OnDeviceBroken(UsbKinMASDevice device)
    {
        MoxiManager.SendLog("OnDeviceBroken " + device.ComPort, true);
        if (this.onConnected != null)
        {
            this.onConnected(MoxiEnum.MoxiConnectionCode.Error_DeviceBroken, null);
        }
    }

    public void OnDeviceError(MoxiEnum.MoxiDeviceType type, MoxiEnum.MoxiErrorCode errorType, byte data)
    {
        if (this.onDeviceError != null)
        {
            this.onDeviceError(type, errorType, data);
        }
    }

    /// <summary>
    /// string.Compare here is a culture-sensitive lexical comparison, so any firmware string that
    /// sorts at or before "B06" counts as unsupported, "B06" itself included; a null fwVersion
    /// sorts before every string and also counts. Only Connecting and Connected devices are
    /// checked.
    /// </summary>
    private bool CheckDeviceVersionNotSupport()
    {
        string oldVersions = "";
        bool result = false;
        UsbKinMASDevice[] deviceByStatus = this.GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        {
                MoxiEnum.DeviceStatus.Connecting,
                MoxiEnum.DeviceStatus.Connected
        });
        for (int i = 0; i < deviceByStatus.Length; i++)
        {
            UsbKinMASDevice usbKinMASDevice = deviceByStatus[i];
            if (string.Compare(usbKinMASDevice.fwVersion, NotSupportVersion) <= 0)
            {
                result = true;
                oldVersions = oldVersions + usbKinMASDevice.fwVersion + " ";
            }
        }
        return result;
    }

    /// <summary>
    /// Resets the shared counter and gives the finish callback only to Connecting devices, then
    /// broadcasts CheckSensor, which also reaches open Connected devices that get no new callback.
    /// </summary>
    internal void CheckSensor(UsbKinMASDevice.OnCheckSensorFinish onCheckSensorFinish)
    {
        this.checkCount = 0;
        UsbMoxiController.deviceList.Where((UsbKinMASDevice d) => (d.status == MoxiEnum.DeviceStatus.Connecting)).ToList().ForEach(delegate (UsbKinMASDevice device)
    {
        device.onCheckSensorFinish = onCheckSensorFinish;
    });
        this.SendCommand(MoxiEnum.Command.CheckSensor);
    }

    /// <summary>
    /// Uses the type-specific overload for each Connecting, Connected or Broken device; returns
    /// true if at least one update started, and false when no device qualifies.
    /// </summary>
    public bool StartUpdateDevice(string updateFIlePath, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        bool result = false;
        UsbKinMASDevice[] deviceByStatus = this.GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        {
                MoxiEnum.DeviceStatus.Connecting,
                MoxiEnum.DeviceStatus.Connected,
                MoxiEnum.DeviceStatus.Broken
        });
        for (int i = 0; i < deviceByStatus.Length; i++)
        {
            UsbKinMASDevice usbKinMASDevice = deviceByStatus[i];
            result |= this.StartUpdateDevice(updateFIlePath, usbKinMASDevice.clothingType, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return result;
    }

    /// <summary>
    /// Picks the first qualifying device of the requested clothing type; returns false without
    /// starting anything if none matches.
    /// </summary>
    public bool StartUpdateDevice(string updateFIlePath, MoxiEnum.MoxiDeviceType type, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        UsbKinMASDevice usbKinMASDevice = this.GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        {
                MoxiEnum.DeviceStatus.Connecting,
                MoxiEnum.DeviceStatus.Connected,
                MoxiEnum.DeviceStatus.Broken
        }).Where((UsbKinMASDevice d) => (d.clothingType == type)).FirstOrDefault();
        if (usbKinMASDevice != null)
        {
            usbKinMASDevice.StartUpdateDevice(updateFIlePath, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Considers Broken devices only and starts the same update routine on each; returns true once
    /// any update has started.
    /// </summary>
    public bool StartRepairDevice(string updateFIlePath, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        bool result = false;
        UsbKinMASDevice[] deviceByStatus = this.GetDeviceByStatus(new MoxiEnum.DeviceStatus[]
        {
                MoxiEnum.DeviceStatus.Broken
        });
        for (int i = 0; i < deviceByStatus.Length; i++)
        {
            UsbKinMASDevice usbKinMASDevice = deviceByStatus[i];
            usbKinMASDevice.StartUpdateDevice(updateFIlePath, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
            result = true;
        }
        return result;
    }
}
