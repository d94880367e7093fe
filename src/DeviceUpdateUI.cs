/*
 * Runs a firmware update or repair screen. UpdateDevice or RepairDevice, called right after
 * instantiation, sets the mode and checks and downloads the update file for the app version. If
 * that succeeds, the matching controller routine starts with complete, error and progress
 * callbacks. Progress reports are stored per device half and, on the next main-thread frame,
 * averaged over DeviceCount into the slider. The complete callback shows the OK button once that
 * average reaches 1, and download or device errors show an alert whose OK destroys the screen.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;
public class DeviceUpdateUI : MonoBehaviour {
    private enum UpdateMode {
        Update = 0,
        Repair = 1
    }
    public Text title;
    public Text messageText;
    public Slider progressBar;
    public GameObject btOk;
    /// <summary>
    /// Progress of each half, summed and divided by DeviceCount to give totalProgress. It reaches 1
    /// when every counted device reports 1.
    /// </summary>
    private float totalProgress;
    private float upperProgress;
    private float lowertProgress;
    private UpdateMode mode;
    private int errorCount;

    /// <summary>
    /// Starts at 0 and RepairDevice increments it, so a single repair call makes it 1.
    /// </summary>
    private int repairDeviceCount;
    /// <summary>
    /// Update mode re-counts the connected devices on each read. With two connected devices, upper
    /// 1 and lower 0.5 give a total of 1.5 / 2 = 0.75. Repair mode uses the stored count instead.
    /// </summary>
    private int DeviceCount {
        get {
            if(mode == UpdateMode.Update) {
                return KinMASDeviceConnectionController.Instance.GetDeviceCountByStatus(DeviceStatus.Connected);
            }

            return repairDeviceCount;
        }
    }

    private void Start() {
    }
    public void UpdateDevice() {
        mode = UpdateMode.Update;
        title.text = R.r_string.device_update;
        messageText.text = R.r_string.preparing;
        errorCount = 0;
        StartUpdateDevice();
    }
    public void RepairDevice() {
        mode = UpdateMode.Repair;
        title.text = R.r_string.device_repair;
        messageText.text = R.r_string.preparing;
        errorCount = 0;
        repairDeviceCount++;
        StartUpdateDevice();
    }
    /// <summary>
    /// The callback picks the update or repair routine from mode, so mode must be set before this
    /// runs.
    /// </summary>
    private void StartUpdateDevice() {
        FileUtil.CheckDeviceUpdateFileAndDownload(DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion), isCheckOk => {
            if(isCheckOk) {
                switch (mode) {
                    case UpdateMode.Update:
                        KinMASDeviceConnectionController.Instance.StartUpdateDevice(OnDeviceUpdateComplete, OnDeviceUpdateError, OnDeviceUpdate);
                        break;
                    case UpdateMode.Repair:
                        KinMASDeviceConnectionController.Instance.StartRepairDevice(OnDeviceUpdateComplete, OnDeviceUpdateError, OnDeviceUpdate);
                        break;
                }
            } else {
                // A failed check or download is reported on the next main-thread frame, and its OK
                // destroys the screen.
                Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
                        new AlertDialog.Builer()
                        .SetTitle(R.r_string.error)
                        .SetMessage(R.r_string.error_download_update_file_fail)
                        .SetPositiveButton(R.r_string.ok, () => {
                            Destroy(gameObject);
                        })
                        .Show();
                    });
            }
        });
    }
    public void OnClickOkButton() {
        Destroy(gameObject);
    }
    private void OnDeviceUpdateComplete(MoxiDeviceType type) {
        Debug.Log(string.Format("{0} {1} complete", type, mode));
        // The complete callback can fire once per device. The finish state shows only after the
        // combined progress reaches 1, read on the next frame after the progress posted before it.
        Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
            if (totalProgress >= 1f) {
                messageText.text = R.r_string.complete;
                btOk.SetActive(true);
            }
        });
    }
    /// <summary>
    /// The alert formats the mode name into its message. Its OK disconnects the device before
    /// destroying the screen.
    /// </summary>
    private void OnDeviceUpdateError(MoxiDeviceType type, string errorMsg) {
        Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
                new AlertDialog.Builer()
                    .SetTitle(R.r_string.error)
                    .SetMessage(string.Format(R.r_string.error_device_update_fw_fail, mode))
                    .SetPositiveButton(R.r_string.ok, () => {
                        KinMASDeviceConnectionController.Instance.Disconnect();
                        Destroy(gameObject);
                    })
                    .Show();
            });
    }
    private void OnDeviceUpdate(MoxiDeviceType type, float progress) {
        switch (type) {
            case MoxiDeviceType.Upper:
                upperProgress = progress;
                break;
            case MoxiDeviceType.Lower:
                lowertProgress = progress;
                break;
            // A report with no device half is scaled by DeviceCount so that dividing it back gives
            // the raw value. For example, progress 0.4 with 2 devices stores 0.8, which gives 0.4
            // when lowertProgress is 0.
            case MoxiDeviceType.None:
                upperProgress = progress * DeviceCount;
                break;
        }
        // Raw values are stored at once, but the average, the status text and the slider are
        // updated on the next Update frame on the main thread.
        Observable.NextFrame(FrameCountType.Update)
                    .SubscribeOnMainThread()
                    .Subscribe(_ => {
            totalProgress = (upperProgress + lowertProgress) / DeviceCount;
            switch (mode) {
                case UpdateMode.Update:
                    messageText.text = R.r_string.device_updating;
                    break;
                case UpdateMode.Repair:
                    messageText.text = R.r_string.device_repairing;
                    break;
            }
            progressBar.value = totalProgress;
        });
    }
}
