/*
 * Wraps the SDK's MoxiManager in a lazily created singleton that the app's screens share. The
 * event properties read and write the SDK's own delegates, so adding a handler through them
 * changes the SDK's callbacks. Commands that need a reply from each unit open a progress dialog in
 * StartWaitingCommand. Success and error replies are then counted until every linked unit has
 * answered, and at that point the dialog closes and either the waiting and success callbacks or
 * onDeviceError run. Recording opens one file per linked unit type plus the wearable. Disconnect
 * first stops a running capture and finishes on a later frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using MoxiSdk;
using MoxiSdk.Model;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

public class KinMASDeviceConnectionController
{
    private static KinMASDeviceConnectionController instance;
    public static KinMASDeviceConnectionController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new KinMASDeviceConnectionController();
                // The flag is computed once, on first access, from whatever account is stored at
                // that moment (none before the first login). A later account change does not update it.
                instance.isMelnoTix = KinmasPrefs.GetAccountInfo()?.site_id == "c2b32963-7eed-421f-91fc-d12f91cab8dc";
            }
            return instance;
        }
    }

    /// <summary>
    /// The field initializer runs before the constructor body, so the constructor can already hook
    /// the SDK's callbacks.
    /// </summary>
    private MoxiManager kinmasController = MoxiManager.Instance;
    private bool isMelnoTix;
    private Dictionary<MoxiDeviceType, StreamWriter> deviceRecordFile;
    /// <summary>
    /// Multicast and public; Disconnect adds SafeDisconnect here for a while so it runs after
    /// capture has stopped.
    /// </summary>
    public Action onCommandSuccess = null;
    public Action<string> onDeviceError = null;
    /// <summary>
    /// Collects error text from the replies to one command; an empty string at completion means
    /// success.
    /// </summary>
    private string errorMsg = "";
    /// <summary>
    /// Counts replies (successes plus every error except I2CError) to the current command and is
    /// compared with DeviceCount.
    /// </summary>
    private int callBackCount = 0;
    private ProgressDialog pd;
    /// <summary>
    /// A one-shot callback: it is cleared after a successful completion, and on an error it stays
    /// until the next StartWaitingCommand replaces it.
    /// </summary>
    private Action onWaitingCommandFinish;
    public Dictionary<MoxiPosition, Quaternion> MotionData
    {
        get
        {
           // Each read asks the SDK for fresh data and maps it to Unity rotations; nothing is
           // cached.
           return MotionDataConverter.MappingToUnity(kinmasController.GetMotionData());
        }
    }

    public DeviceConnectionMode DeviceConnectionMode
    {
        get
        {
            return kinmasController.DeviceConnectionMode;
        }
    }

    public DeviceLinkStatus DeviceLinkStatus
    {
        get
        {
            if (kinmasController == null)
                return DeviceLinkStatus.NoLink;

            return kinmasController.DeviceLinkStatus;
        }
    }

    public int DeviceCount
    {
        get
        {
            if (kinmasController == null)
                return 0;

            // The number of replies a command expects: one per linked upper or lower unit. The
            // wearable is not counted.
            switch (kinmasController.DeviceLinkStatus)
            {
                case DeviceLinkStatus.Upper:
                case DeviceLinkStatus.Lower:
                    return 1;
                case DeviceLinkStatus.All:
                    return 2;
            }

            return 0;
        }
    }

    public RecordFileDataType CurrentDataType
    {
        get
        {
            return kinmasController.CurrentDataType;
        }
    }

    public bool IsDeviceConnected
    {
        get
        {
            return kinmasController.IsDeviceConnected;
        }
    }

    public bool IsDeviceRunning
    {
        get
        {
            return kinmasController.IsDeviceRunning;
        }
    }

    public bool IsRecording
    {
        get
        {
            return kinmasController.IsRecording;
        }
    }

    public bool HasWearableDevice
    {
        get
        {
            return kinmasController.HasWearableDevice;
        }
    }

    public MoxiCallback.OnChangeDeviceSettingFinish onChangeDeviceSettingFinish
    {
        get
        {
            return kinmasController.onChangeDeviceSettingFinish;
        }
        set
        {
            kinmasController.onChangeDeviceSettingFinish = value;
        }
    }

    /// <summary>
    /// The getter and setter go straight to the SDK delegate, so a caller's += reads it, combines
    /// it and writes it back, which adds a handler rather than replacing the others.
    /// </summary>
    public MoxiCallback.OnDeviceConnected onConnected
    {
        get
        {
            return kinmasController.onConnected;
        }
        set
        {
            kinmasController.onConnected = value;
        }
    }

    public MoxiCallback.OnDeviceDisconnected onDisconnected
    {
        get
        {
            return kinmasController.onDisconnected;
        }
        set
        {
            kinmasController.onDisconnected = value;
        }
    }
    public MoxiManager.OnInitializationFinish onInitializationFinish
    {
        get
        {
            return kinmasController.onInitializationFinish;
        }
        set
        {
            kinmasController.onInitializationFinish = value;
        }
    }
    public MoxiManager.OnCalibrationStatusChange onCalibrationStatusChange
    {
        get
        {
            return kinmasController.onCalibrationStatusChange;
        }
        set
        {
            kinmasController.onCalibrationStatusChange = value;
        }
    }

    private KinMASDeviceConnectionController()
    {
        // These assignments replace any handlers the SDK already had for errors and command
        // success.
        kinmasController.onMoxiError = OnDeviceError;
        kinmasController.onCommandSuccess = OnCommandSuccess;
        kinmasController.onReceiveLog = (msg) =>
        {
            Debug.Log("KinMAS SDK Log : " + msg);
        };
    }
    private void StartWaitingCommand(Action onWaitingCommandFinish = null)
    {
        // Resetting here keeps replies and errors left from an earlier command from counting
        // toward this one.
        callBackCount = 0;
        errorMsg = "";
        // The dialog stays open until OnCommandSuccess or OnDeviceError sees enough replies, or a
        // flash write failure closes it.
        pd = new ProgressDialog.Builder().
            Show();
        this.onWaitingCommandFinish = onWaitingCommandFinish;

    }
    public void ConnectUsbDevice()
    {
        kinmasController.ConnectUsbDevice();
    }

    public string ConnectWifiDevice()
    {
        return kinmasController.ConnectWifiDevice();
    }

    /// <summary>
    /// Returns 0 in any connection mode other than Usb, rather than asking the SDK.
    /// </summary>
    public int GetDeviceCountByStatus(DeviceStatus status)
    {
        if (kinmasController.DeviceConnectionMode == DeviceConnectionMode.Usb)
        {
            return kinmasController.GetDeviceCountByStatus(status);
        }
        return 0;
    }

    public MoxiInfo[] GetKinMASInfo()
    {
        return kinmasController.GetMoxiInfo();

    }

    public void StartCalibration()
    {
        kinmasController.StartCalibration();
    }

    public void StartMotionCapture()
    {
        kinmasController.StartMotionCapture();
    }

    public void StopMotionCapture()
    {
        // With no link, no unit could reply, so no dialog is opened and no command is sent.
        if (DeviceLinkStatus != DeviceLinkStatus.NoLink)
        {
            StartWaitingCommand();
            kinmasController.StopMotionCapture();
        }
    }

    /// <summary>
    /// Opens one file per device type from GetDeviceTypeList and hands each StreamWriter to the
    /// SDK, which then owns it. The returned names are the files' names, without their folder.
    /// </summary>
    public Dictionary<MoxiDeviceType, string> StartRecordExerciseData(string fileName)
    {
        Dictionary<MoxiDeviceType, string> fileNameList = new Dictionary<MoxiDeviceType, string>();
        // For example, a link status of All plus a wearable opens three files, keyed Upper, Lower
        // and Wearable.
        foreach (MoxiDeviceType type in GetDeviceTypeList())
        {
            FileStream fileStream = FileUtil.Factory.CreateExerciseFile(type, fileName);
            // Path.GetFileName removes the folder, so callers get only the file name.
            fileNameList.Add(type, Path.GetFileName(fileStream.Name));
            StartRecordData(type, new StreamWriter(fileStream));
        }
        return fileNameList;
    }
    /// <summary>
    /// Same as StartRecordExerciseData, but the files come from the evaluation factory and are tied
    /// to the selected user id.
    /// </summary>
    public Dictionary<MoxiDeviceType, string> StartRecordEvaluationData(string fileName, string selectUserId)
    {
        Dictionary<MoxiDeviceType, string> fileNameList = new Dictionary<MoxiDeviceType, string>();
        foreach (MoxiDeviceType type in GetDeviceTypeList())
        {
            FileStream fileStream = FileUtil.Factory.CreateEvaluationFile(type, fileName, selectUserId);
            fileNameList.Add(type, Path.GetFileName(fileStream.Name));
            StartRecordData(type, new StreamWriter(fileStream));
        }
        return fileNameList;
    }

    /// <summary>
    /// Same flow, using the factory's general file.
    /// </summary>
    public Dictionary<MoxiDeviceType, string> StartRecordData(string fileName)
    {
        Dictionary<MoxiDeviceType, string> fileNameList = new Dictionary<MoxiDeviceType, string>();
        foreach (MoxiDeviceType type in GetDeviceTypeList())
        {
            FileStream fileStream = FileUtil.Factory.CreateFile(type, fileName);
            fileNameList.Add(type, Path.GetFileName(fileStream.Name));
            StartRecordData(type, new StreamWriter(fileStream));
        }
        return fileNameList;
    }

    private void StartRecordData(MoxiDeviceType type, StreamWriter sw)
    {
        kinmasController.StartRecordData(type, sw);
    }

    public void StopRecordData()
    {
        kinmasController.StopRecordData();
    }

    private List<MoxiDeviceType> GetDeviceTypeList()
    {
        List<MoxiDeviceType> typeList = new List<MoxiDeviceType>();
        // NoLink adds nothing here, so without a wearable the list is empty and the recording
        // methods open no files and return an empty dictionary.
        switch (DeviceLinkStatus)
        {
            case DeviceLinkStatus.All:
                typeList.Add(MoxiDeviceType.Upper);
                typeList.Add(MoxiDeviceType.Lower);
                break;
            case DeviceLinkStatus.Upper:
                typeList.Add(MoxiDeviceType.Upper);
                break;
            case DeviceLinkStatus.Lower:
                typeList.Add(MoxiDeviceType.Lower);
                break;
        }
        if (HasWearableDevice)
        {
            typeList.Add(MoxiDeviceType.Wearable);
        }
        return typeList;
    }

    public void SetDeviceInitialPose(InitialPose pose)
    {
        kinmasController.SetDeviceInitialPose(pose);
    }
    public void SetDeviceSensorDisable(List<MoxiPosition> position)
    {
        kinmasController.SetDeviceSensorDisable(position);
    }
    public List<MoxiPosition> GetDefaultSensorDisable()
    {
        var defaultDisable = KinmasPrefs.GetDeviceSetting().sensorDisable;
        // Both the Upper and Lower entries must exist in the stored setting; the dictionary
        // indexer throws otherwise.
        Debug.Log("GetDefaultSensorDisable Upper : " + defaultDisable[MoxiDeviceType.Upper].ToString("X") + " ,Lower : " + defaultDisable[MoxiDeviceType.Lower].ToString("X"));
        List<MoxiPosition> sensorDisableList = new List<MoxiPosition>();

        var upper = defaultDisable[MoxiDeviceType.Upper];
        var lower = defaultDisable[MoxiDeviceType.Lower];

        // Every enum value is checked, but only the eight limb positions have a case, so Chest and
        // Hip are never returned.
        var values = Enum.GetValues(typeof(MoxiPosition));
        for (int i = 0; i < values.Length; i++)
        {
            MoxiPosition position = (MoxiPosition)values.GetValue(i);

            switch (position)
            {
                case MoxiPosition.LeftArm:
                    // Bits 1, 2, 4 and 8 of each mask stand for arm or thigh and forearm or calf,
                    // left side then right; e.g. an upper mask of 0x5 disables LeftArm and
                    // RightArm.
                    if ((upper & 1) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.LeftForearm:
                    if ((upper & 2) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.RightArm:
                    if ((upper & 4) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.RightForearm:
                    if ((upper & 8) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.LeftThigh:
                    if ((lower & 1) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.LeftCalf:
                    if ((lower & 2) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.RightThigh:
                    if ((lower & 4) != 0)
                        sensorDisableList.Add(position);
                    break;
                case MoxiPosition.RightCalf:
                    if ((lower & 8) != 0)
                        sensorDisableList.Add(position);
                    break;
            }
        }
        return sensorDisableList;
    }
    public void Disconnect()
    {
        // If capture is running, stopping comes first: SafeDisconnect is hooked onto the stop's
        // success, and this method returns without disconnecting.
        if (IsDeviceRunning)
        {
            onCommandSuccess += SafeDisconnect;

            StopMotionCapture();

            return;
        }
        if (kinmasController.IsDeviceConnected)
        {
            kinmasController.Disconnect();
        }
    }

    private void SafeDisconnect()
    {
        // It removes itself first so it runs only once per Disconnect.
        onCommandSuccess -= SafeDisconnect;

        // Calling Disconnect again on a later frame lets it re-check IsDeviceRunning, which now
        // takes the plain disconnect branch.
        Observable.NextFrame().Subscribe(_ =>
        {
            Disconnect();
        });
    }

    public void CheckDeviceVersion(Action<bool> callback)
    {
        device_version deviceVersion = DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion);
        string version;
        // If the version table has no row for this app version, the fixed default version string
        // is used.
        if (deviceVersion == null)
            version = "B14";
        else
            version = deviceVersion.device_fw_version;
        kinmasController.CheckDeviceVersion(version, callback);
    }

    public bool StartUpdateDevice(Action<MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiDeviceType, float> onDeviceUpdate)
    {
        device_version deviceVersion = DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion);
        // With no row for this app version, the SDK is not called and false is returned; otherwise
        // the SDK's result is returned, with the row's local file path.
        if (deviceVersion != null)
        {
            Debug.Log("StartUpdateDevice");
            return kinmasController.StartUpdateDevice(deviceVersion.file_local_path, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return false;
    }
    public bool StartRepairDevice(Action<MoxiDeviceType> onDeviceUpdateComplete, Action<MoxiDeviceType, string> onDeviceUpdateError, Action<MoxiDeviceType, float> onDeviceUpdate)
    {
        device_version deviceVersion = DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion);
        // Same lookup as StartUpdateDevice, but the SDK's repair command is started with the same
        // file.
        if (deviceVersion != null)
        {
            Debug.Log("StartRepairDevice");
            return kinmasController.StartRepairDevice(deviceVersion.file_local_path, onDeviceUpdateComplete, onDeviceUpdateError, onDeviceUpdate);
        }
        return false;
    }

    public bool FactoryReset()
    {
        // The dialog is opened only for USB; in other modes the command runs without it, though
        // its replies are still counted.
        if (DeviceConnectionMode == DeviceConnectionMode.Usb)
            StartWaitingCommand();
        return kinmasController.FactoryReset();
    }

    public bool Reinitialize()
    {
        if (DeviceConnectionMode == DeviceConnectionMode.Usb)
            StartWaitingCommand();
        return kinmasController.Reinitialize();
    }

    /// <summary>
    /// Completion is declared when every linked unit has answered, when capture is running (a
    /// single answer suffices), or when no unit is linked. The dialog and callbacks run on the next
    /// frame, on the main thread. Any accumulated error replaces the success callbacks and is
    /// reported once.
    /// </summary>
    private void OnCommandSuccess()
    {
        callBackCount++;
        // Example with both units linked: DeviceCount is 2, so the first reply only counts to 1
        // and the second completes. If either reply was a CommandFail error, errorMsg is not empty
        // and onDeviceError runs instead.
        if (callBackCount == DeviceCount
            || IsDeviceRunning
            || DeviceCount == 0)
        {
            Observable.NextFrame().Subscribe(_ =>
            {
                // pd is null when no wait was started, hence the null-conditional call.
                pd?.Dismiss();
                pd = null;
                callBackCount = 0;
                if (errorMsg == "")
                {
                    onWaitingCommandFinish?.Invoke();
                    onWaitingCommandFinish = null;
                    // Unlike onWaitingCommandFinish, onCommandSuccess is kept after it runs.
                    onCommandSuccess?.Invoke();
                }
                else
                {
                    onDeviceError?.Invoke(errorMsg);
                    errorMsg = "";
                }
            });
        }
    }
    private void OnDeviceError(MoxiDeviceType type, MoxiErrorCode errorType, MoxiPosition[] errorPosition)
    {
        // I2CError is ignored entirely and does not count toward the command's callbacks.
        if(errorType == MoxiErrorCode.I2CError)
        {
            return;
        }
        callBackCount++;
        Debug.Log("OnDeviceError " + type.ToString() + " : " + errorType.ToString());
        switch (errorType)
        {
            case MoxiErrorCode.CommandFail:
                // One line is added for each unit that reports a failed command.
                errorMsg += R.r_string.error_command_fail + "\n";
                break;
            case MoxiErrorCode.FlashWriteFail:
                // A flash write failure is reported at once, disconnects and closes the dialog.
                // Because it returns before the completion check, the waiting and success
                // callbacks do not run for this command.
                onDeviceError?.Invoke(R.r_string.error_flash_write_fail);
                kinmasController.Disconnect();
                pd?.Dismiss();
                pd = null;
                callBackCount = 0;
                return;
            case MoxiErrorCode.HubNoDefaultCalibrationValue:
                foreach (MoxiPosition position in errorPosition)
                {
                    errorMsg += string.Format(R.r_string.error_device_no_default_value, GetMoxiPositionName(position));
                }
                break;
            case MoxiErrorCode.SensorDisconnect:
                string openload = "";
                foreach (MoxiPosition position in errorPosition)
                {
                    openload += GetMoxiPositionName(position) + " ";
                }
                errorMsg += string.Format(R.r_string.error_sensor_disconnect, openload);
                break;
        }
        // The same completion rule and handling as OnCommandSuccess, so an error reply can be the
        // one that completes the command.
        if (callBackCount == DeviceCount
            || IsDeviceRunning
            || DeviceCount == 0)
        {
            Observable.NextFrame().Subscribe(_ =>
            {
                pd?.Dismiss();
                pd = null;
                callBackCount = 0;
                if (errorMsg == "")
                {
                    onWaitingCommandFinish?.Invoke();
                    onWaitingCommandFinish = null;
                    onCommandSuccess?.Invoke();
                }
                else
                {
                    onDeviceError?.Invoke(errorMsg);
                    errorMsg = "";
                }
            });
        }
    }

    private void RecordData(MoxiDeviceType type, string text)
    {
        try
        {
            if (deviceRecordFile[type] != null)
            {
                deviceRecordFile[type].WriteLine(text);
            }
        }
        catch (Exception e)
        {
        }
    }

    public string GetMoxiPositionName(MoxiPosition position)
    {
        switch (position)
        {
            case MoxiPosition.Chest:
                return R.r_string.position_chest;
            case MoxiPosition.LeftArm:
                return R.r_string.position_left_arm;
            case MoxiPosition.LeftForearm:
                return R.r_string.position_left_forearm;
            case MoxiPosition.RightArm:
                return R.r_string.position_right_arm;
            case MoxiPosition.RightForearm:
                return R.r_string.position_right_forearm;
            case MoxiPosition.Hip:
                return R.r_string.position_hip;
            case MoxiPosition.LeftThigh:
                return R.r_string.position_left_thigh;
            case MoxiPosition.LeftCalf:
                return R.r_string.position_left_calf;
            case MoxiPosition.RightThigh:
                return R.r_string.position_right_thigh;
            case MoxiPosition.RightCalf:
                return R.r_string.position_right_calf;
        }
        // Positions without a case, e.g. the wearable's, get an empty name.
        return "";
    }
}

/// <summary>
/// Plain data holder for a unit's type, serial number and firmware version.
/// </summary>
public class KinMASInfo
{
    public MoxiDeviceType DeviceType { get; set; }
    public string SerialNumber { get; set; }
    public string Version { get; set; }

    public KinMASInfo()
    {

    }
}
