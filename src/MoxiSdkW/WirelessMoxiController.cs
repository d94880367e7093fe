using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MoxiSdkW;

/// <summary>
/// Moxi control class with Kinmas
/// </summary>
internal class WirelessMoxiController : BaseMoxiController
{
    /// <summary>
    /// The data length
    /// </summary>
    private const int KinMAS_Motion_Data_Length = 95;

    /// <summary>
    /// MOT
    /// </summary>
    private const int MOTi_Motion_Data_Length = 17;

    /// <summary>
    /// raw data length
    /// </summary>
    private const int KinMAS_Raw_Data_Length = 102;

    /// <summary>
    /// The data length
    /// </summary>
    private const int KinMAS_Sensor_Data_Length = 192;

    /// <summary>
    /// The data length
    /// </summary>
    private const int KinMAS_Raw_Motion_Data_Length = 185;

    /// <summary>
    /// The data length
    /// </summary>
    private const int MOTi_Raw_Motion_Data_Length = 35;

    /// <summary>
    /// connection count
    /// </summary>
    public int ConnectionCount = 0;

    /// <summary>
    /// wait for link state
    /// </summary>
    private bool waitForLinkState = false;

    /// <summary>
    /// server ip
    /// </summary>
    private string serverIp = "";
        
    /// <summary>
    /// fast mode
    /// </summary>
    private bool isFastMode;

    /// <summary>
    /// check count
    /// </summary>
    private int checkCount;

    /// <summary>
    /// Device link status
    /// </summary>
    private MoxiEnum.DeviceLinkStatus deviceLinkStatus;

    /// <summary>
    /// Device link status
    /// </summary>
    public override MoxiEnum.DeviceLinkStatus DeviceLinkStatus { get { return this.deviceLinkStatus; } }

    /// <summary>
    /// The broadcast host thread
    /// </summary>
    private Thread broadcastHostThread;

    /// <summary>
    /// kinmas callback
    /// </summary>
    private Action<MoxiEnum.MoxiConnectionCode, byte> kinmasCallback;

    /// <summary>
    /// Initializes a new instance of the <see cref="WirelessMoxiController"/> class.
    /// </summary>
    public WirelessMoxiController()
    {
        // This controller always works in Wifi mode, and the constructor is the only place the
        // mode is set.
        this.mode = MoxiEnum.DeviceConnectionMode.Wifi;
    }

    /// <summary>
    /// Inits the callback.
    /// </summary>
    public void InitCallback()
    {
        DeviceManager.Instance.OnConnectionUpdate += OnConnectionUpdate;
        DeviceManager.Instance.OnLinkState += OnLinkState;
        DeviceManager.Instance.OnSettingType += OnSettingType;
        DeviceManager.Instance.OnCalibrationStatusUpdate += OnCalibrationStatusUpdate;
        DeviceManager.Instance.OnDataReceived += OnDataReceived;
        DeviceManager.Instance.OnErrorType += OnErrorType;
        DeviceManager.Instance.OnMoxiConnectionUpdate += OnKinmasConnectionUpdate;
    }

    /// <summary>
    /// Clears the callback.
    /// </summary>
    public void ClearCallback()
    {
        DeviceManager.Instance.OnConnectionUpdate -= OnConnectionUpdate;
        DeviceManager.Instance.OnLinkState -= OnLinkState;
        DeviceManager.Instance.OnSettingType -= OnSettingType;
        DeviceManager.Instance.OnCalibrationStatusUpdate -= OnCalibrationStatusUpdate;
        DeviceManager.Instance.OnDataReceived -= OnDataReceived;
        DeviceManager.Instance.OnErrorType -= OnErrorType;
        DeviceManager.Instance.OnMoxiConnectionUpdate -= OnKinmasConnectionUpdate;
    }
       
    /// <summary>
    /// Opens the hub's servers for the garments to connect to.
    /// </summary>
    /// <returns>server ip</returns>
    public string Connect()
    {
        // Handlers are subscribed before the server starts so that early connection events are not
        // missed. Calling Connect twice without Disconnect subscribes every handler twice.
        this.InitCallback();
        return this.InitServer();
    }

    /// <summary>
    /// Init server
    /// </summary>
    public string InitServer()
    {
        // An empty serverIp means no server is open. If a server is already open it is closed
        // first, which also resets the connection count and link status.
        if (this.serverIp != "")
        {
            this.CloseServer();
        }

        this.serverIp = DeviceManager.Instance.InitServer();
        return this.serverIp;
    }

