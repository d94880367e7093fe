/*
 * Runs the live demo screen. Each frame it poses the avatar from device motion data and sets the
 * connect, motion-capture and record buttons from the device connection singleton. Each button
 * handler toggles between two actions based on the current device state: connect or disconnect,
 * open the preoperation canvas or stop capture, and start or stop recording. Device and upload
 * work is handed to the LiveDemoController on the same object. While a connect attempt has set
 * checkStatus, link changes are watched every frame. A lost link stops recording and capture and
 * shows an alert, and a new link triggers a device version check.
 */
using System.Linq;
using KinmasMaster;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MoxiEnum;

public class LiveDemoUI : MonoBehaviour
{
    public GameObject DeviceConnctionCanvas;
    public GameObject MotionCapturePreoperationCanvas;
    public GameObject UserSettingPanel;
    /// <summary>
    /// While this canvas instance exists, motion capture counts as active for the button toggle,
    /// even if the device is not yet running.
    /// </summary>
    private GameObject motionCapturePreoperationCanvasObj;

    public KinmasButton connectKinmasButton;
    public KinmasButton motionCaptureButton;
    public KinmasButton recordButton;

    public GameObject angleViewerPrefab;
    public Transform angleViewContent;
    public SelectAngleGroupListView selectAngleGroupListView;

    private LiveDemoController mainController;
    private Avatar avatar;


    private RecordingSignalView rsv;
    private ProgressDialog pd;
    private int commandCount;

    void Start()
    {
        mainController = GetComponent<LiveDemoController>();
        // Needs a scene object named "Avatar" that carries an Avatar component.
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();

        connectKinmasButton.SetEnable(true);
        motionCaptureButton.SetEnable(true);
        InitText();

        mainController.onDeviceError = (errorMsg) =>
        {
            Debug.Log("Live Demo Error : " + errorMsg);
            // The dialog is put off to the next frame on the main thread, because Unity UI objects
            // can only be created there.
            Observable.NextFrame().ObserveOnMainThread().SubscribeOnMainThread().Subscribe(_ =>
            {
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(errorMsg).SetPositiveButton(R.r_string.ok, () =>
                {
                    // After the alert is acknowledged, capture is stopped through the same toggle
                    // the button uses. This happens only while capture is running or the canvas is
                    // open; otherwise the toggle would open the canvas instead.
                    bool stopDevice = KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null;
                    if (stopDevice)
                    {
                        OnClickMotionCaptureButton();
                    }
                }).Show();
            });
        };
    }

    private void InitText()
    {
        connectKinmasButton.EnableText = R.r_string.connect;
        connectKinmasButton.DisableText = R.r_string.disconnect;
        motionCaptureButton.EnableText = R.r_string.start_motion_capture;
        motionCaptureButton.DisableText = R.r_string.stop_motion_capture;
        recordButton.EnableText = R.r_string.record;
        recordButton.DisableText = R.r_string.stop_record;
    }

