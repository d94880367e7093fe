/*
 * Drives the evaluation screen as a step machine: choose a class, then choose a user (team
 * managers only; everyone else is set to themselves), then connect the device, then open the
 * motion-capture preparation canvas. After that, buttons handle practice, recording, watching the
 * recording and moving to the next exercise. Update polls KinMASDeviceConnectionController every
 * frame. It sets button states, moves the live avatar, refreshes the playback and video displays,
 * and reacts to link changes. A recording starts after a 5-second countdown. It ends by a press or
 * through the AutoRecord coroutine. The flags isFirstRecord, isPracticeMode, isWatchRecordedMode
 * and checkStatus are shared between the handlers and Update, and decide which buttons show and
 * which branch each press takes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KinmasMaster.Models;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MoxiEnum;

public class EvaluationUI : MonoBehaviour
{

    public GameObject UserSettingPanel;
    public GameObject selectorPanel;

    // normal evaluation page 
    public GameObject normalControlPanel;
    public KinmasButton connectKinmasButton;
    public KinmasButton motionCaptureButton;
    public KinmasButton practiceButton;
    public KinmasButton recordButton;
    public KinmasButton watchRecordedExerciseButton;
    public KinmasButton nextExerciseButton;
    public Text exerciseInfoText;

    // finish evaluation page 
    public GameObject finishControlPanel;
    public GameObject prefabReport;

    /// <summary>
    /// Taken from the same GameObject in Start. It holds the selected class, user and current
    /// exercise, and performs recording, upload and disconnection.
    /// </summary>
    private EvaluationController mainController;
    /// <summary>
    /// The scene object named "Avatar", rotated every frame from live motion data. It is shifted to
    /// Vector3.right while the display avatar or video panel is open, and back to Vector3.zero when
    /// they close.
    /// </summary>
    private Avatar avatar;
    private ProgressDialog pd;
    /// <summary>
    /// Non-null while the preparation canvas exists. Update, the motion capture button, the
    /// disconnect handler and the device error handler all treat that as capture being on.
    /// </summary>
    private GameObject motionCapturePreoperationCanvasObj;
    /// <summary>
    /// Stays true until the first recording of the current exercise is stopped. It picks
    /// StartRecord or ReRecord, sets the record button label, and hides the watch and next buttons
    /// while true. OnClickNextExerciseButton sets it back to true.
    /// </summary>
    private bool isFirstRecord = true;
    private RecordingSignalView rsv;
    /// <summary>
    /// Holds the dialog created by the last start press. While it is non-null, a record press
    /// dismisses and clears it instead of starting or stopping a recording.
    /// </summary>
    private CountdownDialog countdownDialog;
    /// <summary>
    /// The AutoRecord run started when recording begins. A record press that stops recording stops
    /// it too.
    /// </summary>
    private Coroutine autoRecordCoroutine;
    private bool isPracticeMode = false;
    private bool isWatchRecordedMode = false;
    /// <summary>
    /// Gates CheckLinkStatus. It is set true when a connection is started, and false on disconnect,
    /// home navigation or the connect button's disconnect path.
    /// </summary>
    private bool checkStatus = false;
    /// <summary>
    /// The last link status seen by CheckLinkStatus. Alerts fire only when the live status differs
    /// from it.
    /// </summary>
    private DeviceLinkStatus preStatus;
    private long exerciseTime;
    /// <summary>
    /// When true, EvaluationStep takes the short path. It shows the class list, then returns
    /// straight to the exercise screen, keeping the user and the device link.
    /// </summary>
    private bool isCountinue = false;

    public Text previewReportButtonText;
    public Text nextUserButtonText;
    public Text countinueButtonText;
    public Text finishButtonText;
    public TMP_Text selectEvluationTitleText;
    public Text searchPlaceholderText;
    public TMP_Text cancelButtonText;
    public TMP_Text selectUserTitleText;
    public Text searchUserPlaceholderText;
    public TMP_Text previousButtonText;

    // avatar control
    public GameObject displayAvatarContent;
    public AvatarShowcaseController displayAvatar;
    public Transform displayAvatarBornPosition;
    public Material practiceDisplayColor;
    public Material watchRecordedDisplayColor;
    public GameObject avatarControlBar;
    public Slider progressBar;
    public Button playButton;
    public ToggleGroup speedSelector;
    public TMP_Text speedText;
    public Button repeatButton;
    public Sprite playIcon;
    public Sprite pauseIcon;
    public Color repeatOnColor;
    public Color repeatOffColor;

    // video control
    public GameObject videoContent;
    public VideoControllPanel vcp;

    /* Personal Evaluation */
    private const int STEP_1_SELECT_CLASS = 1;
    private const int STEP_2_SELECT_USER = 2;
    private const int STEP_3_CONNECT_DEVICE = 3;
    private const int STEP_4_MOTION_CAPTURE = 4;
    /// <summary>
    /// Compared with the STEP_ constants in EvaluationStep. NextStep and PreStep move it by one,
    /// and a value matching no constant only activates the selector panel.
    /// </summary>
    private int step = -1;

    // select class page
    public GameObject selectClassPanel;
    public EvaluationSelectorListView evaluationSelectorListView;

    // select user page
    public GameObject selectUserPanel;
    public UserSelectorListView userSelectorListView;

    // device connection page
    public GameObject DeviceConnctionCanvas;
    public GameObject MotionCapturePreoperationCanvas;

    // exercise info
    public GameObject exerciseInfoContent;

    // exercise info - video
    public VideoShowcaseController vsc;
    public GameObject videoContentPanel;
    public GameObject videoControlPanel;
    public TMP_Text videoTimeText;
    public Button videoPlayButton;

    // exericse info - tips
    public GameObject tipsContentPanel;
    public Text tipsTitleText;
    public Text tipsContentText;
    public Slider videoProgressBar;
    public Sprite playVideoIcon;
    public Sprite pauseVideoIcon;

    void Start()
    {
        mainController = GetComponent<EvaluationController>();
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();
        // The error callback may arrive from another thread. The alert is therefore deferred to
        // the next frame on the main thread. Confirming it stops capture, or removes the
        // preparation canvas, through the same toggle as the button.
        mainController.onDeviceError = (errorMsg) =>
        {
            Debug.Log($"Evaluation Error : {errorMsg}");
            Observable.NextFrame()
               .ObserveOnMainThread()
               .SubscribeOnMainThread()
               .Subscribe(_ =>
            {
                new AlertDialog.Builer()
                   .SetTitle(R.r_string.error)
                   .SetMessage(errorMsg)
                   .SetPositiveButton(R.r_string.ok, () =>
                {
                    if (KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null)
                        OnClickMotionCaptureButton();
                })
                   .Show();
            });

        };
        // Visibility and labels are set up before NextStep moves the wizard off its initial value.
        InitView();
        InitUIText();
        NextStep();
    }

    void Update()
    {
        // The live avatar follows device motion data every frame, even while practice or playback
        // is shown.
        avatar.Rotation(KinMASDeviceConnectionController.Instance.MotionData);

        // Recomputed every frame. It shows the connect label while no device is connected and the
        // disconnect label otherwise, so a SetEnable call made in a handler lasts only until the
        // next frame.
        connectKinmasButton.SetEnable(!mainController.CheckKinMASConnection());

        // Capture can be toggled whenever any link exists. It is blocked only on NoLink.
        motionCaptureButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
        // With a connected device, the button shows the start state only when capture is neither
        // running nor preparing. Without a connection it always shows start.
        if (KinMASDeviceConnectionController.Instance.IsDeviceConnected)
            motionCaptureButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceRunning && motionCapturePreoperationCanvasObj == null);
        else
            motionCaptureButton.SetEnable(true);

        recordButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.IsDeviceRunning;
        // Overwrites, every frame, the start_record_exercise label set in InitUIText, choosing
        // between record_exercise and re_record.
        recordButton.EnableText = isFirstRecord ? R.r_string.record_exercise : R.r_string.re_record;

        practiceButton.SetEnable(!isPracticeMode);
        // The watch and next buttons appear only after a first recording of the exercise has been
        // stopped.
        watchRecordedExerciseButton.gameObject.SetActive(!isFirstRecord);
        watchRecordedExerciseButton.SetEnable(!isWatchRecordedMode);
        nextExerciseButton.gameObject.SetActive(!isFirstRecord);

        // The controller's IsLastExercise swaps the per-exercise panel for the finish panel, which
        // holds the report, next-user, continue and finish actions.
        normalControlPanel.SetActive(!mainController.IsLastExercise);
        finishControlPanel.SetActive(mainController.IsLastExercise);

        UpdateControlBar();
        UpdateVideoStatus();
        CheckLinkStatus();
    }

    private void InitView()
    {
        // 是否顯示組織管理者選項
        GameObject.FindGameObjectsWithTag("TeamManagerUI").ToList().ForEach(obj =>
        {
            obj.SetActive(KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager);
        });
    }

    private void UploadRecord()
    {
        // The local dialog is dismissed on both success and failure.
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.uploading).Show();

        mainController.UploadRecord(() =>
        {
            pd.Dismiss();
        }, (errorCode) =>
        {
            pd.Dismiss();
            // NoNetwork gets its own message. Every other error code falls through to the generic
            // server error alert.
            if (ApiErrorCode.NoNetwork == errorCode)
            {
                new AlertDialog.Builer()
                   .SetTitle(R.r_string.error)
                   .SetMessage(R.r_string.error_no_network)
                   .SetPositiveButton(R.r_string.ok)
                   .Show();
                return;
            }
            new AlertDialog.Builer()
               .SetTitle(R.r_string.error)
               .SetMessage(R.r_string.error_server_error)
               .SetPositiveButton(R.r_string.ok)
               .Show();
        });
    }

    private void CheckLinkStatus()
    {
        // Runs every frame from Update, but only after a connection attempt has set checkStatus,
        // and only while a connection mode is chosen.
        if (!checkStatus) return;
        if (KinMASDeviceConnectionController.Instance.DeviceConnectionMode == DeviceConnectionMode.None)
            return;
        // It acts on a change only. Storing the new status first means each transition raises at
        // most one alert or version check.
        if (preStatus != KinMASDeviceConnectionController.Instance.DeviceLinkStatus)
        {
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            if (preStatus == DeviceLinkStatus.NoLink)
            {
                // On disconnect an active recording or a pending countdown is stopped first, then
                // capture or its preparation canvas, and only then is the user told. Both are
                // stopped the same way as a button press.
                if (KinMASDeviceConnectionController.Instance.IsRecording || countdownDialog != null)
                    OnClickRecordButton();
                if (KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null)
                    OnClickMotionCaptureButton();
                new AlertDialog.Builer()
                   .SetTitle(R.r_string.message)
                   .SetMessage(R.r_string.msg_device_disconnected)
                   .SetPositiveButton(R.r_string.ok)
                   .Show();
            }
            else
            {
                // Any change to a status other than NoLink triggers a version check. Its result is
                // handled on the main thread a frame later. If the device is outdated, a warning
                // is followed by an error alert, and only confirming that second alert disconnects
                // through MoxiManager.
                KinMASDeviceConnectionController.Instance.CheckDeviceVersion((isOutdated) =>
                {
                    Observable.NextFrame()
                   .SubscribeOnMainThread()
                   .Subscribe(_ =>
                {
                    if (isOutdated)
                        new AlertDialog.Builer()
                        .SetTitle(R.r_string.warnning)
                        .SetMessage(R.r_string.error_device_broken)
                        .SetPositiveButton(R.r_string.ok, () =>
                        {
                            new AlertDialog.Builer()
                                    .SetTitle(R.r_string.error)
                                    .SetMessage(R.r_string.error_supprot_usb_only)
                                    .SetPositiveButton(R.r_string.ok, () =>
                                    {
                                        MoxiManager.Instance.Disconnect();
                                    })
                                    .Show();
                        })
                        .Show();
                });
               });
            }
        }
    }

    IEnumerator AutoRecord()
    {
        // WaitForSeconds uses scaled time. With an exercise_time of 30, for example, the call
        // comes 30 game-seconds after recording begins.
        yield return new WaitForSeconds(mainController.CurrentClassExercise.exercise_time);
        // A zero-length countdown dialog is used to run OnClickRecordButton through the same path
        // as a user press.
        new CountdownDialog.Builer()
           .SetCountdown(0)
           .SetCountdownFinishListener(() =>
        {
            OnClickRecordButton();
        })
           .Show();
    }

    private void InitUIText()
    {
        previewReportButtonText.text = R.r_string.preview_report;
        nextUserButtonText.text = R.r_string.next_user;
        countinueButtonText.text = R.r_string.countinue_evaluation;
        finishButtonText.text = R.r_string.finish;

        selectEvluationTitleText.text = R.r_string.select_evaluation;
        searchPlaceholderText.text = R.r_string.search;
        cancelButtonText.text = R.r_string.cancel;

        selectUserTitleText.text = R.r_string.select_user;
        searchUserPlaceholderText.text = R.r_string.search;
        previousButtonText.text = R.r_string.previous;

        // control page text
        connectKinmasButton.EnableText = R.r_string.connect;
        connectKinmasButton.DisableText = R.r_string.disconnect;

        motionCaptureButton.EnableText = R.r_string.start_motion_capture;
        motionCaptureButton.DisableText = R.r_string.stop_motion_capture;

        practiceButton.EnableText = R.r_string.practice_exercise;
        practiceButton.DisableText = R.r_string.stop_practice_exercise;

        recordButton.EnableText = R.r_string.start_record_exercise;
        recordButton.DisableText = R.r_string.stop_record_exercise;

        watchRecordedExerciseButton.EnableText = R.r_string.watch_recorded_exercise;
        watchRecordedExerciseButton.DisableText = R.r_string.stop_watch_recorded_exercise;

        nextExerciseButton.EnableText = R.r_string.next_exercise;
    }

    /*
        Normal Evaluation
    */

    public void OnClickHomeButton()
    {
        // Clearing checkStatus stops CheckLinkStatus from reacting while the home scene loads.
        checkStatus = false;
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickUserButton()
    {
        this.UserSettingPanel.SetActive(!this.UserSettingPanel.activeSelf);
    }

    public void OnClickConnectKinmasButton()
    {
        // This acts as a toggle on the controller's connection check.
        if (mainController.CheckKinMASConnection())
        {
            // checkStatus is cleared before disconnecting so that the resulting NoLink does not
            // raise the disconnect alert or stop-capture path in CheckLinkStatus.
            checkStatus = false;
            if (motionCapturePreoperationCanvasObj != null)
                Destroy(motionCapturePreoperationCanvasObj);
            DisconnectDevice();

            connectKinmasButton.SetEnable(true);
        }
        else
        {
            // Seeding preStatus with the current status means only later changes are reported.
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            checkStatus = true;
            // No OnSuccess or OnFail handlers are attached here, unlike ConnectDevice, so this
            // path never moves the wizard step.
            Instantiate(DeviceConnctionCanvas);
            connectKinmasButton.SetEnable(false);
        }
    }

    public void OnClickMotionCaptureButton()
    {
        // An open preparation canvas counts as "on": the press removes it and makes no new one.
        bool isPreparing = motionCapturePreoperationCanvasObj != null;
        if (isPreparing)
            Destroy(motionCapturePreoperationCanvasObj);

        // A running capture is stopped by the controller. Starting only opens the preparation
        // canvas, and only when the press did not just close one.
        if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
            StopMotionCapture();
        else if (!isPreparing)
            StartMotionCapture();
    }

    public void OnClickPracticeButton()
    {
        // Watch mode is toggled off first, so practice and watch playback are never open together.
        if (isWatchRecordedMode)
            OnClickWatchRecordedExerciseButton();

        isPracticeMode = !isPracticeMode;

        // For the MM form, practice shows the exercise video when description_media is set and the
        // practice avatar otherwise. Other forms always use the avatar.
        if (mainController.KinmasReportForm == KinmasReportForm.MM)
        {
            if (isPracticeMode)
            {
                if (string.IsNullOrEmpty(mainController.CurrentClassExercise.description_media))
                {
                    CloseVideoControlPanel();
                    ShowDisplayAvatar("Practice");
                }
                else
                {
                    CloseDisplayAvatar();
                    ShowVideoControlPanel();
                }
            }
            else
            {
                // Turning practice off closes both the avatar and the video, whichever was shown.
                CloseDisplayAvatar();
                CloseVideoControlPanel();
            }
        }
        else
        {
            if (isPracticeMode)
                ShowDisplayAvatar("Practice");
            else
            {
                CloseDisplayAvatar();
                Debug.Log("OnClickPracticeButton");
            }
        }

    }

    public void OnClickRecordButton()
    {
        // A press during the countdown cancels it. The button returns to its start state and
        // nothing is recorded.
        if (countdownDialog != null)
        {
            countdownDialog.Dismiss();
            countdownDialog = null;
            recordButton.SetEnable(true);
            return;
        }
        if (KinMASDeviceConnectionController.Instance.IsRecording)
        {
            // Stopping a recording also ends the automatic timer and the recording signal. It then
            // marks that a recording exists, which switches later starts to ReRecord and reveals
            // the watch and next buttons.
            StopCoroutine(autoRecordCoroutine);
            rsv?.Dismiss();
            rsv = null;
            isFirstRecord = false;
            mainController.StopRecord();
            recordButton.EnableText = R.r_string.re_record;
            recordButton.SetEnable(true);
        }
        else
        {
            // Starting disables the button and begins a 5-second countdown. Only when it finishes
            // does recording begin, with the signal view and the AutoRecord timer.
            recordButton.SetEnable(false);
            countdownDialog =
                new CountdownDialog.Builer()
               .SetCountdown(5)
               .SetCountdownFinishListener(() =>
                {

                    rsv = new RecordingSignalView.Builer().Show();
                    exerciseTime = System.DateTime.Now.Ticks;

                    if (isFirstRecord)
                        mainController.StartRecord();
                    else
                        mainController.ReRecord();

                    autoRecordCoroutine = StartCoroutine(AutoRecord());
                })
               .Show();
        }
    }

    public void OnClickWatchRecordedExerciseButton()
    {
        // This mirrors OnClickPracticeButton: practice is turned off before watch mode toggles.
        if (isPracticeMode)
            OnClickPracticeButton();

        isWatchRecordedMode = !isWatchRecordedMode;
        if (isWatchRecordedMode)
        {
            ShowDisplayAvatar("WatchRecorded");
        }
        else
        {
            Debug.Log("OnClickWatchRecordedExerciseButton");
            CloseDisplayAvatar();
        }
    }

    public void OnClickNextExerciseButton()
    {
        // The per-exercise flags are reset before advancing. Because they are set directly rather
        // than through the toggles, CloseDisplayAvatar below is what closes any open avatar or
        // video.
        isPracticeMode = false;
        isWatchRecordedMode = false;
        isFirstRecord = true;
        mainController.NextExercise();
        Debug.Log("OnClickNextExerciseButton");
        CloseDisplayAvatar();
        // IsLastExercise is read after NextExercise. Reaching it hides the exercise name and
        // uploads the records, while Update switches to the finish panel.
        if (mainController.IsLastExercise)
        {
            exerciseInfoText.gameObject.SetActive(false);
            UploadRecord();
        }
        else
        {
            exerciseInfoText.text = mainController.CurrentClassExercise.exercise_name;
        }
    }

    public void OnClickGenerateReportButton()
    {
        // MM and General share the Report prefab and pass the form along. MelnoTix and DALNETRO
        // have their own prefabs. Any other form value does nothing.
        switch (mainController.KinmasReportForm)
        {
            case KinmasReportForm.MM:
            case KinmasReportForm.General:
                Instantiate(Resources.Load<GameObject>("Prefab/Report")).GetComponent<ReportUI>()
               .PreviewReport(mainController.SelectedUser, mainController.CurrentEvaluationRecordList, mainController.KinmasReportForm);
                break;
            case KinmasReportForm.MelnoTix:
                Instantiate(Resources.Load<GameObject>("Prefab/ReportMelnoTix")).GetComponent<ReportMelnoTixUI>()
               .PreviewReport(mainController.SelectedUser, mainController.CurrentEvaluationRecordList);
                break;
            case KinmasReportForm.DALNETRO:
                Instantiate(Resources.Load<GameObject>("Prefab/ReportDALNETRO")).GetComponent<ReportDalnetroUI>()
               .PreviewReport(mainController.SelectedUser, mainController.CurrentEvaluationRecordList);
                break;
        }
    }

    /*
        Assist Evaluation
    */
    public void OnClickNextUserButton()
    {
        mainController.SelectedClass = mainController.SelectedClass; // 重置當前動作
        // This re-enters step 2 on the normal path. Team managers get the user list and the device
        // is disconnected. Other members are set to themselves and go straight on to device
        // connection.
        step = STEP_2_SELECT_USER;
        EvaluationStep();
    }

    public void OnClickFinishButton()
    {
        // Step 1 on the normal path also disconnects the device.
        step = STEP_1_SELECT_CLASS;
        EvaluationStep();
    }

    public void OnClickExerciseInfoButton()
    {
        ShowExerciseInfo();
    }

    public void OnClickCloseExerciseInfoButton()
    {
        CloseExerciseInfo();
    }

    public void OnClickCountinueButton()
    {
        step = STEP_1_SELECT_CLASS;
        // With isCountinue set, step 1 keeps the device connected. Picking a class then reaches
        // the continue branch of step 2, which returns to the exercise screen with the same user.
        isCountinue = true;
        EvaluationStep();
    }


    /*
        Avatar Controll Event
    */
    public void ShowDisplayAvatar(string mode)
    {
        // The live avatar is moved aside for the display avatar. The progress dialog stays up
        // until CreateAvatar's callback has run InitDisplayAvatar.
        avatar.transform.localPosition = Vector3.right;

        ProgressDialog pd = new ProgressDialog.Builder().Show();
        displayAvatar.CreateAvatar(displayAvatarBornPosition, () =>
        {
            InitDisplayAvatar(mode);
            pd.Dismiss();
        });

        displayAvatarContent.SetActive(true);
        avatarControlBar.SetActive(true);
    }

    public void CloseDisplayAvatar()
    {
        // This also closes the video panel, so one call clears whichever practice display was
        // open.
        avatar.transform.localPosition = Vector3.zero;
        displayAvatar.DestroyAvatar();
        displayAvatarContent.SetActive(false);
        avatarControlBar.SetActive(false);
        CloseVideoControlPanel();
    }

    private void InitDisplayAvatar(string mode)
    {
        switch (mode)
        {
            case "Practice":
                // When practice data is missing, CheckPracticeMotionDataExist returns false and
                // calls back later. A loading dialog is held in the field pd until then. On
                // success this method runs again with the same mode. On failure the alert's OK
                // toggles practice off.
                if (!mainController.CheckPracticeMotionDataExist((isSuccess) =>
                {
                    pd?.Dismiss();
                    if (isSuccess)
                        InitDisplayAvatar(mode);
                    else
                        new AlertDialog.Builer()
                           .SetTitle(R.r_string.error)
                           .SetMessage(R.r_string.error_download_fail)
                           .SetPositiveButton(R.r_string.ok,()=>{ OnClickPracticeButton(); })
                           .Show();
                }))
                {
                    pd = new ProgressDialog.Builder().SetMessage(R.r_string.loading).Show();
                    break;
                }
                // The practice avatar starts from the exercise's initial_pose_id, cast to
                // InitialPose, and is recoloured to mark it as practice.
                displayAvatar.Init(mainController.GetPracticeMotionData(), (InitialPose)mainController.CurrentClassExercise.initial_pose_id);
                displayAvatar.GetComponentInChildren<Avatar>().ChangeMainColor(practiceDisplayColor);
                break;
            case "WatchRecorded":
                {
                    // The recorded playback starts from the live avatar's current pose.
                    Avatar avatar = GameObject.Find("Avatar").GetComponentInChildren<Avatar>();
                    displayAvatar.Init(mainController.GetRecordMotionData(), avatar.CurrentPose);
                }
                break;
        }
        // The control bar is shown again here, because InitVideoControlPanel may have hidden it.
        avatarControlBar.SetActive(true);
    }

    public void OnClickPlayButton()
    {
        if (displayAvatar.IsPlaying)
        {
            displayAvatar.Pause();
        }
        else
        {
            displayAvatar.Play();
        }
    }

    public void OnClickVideoFastForwardButton()
    {
        // The progress bar is refreshed at once after a seek instead of waiting for Update.
        displayAvatar.FastForward();
        UpdateProgressBar();
    }

    public void OnClickVideoFastRewindButton()
    {
        displayAvatar.FastRewind();
        UpdateProgressBar();
    }

    public void OnClickSpeedButton()
    {
        speedSelector.gameObject.SetActive(true);
    }

    public void OnSpeedChange()
    {
        // Only the toggle that is on applies its speed, and the selector closes after a choice.
        foreach (Toggle toggle in speedSelector.ActiveToggles().ToArray())
        {
            if (toggle.isOn)
            {
                // Toggle names carry the speed, for example "1.5x" parses to 1.5, so renaming a
                // toggle changes or breaks the speed. The dot is read under any locale.
                displayAvatar.SetSpeed(float.Parse(toggle.name.Replace("x", ""), System.Globalization.CultureInfo.InvariantCulture));
                speedText.text = toggle.name;
                speedSelector.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickRepeatButton()
    {
        // The button colour follows the repeat flag after each toggle.
        displayAvatar.IsRepeatMode = !displayAvatar.IsRepeatMode;
        repeatButton.image.color = displayAvatar.IsRepeatMode ? repeatOnColor : repeatOffColor;
    }

    /// <summary>
    /// Called from Update every frame, so the play icon and progress track the display avatar
    /// continuously.
    /// </summary>
    private void UpdateControlBar()
    {
        UpdatePlayButton();
        UpdateProgressBar();
    }

    private void UpdatePlayButton()
    {
        playButton.image.sprite = displayAvatar.IsPlaying ? pauseIcon : playIcon;
    }

    private void UpdateProgressBar()
    {
        progressBar.value = displayAvatar.Progress;
    }

    #region Video Control

    public void ShowVideoControlPanel()
    {
        videoContent.SetActive(true);
        // The live avatar is moved aside the same way as for the display avatar.
        avatar.transform.localPosition = Vector3.right;
        InitVideoControlPanel();
    }

    public void CloseVideoControlPanel()
    {
        videoContent.SetActive(false);
        avatar.transform.localPosition = Vector3.zero;
    }

    public void InitVideoControlPanel()
    {
        videoContent.SetActive(true);
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.downloading).Show();
        // Description media is downloaded first. On success, the video replaces the avatar control
        // bar. On failure, the video area is hidden, the bar is shown and an error alert appears.
        mainController.GetDescriptionMedia((isSuccess, path) =>
        {
            pd.Dismiss();
            if (isSuccess)
            {
                videoContent.SetActive(true);
                avatarControlBar.SetActive(false);
                vcp.Init(path);
            }
            else
            {
                videoContent.SetActive(false);
                avatarControlBar.SetActive(true);
                new AlertDialog.Builer()
               .SetTitle(R.r_string.error)
               .SetMessage(R.r_string.error_download_fail)
               .SetPositiveButton(R.r_string.ok)
               .Show();
            }
        });
    }

    #endregion

    private void NextStep()
    {
        // Together with EvaluationStep this forms the wizard. Callbacks from list clicks and
        // device connection advance it.
        step++;
        EvaluationStep();
    }

    private void PreStep()
    {
        step--;
        // Normal members never see the user page, so going back skips step 2. From step 3, a
        // Normal member goes 3 to 1, while a team manager goes 3 to 2.
        if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal && step == STEP_2_SELECT_USER)
        {
            step--; // skip step 2 (select user page)
        }
        EvaluationStep();
    }

    private void EvaluationStep()
    {
        // The selector panel is shown on every step. Only the continue branch of step 2 and step 4
        // hide it.
        selectorPanel.SetActive(true);
        if (isCountinue)
        {
            switch (step)
            {
                case STEP_1_SELECT_CLASS:
                    ShowSelectClassPanel();
                    CloseSelectUserPanel();
                    exerciseInfoText.gameObject.SetActive(false);
                    break;
                case STEP_2_SELECT_USER:
                    exerciseInfoText.gameObject.SetActive(true);
                    exerciseInfoText.text = mainController.CurrentClassExercise.exercise_name;
                    selectorPanel.SetActive(false);
                    isCountinue = false;
                    break;
            }
        }
        else
        {
            switch (step)
            {
                case STEP_1_SELECT_CLASS:
                    ShowSelectClassPanel();
                    CloseSelectUserPanel();
                    DisconnectDevice();
                    exerciseInfoText.gameObject.SetActive(false);
                    break;
                case STEP_2_SELECT_USER:
                    CloseSelectClassPanel();
                    exerciseInfoText.gameObject.SetActive(true);
                    exerciseInfoText.text = mainController.CurrentClassExercise.exercise_name;
                    if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                    {
                        ShowSelectUserPanel();
                        DisconnectDevice();
                    }
                    else
                    {
                        // Any member who is not a team manager is set to their own
                        // team_member_info, looked up by team_id and member id. NextStep then runs
                        // step 3 immediately.
                        team_member_info self = DBHelper.Instance.teamMemberInfoDao.Get(KinmasPrefs.GetAccountInfo().team_id, KinmasPrefs.GetMemberID());
                        mainController.SelectedUser = self;
                        NextStep();
                    }
                    break;
                case STEP_3_CONNECT_DEVICE:
                    CloseSelectUserPanel();
                    // This opens the connection canvas. Success moves to step 4, a user cancel
                    // goes back, and other failures reopen the canvas.
                    ConnectDevice();
                    break;
                case STEP_4_MOTION_CAPTURE:
                    selectorPanel.SetActive(false);
                    // Step 4 only opens the preparation canvas. Capture itself is started
                    // elsewhere.
                    StartMotionCapture();
                    break;
            }
        }
    }
    /*
        Select Class Page
    */
    private void ShowSelectClassPanel()
    {
        selectClassPanel.SetActive(true);
        InitEvaluationSelectorListView();
    }

    private void CloseSelectClassPanel()
    {
        selectClassPanel.SetActive(false);
    }

    private void InitEvaluationSelectorListView()
    {
        // The list is reloaded from the database each time the panel opens. onItemClick is
        // assigned rather than added, so handlers do not pile up.
        evaluationSelectorListView.SetValue(GetEvaluationValue());

        evaluationSelectorListView.onItemClick = (gameObject, index, item) =>
        {
            mainController.SelectedClass = item;
            exerciseInfoText.text = mainController.CurrentClassExercise.exercise_name;
            NextStep();
        };
    }

    private List<site_class_info> GetEvaluationValue(string searchText = "")
    {
        List<site_class_info> dbdata = DBHelper.Instance.siteClassInfoDao.GetByTeamId(KinmasPrefs.GetAccountInfo().team_id);

        // An empty search returns the database list unchanged.
        if (searchText == "")
            return dbdata;

        List<site_class_info> list = new List<site_class_info>();
        dbdata.ForEach(sci =>
        {
            // string.Contains is ordinal and case-sensitive. For example, "Arm" matches "Arm
            // Raise" but not "arm raise".
            if (sci.class_name.Contains(searchText))
                list.Add(sci);
        });

        return list;
    }

    public void OnSearchClassTextChange(string searchText)
    {
        // Each text change refilters from a fresh database read.
        evaluationSelectorListView.SetValue(GetEvaluationValue(searchText));
    }

    public void OnClickCancelButtonSelectClass()
    {
        GameManager.Instance.LoadPreScene();
    }

    /*
        Select User Page
    */
    private void ShowSelectUserPanel()
    {
        selectUserPanel.SetActive(true);
        InitUserSelectorListView();
    }

    private void CloseSelectUserPanel()
    {
        selectUserPanel.SetActive(false);
    }

    private void InitUserSelectorListView()
    {
        // This is the same pattern as the class list: fresh data on open and one replaceable click
        // handler.
        userSelectorListView.SetValue(GetUserValue());

        userSelectorListView.onItemClick = (gameObject, index, item) =>
        {
            mainController.SelectedUser = item;
            NextStep();
        };
    }

    private List<team_member_info> GetUserValue(string searchText = "")
    {
        // All members of the account's team are loaded. The search below filters by name with the
        // same case-sensitive match.
        List<team_member_info> dbdata = DBHelper.Instance.teamMemberInfoDao.GetAll(KinmasPrefs.GetAccountInfo().team_id);
        if (searchText == "")
            return dbdata;

        List<team_member_info> list = new List<team_member_info>();
        dbdata.ForEach(tmi =>
        {
            if (tmi.name.Contains(searchText))
                list.Add(tmi);
        });

        return list;
    }

    public void OnSearchUserTextChange(string searchText)
    {
        userSelectorListView.SetValue(GetUserValue(searchText));
    }

    public void OnClickPreviousButtonSelectUser()
    {
        PreStep();
    }

    /*
        Connect Device
    */
    private void ConnectDevice()
    {
        // Link watching starts here. Each call makes a new canvas with its own handlers, so a
        // retry after a failure opens another canvas.
        checkStatus = true;
        var deviceConnectionController = Instantiate(DeviceConnctionCanvas).GetComponent<DeviceConnectionController>();
        deviceConnectionController.OnSuccess += OnDeviceConnectSuccess;
        deviceConnectionController.OnFail += OnDeviceConnectFail;
    }

    private void DisconnectDevice()
    {
        checkStatus = false;
        mainController.DisconnectKinMAS();
    }

    private void OnDeviceConnectSuccess()
    {
        NextStep();
    }

    private void OnDeviceConnectFail(MoxiConnectionCode errorCode, string msg)
    {
        // Only a user cancel steps back. Every other error code retries the connection.
        if (errorCode == MoxiConnectionCode.Error_UserCancel)
            PreStep();
        else
            ConnectDevice();
    }

    /*
        Motion Capture
    */
    public void StartMotionCapture()
    {
        // The reference is kept so that Update, the toggles and the error and disconnect handlers
        // can tell that preparation is in progress.
        motionCapturePreoperationCanvasObj = Instantiate(MotionCapturePreoperationCanvas);
    }
    private void StopMotionCapture()
    {
        mainController.StopMotionCapture();
    }

    /*
        Exercise T&T
    */
    private void ShowExerciseInfo()
    {
        var exercise = mainController.CurrentClassExercise;
        // With neither text nor media, only a message is shown and the info panel stays closed.
        if (string.IsNullOrEmpty(exercise.description) && string.IsNullOrEmpty(exercise.description_media))
        {
            new AlertDialog.Builer()
               .SetTitle(R.r_string.message)
               .SetMessage(R.r_string.msg_no_tips)
               .SetPositiveButton(R.r_string.ok)
               .Show();
            return;
        }
        exerciseInfoContent.SetActive(true);

        // The video and tips halves are shown independently, each only when its field is
        // non-empty.
        if (string.IsNullOrEmpty(exercise.description_media))
        {
            videoContentPanel.SetActive(false);
        }
        else
        {
            videoContentPanel.SetActive(true);
            InitVideoPlayer();
        }

        if (string.IsNullOrEmpty(exercise.description))
        {
            tipsContentPanel.SetActive(false);
        }
        else
        {
            tipsContentPanel.SetActive(true);
            InitTips(exercise.exercise_name, exercise.description);
        }
    }

    private void CloseExerciseInfo()
    {
        exerciseInfoContent.SetActive(false);
    }

    private void InitVideoPlayer()
    {
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.downloading).Show();
        // The description media path comes from the controller. On failure the video panel stays
        // visible with an error alert.
        mainController.GetDescriptionMedia((isSuccess, path) =>
        {
            pd.Dismiss();
            if (isSuccess)
            {
                vsc.Init(path);
            }
            else
            {
                new AlertDialog.Builer()
                   .SetTitle(R.r_string.error)
                   .SetMessage(R.r_string.error_download_fail)
                   .SetPositiveButton(R.r_string.ok)
                   .Show();
            }
        });
    }

    private void InitTips(string title, string content)
    {
        tipsTitleText.text = $"{title} {R.r_string.tips}";
        tipsContentText.text = content;
    }

    private void UpdateVideoStatus()
    {
        videoProgressBar.value = vsc.Progress;

        // The whole seconds are split into hours, minutes and seconds. For example, 3725 shows as
        // 01:02:05.
        int seconds = (int)vsc.CurrentTime;
        videoTimeText.text = string.Format("{0:00}:{1:00}:{2:00}", seconds / 60 / 60, seconds / 60 % 60, seconds % 60);
        videoPlayButton.image.sprite = vsc.IsPlaying ? pauseVideoIcon : playVideoIcon;
        // While the video is paused, the controls are forced visible every frame, so the
        // pointer-exit handler hides them only during playback.
        if (!vsc.IsPlaying) videoControlPanel.SetActive(true);
    }

    public void OnPointerEnterVideoPlayer()
    {
        videoControlPanel.SetActive(true);
    }
    public void OnPointerExitVideoPlayer()
    {
        videoControlPanel.SetActive(false);
    }
    public void OnClickVideoPlayButton()
    {
        if (vsc.IsPlaying)
            vsc.Pause();
        else
            vsc.Play();
    }

    public void OnClickCloseVideoButton()
    {
        // Unlike CloseExerciseInfo, this also stops the video.
        exerciseInfoContent.SetActive(false);
        vsc.Stop();
    }

}
