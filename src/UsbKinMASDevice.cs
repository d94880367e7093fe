using MoxiSdk.Connector;
using MoxiSdk.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

/// <summary>
/// One garment on one USB serial port: opens it, identifies the unit, sends commands and settings,
/// and turns incoming packets into the callbacks UsbMoxiController and MoxiManager use.
/// The USB framing is the Wi-Fi hub's (MoxiSdkW/DeviceManager.cs):
/// out, FE cmd EF for a Command and FE setting data EF for a DeviceSettingCommand (the hub's
/// FE 05 pose EF is SelectInitialPose); in, FE type ... EF with type a DataType, where the motion,
/// raw, sensor and raw-motion packets are the per-garment blocks MoxiManager parses (95, 102, 192
/// and 185 bytes, FE and EF included) and the calibration packet is the hub's 9-byte one. The others:
/// FE 0E error data EF and FE 09 reverseFlag mask EF (5 bytes); FE 0A connectionCode mask EF
/// (5 bytes, the sensor check); FE 0B type version EF, FE 07 serial EF and FE 08 text EF, which end
/// at their first EF (ASCII / UTF-8 text). A unit that answers with 'C', the YMODEM request of its
/// bootloader, is broken.
/// </summary>
internal class UsbKinMASDevice
{
    public delegate void OnUsbAttach(UsbKinMASDevice device, bool isUnknownDevice, MoxiEnum.MoxiConnectionCode code = MoxiEnum.MoxiConnectionCode.Success, MoxiEnum.MoxiPosition[] positions = null);
    public delegate void OnDeviceBroken(UsbKinMASDevice device);
    public delegate void OnCheckSensorFinish(UsbKinMASDevice device, MoxiEnum.MoxiConnectionCode code, MoxiEnum.MoxiPosition[] positions);

    private const byte Header = 0xFE;
    private const byte Footer = 0xEF;
    private const byte BootloaderRequest = 0x43;
    /// <summary>
    /// A port that has not answered the sensor check by then is not a garment.
    /// </summary>
    private const int IdentifyTimeout = 2000;

    public string ComPort;
    public MoxiEnum.DeviceStatus status = MoxiEnum.DeviceStatus.Connecting;
    public MoxiEnum.MoxiDeviceType clothingType;
    public bool isRunning;
    public string fwVersion;
    public string registrationCode;

    public OnUsbAttach onUsbAttach;
    public OnDeviceBroken onDeviceBroken;
    public OnCheckSensorFinish onCheckSensorFinish;
    public MoxiCallback.OnDeviceError onDeviceError;
    public MoxiCallback.OnChangeDeviceSettingFinish onChangeDeviceSettingFinish;
    public MoxiCallback.OnCalibrationStatusUpdate onCalibrationStatusUpdate;
    public MoxiCallback.OnReceivedMotionData onReceivedMotionData;
    public MoxiCallback.OnReceivedRawData onReceivedRawData;
    public MoxiCallback.OnReceivedSensorData onReceivedSensorData;
    public MoxiCallback.OnReceivedEnginnerData onReceivedEnginnerData;
    public MoxiCallback.OnReceivedRawMotionData onReceivedRawMotionData;

    private UsbDevice port;
    private Timer identifyTimer;
    private bool isAttached;
    private bool isUpdating;
    private List<byte> dataBuffer = new List<byte>();

    /// <summary>
    /// Opens the port and asks for the unit's type and version, serial number and sensor check;
    /// the answer to the last one raises onUsbAttach. False when the port cannot be opened.
    /// </summary>
    public bool Open(string comPort)
    {
        this.ComPort = comPort;
        try
        {
            this.port = new UsbDevice(comPort);
            this.port.DataReceived += this.OnDataReceived;
            this.port.Open();
        }
        catch (Exception ex)
        {
            MoxiManager.SendLog("Open " + comPort + " : " + ex.Message, true);
            return false;
        }
        this.identifyTimer = new Timer(this.OnIdentifyTimeout, null, IdentifyTimeout, Timeout.Infinite);
        this.SendCommand(MoxiEnum.Command.DeviceInformation);
        this.SendCommand(MoxiEnum.Command.GetRegistrationCode);
        this.SendCommand(MoxiEnum.Command.CheckSensor);
        return true;
    }