    void Update()
    {
        avatar.Rotation(KinMASDeviceConnectionController.Instance.MotionData);
        // Button states are recomputed every frame from the singleton, which overrides the
        // SetEnable calls made in the click handlers.
        connectKinmasButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceConnected);
        motionCaptureButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
        // The capture button shows its enabled state only when the device is not running and no
        // preoperation canvas is open.
        motionCaptureButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceRunning && !(motionCapturePreoperationCanvasObj != null));
        recordButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.IsDeviceRunning;

        CheckLinkStatus();
    }

    /// <summary>
    /// Set to true by a connect click and to false by disconnect and home. It gates link
    /// monitoring.
    /// </summary>
    bool checkStatus = false;
    /// <summary>
    /// Last link status seen. It is seeded at the connect click, so changes are measured from that
    /// point.
    /// </summary>
    DeviceLinkStatus preStatus;

    private void CheckLinkStatus()
    {
        if (!checkStatus)
        {
            return;
        }

        // Without a connection mode preStatus is not updated, so a change is still detected once a
        // mode exists.
        if (KinMASDeviceConnectionController.Instance.DeviceConnectionMode == DeviceConnectionMode.None)
        {
            return;
        }

        // Only transitions count: a change from a linked status to NoLink is handled once, not on
        // every frame.
        if (preStatus != KinMASDeviceConnectionController.Instance.DeviceLinkStatus)
        {
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            if (preStatus == DeviceLinkStatus.NoLink)
            {
                if (KinMASDeviceConnectionController.Instance.IsRecording)
                {
                    // Recording is stopped and its upload started before capture is stopped.
                    OnClickRecordButton();
                }
                bool stopDevice = KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null;
                if (stopDevice)
                {
                    OnClickMotionCaptureButton();
                }

                new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(R.r_string.msg_device_disconnected).SetPositiveButton(R.r_string.ok, null).Show();
            }
            else
            {
                // Any change to a linked status runs a version check. An outdated device shows two
                // dialogs one after the other, then disconnects through MoxiManager.
                KinMASDeviceConnectionController.Instance.CheckDeviceVersion((isOutdated) =>
                {
                    Observable.NextFrame().SubscribeOnMainThread().Subscribe(_ =>
                    {
                        if (isOutdated)
                        {
                            new AlertDialog.Builer().SetTitle(R.r_string.warnning).SetMessage(R.r_string.error_device_broken).SetPositiveButton(R.r_string.ok, () =>
                            {
                                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_supprot_usb_only).SetPositiveButton(R.r_string.ok, () =>
                                {
                                    MoxiManager.Instance.Disconnect();
                                }).Show();
                            }).Show();
                        }
                    });
                });
            }
        }
    }

    public void OnClickHomeButton()
    {
        // Link monitoring is turned off before the home scene loads.
        checkStatus = false;
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickUserButton()
    {
        this.UserSettingPanel.SetActive(!this.UserSettingPanel.activeSelf);
    }

    public void OnClickConnectKinmasButton()
    {
        if (mainController.CheckKinMASConnection())
        {
            checkStatus = false;
            // The canvas is destroyed on disconnect so it no longer holds the capture toggle in
            // its active branch.
            if (motionCapturePreoperationCanvasObj != null)
            {
                Destroy(motionCapturePreoperationCanvasObj);
            }
            mainController.DisconnectKinMAS();
            connectKinmasButton.SetEnable(true);
            motionCaptureButton.SetEnable(true);
        }
        else
        {
            // The baseline is taken before the connection canvas opens, so only later link changes
            // trigger dialogs.
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            checkStatus = true;
            Instantiate(DeviceConnctionCanvas);
            connectKinmasButton.SetEnable(false);
        }
    }

    public void OnClickMotionCaptureButton()
    {
        // Capture counts as active while the preoperation canvas is open, so a click then closes
        // the canvas and stops capture instead of opening a second canvas.
        if (KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null)
        {
            if (motionCapturePreoperationCanvasObj != null)
            {
                Destroy(motionCapturePreoperationCanvasObj);
            }
            mainController.StopMotionCapture();
            motionCaptureButton.SetEnable(true);
        }
        else
        {
            motionCapturePreoperationCanvasObj = Instantiate(MotionCapturePreoperationCanvas);
            motionCaptureButton.SetEnable(false);
        }
    }

    public void OnClickRecordButton()
    {
        // Stopping dismisses the recording indicator and shows a progress dialog during the
        // upload. That dialog is dismissed on success and on failure, and on failure it is
        // dismissed before the error alert.
        if (KinMASDeviceConnectionController.Instance.IsRecording)
        {
            if (rsv != null)
            {
                rsv.Dismiss();
                rsv = null;
            }

            ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.uploading).Show();
            mainController.StopRecord(()=> {
                pd.Dismiss();
            }, (errorCode) =>
            {
                pd.Dismiss();
                switch (errorCode)
                {
                    case ApiErrorCode.NoNetwork:
                        new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_no_network).SetPositiveButton(R.r_string.ok, null).Show();
                        break;
                    case ApiErrorCode.ApiFail:
                    default:
                        new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_unknow).SetPositiveButton(R.r_string.ok, null).Show();
                        break;
                }
            });
            // The button is reset at once, not when the upload finishes.
            recordButton.SetEnable(true);
        }
        else
        {
            new EditorTextDialog.Builer().SetTitle(R.r_string.file_name).SetPlaceholder(R.r_string.enter_file_name).AddComponent(typeof(FileNameValidation)).SetPositiveButton(R.r_string.start_record, inputText =>
            {
                if (inputText != "")
                {
                    // The initial pose saved with the recording is the avatar's pose at the moment
                    // the name is confirmed.
                    mainController.StartRecord(inputText.Trim(), avatar.CurrentPose);
                    recordButton.SetEnable(false);
                    // An earlier indicator is dismissed first, so only one recording indicator is
                    // visible.
                    if (rsv != null)
                    {
                        rsv.Dismiss();
                    }
                    rsv = new RecordingSignalView.Builer().Show();
                }
                else
                {
                    new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_exercise_name_empty).SetPositiveButton(R.r_string.ok, null).Show();
                }
            }).SetNegativeButton(R.r_string.cancel, null).Show();
        }
    }


    public void OnAddAngleViewerButtonClick()
    {
        if (selectAngleGroupListView.gameObject.activeSelf)
        {
            selectAngleGroupListView.gameObject.SetActive(false);
        }
        else
        {
            selectAngleGroupListView.gameObject.SetActive(true);
            // Group names are read again each time the picker opens.
            selectAngleGroupListView.SetValue(AngleConfigurationUtil.GetAngleGroupNames().ToList());
            // The handler is assigned rather than added, so after repeated openings a click still
            // creates exactly one viewer.
            selectAngleGroupListView.onItemClick = (parent, position, item) =>
            {
                GameObject newAngleViewer =  Instantiate(angleViewerPrefab, angleViewContent);
                newAngleViewer.GetComponent<AngleViewer>().Init(item);
                selectAngleGroupListView.gameObject.SetActive(false);
            };
        }
    }
}
