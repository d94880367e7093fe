/*
 * Connects a screen to the shared device connection singleton. It subscribes to the singleton's
 * connect, disconnect and error events in Start and unsubscribes in OnDestroy, then forwards
 * results to the OnSuccess and OnFail delegates given to a connect call. Connection results are
 * handled one frame later through UniRx. On a successful USB connection, each unit's serial number
 * and firmware version are stored in the local device table before OnSuccess runs. Failure
 * messages are built from localized strings and, for sensor faults, from the names of the
 * positions involved.
 */
using UnityEngine;
using System;
using MoxiSdk.Model;
using MoxiSdk;
using System.Linq;
using UniRx;
using MoxiEnum;
using KinmasMaster.Models;

public class DeviceConnectionController : MonoBehaviour
{
    /// <summary>
    /// Set after the first WiFi connect so that repeated WiFi attempts do not add the same handlers
    /// again; the USB path has no such check.
    /// </summary>
    private bool isInitCallback;
    private int check;
    public Action OnSuccess { get; set; }
    public Action<MoxiConnectionCode, string> OnFail { get; set; }
  
    void Start()
    {
        InitCallback();
    }

    void OnDestroy()
    {
        // The singleton is static and lives on after this component, so its handlers must be
        // removed here.
        ClearCallback();
    }

    private void InitCallback()
    {
        KinMASDeviceConnectionController.Instance.onConnected += OnDeviceConnected;
        KinMASDeviceConnectionController.Instance.onDisconnected += OnDeviceDisconnect;
        KinMASDeviceConnectionController.Instance.onDeviceError += OnDeviceError;
    }

    private void ClearCallback()
    {
        KinMASDeviceConnectionController.Instance.onConnected -= OnDeviceConnected;
        KinMASDeviceConnectionController.Instance.onDisconnected -= OnDeviceDisconnect;
        KinMASDeviceConnectionController.Instance.onDeviceError -= OnDeviceError;
        OnSuccess = null;
        OnFail = null;
    }
    public void StartConnectDeviceUsb(Action onSuccess, Action<MoxiConnectionCode, string> onFail)
    {
        check = 0;
        // The handlers are added with +=, so they pile up across calls until ClearCallback runs or
        // a user cancel clears OnFail.
        OnSuccess += onSuccess;
        OnFail += onFail;
        KinMASDeviceConnectionController.Instance.ConnectUsbDevice();
    }
    public string StartConnectDeviceWifi(Action onSuccess, Action<MoxiConnectionCode, string> onFail)
    {
        check = 0;
        if (!isInitCallback)
        {
            OnSuccess += onSuccess;
            OnFail += onFail;
        }
        string ssid = KinMASDeviceConnectionController.Instance.ConnectWifiDevice();
        Debug.Log(ssid);
        isInitCallback = true;
        // Returns only the text before the first ':' of the SDK's result, e.g. "Net:abc" gives
        // "Net".
        return ssid.Split(':')[0];
    }

    public void CloseWifiConnection()
    {
        KinMASDeviceConnectionController.Instance.Disconnect();
    }
    private void OnDeviceConnected(MoxiConnectionCode code, MoxiPosition[] positions)
    {
        Debug.Log(code);
        // Deferred to the next frame so the handlers and the database work run on Unity's main
        // thread.
        Observable.NextFrame().Subscribe(_ =>
        {
            switch (code)
            {
                case MoxiConnectionCode.Success:
                    if (KinMASDeviceConnectionController.Instance.DeviceConnectionMode == DeviceConnectionMode.Usb)
                    {
                        KinMASDeviceConnectionController.Instance.GetKinMASInfo().ToList().ForEach(delegate (MoxiInfo info)
                        {
                            var deviceInfo = new device_info()
                            {
                                member_id = KinmasPrefs.GetMemberID(),
                                device_serial_number = info.SerialNumber,
                                device_fw_version = info.Version,
                                last_datetime = KinmasUtil.GetNowDatetimeUTC()
                            };
                            // The row is looked up by member id and serial number. A missing row
                            // is inserted with the add flag, a changed firmware version is updated
                            // with the edit flag, and an unchanged one writes nothing.
                            var connectionDevice = DBHelper.Instance.deviceInfoDao.Get(new string[] { deviceInfo.member_id, deviceInfo.device_serial_number });
                            if (connectionDevice == null)
                            {
                                deviceInfo.action_flag = FlagConf.ACTION_FLAG_ADD;
                                DBHelper.Instance.deviceInfoDao.Insert(deviceInfo);
                            }
                            else if (deviceInfo.device_fw_version != connectionDevice.device_fw_version)
                            {
                                deviceInfo.action_flag = FlagConf.ACTION_FLAG_EDIT;
                                DBHelper.Instance.deviceInfoDao.Update(deviceInfo);
                            }
                        });
                    }
                    OnSuccess?.Invoke();
                    break;
                case MoxiConnectionCode.Error_DeviceSensorCheckFail:
                    string openload = "";
                    // Each position name gets a trailing space; a null array leaves the list empty
                    // in the message.
                    if (positions != null)
                    {
                        foreach (MoxiPosition position in positions)
                        {
                            Debug.Log("Fail Position : " + position.ToString());
                            openload += KinMASDeviceConnectionController.Instance.GetMoxiPositionName(position) + " ";
                        }
                    }
                    OnFail?.Invoke(code, string.Format(R.r_string.error_device_sensor_check_fail, openload));
                    break;
                case MoxiConnectionCode.Error_DeviceCrash:
                    string crash = "";
                    if (positions != null)
                    {
                        foreach (MoxiPosition position in positions)
                        {
                            Debug.Log("Fail Position : " + position.ToString());
                            crash += KinMASDeviceConnectionController.Instance.GetMoxiPositionName(position) + " ";
                        }
                    }
                    OnFail?.Invoke(code, string.Format(R.r_string.error_device_crash, crash));
                    break;
                case MoxiConnectionCode.Error_UserCancel:
                    OnFail?.Invoke(code, "");
                    // After a user cancel, OnFail is cleared so later results no longer reach it;
                    // OnSuccess is kept.
                    OnFail = null;
                    break;
                default:
                    OnFail?.Invoke(code, "");
                    break;
            }
        });
    }

    /// <summary>
    /// Disconnect events trigger no callback here.
    /// </summary>
    private void OnDeviceDisconnect()
    {
    }
    /// <summary>
    /// Every command error from the shared controller is reported as Error_DeviceError, whatever the SDK
    /// code was.
    /// </summary>
    private void OnDeviceError(string msg)
    {
        Debug.Log("OnDeviceError connection " + msg);
        OnFail?.Invoke(MoxiConnectionCode.Error_DeviceError, msg);
    }

    public DeviceLinkStatus GetDeviceLinkStatue()
    {
        return KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
    }

    public void Disconnect()
    {
        KinMASDeviceConnectionController.Instance.Disconnect();
    }

    public void Cancel()
    {
        KinMASDeviceConnectionController.Instance.Disconnect();
        // Reports the cancel directly instead of through OnDeviceConnected, so OnFail is not
        // cleared on this path.
        OnFail?.Invoke(MoxiConnectionCode.Error_UserCancel, "");
    }
}