    public bool IsOpen()
    {
        return this.port != null && this.port.IsOpen;
    }

    public void Close()
    {
        this.identifyTimer?.Dispose();
        this.port?.Close();
    }

    public void SendCommand(MoxiEnum.Command command)
    {
        if (command == MoxiEnum.Command.StopMotionCapture || command == MoxiEnum.Command.StopRawData || command == MoxiEnum.Command.StopCalibrationRawData)
        {
            this.isRunning = false;
        }
        this.Write(new byte[] { Header, (byte)command, Footer });
    }

    /// <summary>
    /// The unit answers with a DeviceSetting packet, which reaches onChangeDeviceSettingFinish.
    /// </summary>
    public void SendCommand(MoxiEnum.DeviceSettingCommand command, byte data)
    {
        this.Write(new byte[] { Header, (byte)command, data, Footer });
    }

    /// <summary>
    /// Calibration steps 3 (initial pose) and then motion packets.
    /// </summary>
    public void StartMotionCapture(MoxiCallback.OnCalibrationStatusUpdate onCalibrationStatusUpdate, MoxiCallback.OnReceivedMotionData onReceivedMotionData)
    {
        this.onCalibrationStatusUpdate = onCalibrationStatusUpdate;
        this.onReceivedMotionData = onReceivedMotionData;
        this.Start(MoxiEnum.Command.StartMotionCapture);
    }

    public void StartRawData(MoxiCallback.OnReceivedRawData onReceivedRawData)
    {
        this.onReceivedRawData = onReceivedRawData;
        this.Start(MoxiEnum.Command.StartRawData);
    }

    /// <summary>
    /// Calibrated sensor values; UsbMoxiController stops them with StopCalibrationRawData.
    /// </summary>
    public void StartSensorData(MoxiCallback.OnReceivedSensorData onReceivedSensorData)
    {
        this.onReceivedSensorData = onReceivedSensorData;
        this.Start(MoxiEnum.Command.StartCalibrationRawData);
    }

    /// <summary>
    /// Calibration steps 1 (sensors found) and 2 (sensors calibrated).
    /// </summary>
    public void StartMagCheck(MoxiCallback.OnCalibrationStatusUpdate onCalibrationStatusUpdate)
    {
        this.onCalibrationStatusUpdate = onCalibrationStatusUpdate;
        this.Start(MoxiEnum.Command.StartMagCheck);
    }

    public void StartEnginnerData(MoxiCallback.OnReceivedEnginnerData onReceivedEnginnerData)
    {
        this.onReceivedEnginnerData = onReceivedEnginnerData;
        this.Start(MoxiEnum.Command.StartEngineerData);
    }

    public void StartRawMotion(MoxiCallback.OnCalibrationStatusUpdate onCalibrationStatusUpdate, MoxiCallback.OnReceivedRawMotionData onReceivedRawMotionData)
    {
        this.onCalibrationStatusUpdate = onCalibrationStatusUpdate;
        this.onReceivedRawMotionData = onReceivedRawMotionData;
        this.Start(MoxiEnum.Command.StartRawMotion);
    }

    /// <summary>
    /// Tells the unit that the initial-pose calibration has been graded, with the one command
    /// (StopMagCheck) no other path sends.
    /// </summary>
    public void CalibrationComplete()
    {
        this.SendCommand(MoxiEnum.Command.StopMagCheck);
    }

