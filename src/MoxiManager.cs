/*
 * Acts as a single shared front end for one motion-capture controller, USB or Wi-Fi, turning its
 * byte-buffer callbacks into per-position quaternion and raw sensor values and into
 * comma-separated record lines. A Connect method creates the controller and wires the private
 * handlers here. The Start methods reset per-session state and tell the controller what to stream.
 * The controller then calls the handlers, which decode packets into the shared quaternions and
 * rawDatas arrays and, once both halves have reported, publish them as dictionaries through the
 * public callbacks. Most methods read moxiController without a null check, so a Connect call must
 * come first.
 */
using MoxiSdk.Avatar;
using MoxiSdk.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

/// <summary>
/// MoxiManager 主要功能
/// * 偵測連接的裝置
/// * 解析Sensor Data
/// </summary>
public class MoxiManager
{

    #region Property
    /// <summary>
    /// Lower bound for USB firmware checks: CheckDeviceVersion only counts a device whose version
    /// string sorts after this value with string.Compare, so this version and anything sorting
    /// before it never report as outdated.
    /// </summary>
    const string DeviceVersionNotSupport = "B06";
    /// <summary>
    /// 取得 instance
    /// </summary>
    public static MoxiManager Instance { get; } = new MoxiManager();
    /// <summary>
    /// 感應器數值 (四元素)
    /// </summary>
    MxMotionData[] quaternions;
    /// <summary>
    /// MxMotionData 感應器數值 (四元素)
    /// </summary>
    Dictionary<MoxiEnum.MoxiPosition, MxMotionData> motionData;
    /// <summary>
    /// 感應器數值 (Roll,Pitch,Yaw)
    /// </summary>
    MxRawData[] rawDatas;
    /// <summary>
    /// MxRawData 感應器數值 (Roll,Pitch,Yaw)
    /// </summary>
    Dictionary<MoxiEnum.MoxiPosition, MxRawData> rawData;
    /// <summary>
    /// 取得 MxMotionData
    /// </summary>
    /// <returns></returns>
    public Dictionary<MoxiEnum.MoxiPosition, MxMotionData> GetMotionData()
    {
        // Copies each array slot into the dictionary by casting the enum to int, so the
        // MoxiPosition values must run from 0 to Length-1 in the order InitMotionData filled the
        // array. The same dictionary instance is returned on every call, so a caller that keeps it
        // sees later overwrites.
        foreach (MoxiEnum.MoxiPosition pos in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
        {
            motionData[pos] = quaternions[(int)pos];
        }
        return motionData;
    }
    /// <summary>
    /// 取得 MxRawData
    /// </summary>
    /// <returns></returns>
    public Dictionary<MoxiEnum.MoxiPosition, MxRawData> GetRawData()
    {
        // Same copy as GetMotionData but for rawDatas; the returned dictionary is shared and is
        // overwritten by the next call.
        foreach (MoxiEnum.MoxiPosition pos in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
        {
            rawData[pos] = rawDatas[(int)pos];
        }
        return rawData;
    }
    /// <summary>
    /// 目前是否有連線
    /// </summary>
    public MoxiEnum.DeviceLinkStatus DeviceLinkStatus
    {
        get {
            // Without a controller there is no link; otherwise the controller's own status is
            // passed through unchanged.
            if (moxiController == null) return MoxiEnum.DeviceLinkStatus.NoLink;
            return moxiController.DeviceLinkStatus;
        }
    }
    /// <summary>
    /// 目前設備數
    /// </summary>
    public int DeviceCount
    {
        get {
            if (moxiController == null)
            {
                return 0;
            }
            // Upper or Lower alone count as one device and All as two; NoLink and any other status
            // fall through to 0.
            switch (moxiController.DeviceLinkStatus)
            {
                case MoxiEnum.DeviceLinkStatus.Upper:
                case MoxiEnum.DeviceLinkStatus.Lower:
                    return 1;
                case MoxiEnum.DeviceLinkStatus.All:
                    return 2;
            }
            return 0;
        }
    }
    /// <summary>
    /// 目前是否有連線
    /// </summary>
    public bool IsDeviceConnected
    {
        get {
            if (moxiController == null) return false;
            // Wi-Fi mode judges connection by the wireless controller's ConnectionCount rather
            // than by link status; the as-cast relies on a controller reporting Wifi mode being a
            // WirelessMoxiController.
            if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Wifi)
            {
                return (moxiController as WirelessMoxiController).ConnectionCount > 0;
            }
            // Other modes count as connected whenever at least one half is linked.
            return moxiController.DeviceLinkStatus != MoxiEnum.DeviceLinkStatus.NoLink;
        }
    }
    /// <summary>
    /// 是否正在取得資料
    /// </summary>
    public bool IsDeviceRunning { get; private set; }
    /// <summary>
    /// 取得資料員型態
    /// </summary>
    public MoxiEnum.DeviceConnectionMode DeviceConnectionMode
    {
        get {
            // None is reported until a Connect method has created a controller.
            if (moxiController == null)
            {
                return MoxiEnum.DeviceConnectionMode.None;
            }
            return moxiController.mode;
        }
    }
    /// <summary>
    /// 正在取得哪種檔
    /// </summary>
    public MoxiEnum.RecordFileDataType CurrentDataType { get; private set; }
    /// <summary>
    /// 取得是否正在紀錄資料
    /// </summary>
    public bool IsRecording
    {
        get {
            // Recording means at least one device type has a writer; before the first
            // StartRecordData, and after StopRecordData clears the dictionary, this is false.
            var isRecording = false;
            if (deviceRecordFile != null)
            {
                foreach (var type in deviceRecordFile.Keys)
                {
                    // The loop keeps going after a hit, but the OR keeps the result true once any
                    // writer has been found.
                    isRecording = isRecording || deviceRecordFile[type] != null;
                }
            }

            return isRecording;
        }
    }
    /// <summary>
    /// 是否有連線穿戴設備
    /// </summary>
    public bool HasWearableDevice { get; private set; }

    /// <summary>
    /// 取得目前連線裝置狀態數量
    /// </summary>
    /// <param name="status"></param>
    /// <returns></returns>
    public int GetDeviceCountByStatus(MoxiEnum.DeviceStatus status)
    {
        // Only the USB controller can count devices by status; every other mode returns 0. A
        // controller must already exist, since it is read without a null check.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            return (moxiController as UsbMoxiController).GetDeviceCountByStatus(status);
        }
        return 0;
    }
    /// <summary>
    /// 目前連線裝置的資訊
    /// </summary>
    /// <returns></returns>
    public MoxiInfo[] GetMoxiInfo()
    {
        List<MoxiInfo> result = new List<MoxiInfo>();
        // Builds one MoxiInfo per connected USB device from its clothing type, registration code
        // and firmware version; in any other mode the returned array is empty.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            (moxiController as UsbMoxiController).GetAllConnectedDevice().ToList().ForEach(d =>
            {
                result.Add(new MoxiInfo() { DeviceType = d.clothingType, SerialNumber = d.registrationCode, Version = d.fwVersion });
            });
        }
        return result.ToArray();
    }
    /// <summary>
    /// 上下半身是否都在跳躍
    /// </summary>
    public bool IsJumping
    {
        get {
            // Each flag holds the jumping flag of the latest packet from its half, so this is true
            // only when the most recent upper and lower packets both reported 1.
            return isJumpingU && isJumpingL;
        }
    }

    /// <summary>
    /// Handlers receive the shared calibrationStatus dictionary after each step-2 calibration
    /// update, the same instance that later updates overwrite.
    /// </summary>
    public delegate void OnCalibrationStatusChange(Dictionary<MoxiEnum.MoxiPosition, bool> status);
    /// <summary>
    /// 取得 status change 的狀態
    /// </summary>
    public OnCalibrationStatusChange onCalibrationStatusChange;
    /// <summary>
    /// Handlers receive the grade computed from calibration step 3, or Good at once when only one
    /// half is linked.
    /// </summary>
    public delegate void OnInitializationFinish(MoxiEnum.InitializationResult result);
    /// <summary>
    /// 取得 Initialization 的狀態
    /// </summary>
    public OnInitializationFinish onInitializationFinish;

    #endregion

    #region Variable
    /// <summary>
    /// 穿戴裝置內部數值
    /// </summary>
    public EngineerData[] engineerDatas = new EngineerData[11];
    /// <summary>
    /// 是否在跳躍 (依照Sensor解析計算)
    /// </summary>
    public bool isJumpingU = false;
    /// <summary>
    /// Set from byte 6 of each upper or lower motion packet; each flag keeps its value until the
    /// next packet from that half arrives, and neither is reset by the start methods.
    /// </summary>
    public bool isJumpingL = false;
    /// <summary>
    /// Changed by SetReverseFlag even while unlinked; it swaps the left and right bits in
    /// GetSensorPosition and reorders lower entries in OnReceivedEnginnerData.
    /// </summary>
    private bool isReverse = false;
    /// <summary>
    /// Per-frame arrival flags: a frame is published once both are true, and ResetReceiveFlag
    /// presets the flag of an unlinked half to true so one half alone still completes frames.
    /// </summary>
    private bool isReceiveDataU;
    private bool isReceiveDataL;
    /// <summary>
    /// Number of packets dropped after StartMotionCapture or StartRawMotion before decoding begins;
    /// the counter is shared by all device types, so it is five packets in total, not five per
    /// half.
    /// </summary>
    const int MAX_SKIP_COUNT = 5;
    /// <summary>
    /// Reset to 0 only by StartMotionCapture and StartRawMotion, so the other start methods never
    /// drop packets again.
    /// </summary>
    private int skipCount;
    /// <summary>
    /// 目前使用的設備 
    /// </summary>
    BaseMoxiController moxiController;
    /// <summary>
    /// 記錄儲存裝置Sensor數值的檔案
    /// </summary>
    private Dictionary<MoxiEnum.MoxiDeviceType, StreamWriter> deviceRecordFile;

    /// <summary>
    /// Grading limit for the heading difference between halves, in the same units as the headings,
    /// which wrap at 360: below 15 grades Good, below 45 Poor, otherwise Bad.
    /// </summary>
    private float InitializationThreshold = 15;
    /// <summary>
    /// Created and set all false by InitCalibrationFlag, so StartCalibration must run before step-2
    /// updates arrive; otherwise those updates hit a null dictionary and end in their catch.
    /// </summary>
    private Dictionary<MoxiEnum.MoxiPosition, bool> calibrationStatus;
    /// <summary>
    /// 設定更改會收到的UpperData:47(All enable),LowerData:47(All enable)
    /// </summary>
    public MoxiCallback.OnChangeDeviceSettingFinish onChangeDeviceSettingFinish;
    /// <summary>
    /// 收到跳躍 Callback
    /// </summary>
    public Action onReceiveJump;
    /// <summary>
    /// Copied into the controller by InitCallback at connect time; delegates are immutable, so
    /// handlers attached to onConnected or onDisconnected after connecting do not reach the current
    /// controller.
    /// </summary>
    public MoxiCallback.OnDeviceConnected onConnected;
    public MoxiCallback.OnDeviceDisconnected onDisconnected;
    /// <summary>
    /// 命令成功
    /// </summary>
    public Action onCommandSuccess;
    /// <summary>
    /// Mvox 錯誤
    /// </summary>
    public Action<MoxiEnum.MoxiDeviceType, MoxiEnum.MoxiErrorCode, MoxiEnum.MoxiPosition[]> onMoxiError;
    /// <summary>
    /// Debug Log
    /// </summary>
    public Action<string> onReceiveLog;
    /// <summary>
    /// MxMotionData
    /// </summary>
    public Action<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>> onReceiveMotionData;
    /// <summary>
    /// MxRawData
    /// </summary>
    public Action<Dictionary<MoxiEnum.MoxiPosition, MxRawData>> onReceiveRawData;

    #endregion

    #region Methods

    /// <summary>
    /// Private constructor for the Instance singleton; both buffers are filled here so the Get
    /// methods and handlers never index a null array.
    /// </summary>
    private MoxiManager()
    {
        InitRawData();
        InitMotionData();
    }
    /// <summary>
    /// 初始化
    /// </summary>
    void InitMotionData()
    {
        // The old array is dropped and the old dictionary cleared before both are replaced;
        // clearing also empties any dictionary a caller still holds from GetMotionData.
        if (quaternions != null)
        {
            quaternions = null;
        }
        if (motionData != null)
        {
            motionData.Clear();
        }
        // Sized from the enum's value count, which is also the range later code indexes with
        // (int)MoxiPosition.
        quaternions = new MxMotionData[Enum.GetValues(typeof(MoxiEnum.MoxiPosition)).Length];
        motionData = new Dictionary<MoxiEnum.MoxiPosition, MxMotionData>();

        int i = 0;
        foreach (MoxiEnum.MoxiPosition pos in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
        {
            motionData.Add(pos, new MxMotionData());
            quaternions[i++] = new MxMotionData();
        }
    }
    /// <summary>
    /// 初始化
    /// </summary>
    void InitRawData()
    {
        // Called only from the constructor, so raw values persist across sessions and are
        // overwritten in place by raw-motion packets.
        rawDatas = new MxRawData[Enum.GetValues(typeof(MoxiEnum.MoxiPosition)).Length];
        rawData = new Dictionary<MoxiEnum.MoxiPosition, MxRawData>();
        int i = 0;
        foreach (MoxiEnum.MoxiPosition pos in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
        {
            rawData.Add(pos, new MxRawData());
            rawDatas[i++] = new MxRawData();
        }
    }
    /// <summary>
    /// 以USB連線 MOXI
    /// </summary>
    public void ConnectUsbDevice()
    {
        // Any existing controller is disconnected and replaced, so switching between USB and Wi-Fi
        // always goes through a fresh controller.
        if (moxiController == null)
        {
            moxiController = new UsbMoxiController();
        }
        else
        {
            moxiController.Disconnect();
            moxiController = new UsbMoxiController();
        }
        // Callbacks are wired before Connect so events raised during connection already reach this
        // class.
        InitCallback();

        moxiController.Connect();
    }
    /// <summary>
    /// 以WIFI連線 MOXI
    /// </summary>
    public string ConnectWifiDevice()
    {
        if (moxiController == null)
        {
            moxiController = new WirelessMoxiController();
        }
        else
        {
            moxiController.Disconnect();
            moxiController = new WirelessMoxiController();
        }
        InitCallback();
        SendLog("Connect, Mode : Wi-Fi");
        // Unlike the USB path, the Wi-Fi connect returns a string from the controller, which is
        // handed back unchanged.
        return (moxiController as WirelessMoxiController).Connect();
    }
    /// <summary>
    /// 初始化callback
    /// </summary>
    private void InitCallback()
    {
        //避免 callback 被清除
        moxiController.onCalibrationStatusUpdate = OnCalibrationStatusUpdate;
        // Each controller callback points at a private handler here that decodes and then forwards
        // to the public callbacks; onConnected and onDisconnected instead pass straight through to
        // the subscriber.
        moxiController.onChangeDeviceSettingFinish = OnChangeDeviceSettingFinish;
        moxiController.onReceivedMotionData = OnReceivedMotionData;
        moxiController.onDeviceError = OnDeviceError;
        moxiController.onConnected = onConnected;
        moxiController.onDisconnected = onDisconnected;
        moxiController.onReceivedRawData = OnReceivedRawData;
        moxiController.onReceivedSensorData = OnReceivedSensorData;
        moxiController.onReceivedEnginnerData = OnReceivedEnginnerData;
        moxiController.onReceivedRawMotionData = OnReceivedRawMotionData;
    }
    /// <summary>
    /// 取得 registrationCode
    /// </summary>
    /// <returns></returns>
    public Dictionary<MoxiEnum.MoxiDeviceType, string> GetDeviceRegistrationCode()
    {
        // Keys by clothing type with Dictionary.Add, so two connected USB devices reporting the
        // same type throw; non-USB modes return an empty dictionary.
        var result = new Dictionary<MoxiEnum.MoxiDeviceType, string>();
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            foreach (var d in (moxiController as UsbMoxiController).GetAllConnectedDevice())
            {
                result.Add(d.clothingType, d.registrationCode);
            }
        }
        return result;
    }
    /// <summary>
    ///開始接收Sensor資料
    /// </summary>
    public void StartMotionCapture()
    {
        SendLog("StartMotionCapture");

        // Session state is reset before the controller starts streaming, so packets arriving right
        // after the start command land in fresh arrays and are counted for skipping.
        InitMotionData();
        HasWearableDevice = false;
        // Resetting firstHeading restarts the calibration heading pairing. Resetting skipCount drops the
        // first five packets again.
        firstHeading = 999;
        skipCount = 0;

        IsDeviceRunning = true;
        // Tells callers which record line format the streamed packets will produce.
        CurrentDataType = MoxiEnum.RecordFileDataType.MotionData;

        moxiController.StartMotionCapture();
        // Arrival flags are reset after the start command, using the link status at that moment.
        ResetReceiveFlag();
    }
    /// <summary>
    /// 停止接收Sensor資料
    /// </summary>
    public void StopMotionCapture()
    {
        SendLog("StopMotionCapture");

        IsDeviceRunning = false;
        moxiController.StopMotionCapture();
    }
    /// <summary>
    /// 開始取得 raw data
    /// </summary>
    public void StartRawData()
    {
        // Raw data does not reset skipCount or the motion arrays; its packets go to
        // OnReceivedRawData, which only builds record lines and raises no data callback.
        IsDeviceRunning = true;
        moxiController.StartRawData();

        CurrentDataType = MoxiEnum.RecordFileDataType.RawData;

        ResetReceiveFlag();
    }
    /// <summary>
    /// 停止取得 raw data
    /// </summary>
    public void StopRawData()
    {
        IsDeviceRunning = false;
        moxiController.StopRawData();
    }
    /// <summary>
    /// 開始接收Sensor Data
    /// </summary>
    public void StartSensorData()
    {
        IsDeviceRunning = true;
        // Sensor-data packets are handled by OnReceivedSensorData, which logs and records each
        // line but raises no data callback.
        moxiController.StartSensorData();

        CurrentDataType = MoxiEnum.RecordFileDataType.SensorData;

        ResetReceiveFlag();
    }
    /// <summary>
    /// 停止接收Sensor Data
    /// </summary>
    public void StopSensorData()
    {
        IsDeviceRunning = false;
        moxiController.StopSensorData();
    }
    /// <summary>
    /// 開始接收Raw Motion Data
    /// </summary>
    public void StartRawMotion()
    {
        SendLog("StartRawMotion", true);

        // Same reset sequence as StartMotionCapture; packets then go to OnReceivedRawMotionData,
        // which fills both quaternions and rawDatas.
        InitMotionData();
        HasWearableDevice = false;
        firstHeading = 999;
        skipCount = 0;

        IsDeviceRunning = true;
        CurrentDataType = MoxiEnum.RecordFileDataType.RawMotionData;

        moxiController.StartRawMotion();
        ResetReceiveFlag();
    }
    /// <summary>
    /// 停止接收Raw Motion Data
    /// </summary>
    public void StopRawMotion()
    {
        SendLog("StopRawMotion", true);
        IsDeviceRunning = false;
        // Raw motion is stopped with the same controller command as motion capture.
        moxiController.StopMotionCapture();
    }
    /// <summary>
    /// 開始取得Calibration資訊
    /// </summary>
    public void StartCalibration()
    {
        SendLog("StartCalibration");

        // Flags are cleared before the controller starts so step-2 updates write into a fresh,
        // all-false dictionary.
        InitCalibrationFlag();
        IsDeviceRunning = true;
        moxiController.StartCalibration();
    }
    /// <summary>
    /// 停止取得Calibration資訊
    /// </summary>
    public void StopCalibration()
    {
        SendLog("StopCalibration");
        // Calibration is ended through StopMotionCapture, which also clears IsDeviceRunning.
        StopMotionCapture();
    }
    /// <summary>
    /// 開始取得穿戴式內部的Sensor資料
    /// </summary>
    public void StartEngineerData()
    {
        IsDeviceRunning = true;
        // Engineer data resets the motion arrays but not skipCount, since its packets go to
        // OnReceivedEnginnerData, which does not skip.
        InitMotionData();
        moxiController.StartEnginnerData();

        ResetReceiveFlag();
    }
    /// <summary>
    /// 停止取得穿戴式內部的Sensor資料
    /// </summary>
    public void StopEngineerData()
    {
        IsDeviceRunning = false;
        // Uses the motion-capture stop command, like StopRawMotion.
        moxiController.StopMotionCapture();
    }

    /// <summary>
    /// 開始紀錄資料
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sw"></param>
    public void StartRecordData(MoxiEnum.MoxiDeviceType type, StreamWriter sw)
    {
        SendLog(string.Format("StartRecordData {0} : {1}", type, sw));
        // The dictionary is created lazily with all three types set to null; after StopRecordData
        // clears it, it stays non-null but empty, so a later call adds only the given type.
        if (deviceRecordFile == null)
        {
            deviceRecordFile = new Dictionary<MoxiEnum.MoxiDeviceType, StreamWriter>() {
                { MoxiEnum.MoxiDeviceType.Upper, null },
                {  MoxiEnum.MoxiDeviceType.Lower, null },
                {  MoxiEnum.MoxiDeviceType.Wearable, null }
            };
        }
        // Passing null stops recording for that type; any writer previously stored there is
        // replaced without being closed here.
        deviceRecordFile[type] = sw;
    }
    /// <summary>
    /// 停止紀錄資料
    /// </summary>
    public void StopRecordData()
    {
        if (deviceRecordFile == null)
        {
            return;
        }
        // Each writer is flushed and closed, then Clear removes every key, which makes IsRecording
        // false and makes RecordData's lookups throw inside its try, so nothing more is written.
        deviceRecordFile.Values.ToList().ForEach(sw =>
        {
            if (sw != null)
            {
                sw.Flush();
                sw.Close();
            }
            sw = null;
        });

        deviceRecordFile.Clear();
    }

    #region 變更設定
    /// <summary>
    /// 穿戴設備更新
    /// </summary>
    /// <param name="command"></param>
    /// <returns></returns>
    private bool ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand command)
    {
        // Sends the command with no per-device data only when some half is linked, and returns the
        // link status read again after the send.
        if (DeviceLinkStatus != MoxiEnum.DeviceLinkStatus.NoLink)
        {
            moxiController.ChangeDeviceSetting(command, null);
        }
        return DeviceLinkStatus != MoxiEnum.DeviceLinkStatus.NoLink;
    }
    /// <summary>
    /// 變更 Reverse Flag
    /// </summary>
    /// <param name="isReverse"></param>
    /// <returns></returns>
    public bool SetReverseFlag(bool isReverse)
    {
        // The flag is stored locally first, so GetSensorPosition and engineer-data handling switch
        // immediately even when no device is linked to receive the command.
        this.isReverse = isReverse;
        if (DeviceLinkStatus != MoxiEnum.DeviceLinkStatus.NoLink)
        {
            byte _lowerFlag;
            if (isReverse)
            {
                _lowerFlag = 1;
            }
            else
            {
                _lowerFlag = 0;
            }
            // Upper is always sent 0; only the lower half receives the reverse value 1 or 0.
            Dictionary<MoxiEnum.MoxiDeviceType, byte> commandsData = new Dictionary<MoxiEnum.MoxiDeviceType, byte>()
            {
                { MoxiEnum.MoxiDeviceType.Upper,0 },
                {  MoxiEnum.MoxiDeviceType.Lower, _lowerFlag }
            };
            moxiController.ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand.ReverseFlag, commandsData);
        }
        // Returns false when unlinked, even though the local flag has already changed.
        return DeviceLinkStatus != MoxiEnum.DeviceLinkStatus.NoLink;
    }
    /// <summary>
    /// 設定穿戴裝置初始姿勢
    /// </summary>
    /// <param name="pose"></param>
    public void SetDeviceInitialPose(MoxiEnum.InitialPose pose)
    {
        byte _Pose;
        // Maps the pose to its command byte: N_Pose 0, Sit 1, Lie_down 2, and any other value
        // falls back to 0; both halves receive the same byte.
        switch (pose)
        {
            case MoxiEnum.InitialPose.N_Pose:
                _Pose = 0;
                break;
            case MoxiEnum.InitialPose.Sit:
                _Pose = 1;
                break;
            case MoxiEnum.InitialPose.Lie_down:
                _Pose = 2;
                break;
            default:
                _Pose = 0;
                break;
        }
        Dictionary<MoxiEnum.MoxiDeviceType, byte> commandsData = new Dictionary<MoxiEnum.MoxiDeviceType, byte>()
        {
            { MoxiEnum.MoxiDeviceType.Upper,_Pose },
            {  MoxiEnum.MoxiDeviceType.Lower, _Pose }
        };
        // Sent without a link check, unlike SetReverseFlag.
        moxiController.ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand.SelectInitialPose, commandsData);
    }
    /// <summary>
    /// 設定穿戴裝置內部Sensor開關
    /// </summary>
    /// <param name="positions"></param>
    public void SetDeviceSensorDisable(List<MoxiEnum.MoxiPosition> positions)
    {
        // Both masks start at 47, bits 0 to 3 plus bit 5, the value the field comment above calls
        // all enabled, and each listed position toggles its bit with XOR. Example: [LeftArm,
        // RightCalf] gives upper 0b00101110 and lower 0b00100111. Listing a position twice toggles
        // it back; Chest and Hip have no case, so bit 5 never changes here.
        byte _upperData = 0b00101111;
        byte _lowerData = 0b00101111;
        positions.ForEach(p =>
        {
            switch (p)
            {
                case MoxiEnum.MoxiPosition.LeftArm:
                    _upperData ^= 0b00000001;
                    break;
                case MoxiEnum.MoxiPosition.LeftForearm:
                    _upperData ^= 0b00000010;
                    break;
                case MoxiEnum.MoxiPosition.RightArm:
                    _upperData ^= 0b00000100;
                    break;
                case MoxiEnum.MoxiPosition.RightForearm:
                    _upperData ^= 0b00001000;
                    break;
                case MoxiEnum.MoxiPosition.LeftThigh:
                    _lowerData ^= 0b00000001;
                    break;
                case MoxiEnum.MoxiPosition.LeftCalf:
                    _lowerData ^= 0b00000010;
                    break;
                case MoxiEnum.MoxiPosition.RightThigh:
                    _lowerData ^= 0b00000100;
                    break;
                case MoxiEnum.MoxiPosition.RightCalf:
                    _lowerData ^= 0b00001000;
                    break;
            }
        });

        Dictionary<MoxiEnum.MoxiDeviceType, byte> commandsData = new Dictionary<MoxiEnum.MoxiDeviceType, byte>()
        {
            { MoxiEnum.MoxiDeviceType.Upper, _upperData },
            {  MoxiEnum.MoxiDeviceType.Lower, _lowerData }
        };
        moxiController.ChangeDeviceSetting(MoxiEnum.DeviceSettingCommand.SelectSensorDisable, commandsData);
    }
    #endregion

    /// <summary>
    /// 斷開連線
    /// </summary>
    public void Disconnect()
    {
        //如果正在收資料
        if (IsDeviceRunning)
        {
            // While streaming, disconnecting is deferred: SafeDisconnect is subscribed and capture
            // is stopped; when the device acknowledges with NoErrorAndCommandCompleted,
            // OnDeviceError fires onCommandSuccess and SafeDisconnect re-enters this method.
            onCommandSuccess += SafeDisconnect;
            StopMotionCapture();
            return;
        }
        SendLog("Disconnect");
        // Not streaming, so the controller is disconnected directly; the controller object is
        // kept, so the status properties still read from it.
        moxiController.Disconnect();
    }
    /// <summary>
    /// 結束運作，並斷開連線
    /// </summary>
    void SafeDisconnect()
    {
        // Unsubscribes first so later command acknowledgements do not disconnect again, and clears
        // IsDeviceRunning so the re-entered Disconnect takes the direct path.
        onCommandSuccess -= SafeDisconnect;
        IsDeviceRunning = false;
        Disconnect();
    }
    /// <summary>
    /// Check Device Version
    /// </summary>
    /// <param name="newestVersion">Newest Version</param>
    /// <param name="callback">Callback(false == 新韌體情形)</param>
    /// <returns></returns>
    public void CheckDeviceVersion(string newestVersion, Action<bool> callback)
    {
        // In USB mode the callback runs synchronously, with true when any connected device's
        // firmware sorts strictly between DeviceVersionNotSupport and newestVersion; in Wi-Fi mode
        // it runs whenever the wireless controller answers.
        var check = false;
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            (moxiController as UsbMoxiController).GetAllConnectedDevice().ToList().ForEach(d =>
            {
                SendLog(string.Format("CheckDeviceVersion : {0} {1} {2}", d.clothingType, d.fwVersion, newestVersion), true);
                // Example: fwVersion B10 with newestVersion B12 sets check, since B10 sorts after
                // B06 and before B12; B05 never sets it, whatever the newest version is.
                if (string.Compare(d.fwVersion, DeviceVersionNotSupport) > 0 && string.Compare(d.fwVersion, newestVersion) < 0)
                {
                    check = true;
                }
            });
            SendLog(string.Format("CheckDeviceVersion Result: {0}", check), true);
            callback(check);
            return;
        }
        else
        {
            // Any non-USB controller is treated as wireless here, and the callback receives true
            // only for the Error_DeviceVersionIsOld status.
            var wirelessController = moxiController as WirelessMoxiController;

            wirelessController.CheckDeviceVersion(newestVersion, (status, data) =>
            {
                check = status == MoxiEnum.MoxiConnectionCode.Error_DeviceVersionIsOld;
                SendLog(string.Format("CheckDeviceVersion Result: {0}", check), true);
                callback(check);
            });
        }
    }
    /// <summary>
    /// USB 更新 
    /// </summary>
    /// <param name="updateFilePath">Firmware update file path</param>
    /// <param name="onDeviceUpdateComplete">Update finish callback</param>
    /// <param name="onDeviceUpdateError">Update error callback</param>
    /// <param name="onDeviceUpdate">StartUpdateDevice callback</param>
    /// <returns></returns>
    public bool StartUpdateDevice(string updateFilePath, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        // Firmware updates are only forwarded in USB mode; other modes return false without
        // calling any of the callbacks.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            return (moxiController as UsbMoxiController).StartUpdateDevice(updateFilePath, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return false;
    }
    /// <summary>
    /// USB 更新 
    /// </summary>
    /// <param name="updateFilePath">Firmware update file path</param>
    /// <param name="type">Device type U or L</param>
    /// <param name="onDeviceUpdateComplete">Update finish callback</param>
    /// <param name="onDeviceUpdateError">Update error callback</param>
    /// <param name="onDeviceUpdate">StartUpdateDevice callback</param>
    /// <returns></returns>
    public bool StartUpdateDevice(string updateFilePath, MoxiEnum.MoxiDeviceType type, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        // Same as the overload above but passes the chosen half to the controller.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            return (moxiController as UsbMoxiController).StartUpdateDevice(updateFilePath, type, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return false;
    }
    /// <summary>
    /// USB 修正 
    /// </summary>
    /// <param name="updateFilePath">Firmware update file path</param>
    /// <param name="onDeviceUpdateComplete">Update finish callback</param>
    /// <param name="onDeviceUpdateError">Update error callback</param>
    /// <param name="onDeviceUpdate">StartUpdateDevice callback</param>
    /// <returns></returns>
    public bool StartRepairDevice(string updateFilePath, Action<MoxiEnum.MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiEnum.MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiEnum.MoxiDeviceType, float> onDeviceUpdate)
    {
        // Repair follows the same USB-only rule and callback set as an update.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            return (moxiController as UsbMoxiController).StartRepairDevice(updateFilePath, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return false;
    }
    /// <summary>
    /// USB 恢復原廠設定
    /// </summary>
    /// <returns></returns>
    public bool FactoryReset()
    {
        // The return value only reports whether the command was issued in USB mode, not whether
        // the reset itself succeeded.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            (moxiController as UsbMoxiController).FactoryReset();
        }
        return moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb;
    }
    /// <summary>
    /// USB 恢復初始化
    /// </summary>
    /// <returns></returns>
    public bool Reinitialize()
    {
        // Like FactoryReset, true only means the USB command was issued.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            (moxiController as UsbMoxiController).Reinitialize();
        }
        return moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb;
    }
    #region Calibration
    /// <summary>
    /// 初始化flag
    /// </summary>
    private void InitCalibrationFlag()
    {
        // The dictionary is reused when it exists, so references handed out through
        // onCalibrationStatusChange stay valid, and every position is set false.
        if (calibrationStatus == null)
        {
            calibrationStatus = new Dictionary<MoxiEnum.MoxiPosition, bool>();
        }
        else
        {
            calibrationStatus.Clear();
        }
        foreach (MoxiEnum.MoxiPosition pos in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
        {
            calibrationStatus.Add(pos, false);
        }
    }
    /// <summary>
    /// 如果有上下半身，count = 2，如果只有單個的，count = 1
    /// </summary>
    /// <param name="type"></param>
    /// <param name="step"></param>
    /// <param name="data"></param>
    private void OnCalibrationStatusUpdate(MoxiEnum.MoxiDeviceType type, int step, byte[] data)
    {
        SendLog(type + " Step" + step + ", Sensor state : " + data[0] + " , " + Convert.ToString(data[0], 2), true);
        // Steps arrive from the controller: step 1 checks that all five sensors of a half respond,
        // step 2 reports which are calibrated, and step 3 carries a heading used to grade how well
        // the two halves agree. Steps 1 and 2 read the status byte data[0]; step 3 reads a float
        // from the first four bytes.
        switch (step)
        {
            case 1:
                try
                {
                    // The status byte is padded to 8 characters so that index 7 is bit 0. With
                    // this padding, bits[7] is bit 0x01, bits[6] is 0x02, bits[5] is 0x04, bits[4] is 0x08 and
                    // bits[2] is 0x20, which matches the masks used in GetSensorPosition.
                    var bits = Convert.ToString(data[0], 2).PadLeft(8, '0');
                    var chest = bits[2] == '1';
                    var right_for = bits[4] == '1';
                    var right_arm = bits[5] == '1';
                    var left_for = bits[6] == '1';
                    var left_arm = bits[7] == '1';

                    // All five bits must be set. Example: data[0] 0x2D gives 00101101, where
                    // bits[6] is 0, so the left forearm is missing; ~0x2D is 0xD2, and with
                    // isReverse false GetSensorPosition returns only LeftForearm for an upper
                    // device.
                    if (!(
                        left_arm &&
                        left_for &&
                        right_arm &&
                        right_for &&
                        chest))
                    {
                        SendLog(type + " Sensor fail");
                        // A failure in step 1 reports the positions whose bit is clear in data[0],
                        // the missing ones.
                        onMoxiError?.Invoke(type, MoxiEnum.MoxiErrorCode.SensorDisconnect, GetSensorPosition(type, (byte)~data[0]));
                    }
                }
                catch (Exception) { }
                break;
            case 2:
                try
                {
                    var bits = Convert.ToString(data[0], 2).PadLeft(8, '0');
                    var chest = bits[2] == '1';
                    var right_for = bits[4] == '1';
                    var right_arm = bits[5] == '1';
                    var left_for = bits[6] == '1';
                    var left_arm = bits[7] == '1';
                    // The lower half reuses the upper bit layout: the chest bit means Hip, arm
                    // bits mean thigh and forearm bits mean calf; any other type leaves the
                    // dictionary unchanged but still raises the callback.
                    switch (type)
                    {
                        case MoxiEnum.MoxiDeviceType.Upper:
                            calibrationStatus[MoxiEnum.MoxiPosition.Chest] = chest;
                            calibrationStatus[MoxiEnum.MoxiPosition.LeftArm] = left_arm;
                            calibrationStatus[MoxiEnum.MoxiPosition.LeftForearm] = left_for;
                            calibrationStatus[MoxiEnum.MoxiPosition.RightArm] = right_arm;
                            calibrationStatus[MoxiEnum.MoxiPosition.RightForearm] = right_for;
                            break;
                        case MoxiEnum.MoxiDeviceType.Lower:
                            calibrationStatus[MoxiEnum.MoxiPosition.Hip] = chest;
                            calibrationStatus[MoxiEnum.MoxiPosition.LeftThigh] = left_arm;
                            calibrationStatus[MoxiEnum.MoxiPosition.LeftCalf] = left_for;
                            calibrationStatus[MoxiEnum.MoxiPosition.RightThigh] = right_arm;
                            calibrationStatus[MoxiEnum.MoxiPosition.RightCalf] = right_for;
                            break;
                    }

                    // The shared dictionary is passed, so it holds both halves' latest step-2
                    // results at once.
                    onCalibrationStatusChange?.Invoke(calibrationStatus);
                }
                catch (Exception) { }
                break;
            case 3:
                {
                    // Heading comes from bytes 0 to 3; values below -180 get 360 added, so -200
                    // becomes 160.
                    var heading = BitConverter.ToSingle(data, 0);
                    if (heading < -180f)
                    {
                        heading += 360f;
                    }

                    // With only one half linked there is nothing to compare, so calibration
                    // completes and is graded Good at once.
                    if (DeviceCount == 1)
                    {
                        CalibrationComplete();
                        onInitializationFinish?.Invoke(MoxiEnum.InitializationResult.Good);
                        return;
                    }

                    // With two halves the first step-3 heading is only stored and yields 0, so no
                    // grade is raised; the second is compared against it and produces the grade.
                    var difference = CheckInitialization(heading);

                    if (difference != 0)
                    {
                        CalibrationComplete();
                        MoxiEnum.InitializationResult grade;
                        // Example: upper 170 and lower -170 differ by 340, which
                        // CheckInitialization folds to 20; 20 is not below 15 but is below 45, so
                        // the grade is Poor.
                        if (difference < InitializationThreshold)
                        {
                            grade = MoxiEnum.InitializationResult.Good;
                        }
                        else if (difference < InitializationThreshold * 3)
                        {
                            grade = MoxiEnum.InitializationResult.Poor;
                        }
                        else
                        {
                            grade = MoxiEnum.InitializationResult.Bad;
                        }
                        string message = "";
                        // The log always names the upper value first, taking firstHeading as the
                        // other half's value.
                        if (type == MoxiEnum.MoxiDeviceType.Upper)
                        {
                            message = string.Format("InitializationResult {0}, Upper : {1}, Lower : {2}", grade, heading, firstHeading);
                        }
                        else
                        {
                            message = string.Format("InitializationResult {0}, Upper : {1}, Lower : {2}", grade, firstHeading, heading);
                        }
                        SendLog(message, true);
                        onInitializationFinish?.Invoke(grade);
                    }
                }
                break;
        }
    }
    /// <summary>
    /// First step-3 heading of a pairing; reset to the sentinel only by StartMotionCapture and
    /// StartRawMotion, not by StartCalibration.
    /// </summary>
    private float firstHeading = 999;
    private float CheckInitialization(float heading)
    {
        // 999 is a sentinel meaning no heading has been stored yet. The start methods reset firstHeading to
        // it.
        if (firstHeading == 999)
        {
            firstHeading = heading;
            return 0;
        }
        // Shortest angular distance: a raw difference above 180 is replaced by 360 minus it, so 10
        // and 350 give 20 rather than 340.
        var difference = Math.Abs(firstHeading - heading);
        if (difference > 180)
        {
            return 360 - difference;
        }
        return difference;
    }

    /// <summary>
    /// Calibration 完成
    /// </summary>
    private void CalibrationComplete()
    {
        // Only the USB controller is told that calibration finished; in Wi-Fi mode nothing is
        // sent.
        if (moxiController.mode == MoxiEnum.DeviceConnectionMode.Usb)
        {
            (moxiController as UsbMoxiController).CalibrationComplete();
        }
    }
    #endregion
    #region Background_Thread
    /// <summary>
    /// Change Device Setting 完成會收到 
    /// </summary>
    /// <param name="setting"></param>
    private void OnChangeDeviceSettingFinish(DeviceSetting setting)
    {
        // Passes the controller's result straight through to the public callback.
        onChangeDeviceSettingFinish?.Invoke(setting);
    }
    /// <summary>
    /// Shared by both wearable handlers: the timestamp of the line being built and its text, which
    /// is written once a packet with a different timestamp arrives; -1 makes the first packet start
    /// a new line.
    /// </summary>
    private long wearableTimestamp = -1;
    private string wearableTempDataText = "";
    /// <summary>
    /// Motion data 類型
    /// </summary>
    /// <param name="type"></param>
    /// <param name="dataBuffer"></param>
    private void OnReceivedMotionData(MoxiEnum.MoxiDeviceType type, byte[] dataBuffer)
    {
        // The first five packets after a start are discarded whatever their type, before any flag
        // or array is touched.
        if (skipCount < MAX_SKIP_COUNT)
        {
            skipCount++;
            return;
        }
        switch (type)
        {
            case MoxiEnum.MoxiDeviceType.Upper:
                isReceiveDataU = true;
                OnReceivedMoxiData(type, dataBuffer);
                break;
            case MoxiEnum.MoxiDeviceType.Lower:
                isReceiveDataL = true;
                OnReceivedMoxiData(type, dataBuffer);
                break;
            case MoxiEnum.MoxiDeviceType.Wearable:
                // Any wearable packet after the skip marks HasWearableDevice; only
                // StartMotionCapture and StartRawMotion reset it.
                HasWearableDevice = true;
                OnReceivedWearableData(dataBuffer);
                break;
        }
        // A frame is published when both flags are true. A new dictionary is built from the shared
        // one, so later GetMotionData calls, which reassign entries of the shared one, do not
        // change what the subscriber received. Wearable packets never set these flags.
        if (isReceiveDataU && isReceiveDataL)
        {
            ResetReceiveFlag();
            onReceiveMotionData?.Invoke(new Dictionary<MoxiEnum.MoxiPosition, MxMotionData>(GetMotionData()));
        }
        // Raised on every decoded packet while either half's latest flag is 1, so one jump
        // produces repeated calls rather than one.
        if (isJumpingL || isJumpingU)
        {
            onReceiveJump?.Invoke();
        }
    }
    /// <summary>
    /// 取得MotionData 場合
    /// </summary>
    /// <param name="dataBuffer"></param>
    private void OnReceivedMoxiData(MoxiEnum.MoxiDeviceType type, byte[] dataBuffer)
    {
        Byte first = dataBuffer.First();
        var last = dataBuffer.Last();
        string text = "";
        try
        {
            // Header layout: byte 1 packet type, bytes 2 to 5 an Int32 timestamp, byte 6 jumping
            // flag, byte 7 remap flag, byte 8 active sensor count; five 17-byte blocks follow from
            // byte 9.
            var packetType = dataBuffer[1];

            var timestamp = BitConverter.ToInt32(dataBuffer, 2);
            text += timestamp + ",";

            var jumpingFlag = dataBuffer[6];             // Jumping flag
            var remapFlag = dataBuffer[7];             // Remap flag
            var sensorNumber = dataBuffer[8];           // Number of Active Sensor

            text += jumpingFlag + ",";
            if (type == MoxiEnum.MoxiDeviceType.Upper)
            {
                // Only a flag of exactly 1 counts as jumping.
                isJumpingU = jumpingFlag == 1;
            }
            else
            {
                isJumpingL = jumpingFlag == 1;
            }
            // Block i starts at 9 + 17i: a position byte, then w, x, y, z as 4-byte floats.
            // Example: block 2 has its position at byte 43 and w at 44 to 47; the last block ends
            // at byte 93, so a full packet is 94 bytes.
            for (int i = 0; i < 5; i++)
            {
                var position = dataBuffer[9 + i * 17];
                // With exactly one active sensor the position code is rewritten to another numeric
                // code before use, for example an upper LeftForearm code becomes 4; the new value
                // then drives both the record text and the slot chosen below.
                if (sensorNumber == 1)
                {
                    switch (type)
                    {
                        case MoxiEnum.MoxiDeviceType.Upper:
                            switch ((MoxiEnum.UpperPosition)position)
                            {
                                case MoxiEnum.UpperPosition.LeftForearm:
                                    position = 4;
                                    break;
                                case MoxiEnum.UpperPosition.LeftArm:
                                    position = 5;
                                    break;
                                case MoxiEnum.UpperPosition.RightForearm:
                                    position = 2;
                                    break;
                                case MoxiEnum.UpperPosition.RightArm:
                                    position = 3;
                                    break;
                            }
                            break;
                        case MoxiEnum.MoxiDeviceType.Lower:
                            switch ((MoxiEnum.LowerPosition)position)
                            {
                                case MoxiEnum.LowerPosition.LeftCalf:
                                    position = 4;
                                    break;
                                case MoxiEnum.LowerPosition.LeftThigh:
                                    position = 5;
                                    break;
                                case MoxiEnum.LowerPosition.RightCalf:
                                    position = 2;
                                    break;
                                case MoxiEnum.LowerPosition.RightThigh:
                                    position = 3;
                                    break;
                            }
                            break;
                    }
                }
                text += position + ",";

                // Each float is rounded by formatting to seven decimals and parsing back; both
                // steps use the current culture, so they agree with each other, while the record
                // text below uses the invariant culture.
                var w = float.Parse(BitConverter.ToSingle(dataBuffer, 10 + i * 17).ToString("0.0000000"));
                var x = float.Parse(BitConverter.ToSingle(dataBuffer, 14 + i * 17).ToString("0.0000000"));
                var y = float.Parse(BitConverter.ToSingle(dataBuffer, 18 + i * 17).ToString("0.0000000"));
                var z = float.Parse(BitConverter.ToSingle(dataBuffer, 22 + i * 17).ToString("0.0000000"));
                text += FormattableString.Invariant($"{w},{x},{y},{z},");
                // Upper and lower position codes map onto the combined MoxiPosition slots; a code
                // with no case leaves the array unchanged.
                switch (type)
                {
                    case MoxiEnum.MoxiDeviceType.Upper:
                        switch ((MoxiEnum.UpperPosition)position)
                        {
                            case MoxiEnum.UpperPosition.Chest:
                                quaternions[(int)MoxiEnum.MoxiPosition.Chest] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.UpperPosition.LeftArm:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftArm] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.UpperPosition.LeftForearm:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftForearm] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.UpperPosition.RightArm:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightArm] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.UpperPosition.RightForearm:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightForearm] = new MxMotionData(w, x, y, z);
                                break;
                        }
                        break;
                    case MoxiEnum.MoxiDeviceType.Lower:
                        switch ((MoxiEnum.LowerPosition)position)
                        {
                            case MoxiEnum.LowerPosition.Hip:
                                quaternions[(int)MoxiEnum.MoxiPosition.Hip] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.LowerPosition.LeftCalf:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftCalf] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.LowerPosition.LeftThigh:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftThigh] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.LowerPosition.RightCalf:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightCalf] = new MxMotionData(w, x, y, z);
                                break;
                            case MoxiEnum.LowerPosition.RightThigh:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightThigh] = new MxMotionData(w, x, y, z);
                                break;
                        }
                        break;
                }
            }
            // Drops the final comma; if decoding throws first, the catch logs the exception and
            // the partial text is recorded with its trailing comma.
            text = text.Substring(0, text.Length - 1);
        }
        catch (Exception ex)
        {
            SendLog(ex.ToString(), true);
        }
        // Record line: timestamp, jumping flag, then position,w,x,y,z for each of the five blocks.
        RecordData(type, text);
    }
    /// <summary>
    /// 取得 worlable 資料
    /// </summary>
    /// <param name="dataBuffer"></param>
    private void OnReceivedWearableData(byte[] dataBuffer)
    {
        // Wearable packets carry one sensor each: an Int64 timestamp at 0, the sensor index at
        // byte 8 used directly as the quaternions slot, then w, x, y, z at 9, 13, 17 and 21. There
        // is no try here, so a short buffer or an index past the array throws to the caller.
        var timestamp = BitConverter.ToInt64(dataBuffer, 0);
        Byte sensor = dataBuffer[8];
        var w = float.Parse(BitConverter.ToSingle(dataBuffer, 9).ToString("0.0000000"));
        var x = float.Parse(BitConverter.ToSingle(dataBuffer, 13).ToString("0.0000000"));
        var y = float.Parse(BitConverter.ToSingle(dataBuffer, 17).ToString("0.0000000"));
        var z = float.Parse(BitConverter.ToSingle(dataBuffer, 21).ToString("0.0000000"));
        quaternions[sensor] = new MxMotionData(w, x, y, z);
        // Packets sharing a timestamp are gathered into one line; when the timestamp changes, the
        // trailing comma is stripped and the finished line is recorded before a new one starts. On
        // the first packet the text is empty, so an empty line goes to RecordData, and the last
        // group is only written once a later timestamp arrives.
        if (wearableTimestamp != timestamp)
        {
            if (wearableTempDataText != "")
            {
                wearableTempDataText = wearableTempDataText.Remove(wearableTempDataText.LastIndexOf(','));
            }
            RecordData(MoxiEnum.MoxiDeviceType.Wearable, wearableTempDataText);
            wearableTimestamp = timestamp;
            wearableTempDataText = $"{timestamp},";
        }
        // Appends sensor,w,x,y,z with seven decimals in the invariant culture.
        wearableTempDataText += FormattableString.Invariant($"{sensor},{w:0.0000000},{x:0.0000000},{y:0.0000000},{z:0.0000000},");
    }

    /// <summary>
    /// 收到Device 錯誤訊息
    /// </summary>
    /// <param name="type">上半身或下半身</param>
    /// <param name="errorType">錯誤類型</param>
    /// <param name="data">特定錯誤的資料</param>
    private void OnDeviceError(MoxiEnum.MoxiDeviceType type, MoxiEnum.MoxiErrorCode errorType, byte data)
    {
        // I2CError is dropped before logging, so it never reaches any callback.
        if (errorType == MoxiEnum.MoxiErrorCode.I2CError)
        {
            return;
        }
        SendLog($"OnDeviceError, Clothing Type : {type}, Error Type : {errorType}, Error Data : {data}", true);
        switch (errorType)
        {
            // Command acknowledgements drive onCommandSuccess, which Disconnect uses to finish a
            // deferred disconnect.
            case MoxiEnum.MoxiErrorCode.NoErrorAndCommandCompleted:
                onCommandSuccess?.Invoke();
                break;
            case MoxiEnum.MoxiErrorCode.CommandFail:
            case MoxiEnum.MoxiErrorCode.FlashWriteFail:
                // Failures stop the running state and report no position list.
                IsDeviceRunning = false;
                onMoxiError?.Invoke(type, errorType, null);
                break;
            case MoxiEnum.MoxiErrorCode.HubNoDefaultCalibrationValue:
                //USB 清除記錄檔用
                if (data == 0)
                {
                    // A zero data byte is replaced with 32, bit 0x20, so GetSensorPosition reports
                    // only Chest for upper or Hip for lower.
                    onMoxiError?.Invoke(type, errorType, GetSensorPosition(type, 32));
                }
                else
                {
                    onMoxiError?.Invoke(type, errorType, GetSensorPosition(type, data));
                }
                break;
            case MoxiEnum.MoxiErrorCode.SensorDisconnect:
                // Sensor loss also stops the running state; the data byte names the lost sensors,
                // decoded by GetSensorPosition with the reverse flag applied.
                IsDeviceRunning = false;
                onMoxiError?.Invoke(type, errorType, GetSensorPosition(type, data));
                break;
        }
    }
    /// <summary>
    /// 取得 raw data
    /// </summary>
    /// <param name="type">裝置類型</param>
    /// <param name="data">資料</param>
    private void OnReceivedRawData(MoxiEnum.MoxiDeviceType type, byte[] data)
    {
        Byte first = data.First();
        var last = data.Last();
        string text = "";
        // The header is read outside the try, so a buffer too short for the timestamp throws to
        // the caller.
        var packetType = data[1];

        var timestamp = BitConverter.ToInt32(data, 2);
        text += timestamp + ",";

        // Each of the five raw blocks is 19 bytes from byte 6: a position byte then nine Int16
        // values. Example: block 1 has its position at 25 and values at 26 to 43; the last block
        // ends at byte 100, so a full packet is 101 bytes.
        var snsrData_s = 19;
        try
        {
            for (int i = 0; i < 5; i++)
            {
                var position = data[6 + snsrData_s * i];
                text += position + ",";
                short x1 = 0, x2 = 0, x3 = 0, y1 = 0, y2 = 0, y3 = 0, z1 = 0, z2 = 0, z3 = 0;
                x1 = BitConverter.ToInt16(data, 7 + snsrData_s * i);
                x2 = BitConverter.ToInt16(data, 9 + snsrData_s * i);
                x3 = BitConverter.ToInt16(data, 11 + snsrData_s * i);
                y1 = BitConverter.ToInt16(data, 13 + snsrData_s * i);
                y2 = BitConverter.ToInt16(data, 15 + snsrData_s * i);
                y3 = BitConverter.ToInt16(data, 17 + snsrData_s * i);
                z1 = BitConverter.ToInt16(data, 19 + snsrData_s * i);
                z2 = BitConverter.ToInt16(data, 21 + snsrData_s * i);
                z3 = BitConverter.ToInt16(data, 23 + snsrData_s * i);
                // Line format: timestamp, then position and x1 through z3 for each block.
                text += $"{x1},{x2},{x3},{y1},{y2},{y3},{z1},{z2},{z3},";
            }
        }
        catch (Exception)
        {
            // On a decoding failure only the text so far is logged; it is still trimmed and
            // recorded below.
            SendLog(text, true);
        }

        // Removes the trailing comma; the text always holds at least the timestamp and its comma,
        // so it is never empty here.
        text = text.Substring(0, text.Length - 1);

        RecordData(type, text);
    }
    /// <summary>
    /// 取得 sensor data
    /// </summary>
    /// <param name="type">裝置類型</param>
    /// <param name="sensor_data_buffer"></param>
    private void OnReceivedSensorData(MoxiEnum.MoxiDeviceType type, byte[] sensor_data_buffer)
    {
        Byte first = sensor_data_buffer.First();
        var last = sensor_data_buffer.Last();
        string text = "";
        var packetType = sensor_data_buffer[1];

        var timestamp = BitConverter.ToInt32(sensor_data_buffer, 2);
        text += timestamp + ",";

        // Sensor blocks are 37 bytes from byte 6: a position byte then nine 4-byte floats. The
        // last block's final float spans bytes 187 to 190, so a full packet is 191 bytes.
        var snsrData_s = 37;
        try
        {
            for (int i = 0; i < 5; i++)
            {
                Byte position = sensor_data_buffer[6 + snsrData_s * i];
                text += position + ",";
                float x1 = 0, x2 = 0, x3 = 0, y1 = 0, y2 = 0, y3 = 0, z1 = 0, z2 = 0, z3 = 0;
                x1 = BitConverter.ToSingle(sensor_data_buffer, 7 + snsrData_s * i);
                x2 = BitConverter.ToSingle(sensor_data_buffer, 11 + snsrData_s * i);
                x3 = BitConverter.ToSingle(sensor_data_buffer, 15 + snsrData_s * i);
                y1 = BitConverter.ToSingle(sensor_data_buffer, 19 + snsrData_s * i);
                y2 = BitConverter.ToSingle(sensor_data_buffer, 23 + snsrData_s * i);
                y3 = BitConverter.ToSingle(sensor_data_buffer, 27 + snsrData_s * i);
                z1 = BitConverter.ToSingle(sensor_data_buffer, 31 + snsrData_s * i);
                z2 = BitConverter.ToSingle(sensor_data_buffer, 35 + snsrData_s * i);
                z3 = BitConverter.ToSingle(sensor_data_buffer, 39 + snsrData_s * i);
                // NaN values are written as 0 so every field in the record line stays numeric.
                if (float.IsNaN(x1))
                {
                    x1 = 0;
                }
                if (float.IsNaN(x2))
                {
                    x2 = 0;
                }
                if (float.IsNaN(x3))
                {
                    x3 = 0;
                }
                if (float.IsNaN(y1))
                {
                    y1 = 0;
                }
                if (float.IsNaN(y2))
                {
                    y2 = 0;
                }
                if (float.IsNaN(y3))
                {
                    y3 = 0;
                }
                if (float.IsNaN(z1))
                {
                    z1 = 0;
                }
                if (float.IsNaN(z2))
                {
                    z2 = 0;
                }
                if (float.IsNaN(z3))
                {
                    z3 = 0;
                }
                // Unlike the motion handlers, these floats are formatted with the current culture.
                text += $"{x1},{x2},{x3},{y1},{y2},{y3},{z1},{z2},{z3},";
            }
        }
        catch (Exception) { }
        // Any exception in the loop is swallowed; the partial text is trimmed, logged and recorded
        // like a complete one.
        text = text.Substring(0, text.Length - 1);
        SendLog(text, true);
        RecordData(type, text);
    }
    /// <summary>
    /// 開始取得穿戴式內部的Sensor資料
    /// </summary>
    /// <param name="type"></param>
    /// <param name="sensor_data_buffer"></param>
    private void OnReceivedEnginnerData(MoxiEnum.MoxiDeviceType type, byte[] sensor_data_buffer)
    {
        // Engineer packets are UTF-8 text: entries separated by spaces, each a comma list of at
        // least 38 fields. Only the first five entries are stored; later ones are split and
        // ignored.
        string[] entries = Encoding.UTF8.GetString(sensor_data_buffer).Split(' ');
        for (int i = 0; i < entries.Length; i++)
        {
            string[] fields = entries[i].Split(Convert.ToChar(","));
            if (i < 5)
            {
                // With reverse on, lower entries are reordered by reassigning the loop counter.
                // Trace: entry 1 is stored at i 3, the loop then moves to entry 4, stored at i 2,
                // then entry 3 at i 1, then entry 2 at i 4, and i reaches 5; so entries 1 and 3
                // and entries 2 and 4 swap places.
                if (isReverse && type == MoxiEnum.MoxiDeviceType.Lower)
                {
                    switch (i)
                    {
                        case 1:
                            i = 3;
                            break;
                        case 2:
                            i = 4;
                            break;
                        case 3:
                            i = 1;
                            break;
                        case 4:
                            i = 2;
                            break;
                    }
                }
                int index;
                // Upper entries fill engineerDatas 1 to 5 and lower entries 6 to 10, so slot 0 of
                // the 11 is never written here; the same index is used for quaternions.
                if (type == MoxiEnum.MoxiDeviceType.Upper)
                {
                    index = i + 1;
                }
                else
                {
                    index = i + 1 + 5;
                }
                int j = 0;
                // Fields 0 to 8 are parsed as ints and 9 to 17 as floats through j, the rest by
                // fixed index; parsing uses the current culture, and a malformed or missing field
                // throws out of this handler, since there is no try.
                engineerDatas[index] = new EngineerData()
                {
                    accX = int.Parse(fields[j++]),
                    accY = int.Parse(fields[j++]),
                    accZ = int.Parse(fields[j++]),
                    gyroX = int.Parse(fields[j++]),
                    gyroY = int.Parse(fields[j++]),
                    gyroZ = int.Parse(fields[j++]),
                    magX = int.Parse(fields[j++]),
                    magY = int.Parse(fields[j++]),
                    magZ = int.Parse(fields[j++]),
                    accCalX = float.Parse(fields[j++]),
                    accCalY = float.Parse(fields[j++]),
                    accCalZ = float.Parse(fields[j++]),
                    gyroCalX = float.Parse(fields[j++]),
                    gyroCalY = float.Parse(fields[j++]),
                    gyroCalZ = float.Parse(fields[j++]),
                    magCalX = float.Parse(fields[j++]),
                    magCalY = float.Parse(fields[j++]),
                    magCalZ = float.Parse(fields[j++]),
                    quaternion = new MxMotionData(float.Parse(fields[18]), float.Parse(fields[19]), float.Parse(fields[20]), float.Parse(fields[21])),
                    sensor_status = int.Parse(fields[22]),
                    magBiasX = float.Parse(fields[23]),
                    magBiasY = float.Parse(fields[24]),
                    magBiasZ = float.Parse(fields[25]),
                    sumOfAvg1 = float.Parse(fields[26]),
                    sumOfAvg2 = float.Parse(fields[27]),
                    sumOfAvg3 = float.Parse(fields[28]),
                    sumOfAvg4 = float.Parse(fields[29]),
                    var1 = float.Parse(fields[30]),
                    var2 = float.Parse(fields[31]),
                    var3 = float.Parse(fields[32]),
                    var4 = float.Parse(fields[33]),
                    gyroBiasX = float.Parse(fields[34]),
                    gyroBiasY = float.Parse(fields[35]),
                    gyroBiasZ = float.Parse(fields[36]),
                    mag_norm = float.Parse(fields[37])
                };
                // SetDirection receives the possibly reassigned i rather than the entry's original
                // position.
                engineerDatas[index].SetDirection(i);
                // The parsed quaternion is also written into the shared motion array.
                quaternions[index] = engineerDatas[index].quaternion;
            }
        }
    }
    /// <summary>
    /// 記錄資料
    /// </summary>
    /// <param name="type"></param>
    /// <param name="text"></param>
    private void RecordData(MoxiEnum.MoxiDeviceType type, string text)
    {
        try
        {
            // Every exception is swallowed: with no dictionary yet, a type missing after
            // StopRecordData, or a writer that can no longer write, the line is simply dropped.
            // When a writer exists, the line is logged before it is written.
            if (deviceRecordFile[type] != null)
            {
                SendLog(string.Format("Record {0} : {1}", type, text));
                deviceRecordFile[type].WriteLine(text);
            }
        }
        catch (Exception) { }
    }
    /// <summary>
    /// Raw Motion data 類型
    /// </summary>
    /// <param name="type"></param>
    /// <param name="dataBuffer"></param>
    private void OnReceivedRawMotionData(MoxiEnum.MoxiDeviceType type, byte[] dataBuffer)
    {
        // Shares skipCount with OnReceivedMotionData, so the five dropped packets are counted once
        // per session across both handlers.
        if (skipCount < MAX_SKIP_COUNT)
        {
            skipCount++;
            return;
        }
        switch (type)
        {
            case MoxiEnum.MoxiDeviceType.Upper:
                isReceiveDataU = true;
                OnReceivedMoxiRawMotionData(type, dataBuffer);
                break;
            case MoxiEnum.MoxiDeviceType.Lower:
                isReceiveDataL = true;
                OnReceivedMoxiRawMotionData(type, dataBuffer);
                break;
            case MoxiEnum.MoxiDeviceType.Wearable:
                HasWearableDevice = true;
                OnReceivedWearableRawMotionData(dataBuffer);
                break;
        }
        // Unlike the motion handler, the shared dictionaries themselves are passed rather than new
        // ones, and no jump callback is raised.
        if (isReceiveDataU && isReceiveDataL)
        {
            ResetReceiveFlag();
            onReceiveMotionData?.Invoke(GetMotionData());
            onReceiveRawData?.Invoke(GetRawData());
        }
    }
    /// <summary>
    /// 取得 MotionData 和 rawData
    /// </summary>
    /// <param name="dataBuffer"></param>
    private void OnReceivedMoxiRawMotionData(MoxiEnum.MoxiDeviceType type, byte[] dataBuffer)
    {
        Byte first = dataBuffer.First();
        var last = dataBuffer.Last();
        string text = "";
        try
        {
            // Same header as motion packets; the five blocks that follow are 35 bytes each from
            // byte 9.
            var packetType = dataBuffer[1];

            var timestamp = BitConverter.ToInt32(dataBuffer, 2);
            text += timestamp + ",";

            var jumpingFlag = dataBuffer[6];             // Jumping flag
            var remapFlag = dataBuffer[7];             // Remap flag
            var sensorNumber = dataBuffer[8];           // Number of Active Sensor

            text += jumpingFlag + ",";
            if (type == MoxiEnum.MoxiDeviceType.Upper)
            {
                isJumpingU = jumpingFlag == 1;
            }
            else
            {
                isJumpingL = jumpingFlag == 1;
            }

            // Block i: position at 9 + 35i, nine Int16 values a1 to m3 at offsets 1 to 18, then w,
            // x, y, z floats at 19 to 34. Example: block 4 starts at 149 and its z ends at byte
            // 183, so a full packet is 184 bytes.
            for (int i = 0; i < 5; i++)
            {
                var position = dataBuffer[9 + i * 35];
                if (sensorNumber == 1)
                {
                    switch (type)
                    {
                        case MoxiEnum.MoxiDeviceType.Upper:
                            switch ((MoxiEnum.UpperPosition)position)
                            {
                                case MoxiEnum.UpperPosition.LeftForearm:
                                    position = 4;
                                    break;
                                case MoxiEnum.UpperPosition.LeftArm:
                                    position = 5;
                                    break;
                                case MoxiEnum.UpperPosition.RightForearm:
                                    position = 2;
                                    break;
                                case MoxiEnum.UpperPosition.RightArm:
                                    position = 3;
                                    break;
                            }
                            break;
                        case MoxiEnum.MoxiDeviceType.Lower:
                            switch ((MoxiEnum.LowerPosition)position)
                            {
                                case MoxiEnum.LowerPosition.LeftCalf:
                                    position = 4;
                                    break;
                                case MoxiEnum.LowerPosition.LeftThigh:
                                    position = 5;
                                    break;
                                case MoxiEnum.LowerPosition.RightCalf:
                                    position = 2;
                                    break;
                                case MoxiEnum.LowerPosition.RightThigh:
                                    position = 3;
                                    break;
                            }
                            break;
                    }
                }
                text += position + ",";

                var a1 = BitConverter.ToInt16(dataBuffer, 10 + i * 35);
                var a2 = BitConverter.ToInt16(dataBuffer, 12 + i * 35);
                var a3 = BitConverter.ToInt16(dataBuffer, 14 + i * 35);
                var g1 = BitConverter.ToInt16(dataBuffer, 16 + i * 35);
                var g2 = BitConverter.ToInt16(dataBuffer, 18 + i * 35);
                var g3 = BitConverter.ToInt16(dataBuffer, 20 + i * 35);
                var m1 = BitConverter.ToInt16(dataBuffer, 22 + i * 35);
                var m2 = BitConverter.ToInt16(dataBuffer, 24 + i * 35);
                var m3 = BitConverter.ToInt16(dataBuffer, 26 + i * 35);

                text += $"{a1},{a2},{a3},";
                text += $"{g1},{g2},{g3},";
                text += $"{m1},{m2},{m3},";

                var w = float.Parse(BitConverter.ToSingle(dataBuffer, 28 + i * 35).ToString("0.0000000"));
                var x = float.Parse(BitConverter.ToSingle(dataBuffer, 32 + i * 35).ToString("0.0000000"));
                var y = float.Parse(BitConverter.ToSingle(dataBuffer, 36 + i * 35).ToString("0.0000000"));
                var z = float.Parse(BitConverter.ToSingle(dataBuffer, 40 + i * 35).ToString("0.0000000"));
                text += FormattableString.Invariant($"{w},{x},{y},{z},");
                // Each matched case writes both arrays for the same slot, so a frame's quaternion
                // and raw values come from the same packet.
                switch (type)
                {
                    case MoxiEnum.MoxiDeviceType.Upper:
                        switch ((MoxiEnum.UpperPosition)position)
                        {
                            case MoxiEnum.UpperPosition.Chest:
                                quaternions[(int)MoxiEnum.MoxiPosition.Chest] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.Chest] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.UpperPosition.LeftArm:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftArm] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.LeftArm] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.UpperPosition.LeftForearm:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftForearm] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.LeftForearm] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.UpperPosition.RightArm:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightArm] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.RightArm] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.UpperPosition.RightForearm:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightForearm] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.RightForearm] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                        }
                        break;
                    case MoxiEnum.MoxiDeviceType.Lower:
                        switch ((MoxiEnum.LowerPosition)position)
                        {
                            case MoxiEnum.LowerPosition.Hip:
                                quaternions[(int)MoxiEnum.MoxiPosition.Hip] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.Hip] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.LowerPosition.LeftCalf:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftCalf] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.LeftCalf] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.LowerPosition.LeftThigh:
                                quaternions[(int)MoxiEnum.MoxiPosition.LeftThigh] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.LeftThigh] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.LowerPosition.RightCalf:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightCalf] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.RightCalf] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                            case MoxiEnum.LowerPosition.RightThigh:
                                quaternions[(int)MoxiEnum.MoxiPosition.RightThigh] = new MxMotionData(w, x, y, z);
                                rawDatas[(int)MoxiEnum.MoxiPosition.RightThigh] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
                                break;
                        }
                        break;
                }
            }
            // Drops the final comma; on failure the partial text and the exception are logged and
            // the untrimmed text is still recorded.
            text = text.Substring(0, text.Length - 1);
        }
        catch (Exception ex)
        {
            SendLog(text, true);
            SendLog(ex.ToString(), true);
        }
        // Record line: timestamp, jumping flag, then for each block its position, the nine
        // integers and w,x,y,z.
        RecordData(type, text);
    }
    /// <summary>
    /// 取得 RawMotion資料
    /// </summary>
    /// <param name="dataBuffer"></param>
    private void OnReceivedWearableRawMotionData(byte[] dataBuffer)
    {
        // Wearable raw-motion layout: Int64 timestamp at 0, sensor index at 8, nine Int16 values
        // at 9 to 26, then w, x, y, z floats at 27 to 42; the sensor byte indexes both arrays
        // directly.
        var timestamp = BitConverter.ToInt64(dataBuffer, 0);
        Byte sensor = dataBuffer[8];

        var a1 = BitConverter.ToInt16(dataBuffer, 9);
        var a2 = BitConverter.ToInt16(dataBuffer, 11);
        var a3 = BitConverter.ToInt16(dataBuffer, 13);
        var g1 = BitConverter.ToInt16(dataBuffer, 15);
        var g2 = BitConverter.ToInt16(dataBuffer, 17);
        var g3 = BitConverter.ToInt16(dataBuffer, 19);
        var m1 = BitConverter.ToInt16(dataBuffer, 21);
        var m2 = BitConverter.ToInt16(dataBuffer, 23);
        var m3 = BitConverter.ToInt16(dataBuffer, 25);
        rawDatas[sensor] = new MxRawData(a1, a2, a3, g1, g2, g3, m1, m2, m3);
        var w = float.Parse(BitConverter.ToSingle(dataBuffer, 27).ToString("0.0000000"));
        var x = float.Parse(BitConverter.ToSingle(dataBuffer, 31).ToString("0.0000000"));
        var y = float.Parse(BitConverter.ToSingle(dataBuffer, 35).ToString("0.0000000"));
        var z = float.Parse(BitConverter.ToSingle(dataBuffer, 39).ToString("0.0000000"));
        quaternions[sensor] = new MxMotionData(w, x, y, z);
        // Shares the line buffer with OnReceivedWearableData; the record keeps only the sensor and
        // its quaternion, not the nine integers.
        if (wearableTimestamp != timestamp)
        {
            if (wearableTempDataText != "")
            {
                wearableTempDataText = wearableTempDataText.Remove(wearableTempDataText.LastIndexOf(','));
            }
            RecordData(MoxiEnum.MoxiDeviceType.Wearable, wearableTempDataText);
            wearableTimestamp = timestamp;
            wearableTempDataText = $"{timestamp},";
        }
        wearableTempDataText += FormattableString.Invariant($"{sensor},{w:0.0000000},{x:0.0000000},{y:0.0000000},{z:0.0000000},");
    }
    /// <summary>
    /// 取得異常感應器，
    /// data 0000 1101 >>> return (left_arm, right_arm, right_fore_arm)
    /// data & 0x01 -> left_arm
    /// data & 0x02 -> left_forarms
    /// data & 0x04 -> right_arm
    /// data & 0x08 -> right_fore_arm
    /// </summary>
    /// <param name="type"></param>
    /// <param name="data"></param>
    internal MoxiEnum.MoxiPosition[] GetSensorPosition(MoxiEnum.MoxiDeviceType type, byte data)
    {
        // Converts a bit mask into positions: bits 0 to 3 are the four limbs and bit 0x20 is the
        // chest or hip; any other bit is ignored.
        List<MoxiEnum.MoxiPosition> result = new List<MoxiEnum.MoxiPosition>();

        bool left_arm;
        bool left_forearm;
        bool right_arm;
        bool right_forearm;
        // With reverse on, left and right swap, so bit 0x01 becomes the right arm and 0x04 the
        // left. Example: 0x0D with reverse off gives LeftArm, RightArm, RightForearm for an upper
        // device; with reverse on it gives LeftArm, LeftForearm, RightArm.
        if (!isReverse)
        {
            left_arm = (data & 0x01) != 0;
            left_forearm = (data & 0x02) != 0;
            right_arm = (data & 0x04) != 0;
            right_forearm = (data & 0x08) != 0;
        }
        else
        {
            right_arm = (data & 0x01) != 0;
            right_forearm = (data & 0x02) != 0;
            left_arm = (data & 0x04) != 0;
            left_forearm = (data & 0x08) != 0;
        }
        var is_hip_cal_on = (data & 0x20) != 0;

        // Lower devices reuse the same flags for legs, arm meaning thigh and forearm meaning calf.
        // Results come in the order left upper, left lower, right upper, right lower, then chest
        // or hip; any other type returns an empty array.
        switch (type)
        {
            case MoxiEnum.MoxiDeviceType.Upper:
                if (left_arm)
                {
                    result.Add(MoxiEnum.MoxiPosition.LeftArm);
                }
                if (left_forearm)
                {
                    result.Add(MoxiEnum.MoxiPosition.LeftForearm);
                }
                if (right_arm)
                {
                    result.Add(MoxiEnum.MoxiPosition.RightArm);
                }
                if (right_forearm)
                {
                    result.Add(MoxiEnum.MoxiPosition.RightForearm);
                }
                if (is_hip_cal_on)
                {
                    result.Add(MoxiEnum.MoxiPosition.Chest);
                }
                break;
            case MoxiEnum.MoxiDeviceType.Lower:
                if (left_arm)
                {
                    result.Add(MoxiEnum.MoxiPosition.LeftThigh);
                }
                if (left_forearm)
                {
                    result.Add(MoxiEnum.MoxiPosition.LeftCalf);
                }
                if (right_arm)
                {
                    result.Add(MoxiEnum.MoxiPosition.RightThigh);
                }
                if (right_forearm)
                {
                    result.Add(MoxiEnum.MoxiPosition.RightCalf);
                }
                if (is_hip_cal_on)
                {
                    result.Add(MoxiEnum.MoxiPosition.Hip);
                }
                break;
        }

        return result.ToArray();
    }
    /// <summary>
    /// 重置一次資料
    /// </summary>
    private void ResetReceiveFlag()
    {
        // The flag of an unlinked half starts true, so frames complete on the linked half's
        // packets alone; with both linked, each frame waits for one packet from each. Example:
        // with only Upper linked, one upper packet completes a frame. NoLink leaves both false.
        switch (DeviceLinkStatus)
        {
            case MoxiEnum.DeviceLinkStatus.All:
                isReceiveDataU = false;
                isReceiveDataL = false;
                break;
            case MoxiEnum.DeviceLinkStatus.Upper:
                isReceiveDataU = false;
                isReceiveDataL = true;
                break;
            case MoxiEnum.DeviceLinkStatus.Lower:
                isReceiveDataU = true;
                isReceiveDataL = false;
                break;
            case MoxiEnum.DeviceLinkStatus.NoLink:
                isReceiveDataU = false;
                isReceiveDataL = false;
                break;
        }
    }
    #endregion

    #region Helper
    /// <summary>
    /// 送出錯誤訊息
    /// </summary>
    /// <param name="log"></param>
    /// <param name="isDebug"></param>
    internal static void SendLog(string log, bool isDebug = true)
    {
        // Routes through the singleton so static callers can log; isDebug is not consulted, so
        // every message reaches onReceiveLog whenever it is set.
        if (Instance?.onReceiveLog != null)
        {
            Instance.onReceiveLog(log);
        }
    }
    /// <param name="array">ex {6,0,34,187,142,1,0,146}</param>
    /// <returns></returns>
    private string Get16Format(byte[] array)
    {
        // Formats each byte as uppercase hex without padding, each followed by a space, so
        // {6,0,34} gives "6 0 22 ".
        var result = "";
        foreach (var i in array)
        {
            result += string.Format("{00:X} ", i);
        }
        return result;
    }

    /// <summary>
    /// Each call returns a new MoxiAvatar; no state from this manager is passed to it.
    /// </summary>
    public MoxiAvatar CreateMoxiAvatar() => new MoxiAvatar();
    #endregion
    #endregion
}