    /// <summary>
    /// Starts the motion capture.
    /// </summary>
    public override void StartMotionCapture()
    {
        DeviceManager.Instance.StartMotion();
    }

    /// <summary>
    /// Stops the motion capture.
    /// </summary>
    public override void StopMotionCapture()
    {
        DeviceManager.Instance.StopMotion();
    }

    /// <summary>
    /// Starts the raw data.
    /// </summary>
    public override void StartRawData()
    {
        DeviceManager.Instance.StartRawData();
    }

    /// <summary>
    /// Stops the raw data.
    /// </summary>
    public override void StopRawData()
    {
        DeviceManager.Instance.StopRawData();
    }

    /// <summary>
    /// Starts the sensor data.
    /// </summary>
    public override void StartSensorData()
    {
        DeviceManager.Instance.StartSensorData();
    }

    /// <summary>
    /// Stops the sensor data.
    /// </summary>
    public override void StopSensorData()
    {
        DeviceManager.Instance.StopSensorData();
    }

    /// <summary>
    /// Starts the calibration.
    /// </summary>
    public override void StartCalibration()
    {
        DeviceManager.Instance.StartMagCheck();
    }

    /// <summary>
    /// Starts the raw motion.
    /// </summary>
    public override void StartRawMotion()
    {
        DeviceManager.Instance.StartRawMotionData();
    }

    /// <summary>
    /// Check the device version
    /// </summary>
    /// <param name="newestVersion">new version</param>
    /// <param name="callback">callback</param>
    public void CheckDeviceVersion(string newestVersion, Action<MoxiEnum.MoxiConnectionCode, byte> callback)
    {
        // Only one version-check callback is kept, and a later call replaces it. It also receives
        // every later SDK connection-code event, not just the result of this check.
        this.kinmasCallback = callback;
        DeviceManager.Instance.CheckDeviceVersion(newestVersion);
    }

    /// <summary>
    /// Releases this instance.
    /// </summary>
    public override void Disconnect()
    {
        // Closing the server before unsubscribing means any disconnect events raised by the close
        // still reach the handlers.
        this.CloseServer();
        this.ClearCallback();
    }

    /// <summary>
    /// Closes the server.
    /// </summary>
    public void CloseServer()
    {
        // Besides closing the server, this resets the local state, so DeviceLinkStatus reads
        // NoLink and ConnectionCount reads 0 until new events arrive.
        DeviceManager.Instance.CloseServer();
        this.serverIp = "";
        this.ConnectionCount = 0;
        this.deviceLinkStatus = MoxiEnum.DeviceLinkStatus.NoLink;
    }

    /// <summary>
    /// get the device link status
    /// </summary>
    public void GetDeviceLinkStatus()
    {
        // This only asks the SDK for the state. The result arrives later through OnLinkState, and
        // DeviceLinkStatus changes only when that event fires.
        DeviceManager.Instance.LinkState();
    }