    /// <summary>
    /// Puts a working unit into its bootloader (a broken one is already there) and sends the file by
    /// YMODEM on a background thread. A failed transfer leaves the unit broken, for repair.
    /// </summary>
    public void StartUpdateDevice(string path, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        if (this.status != MoxiEnum.DeviceStatus.Broken)
        {
            this.SendCommand(MoxiEnum.Command.UpdateDevice);
        }
        // From here the packet reader leaves the port to Ymodem.
        this.isUpdating = true;
        new Thread(() =>
        {
            MoxiEnum.MoxiDeviceType type = this.clothingType;
            if (this.port.UpdateFW(path, msg => onDeviceUpdateError?.Invoke(type, msg), p => onDeviceUpdate?.Invoke(type, p)))
            {
                onDeviceUpdateComplete?.Invoke(type);
            }
            else
            {
                this.isUpdating = false;
                this.status = MoxiEnum.DeviceStatus.Broken;
            }
        }) { IsBackground = true }.Start();
    }

    private void Start(MoxiEnum.Command command)
    {
        this.isRunning = true;
        this.SendCommand(command);
    }

    private void Write(byte[] data)
    {
        this.port.Write(data, 0, data.Length);
    }

    private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        if (this.isUpdating)
        {
            return;
        }
        try
        {
            byte[] data = new byte[this.port.BytesToRead];
            int length = this.port.Read(data, 0, data.Length);
            this.Receive(data, length);
        }
        catch (Exception ex)
        {
            MoxiManager.SendLog(this.ComPort + " : " + ex.ToString(), true);
        }
    }

    private void OnIdentifyTimeout(object state)
    {
        lock (this.dataBuffer)
        {
            if (!this.isAttached && this.status == MoxiEnum.DeviceStatus.Connecting)
            {
                this.Attach(true, MoxiEnum.MoxiConnectionCode.Success, null);
            }
        }
    }

    private void Attach(bool isUnknownDevice, MoxiEnum.MoxiConnectionCode code, MoxiEnum.MoxiPosition[] positions)
    {
        this.identifyTimer?.Dispose();
        this.isAttached = true;
        this.onUsbAttach?.Invoke(this, isUnknownDevice, code, positions);
    }

    /// <summary>
    /// Joins reads into packets. Bytes that cannot start a packet are dropped up to the next FE;
    /// a packet whose last byte is not EF loses its first byte, so the search starts again after it.
    /// </summary>
    internal void Receive(byte[] data, int length)
    {
        lock (this.dataBuffer)
        {
            for (int i = 0; i < length; i++)
            {
                this.dataBuffer.Add(data[i]);
            }
            while (this.dataBuffer.Count > 0)
            {
                if (this.dataBuffer[0] != Header)
                {
                    if (this.dataBuffer[0] == BootloaderRequest && this.fwVersion == null && this.status == MoxiEnum.DeviceStatus.Connecting)
                    {
                        this.identifyTimer?.Dispose();
                        this.status = MoxiEnum.DeviceStatus.Broken;
                        this.onDeviceBroken?.Invoke(this);
                    }
                    this.dataBuffer.RemoveAt(0);
                    continue;
                }
                if (this.dataBuffer.Count < 2)
                {
                    return;
                }
                int size = this.GetPacketLength((MoxiEnum.DataType)this.dataBuffer[1]);
                if (size == 0)
                {
                    return;
                }
                if (size < 0 || this.dataBuffer[size - 1] != Footer)
                {
                    this.dataBuffer.RemoveAt(0);
                    continue;
                }
                byte[] packet = this.dataBuffer.GetRange(0, size).ToArray();
                this.dataBuffer.RemoveRange(0, size);
                this.Handle(packet);
            }
        }
    }

    /// <summary>
    /// Whole length of the packet at the front of the buffer; 0 while it is incomplete, -1 for a
    /// type this class does not read.
    /// </summary>
    private int GetPacketLength(MoxiEnum.DataType type)
    {
        int size;
        switch (type)
        {
            case MoxiEnum.DataType.MotionData:
                size = 95;
                break;
            case MoxiEnum.DataType.RawData:
                size = 102;
                break;
            case MoxiEnum.DataType.CalibrationRawData:
                size = 192;
                break;
            case MoxiEnum.DataType.RawMotion:
                size = 185;
                break;
            case MoxiEnum.DataType.SensorCalibration:
                size = 9;
                break;
            case MoxiEnum.DataType.DeviceErrorMessage:
            case MoxiEnum.DataType.DeviceSetting:
            case MoxiEnum.DataType.CheckSensor:
                size = 5;
                break;
            case MoxiEnum.DataType.DeviceInformation:
            case MoxiEnum.DataType.RegistrationCode:
            case MoxiEnum.DataType.EngineerData:
                int footer = this.dataBuffer.IndexOf(Footer, 2);
                return footer + 1;
            default:
                return -1;
        }
        return this.dataBuffer.Count < size ? 0 : size;
    }

    private void Handle(byte[] packet)
    {
        switch ((MoxiEnum.DataType)packet[1])
        {
            case MoxiEnum.DataType.MotionData:
                this.onReceivedMotionData?.Invoke(this.clothingType, packet);
                break;
            case MoxiEnum.DataType.RawData:
                this.onReceivedRawData?.Invoke(this.clothingType, packet);
                break;
            case MoxiEnum.DataType.CalibrationRawData:
                this.onReceivedSensorData?.Invoke(this.clothingType, packet);
                break;
            case MoxiEnum.DataType.RawMotion:
                this.onReceivedRawMotionData?.Invoke(this.clothingType, packet);
                break;
            case MoxiEnum.DataType.SensorCalibration:
                // As the hub's: byte 2 the garment, byte 3 the step, bytes 4 to 7 its data.
                this.onCalibrationStatusUpdate?.Invoke(this.clothingType, packet[3], new byte[] { packet[4], packet[5], packet[6], packet[7] });
                break;
            case MoxiEnum.DataType.DeviceErrorMessage:
                // Code 0 acknowledges a command.
                this.onDeviceError?.Invoke(this.clothingType, (MoxiEnum.MoxiErrorCode)packet[2], packet[3]);
                break;
            case MoxiEnum.DataType.DeviceSetting:
                DeviceSetting setting = new DeviceSetting();
                setting.reverseFlag = packet[2] == 1;
                setting.sensorDisable[this.clothingType] = packet[3];
                this.onChangeDeviceSettingFinish?.Invoke(setting);
                break;
            case MoxiEnum.DataType.DeviceInformation:
                this.clothingType = (MoxiEnum.MoxiDeviceType)packet[2];
                this.fwVersion = Encoding.ASCII.GetString(packet, 3, packet.Length - 4);
                if (this.clothingType != MoxiEnum.MoxiDeviceType.Upper && this.clothingType != MoxiEnum.MoxiDeviceType.Lower)
                {
                    this.Attach(true, MoxiEnum.MoxiConnectionCode.Success, null);
                }
                break;
            case MoxiEnum.DataType.RegistrationCode:
                this.registrationCode = Encoding.ASCII.GetString(packet, 2, packet.Length - 3);
                break;
            case MoxiEnum.DataType.EngineerData:
                this.onReceivedEnginnerData?.Invoke(this.clothingType, packet.AsSpan(2, packet.Length - 3).ToArray());
                break;
            case MoxiEnum.DataType.CheckSensor:
                // The mask names the working sensors on success and the failing ones otherwise.
                MoxiEnum.MoxiConnectionCode code = (MoxiEnum.MoxiConnectionCode)packet[2];
                MoxiEnum.MoxiPosition[] positions = MoxiManager.Instance.GetSensorPosition(this.clothingType, packet[3]);
                if (code == MoxiEnum.MoxiConnectionCode.Success && this.status == MoxiEnum.DeviceStatus.Connecting)
                {
                    this.status = MoxiEnum.DeviceStatus.Connected;
                }
                if (!this.isAttached)
                {
                    this.Attach(false, code, positions);
                }
                else
                {
                    this.onCheckSensorFinish?.Invoke(this, code, positions);
                }
                break;
        }
    }
}
