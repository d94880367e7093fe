/*
 * Drives the recording screen: connecting the device, starting and stopping motion capture, and
 * recording named exercises through ExerciseController. Every frame it poses the avatar from the
 * device's latest motion data and matches the buttons to the shared connection controller's state.
 * After a connect request it watches the link status. When the link drops it stops any recording
 * and capture and tells the user, and when a link appears it checks the device version. Stopping a
 * recording saves it and offers to open the exercise editor.
 */
using MoxiEnum;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;

public class ExerciseUI : MonoBehaviour
{
    public GameObject DeviceConnctionCanvas;
    public GameObject MotionCapturePreoperationCanvas;
    public GameObject UserSettingPanel;

    /// <summary>
    /// Holds the pre-capture canvas while it is open; a non-null value counts as capture in
    /// progress for the toggle and the link checks.
    /// </summary>
    private GameObject motionCapturePreoperationCanvasObj;

    public KinmasButton connectKinmasButton;
    public KinmasButton motionCaptureButton;
    public KinmasButton recordExerciseButton;
    public Button editorButton;

    private ExerciseController mainController;
    private Avatar avatar;

    //Recording View
    private RecordingSignalView rsv;

    /// <summary>
    /// checkStatus turns link watching on after a connect request and off on disconnect or when
    /// going home; preStatus is the last link status seen, so only changes trigger a reaction.
    /// </summary>
    private bool checkStatus = false;
    private DeviceLinkStatus preStatus;

    private void Start()
    {
        mainController = GetComponent<ExerciseController>();
        // The alert is built on the next frame rather than inside the device callback; confirming
        // it stops motion capture.
        mainController.onDeviceError += (string msg) =>
        {
            Observable.NextFrame().Subscribe(_ =>
            {
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(msg)
                    .SetPositiveButton(R.r_string.ok, () =>
                    {
                        mainController.StopMotionCapture();
                    }).Show();
            });
        };
        
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();

        connectKinmasButton.SetEnable(true);
        motionCaptureButton.SetEnable(true);
        InitUIText();
    }

    private void Update()
    {
        avatar.Rotation(KinMASDeviceConnectionController.Instance.MotionData);

        connectKinmasButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceConnected);

        // Capture can be toggled whenever any link exists; recording is possible only while the
        // device runs, and the editor is locked during a recording.
        motionCaptureButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
        
        motionCaptureButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceRunning);
        
        recordExerciseButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.IsDeviceRunning;

        editorButton.interactable = !KinMASDeviceConnectionController.Instance.IsRecording;

        CheckLinkStatus();
    }

    private void GoToEditor()
    {
        if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
        {
                GameManager.Instance.LoadScene(GameManager.Scene_Exercise_Editor);
        }
        else
        {
                GameManager.Instance.LoadScene(GameManager.Scene_Exercise_Editor);
        }
    }
    private void CheckLinkStatus()
    {
        // Nothing is checked until the user has asked to connect, or while no connection mode is
        // set.
        if (!checkStatus)
        {
            return;
        }

        if (KinMASDeviceConnectionController.Instance.DeviceConnectionMode == DeviceConnectionMode.None)
        {
            return;
        }
        
        // Acting only on a change keeps the disconnect alert and the version check from repeating
        // every frame.
        if (preStatus != KinMASDeviceConnectionController.Instance.DeviceLinkStatus)
        {
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;

            if (preStatus == DeviceLinkStatus.NoLink) /* Device Disconnected */
            {
                // Both calls are toggles: while recording, OnClickRecordButton stops and saves the
                // recording, and OnClickMotionCaptureButton then stops capture or closes the
                // pre-capture canvas.
                if (KinMASDeviceConnectionController.Instance.IsRecording)
                {
                    OnClickRecordButton();
                }

                if (KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null)
                {
                    OnClickMotionCaptureButton();
                }
                new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(R.r_string.msg_device_disconnected)
                    .SetPositiveButton(R.r_string.ok, null).Show();
            }
            else /* Device Connected */
            {
                // The version result is shown through the next frame; an outdated device gets a
                // warning, then an error, and is disconnected once the second dialog is confirmed.
                KinMASDeviceConnectionController.Instance.CheckDeviceVersion(isOutdated =>
                {
                    Observable.NextFrame().SubscribeOnMainThread().Subscribe(_ =>
                    {
                        if (isOutdated)
                        {
                            new AlertDialog.Builer().SetTitle(R.r_string.warnning).SetMessage(R.r_string.error_device_broken)
                                .SetPositiveButton(R.r_string.ok, () =>
                                 {
                                     new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_supprot_usb_only) 
                                     .SetPositiveButton(R.r_string.ok, () =>
                                             {
                                                 MoxiManager.Instance.Disconnect();
                                             }).Show();
                                 })
                                .Show();
                        }
                    });
                });
            }
        }
    }

    private void InitUIText()
    {
        connectKinmasButton.EnableText = R.r_string.connect;
        connectKinmasButton.DisableText = R.r_string.disconnect;

        motionCaptureButton.EnableText = R.r_string.start_motion_capture;
        motionCaptureButton.DisableText = R.r_string.stop_motion_capture;

        recordExerciseButton.EnableText = R.r_string.record_exercise;
        recordExerciseButton.DisableText = R.r_string.stop_record_exercise;

        editorButtonText.text = R.r_string.exercise_editor;
    }

    #region UI Event

    public Text editorButtonText;

    public void OnClickHomeButton()
    {
        checkStatus = false;
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickUserButton()
    {
        UserSettingPanel.SetActive(!UserSettingPanel.activeSelf);
    }

    public void OnClickConnectKinmasButton()
    {   
        if (mainController.CheckKinMASConnection()) //Disconnect
        {
            // Watching stops first, so the coming loss of the link raises no disconnect alert.
            checkStatus = false;
            if (motionCapturePreoperationCanvasObj != null)
            {
                Destroy(motionCapturePreoperationCanvasObj);
            }
            mainController.DisconnectKinMAS();
            motionCaptureButton.SetEnable(true);
        }
        else /* Connect */
        {
            // The current status is recorded before the connection canvas opens, so only a later
            // change to the link counts.
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            checkStatus = true;
            Instantiate(DeviceConnctionCanvas);
        }
    }

    public void OnClickMotionCaptureButton()
    {
        // The same button starts and stops: with capture running or the pre-capture canvas open it
        // cancels both; otherwise it opens the canvas and flips the label.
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
        if (KinMASDeviceConnectionController.Instance.IsRecording)
        {
            // The recording indicator is dismissed before StopRecord writes the exercise to the
            // database.
            if (rsv != null)
            {
                rsv.Dismiss();
                rsv = null;
            }
            mainController.StopRecord();
            recordExerciseButton.SetEnable(true);
            
            new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(R.r_string.edit_exercise_now)
                .SetPositiveButton(R.r_string.ok, () =>
                {
                    GoToEditor();
                }).SetNegativeButton(R.r_string.cancel, null).Show();
        }
        else
        {
            // The entered name, trimmed, becomes the exercise name; StartRecord receives it
            // together with the avatar's current pose as the initial pose.
            new EditorTextDialog.Builer().SetTitle(R.r_string.exercise_name).SetPlaceholder(R.r_string.enter_exercise_name)
                .AddComponent(typeof(FileNameValidation)).SetPositiveButton(R.r_string.start_record_exercise, inputText =>
                {
                    // An empty name, or one of only spaces, is rejected here.
                    if (inputText.Trim() != "")
                    {
                        mainController.StartRecord(inputText.Trim(), avatar.CurrentPose);
                        recordExerciseButton.SetEnable(false);
                        // Any earlier indicator is dismissed, so only one is shown.
                        if (rsv != null)
                        {
                            rsv.Dismiss();
                        }
                        rsv = new RecordingSignalView.Builer().Show();
                    }
                    else
                    {
                        new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(
                                R.r_string.error_exercise_name_empty)
                            .SetPositiveButton(R.r_string.ok, null).Show();
                    }
                }).SetNegativeButton(R.r_string.cancel, null).Show();
        }
    }

    public void OnClickExerciseEditorButton()
    {
        GoToEditor();
    }

    #endregion
}