    /// <summary>
    /// Changes the device setting.
    /// </summary>
    /// <param name="deviceSetting">The device settings.</param>
    /// <param name="data">The setting data per device.</param>
    public override void ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand deviceSetting, Dictionary<MoxiEnum.MoxiDeviceType, byte> data = null)
    {
        // Every setting command resets checkCount, including commands that reach none of the cases
        // below.
        this.checkCount = 0;
        switch (deviceSetting)
        {
            case MoxiEnum.DeviceSettingCommand.CalibrationSensorStatusCheck:
            case MoxiEnum.DeviceSettingCommand.CalibrationOnlyInitialPose:
                // Both calibration commands land here. Only CalibrationOnlyInitialPose enables
                // fast mode, and the setting is pushed to the SDK instance at the same time.
                this.isFastMode = deviceSetting == MoxiEnum.DeviceSettingCommand.CalibrationOnlyInitialPose;
                DeviceManager.Instance.IsFastMode = this.isFastMode;
                break;
            case MoxiEnum.DeviceSettingCommand.SelectInitialPose:
                // Only the Upper entry is read, so data must be non-null and contain Upper or this
                // throws.
                DeviceManager.Instance.InitialPose(data[MoxiEnum.MoxiDeviceType.Upper]);
                break;
            case MoxiEnum.DeviceSettingCommand.SelectSensorDisable:
                // Every entry is sent to the SDK, with the device type cast to its byte value as
                // the sensor id. data must be non-null here.
                foreach (var d in data.Keys)
                {
                    DeviceManager.Instance.DisableSensor((byte)d, data[d]);
                }

                break;
            case MoxiEnum.DeviceSettingCommand.ReverseFlag:
                // Only the Lower entry is read, so data must be non-null and contain Lower.
                DeviceManager.Instance.SetReverseFlag(data[MoxiEnum.MoxiDeviceType.Lower]);
                break;
        }
    }

    /// <summary>
    /// Called when [connection update].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.ConnectionUpdateEventArgs"/> instance containing the event data.</param>
    private void OnConnectionUpdate(object sender, ConnectionUpdateEventArgs e)
    {
        // Every status other than Connected counts as a disconnect. The count can go below zero if
        // disconnects outnumber connects, for example after CloseServer has reset it to 0.
        if (e.Status == ConnectionStatus.Connected)
        {
            this.ConnectionCount++;
        }
        else
        {
            this.ConnectionCount--;
            // Losing any single connection resets the link status for the whole controller until
            // OnLinkState reports it again.
            this.deviceLinkStatus = MoxiEnum.DeviceLinkStatus.NoLink;
        }

        if (e.Status == ConnectionStatus.Connected)
        {
            this.onConnected?.Invoke(MoxiEnum.MoxiConnectionCode.Success, null);
        }
        else
        {
            this.onDisconnected?.Invoke();
        }
    }

    /// <summary>
    /// Called when [link state].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.LinkStateEventArgs"/> instance containing the event data.</param>
    private void OnLinkState(object sender, LinkStateEventArgs e)
    {
        // The SDK state is cast directly, which relies on both enums sharing the same numeric
        // values.
        this.deviceLinkStatus = (MoxiEnum.DeviceLinkStatus)e.State;
    }

    /// <summary>
    /// Called when [setting type].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.SettingTypeEventArgs"/> instance containing the event data.</param>
    private void OnSettingType(object sender, SettingTypeEventArgs e)
    {
    }

    /// <summary>
    /// Called when [calibration status update].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.CalibrationStatusUpdateEventArgs"/> instance containing the event data.</param>
    private void OnCalibrationStatusUpdate(object sender, CalibrationStatusUpdateEventArgs e)
    {
        // The SDK type value is cast directly into MoxiDeviceType, which relies on the two enums
        // having matching values.
        this.onCalibrationStatusUpdate?.Invoke((MoxiEnum.MoxiDeviceType)e.Type, e.Step, e.Data);
    }

    /// <summary>
    /// Called when [data received].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.DataReceivedEventArgs"/> instance containing the event data.</param>
    private void OnDataReceived(object sender, DataReceivedEventArgs e)
    {
        // Any exception from parsing or from subscriber callbacks is swallowed so that the SDK
        // event source is unaffected. The cost is that malformed packets and faulty handlers
        // vanish without any trace.
        try
        {
            this.OnDataReceived(e.Data);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Receive data.
    /// </summary>
    /// <param name="data">Receive data.</param>
    private void OnDataReceived(byte[] data)
    {
        // Packets arriving while the device is not running are discarded before byte 0 is read.
        if (!MoxiManager.Instance.IsDeviceRunning)
        {
            return;
        }

        // Byte 0 selects the packet kind: 190 carries motion, 171 raw, 172 sensor and 173 raw
        // motion. Any other value is ignored.
        byte packetKind = data[0];
        switch (packetKind)
        {
            case 190:
                // Every packet kind shares one header. Bytes 1-2 hold the declared length as a
                // little-endian Int16, bytes 3-10 hold an Int64 timestamp, and the device blocks
                // start at offset 11.
                short kimsMotionDataLength = BitConverter.ToInt16(data, 1);
                Int64 kimsMotionTimeStamp = BitConverter.ToInt64(data, 3);
                int kimsMotionLengthCheck = 11;
                // Each block is one header byte followed by a fixed-size payload, and the loop
                // stops once the cursor plus 2 reaches the declared length. For example, a
                // declared length of 11 + 1 + 95 + 1 + 95 = 203 yields one Upper and one Lower
                // motion block. The bounds come from the declared length, not from data.Length, so
                // a short array can throw here.
                while (kimsMotionLengthCheck + 2 < kimsMotionDataLength)
                {
                    // The post-increment leaves the cursor on the first payload byte, so
                    // Skip(cursor) excludes the header byte.
                    byte headerCode = data[kimsMotionLengthCheck++];
                    switch (headerCode)
                    {
                        case 161:
                            // Skip/Take copies the block into a new array. If the buffer ends
                            // early, Take returns fewer than 95 bytes instead of throwing.
                            this.onReceivedMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Upper, data.Skip(kimsMotionLengthCheck).Take(WirelessMoxiController.KinMAS_Motion_Data_Length).ToArray());
                            kimsMotionLengthCheck += WirelessMoxiController.KinMAS_Motion_Data_Length;
                            break;
                        case 162:
                            this.onReceivedMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Lower, data.Skip(kimsMotionLengthCheck).Take(WirelessMoxiController.KinMAS_Motion_Data_Length).ToArray());
                            kimsMotionLengthCheck += WirelessMoxiController.KinMAS_Motion_Data_Length;
                            break;
                        case 163:
                            // A Wearable motion block is handed on as 25 bytes: the 8-byte packet
                            // timestamp followed by its 17-byte payload. Upper and Lower blocks
                            // are handed on without the timestamp.
                            byte[] motiData = new byte[25];
                            Array.Copy(data, 3, motiData, 0, 8);
                            // Array.Copy throws if fewer than 17 bytes remain. That exception ends
                            // the parse of this packet silently in the wrapper handler.
                            Array.Copy(data, kimsMotionLengthCheck, motiData, 8, WirelessMoxiController.MOTi_Motion_Data_Length);
                            this.onReceivedMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Wearable, motiData);

                            kimsMotionLengthCheck += WirelessMoxiController.MOTi_Motion_Data_Length;
                            break;

                        default:
                            // An unknown header byte means the following block sizes cannot be
                            // known. Setting the cursor to 9999 exceeds any short length and ends
                            // the scan, so later blocks in this packet are dropped.
                            kimsMotionLengthCheck = 9999;
                            break;
                    }
                }

                // The four packet-kind branches have identical shapes and differ only in block
                // sizes and callbacks. A new device header must be added to each branch that
                // should accept it.
                return;

            case 171:
                short kimsRawDataLength = BitConverter.ToInt16(data, 1);
                Int64 kimsRawDataTimeStamp = BitConverter.ToInt64(data, 3);
                int kimsRawDataLengthCheck = 11;
                while (kimsRawDataLengthCheck + 2 < kimsRawDataLength)
                {
                    byte headerCode = data[kimsRawDataLengthCheck++];
                    switch (headerCode)
                    {
                        case 161:
                            this.onReceivedRawData?.Invoke(MoxiEnum.MoxiDeviceType.Upper, data.Skip(kimsRawDataLengthCheck).Take(WirelessMoxiController.KinMAS_Raw_Data_Length).ToArray());
                            kimsRawDataLengthCheck += WirelessMoxiController.KinMAS_Raw_Data_Length;
                            break;
                        case 162:
                            this.onReceivedRawData?.Invoke(MoxiEnum.MoxiDeviceType.Lower, data.Skip(kimsRawDataLengthCheck).Take(WirelessMoxiController.KinMAS_Raw_Data_Length).ToArray());
                            kimsRawDataLengthCheck += WirelessMoxiController.KinMAS_Raw_Data_Length;
                            break;

                        default:
                            kimsRawDataLengthCheck = 9999;
                            break;
                    }
                }

                return;

            case 172:
                short kimsSensorDataLength = BitConverter.ToInt16(data, 1);
                Int64 kimsSensorDataTimeStamp = BitConverter.ToInt64(data, 3);
                int kimsSensorDataLengthCheck = 11;
                while (kimsSensorDataLengthCheck + 2 < kimsSensorDataLength)
                {
                    byte headerCode = data[kimsSensorDataLengthCheck++];
                    switch (headerCode)
                    {
                        case 161:
                            this.onReceivedSensorData?.Invoke(MoxiEnum.MoxiDeviceType.Upper, data.Skip(kimsSensorDataLengthCheck).Take(WirelessMoxiController.KinMAS_Sensor_Data_Length).ToArray());
                            kimsSensorDataLengthCheck += WirelessMoxiController.KinMAS_Sensor_Data_Length;
                            break;
                        case 162:
                            this.onReceivedSensorData?.Invoke(MoxiEnum.MoxiDeviceType.Lower, data.Skip(kimsSensorDataLengthCheck).Take(WirelessMoxiController.KinMAS_Sensor_Data_Length).ToArray());
                            kimsSensorDataLengthCheck += WirelessMoxiController.KinMAS_Sensor_Data_Length;
                            break;
                        default:
                            kimsSensorDataLengthCheck = 9999;
                            break;
                    }
                }

                break;

            case 173:
                short kimsRawMotionDataLength = BitConverter.ToInt16(data, 1);
                Int64 kimsRawMotionDataTimeStamp = BitConverter.ToInt64(data, 3);
                int kimsRawMotionLengthCheck = 11;
                while (kimsRawMotionLengthCheck + 2 < kimsRawMotionDataLength)
                {
                    byte headerCode = data[kimsRawMotionLengthCheck++];
                    switch (headerCode)
                    {
                        case 161:
                            this.onReceivedRawMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Upper, data.Skip(kimsRawMotionLengthCheck).Take(WirelessMoxiController.KinMAS_Raw_Motion_Data_Length).ToArray());
                            kimsRawMotionLengthCheck += WirelessMoxiController.KinMAS_Raw_Motion_Data_Length;
                            break;
                        case 162:
                            this.onReceivedRawMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Lower, data.Skip(kimsRawMotionLengthCheck).Take(WirelessMoxiController.KinMAS_Raw_Motion_Data_Length).ToArray());
                            kimsRawMotionLengthCheck += WirelessMoxiController.KinMAS_Raw_Motion_Data_Length;
                            break;
                        case 163:
                            // The layout matches the motion case but with a 35-byte payload,
                            // giving 8 + 35 = 43 bytes.
                            byte[] motiData = new byte[43]; // timestamp 8 + data 35
                            Array.Copy(data, 3, motiData, 0, 8);
                            Array.Copy(data, kimsRawMotionLengthCheck, motiData, 8, WirelessMoxiController.MOTi_Raw_Motion_Data_Length);
                            this.onReceivedRawMotionData?.Invoke(MoxiEnum.MoxiDeviceType.Wearable, motiData);
                            kimsRawMotionLengthCheck += WirelessMoxiController.MOTi_Raw_Motion_Data_Length;
                            break;
                        default:
                            kimsRawMotionLengthCheck = 9999;
                            break;
                    }
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Called when [error type].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.ErrorTypeEventArgs"/> instance containing the event data.</param>
    private void OnErrorType(object sender, ErrorTypeEventArgs e)
    {
        // Type and error code are cast numerically into this library's enums.
        this.onDeviceError?.Invoke((MoxiEnum.MoxiDeviceType)e.Type, (MoxiEnum.MoxiErrorCode)e.Error, e.Data);
    }

    /// <summary>
    /// Called when [kinmas connection update].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="MoxiSdkW.MoxiConnectionUpdateEventArgs"/> instance containing the event data.</param>
    private void OnKinmasConnectionUpdate(object sender, MoxiConnectionUpdateEventArgs e)
    {
        this.kinmasCallback?.Invoke(e.Status, e.Data);
    }

    /// <summary>
    /// Get16s the format.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <returns>16 format</returns>
    private string Get16Format(byte[] array)
    {
        string msg = "";
        foreach (byte a in array)
        {
            // Each byte is written as uppercase hex without padding and followed by a space, so 10
            // becomes "A " and 255 becomes "FF ".
            msg += string.Format("{00:X} ", a);
        }

        return msg;
    }
}

namespace MoxiSdkW
{
    /// <summary>
    /// Moxi connection update event arguments
    /// </summary>
    internal class MoxiConnectionUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the status.
        /// </summary>
        public MoxiEnum.MoxiConnectionCode Status { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public byte Data { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MoxiConnectionUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="data">The data.</param>
        public MoxiConnectionUpdateEventArgs(MoxiEnum.MoxiConnectionCode status, byte data)
        {
            this.Status = status;
            this.Data = data;
        }
    }

    /// <summary>
    /// Calibration status update event arguments
    /// </summary>
    internal class CalibrationStatusUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        public MoxiType Type { get; }

        /// <summary>
        /// Gets the step.
        /// </summary>
        public int Step { get; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationStatusUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="step">The step.</param>
        /// <param name="data">The data.</param>
        public CalibrationStatusUpdateEventArgs(MoxiType type, int step, byte[] data)
        {
            this.Type = type;
            this.Step = step;
            this.Data = data;
        }
    }

    /// <summary>
    /// Connection update event arguments
    /// </summary>
    internal class ConnectionUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the endpoint.
        /// </summary>
        public string RemoteEndPoint { get; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        public ConnectionStatus Status { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionUpdateEventArgs"/> class.
        /// </summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="status">The status.</param>
        public ConnectionUpdateEventArgs(string endpoint, ConnectionStatus status)
        {
            this.RemoteEndPoint = endpoint;
            this.Status = status;
        }
    }
}
