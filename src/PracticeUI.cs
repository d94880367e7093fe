/*
 * Runs the practice screen as a five-step wizard. The user chooses an exercise, chooses a standard
 * or history record, sets rounds and times, connects the motion device, then calibrates and
 * practices against a timer. The integer step is moved by NextStep, PreStep and ShowSelector, and
 * PracticeStep then shows and hides panels for the new value, sometimes advancing on its own when
 * a step is already satisfied. Every frame Update feeds device motion data to the scene avatar,
 * refreshes button states and video readouts, and watches the device link for changes. Practice
 * alternates a rest countdown dialog with a one-second coroutine timer, using round and time
 * values held on PracticeController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KinmasMaster.Models;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using Toggle = UnityEngine.UI.Toggle;
using MoxiEnum;

/// <summary>
/// Needs a PracticeController on the same GameObject and a scene object named "Avatar" with an
/// Avatar component. Start looks up both, and Update uses them every frame.
/// </summary>
public class PracticeUI : MonoBehaviour
{
    public GameObject UserSettingPanel;
    public GameObject selectorPanel;
    public KinmasButton connectKinmasButton;
    public KinmasButton motionCaptureButton;
    public KinmasButton practiceButton;
    public KinmasButton finishPracticeButton;
    public Text exerciseInfoText;

    private PracticeController mainController;
    private Avatar avatar;
    /// <summary>
    /// Holds the loading dialog that InitDisplayAvatar shows while motion data is fetched. Several
    /// other methods declare a local with the same name for their own dialogs.
    /// </summary>
    private ProgressDialog pd;
    /// <summary>
    /// Non-null while the calibration canvas exists, which marks motion capture as being prepared
    /// for UpdateUI, CheckLinkStatus and the motion capture button. Once Destroy takes effect at
    /// the end of the frame, Unity's overloaded null check reports it as null.
    /// </summary>
    private GameObject motionCapturePreoperationCanvasObj = null;

    /// <summary>
    /// One-based round counter shown as current/total. InitPracticeTimer resets it to 1, and it
    /// rises by one after each finished practice period.
    /// </summary>
    private int currentFrequency = 1;
    /// <summary>
    /// Gates CheckLinkStatus. It is turned on when a connection canvas opens and turned off on
    /// leaving for home or disconnecting, so link changes are ignored outside a connection session.
    /// </summary>
    private bool checkStatus = false;
    /// <summary>
    /// The last link status CheckLinkStatus acted on. Work happens only when the live status
    /// differs from it, so each transition is handled once rather than every frame.
    /// </summary>
    DeviceLinkStatus preStatus;

    /// <summary>
    /// True from StartPractice until StopPractice runs or the final-round dialog is confirmed.
    /// While it is set, the practice button shows its stop text.
    /// </summary>
    private bool isPracticing;

    #region avatar

    public TMP_Text selectExerciseTitleText;
    public Text searchExercisePlaceholderText;
    public TMP_Text nextButtonText;
    public TMP_Text selectPracticeModeTitleText;
    public TMP_Text selectStandardTitleText;
    public TMP_Text selectHistoryTitleText;
    public Text searchHistoryRecordPlaceholderText;
    public TMP_Text previousButtonText;
    public TMP_Text setTimerTitleText;
    public TMP_Text frequncyTitleText;
    public TMP_Text practiceTimeTitleText;
    public TMP_Text restTimeTitleText;
    public TMP_Text startButtonText;
    public TMP_Text timerFrequncyTitleText;
    public TMP_Text timerTimeTitleText;

    #endregion

    #region outer

    public AvatarShowcaseController displayAvatar;

    public Transform displayAvatarBornPosition;

    public Material practiceDisplayColor;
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

    public GameObject videoContent;
    public VideoControllPanel vcp;

    #endregion

    #region selector

    /// <summary>
    /// Step values matched in PracticeStep. The step starts at 0, and Start's NextStep moves it to
    /// 1. Any value outside 1 to 5 matches no case and only shows the selector panel.
    /// </summary>
    const int STEP_1_SELECT_EXERCISE = 1;
    const int STEP_2_SELECT_PRACTICE_MODEL = 2;
    const int STEP_3_SET_TIMER = 3;
    const int STEP_4_CONNECT_DEVICE = 4;
    const int STEP_5_MOTION_CAPTURE = 5;

    /// <summary>
    /// Current wizard position. Change it only through NextStep, PreStep or ShowSelector so that
    /// PracticeStep runs for the new value.
    /// </summary>
    private int step;

    public GameObject selectExercisePanel;
    public ExerciseSelectorListView exerciseSelectorListView;
    public Button nextStepButton;

    public GameObject selectedExerciseInfoContent;

    public VideoShowcaseController selectedExerciseVsc;
    public GameObject selectedExerciseVideoContentPanel;
    public GameObject selectedExerciseVideoControlPanel;
    public TMP_Text selectedExerciseVideoTimeText;
    public Button selectedExerciseVideoPlayButton;
    public GameObject selectedExerciseTipsContentPanel;
    public Text selectedExerciseTipsTitleText;
    public Text selectedExerciseTipsContentText;
    public Slider selectedExerciseVideoProgressBar;
    public Sprite selectedExercisePlayVideoIcon;
    public Sprite selectedExercisePauseVideoIcon;

    public GameObject selectPracticeModelPanel;
    public Button standardRecordButton;
    public RecordFileListView historyRecordListView;

    public GameObject setTimerPanel;
    public TMP_InputField frequncyInputFiled;
    public TMP_InputField minInputFiledPracticeTime;
    public TMP_InputField secInputFiledPracticeTime;
    public TMP_InputField minInputFiledRestTime;
    public TMP_InputField secInputFiledRestTime;

    public GameObject DeviceConnctionCanvas;

    public GameObject MotionCapturePreoperationCanvas;

    #endregion

    #region exerciseinfo

    public GameObject exerciseInfoContent;
    public VideoShowcaseController vsc;
    public GameObject videoContentPanel;
    public GameObject videoControlPanel;
    public TMP_Text videoTimeText;
    public Button videoPlayButton;
    public GameObject tipsContentPanel;
    public Text tipsTitleText;
    public Text tipsContentText;
    public Slider videoProgressBar;
    public Sprite playVideoIcon;
    public Sprite pauseVideoIcon;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        mainController = GetComponent<PracticeController>();
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();

        InitUIText();

        // The step is still 0 here, so this opens step 1, the exercise list.
        NextStep();
    }


    // Update is called once per frame
    void Update()
    {
        // Applies the device's latest motion data to the scene avatar every frame, whether or not
        // practice is running.
        avatar.Rotation(KinMASDeviceConnectionController.Instance.MotionData);

        UpdateUI();

        UpdateControlBar();

        UpdateVideoStatus();

        CheckLinkStatus();

        UpdateSelectedExerciseVideoStatus();
    }

    private void UpdateUI()
    {
        // The connect button shows its connect text only while no connection exists, and its
        // disconnect text otherwise.
        connectKinmasButton.SetEnable(!mainController.CheckKinMASConnection());
        // Motion capture is clickable whenever any link exists. With a connected device, the start
        // text appears only if capture is not running and no calibration canvas is open. Without a
        // device, the start text always shows.
        motionCaptureButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.DeviceLinkStatus != DeviceLinkStatus.NoLink;
        if (KinMASDeviceConnectionController.Instance.IsDeviceConnected)
        {
            motionCaptureButton.SetEnable(!KinMASDeviceConnectionController.Instance.IsDeviceRunning && motionCapturePreoperationCanvasObj == null);
        }
        else
        {
            motionCaptureButton.SetEnable(true);
        }

        // The label toggles between start and stop with isPracticing, but the button can be
        // pressed only while the device is running.
        practiceButton.SetEnable(!isPracticing);
        practiceButton.GetComponent<Button>().interactable = KinMASDeviceConnectionController.Instance.IsDeviceRunning;
    }

    private void CheckLinkStatus()
    {
        // Does nothing unless a connection session is being watched and some connection mode is
        // selected.
        if (!checkStatus || KinMASDeviceConnectionController.Instance.DeviceConnectionMode == DeviceConnectionMode.None) return;

        if (preStatus != KinMASDeviceConnectionController.Instance.DeviceLinkStatus)
        {
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;

            if (preStatus == DeviceLinkStatus.NoLink)
            {
                // A lost link during capture or calibration reuses the motion capture button
                // handler before the user is told. That handler closes the calibration canvas, or
                // stops practice and then capture.
                if (KinMASDeviceConnectionController.Instance.IsDeviceRunning || motionCapturePreoperationCanvasObj != null)
                {
                    OnClickMotionCaptureButton();
                }

                new AlertDialog.Builer()
                    .SetTitle(R.r_string.message).SetMessage(R.r_string.msg_device_disconnected)
                    .SetPositiveButton(R.r_string.ok, null)
                    .Show();
            }
            else
            {
                // On any status other than NoLink, the device version is checked. The callback is
                // moved to the main thread on the next frame with UniRx before any dialog is
                // built, so Unity UI objects are created on the main thread whichever thread the
                // callback runs on.
                KinMASDeviceConnectionController.Instance.CheckDeviceVersion(isOutdated =>
                {
                    Observable.NextFrame().SubscribeOnMainThread().Subscribe(_ =>
                    {
                        if (isOutdated)
                        {
                            // An outdated device gets two dialogs in a row. Confirming the second
                            // one disconnects through MoxiManager.
                            new AlertDialog.Builer()
                                .SetTitle(R.r_string.warnning).SetMessage(R.r_string.error_device_broken)
                                .SetPositiveButton(R.r_string.ok, () =>
                                {
                                    new AlertDialog.Builer()
                                        .SetTitle(R.r_string.error).SetMessage(R.r_string.error_supprot_usb_only)
                                        .SetPositiveButton(R.r_string.ok, () =>
                                        {
                                            MoxiManager.Instance.Disconnect();
                                        })
                                        .Show();
                                })
                                .Show();
                        }
                    });
                });
            }
        }
    }
    
    /// <summary>
    /// Fills every label, plus the enable and disable texts of the connect, motion capture and
    /// practice buttons, from R.r_string. The finish button gets only an enable text.
    /// </summary>
    private void InitUIText()
    {
        selectExerciseTitleText.text = R.r_string.select_exercise;
        searchExercisePlaceholderText.text = R.r_string.search;
        nextButtonText.text = R.r_string.next;
        
        selectPracticeModeTitleText.text = R.r_string.select_record;
        selectStandardTitleText.text = R.r_string.practice_standard;
        selectHistoryTitleText.text = R.r_string.practice_history;
        searchHistoryRecordPlaceholderText.text = R.r_string.search;
        previousButtonText.text = R.r_string.previous;

        setTimerTitleText.text = R.r_string.practice_set_timer;
        frequncyTitleText.text = R.r_string.practice_round;
        practiceTimeTitleText.text = R.r_string.practice_time;
        restTimeTitleText.text = R.r_string.practice_rest_time;
        startButtonText.text = R.r_string.start;
        
        connectKinmasButton.EnableText = R.r_string.connect;
        connectKinmasButton.DisableText = R.r_string.disconnect;

        motionCaptureButton.EnableText = R.r_string.start_motion_capture;
        motionCaptureButton.DisableText = R.r_string.stop_motion_capture;
        
        practiceButton.EnableText = R.r_string.practice_start;
        practiceButton.DisableText = R.r_string.practice_stop;
        finishPracticeButton.EnableText = R.r_string.practice_finish;

        timerFrequncyTitleText.text = R.r_string.practice_round;
        timerTimeTitleText.text = R.r_string.practice_time;
    }

    #region UI

    public void OnClickHomeButton()
    {
        // Turned off first so CheckLinkStatus no longer reacts to link changes once the home scene
        // load begins.
        checkStatus = false;
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickUserButton()
    {
        UserSettingPanel.SetActive(!UserSettingPanel.activeSelf);
    }

    public void OnClickConnectKinmasButton()
    {
        // When a connection exists, teardown runs in a fixed order: stop link watching, close any
        // calibration canvas, stop practice, then disconnect. Because watching stops before the
        // disconnect, the link-loss alert is not raised.
        if (mainController.CheckKinMASConnection())
        {
            checkStatus = false;
            if (motionCapturePreoperationCanvasObj != null)
            {
                Destroy(motionCapturePreoperationCanvasObj);
            }

            if (isPracticing)
            {
                StopPractice();
            }

            DisconnectDevice();

            connectKinmasButton.SetEnable(true);
        }
        else
        {
            // Records the current status as the baseline, so only changes after the connection
            // canvas opens are handled. This canvas gets no success or fail handlers, unlike the
            // one ConnectDevice opens.
            preStatus = KinMASDeviceConnectionController.Instance.DeviceLinkStatus;
            checkStatus = true;
            Instantiate(DeviceConnctionCanvas);
            connectKinmasButton.SetEnable(false);
        }
    }

    public void OnClickMotionCaptureButton()
    {
        // An open calibration canvas counts as "on": the press closes it and opens no new one.
        bool isPreparing = motionCapturePreoperationCanvasObj != null;
        if (isPreparing)
        {
            Destroy(motionCapturePreoperationCanvasObj);
        }

        // A running device is stopped, with practice stopped before capture. Otherwise a new
        // calibration canvas opens, unless this press just closed one.
        if (KinMASDeviceConnectionController.Instance.IsDeviceRunning)
        {
            if (isPracticing)
            {
                StopPractice();
            }

            StopMotionCapture();
        }
        else if (!isPreparing)
        {
            StartMotionCapture();
        }
    }

    public void OnClickExerciseInfoButton()
    {
        ShowExerciseInfo();
    }

    public void OnClickCloseExerciseInfoButton()
    {
        CloseExerciseInfo();
    }

    public void OnClickPracticeButton()
    {
        if (isPracticing)
        {
            StopPractice();
        }
        else
        {
            StartPractice();
        }
    }
    
    public void OnClickFinishPracticeButton()
    {
        // Stops the timers and restarts the wizard at step 1.
        StopPractice();
        ShowSelector();
    }

    #endregion

    #region Display Avatar

    //請不要動
    public void ShowDisplayAvatar()
    {
        // This local dialog covers avatar creation and hides the pd field. When the avatar exists
        // it is recoloured with practiceDisplayColor, then InitDisplayAvatar loads its motion
        // data.
        var pd = new ProgressDialog.Builder().Show();
        displayAvatar.CreateAvatar(displayAvatarBornPosition, () =>
        {
            displayAvatar.GetComponentInChildren<Avatar>().ChangeMainColor(practiceDisplayColor);
            pd.Dismiss();

            InitDisplayAvatar();
        });
    }

    public void CloseDisplayAvatar()
    {
        displayAvatar.DestroyAvatar();
    }

    private void InitDisplayAvatar()
    {
        // CheckPracticeMotionDataExist returns true when the data is ready, and Init runs at once.
        // Otherwise a loading dialog is kept in pd, and the callback later dismisses it. On
        // success the callback calls this method again to re-check; on failure it shows an alert.
        if (mainController.CheckPracticeMotionDataExist(isSuccess =>
        {
            pd?.Dismiss();

            if (isSuccess)
            {
                InitDisplayAvatar();
            }
            else
            {
                new AlertDialog.Builer()
                    .SetTitle(R.r_string.error).SetMessage(R.r_string.error_download_fail)
                    .SetPositiveButton(R.r_string.ok, () =>
                     {
                         avatarControlBar.SetActive(false);
                         // This only runs from the step 3 preview, so stepping back returns to the
                         // record choice of step 2.
                         PreStep();
                     }).Show();
            }
        }))
        {
            avatarControlBar.SetActive(true);
            // initial_pose_id is cast straight to InitialPose, so its stored numbers must match
            // that enum's values.
            displayAvatar.Init(mainController.GetPracticeMotionData(), (InitialPose)mainController.SelectedExercise.initial_pose_id);
        }
        else
        {
            pd = new ProgressDialog.Builder().SetMessage(R.r_string.loading).Show();
        }
    }

    public void OnClickVideoPlayButtonDisplay()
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
        displayAvatar.FastForward();
        // Refreshes the bar now instead of waiting for the next Update.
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
        // Only the toggle that is on is applied. Its name serves as both the label and, with every
        // "x" removed, the speed; a toggle named "x1.5" gives 1.5. Invariant culture keeps the dot
        // as the decimal separator in any locale. The selector closes after a choice.
        foreach (var toggle in speedSelector.ActiveToggles().ToArray())
        {
            if (toggle.isOn)
            {
                displayAvatar.SetSpeed(float.Parse(toggle.name.Replace("x", ""), System.Globalization.CultureInfo.InvariantCulture));
                speedText.text = toggle.name;
                speedSelector.gameObject.SetActive(false);
            }
        }
    }

    public void OnClickRepeatButton()
    {
        displayAvatar.IsRepeatMode = !displayAvatar.IsRepeatMode;
        // The tint mirrors the new repeat state: repeatOnColor when on, repeatOffColor when off.
        repeatButton.image.color = displayAvatar.IsRepeatMode ? repeatOnColor : repeatOffColor;
    }

    /// <summary>
    /// Runs every frame so the play icon and progress bar follow the avatar playback even when it
    /// changes on its own.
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

    #endregion

    #region Video

    /// <summary>
    /// Used in step 3 when the exercise has description media, so the video takes the place of the
    /// avatar control bar.
    /// </summary>
    public void ShowVideoControlPanel()
    {
        videoContent.SetActive(true);
        avatarControlBar.SetActive(false);

        InitVideoControlPanel();
    }

    public void CloseVideoControlPanel()
    {
        videoContent.SetActive(false);
        avatarControlBar.SetActive(true);
    }

    public void InitVideoControlPanel()
    {
        videoContent.SetActive(true);
        var pd = new ProgressDialog.Builder().SetMessage(R.r_string.downloading).Show();
        // On success the media path is loaded into vcp. On failure the video is hidden and the
        // avatar control bar is restored before the alert.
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
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_download_fail).SetPositiveButton(R.r_string.ok, null).Show();
            }
        });
    }

    #endregion

    #region Selector

    private void ShowSelector()
    {
        // Step 0 plus NextStep lands on step 1. Used after practice finishes, by the finish button
        // and by the final-round dialog.
        step = 0;
        NextStep();
    }

    private void NextStep()
    {
        step += 1;
        PracticeStep();
    }

    private void PreStep()
    {
        step -= 1;
        PracticeStep();
    }

    private void PracticeStep()
    {
        // Shown for every step and hidden only in step 5.
        selectorPanel.SetActive(true);
        switch (step)
        {
            case STEP_1_SELECT_EXERCISE:
                ShowSelectExercisePanel();
                // Closes the record choice in case the user came back from step 2.
                CloseSelectPracticeModelPanel();
                exerciseInfoText.gameObject.SetActive(false);
                break;
            case STEP_2_SELECT_PRACTICE_MODEL:
                // Step 2 also closes the timer panel and the display avatar, so stepping back from
                // step 3 leaves neither on screen.
                CloseSelectExercisePanel();
                CloseSetTimerPanel();
                CloseDisplayAvatar();
                exerciseInfoText.gameObject.SetActive(true);
                ShowSelectPracticeModelPanel();
                break;
            case STEP_3_SET_TIMER:
                // Step 3 picks the preview. For the MM report form, a standard exercise with
                // description media shows the video, while one without media, or a history record,
                // shows the display avatar. Any other form always shows the avatar.
                switch (mainController.KinmasReportForm)
                {
                    case KinmasReportForm.MM:
                        switch (mainController.model)
                        {
                            case PracticeController.PracticeModel.Standard:
                                if (String.IsNullOrEmpty(mainController.SelectedExercise.description_media))
                                {
                                    CloseVideoControlPanel();
                                    ShowDisplayAvatar();
                                }
                                else
                                {
                                    CloseDisplayAvatar();
                                    ShowVideoControlPanel();
                                }

                                break;
                            case PracticeController.PracticeModel.History:
                                CloseVideoControlPanel();
                                ShowDisplayAvatar();
                                break;
                        }

                        break;
                    default:
                        ShowDisplayAvatar();
                        break;
                }


                CloseSelectPracticeModelPanel();
                ShowSetTimerPanel();
                break;
            case STEP_4_CONNECT_DEVICE:
                CloseSetTimerPanel();

                // Step 4 connects through a canvas whose success handler calls NextStep. An
                // already connected device skips straight to step 5.
                if (!KinMASDeviceConnectionController.Instance.IsDeviceConnected)
                {
                    ConnectDevice();
                }
                else
                {
                    NextStep();
                }

                break;
            case STEP_5_MOTION_CAPTURE:
                // Step 5 hides the wizard. A stopped device gets the calibration canvas, whose
                // finish starts practice; a running device starts practice immediately.
                selectorPanel.SetActive(false);
                if (!KinMASDeviceConnectionController.Instance.IsDeviceRunning)
                {
                    StartMotionCapture();
                }
                else
                {
                    InitPracticeTimer();
                    StartPractice();
                }

                break;
        }
    }

    #region Select Exercise

    private void ShowSelectExercisePanel()
    {
        selectExercisePanel.SetActive(true);
        InitExerciseSelectorListView();
        // Next stays disabled until an exercise is clicked, since later steps read
        // SelectedExercise.
        nextStepButton.interactable = false;
    }

    private void CloseSelectExercisePanel()
    {
        selectExercisePanel.SetActive(false);
    }

    private void InitExerciseSelectorListView()
    {
        exerciseSelectorListView.SetValue(GetExerciseValue());

        // Runs on every return to step 1, so the handler is assigned, as the history list below
        // does, and one click runs the body once.
        exerciseSelectorListView.onItemClick = ((itemView, p, item) =>
        {
            nextStepButton.interactable = true;

            exerciseSelectorListView.SelectItem(itemView);

            mainController.SelectedExercise = item;

            exerciseInfoText.text = mainController.SelectedExercise.exercise_name;

            // Previews the clicked exercise's tips and video while still on step 1.
            ShowSelectedExerciseInfo(item);
        });
    }

    private List<site_exercise_info> GetExerciseValue(string searchText = "")
    {
        var result = new List<site_exercise_info>();
        // All exercises for the account's site. An empty search returns this list as is.
        var seis = DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id);

        if (searchText == "") return seis;

        // Keeps names that contain the text, using ordinal case-sensitive matching, so "Squat"
        // does not match "squat".
        seis.ForEach(sei =>
        {
            if (sei.exercise_name.Contains(searchText))
            {
                result.Add(sei);
            }
        });

        return result;
    }

    public void OnSearchExerciseTextChange(string searchText)
    {
        exerciseSelectorListView.SetValue(GetExerciseValue(searchText));
    }

    public void OnClickNextButtonSelectExecise()
    {
        NextStep();
    }

    public void OnClickCancelButtonSelectExercise()
    {
        GameManager.Instance.LoadPreScene();
    }

    #endregion

    #region Show Selected Exercise Info

    private void ShowSelectedExerciseInfo(site_exercise_info exerciseInfo)
    {
        // With neither text nor media the whole preview is hidden. Otherwise the video and tips
        // panels are shown independently of each other.
        if (String.IsNullOrEmpty(exerciseInfo.description) && String.IsNullOrEmpty(exerciseInfo.description_media))
        {
            selectedExerciseInfoContent.SetActive(false);
            return;
        }

        selectedExerciseInfoContent.SetActive(true);

        if (String.IsNullOrEmpty(exerciseInfo.description_media))
        {
            selectedExerciseVideoContentPanel.SetActive(false);
        }
        else
        {
            selectedExerciseVideoContentPanel.SetActive(true);
            InitSelectedExerciseVideoPlayer();
        }

        if (String.IsNullOrEmpty(exerciseInfo.description))
        {
            selectedExerciseTipsContentPanel.SetActive(false);
        }
        else
        {
            selectedExerciseTipsContentPanel.SetActive(true);
            InitSelectedExerciseTips(exerciseInfo.exercise_name, exerciseInfo.description);
        }
    }

    private void CloseSelectedExerciseInfo()
    {
        selectedExerciseInfoContent.SetActive(false);
    }

    private void InitSelectedExerciseVideoPlayer()
    {
        var pd = new ProgressDialog.Builder().SetMessage(R.r_string.downloading).Show();
        mainController.GetDescriptionMedia((isSuccess, path) =>
        {
            pd.Dismiss();

            if (isSuccess)
            {
                selectedExerciseVsc.Init(path);
            }
            else
            {
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_download_fail).SetPositiveButton(R.r_string.ok, null).Show();
            }
        });
    }

    private void InitSelectedExerciseTips(string title, string content)
    {
        // The title is the exercise name followed by the localized tips word.
        selectedExerciseTipsTitleText.text = String.Format("{0} {1}", title, R.r_string.tips);
        selectedExerciseTipsContentText.text = content;
    }

    private void UpdateSelectedExerciseVideoStatus()
    {
        selectedExerciseVideoProgressBar.value = selectedExerciseVsc.Progress;
        // Whole seconds are split into hours, minutes and seconds, so 3725 shows 01:02:05.
        var time = (int)selectedExerciseVsc.CurrentTime;
        selectedExerciseVideoTimeText.text = String.Format("{0:00}:{1:00}:{2:00}", time / 60 / 60, time / 60 % 60, time % 60);

        selectedExerciseVideoPlayButton.image.sprite = selectedExerciseVsc.IsPlaying ? selectedExercisePauseVideoIcon : selectedExercisePlayVideoIcon;
        // While paused, the controls are forced visible every frame, so the pointer-exit hide only
        // holds during playback.
        if (!selectedExerciseVsc.IsPlaying)
        {
            selectedExerciseVideoControlPanel.SetActive(true);
        }
    }

    public void OnPointerEnterSelectedExerciseVideoPlayer()
    {
        selectedExerciseVideoControlPanel.SetActive(true);
    }

    public void OnPointerExitSelectedExerciseVideoPlayer()
    {
        selectedExerciseVideoControlPanel.SetActive(false);
    }

    public void OnClickSelectedExerciseVideoPlayButton()
    {
        if (selectedExerciseVsc.IsPlaying)
        {
            selectedExerciseVsc.Pause();
        }
        else
        {
            selectedExerciseVsc.Play();
        }
    }

    public void OnClickSelectedExerciseCloseVideoButton()
    {
        // Closing hides the preview and stops playback, so the video does not keep running behind
        // the list.
        selectedExerciseInfoContent.SetActive(false);
        selectedExerciseVsc.Stop();
    }

    #endregion

    #region Select Practice Model

    private void ShowSelectPracticeModelPanel()
    {
        selectPracticeModelPanel.SetActive(true);
        InitStandardView();
        InitHistoryRecordListView();
    }

    private void CloseSelectPracticeModelPanel()
    {
        selectPracticeModelPanel.SetActive(false);
    }

    private void InitStandardView()
    {
        // The standard choice is labelled with the selected exercise's name.
        standardRecordButton.GetComponentInChildren<Text>().text = mainController.SelectedExercise.exercise_name;
    }

    private void SelectStandardModel()
    {
        mainController.model = PracticeController.PracticeModel.Standard;
        NextStep();
    }

    private void InitHistoryRecordListView()
    {
        historyRecordListView.SetValue(GetHistoryRecordValue());

        // Assigned rather than added, so reopening step 2 keeps a single handler. A click picks
        // history mode with the clicked record and moves to step 3.
        historyRecordListView.onItemClick = ((itemView, p, item) =>
        {
            mainController.model = PracticeController.PracticeModel.History;
            mainController.SelectedHistoryRecord = item;
            NextStep();
        });
    }

    private List<member_record_file> GetHistoryRecordValue(string searchText = "")
    {
        // Team managers see every record of the team for this exercise. Other members get only
        // their own records, filtered by their member id.
        var evaluationRecords = KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager ? DBHelper.Instance.memberEvaluationRecordDao.GetByExerciseId(KinmasPrefs.GetAccountInfo().team_id, mainController.SelectedExercise.site_exercise_id) : DBHelper.Instance.memberEvaluationRecordDao.GetByExerciseId(KinmasPrefs.GetAccountInfo().team_id, mainController.SelectedExercise.site_exercise_id, KinmasPrefs.GetMemberID());
        List<member_record_file> result = new List<member_record_file>();

        foreach (var evaluationRecord in evaluationRecords)
        {
            // One entry per evaluation record, looked up by member and record file id.
            result.Add(DBHelper.Instance.memberRecordFileDao.GetById(evaluationRecord.member_id, evaluationRecord.record_file_id));
        }

        if (searchText == "") return result;

        List<member_record_file> list = new List<member_record_file>();
        // Same case-sensitive name filter as the exercise search.
        result.ForEach(mrf =>
        {
            if (mrf.record_name.Contains(searchText))
            {
                list.Add(mrf);
            }
        });

        return list;
    }

    public void OnSearchHistoryRecordTextChange(string searchText)
    {
        historyRecordListView.SetValue(GetHistoryRecordValue(searchText));
    }

    public void OnClickStandardModeButton()
    {
        SelectStandardModel();
    }
    
    public void OnClickPreviousButtonSelectUser()
    {
        PreStep();
    }

    #endregion

    #region Set Timer

    private void ShowSetTimerPanel()
    {
        setTimerPanel.SetActive(true);
        // exercise_time is in seconds and is split across the fields, so 95 gives 1 minute and 35
        // seconds. Rest seconds start at 10, while the rest minutes and round fields keep their
        // current text.
        int practiceSeconds = mainController.SelectedExercise.exercise_time;
        minInputFiledPracticeTime.text = (practiceSeconds / 60).ToString();
        secInputFiledPracticeTime.text = (practiceSeconds % 60).ToString();
        secInputFiledRestTime.text = (10).ToString();
    }

    private void CloseSetTimerPanel()
    {
        setTimerPanel.SetActive(false);
    }

    public void OnClickStartButtonSetTimer()
    {
        // A field left empty (or not a number) reads as 0.
        int.TryParse(frequncyInputFiled.text, out int frequncy);
        int.TryParse(minInputFiledPracticeTime.text, out int practiceMin);
        int.TryParse(secInputFiledPracticeTime.text, out int practiceSec);
        int.TryParse(minInputFiledRestTime.text, out int restMin);
        int.TryParse(secInputFiledRestTime.text, out int restSec);
        // Minutes times 60 plus seconds, for example 2 and 5 give 125. Zero rounds or a zero
        // practice time is rejected. A zero rest is accepted and gives an immediate countdown.
        int practiceTime = practiceMin * 60 + practiceSec;
        int restTime = restMin * 60 + restSec;

        if (frequncy == 0 || practiceTime == 0)
        {
            new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_practice_time).SetPositiveButton(R.r_string.ok, null).Show();
            return;
        }

        // The practice loop later reads the rounds and times back through mainController's
        // Frequncy, PracticeTime and RestTime.
        mainController.SetTimer(frequncy, practiceTime, restTime);

        // Moves to step 4, which connects the device or skips ahead if it is already connected.
        NextStep();
    }

    public void OnClickCloseButtonSetTimer()
    {
        // Back to step 2, which also closes the timer panel and the display avatar.
        PreStep();
    }

    public void OnValueChangeFrequncy(string text)
    {
        // An edit that is not a number (the field cleared, or "-" alone) is left as it is. Values
        // of zero or less snap back to 1 round.
        if (int.TryParse(text, out int value) && value <= 0)
        {
            frequncyInputFiled.text = (1).ToString();
        }
    }

    public void OnValueChangeMin(string text)
    {
        // A cleared field reads as 0 and is left as it is.
        int.TryParse(text, out int value);
        // This handler writes only to the practice minutes field. For example "-3" becomes 0 and
        // "75" becomes 59.
        if (value < 0)
        {
            minInputFiledPracticeTime.text = (0).ToString();
        }

        if (value > 60)
        {
            minInputFiledPracticeTime.text = (59).ToString();
        }
    }

    public void OnValueChangeSec(string text)
    {
        // A cleared field reads as 0 and is left as it is.
        int.TryParse(text, out int value);
        // This handler writes only to the practice seconds field, with the same bounds as the
        // minutes handler.
        if (value < 0)
        {
            secInputFiledPracticeTime.text = (0).ToString();
        }

        if (value > 60)
        {
            secInputFiledPracticeTime.text = (59).ToString();
        }
    }

    #endregion

    #region Motion Capture

    private void ConnectDevice()
    {
        // Link watching starts together with the connection canvas. Success advances to step 5,
        // and failure either steps back or opens a fresh canvas.
        checkStatus = true;
        DeviceConnectionController deviceConnectionController = Instantiate(DeviceConnctionCanvas).GetComponent<DeviceConnectionController>();
        deviceConnectionController.OnSuccess += OnDeviceConnectSuccess;
        deviceConnectionController.OnFail += OnDeviceConnectFail;
    }

    private void DisconnectDevice()
    {
        mainController.DisconnectKinMAS();
    }

    private void OnDeviceConnectSuccess()
    {
        NextStep();
    }

    private void OnDeviceConnectFail(MoxiConnectionCode errorCode, string msg)
    {
        // An unsupported device version returns to step 3, the timer panel. Any other error opens
        // another connection canvas, so retries continue until one succeeds or reports that
        // version error.
        if (errorCode == MoxiConnectionCode.Error_DeviceVersionNotSupport)
        {
            PreStep();
        }
        else
        {
            ConnectDevice();
        }
    }

    public void StartMotionCapture()
    {
        // Keeping the canvas reference marks calibration as in progress for UpdateUI and the
        // motion capture button.
        motionCapturePreoperationCanvasObj = Instantiate(MotionCapturePreoperationCanvas);
        motionCapturePreoperationCanvasObj.GetComponent<MotionCapturePreoperationUI>().onCalibrationFinish = () =>
        {
            // When calibration finishes, the round counter and time are reset and practice starts,
            // beginning with a rest.
            InitPracticeTimer();
            StartPractice();
        };
    }

    private void StopMotionCapture()
    {
        mainController.StopMotionCapture();
    }

    #endregion

    #endregion

    #region Exercise Info

    private void ShowExerciseInfo()
    {
        site_exercise_info seInfo = mainController.SelectedExercise;

        // Same rules as the step 1 preview, but for the chosen exercise, and a message appears
        // instead of nothing when there is nothing to show.
        if (String.IsNullOrEmpty(seInfo.description) && String.IsNullOrEmpty(seInfo.description_media))
        {
            new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(R.r_string.msg_no_tips).SetPositiveButton(R.r_string.ok, null).Show();
            return;
        }

        exerciseInfoContent.SetActive(true);

        if (String.IsNullOrEmpty(seInfo.description_media))
        {
            videoContentPanel.SetActive(false);
        }
        else
        {
            videoContentPanel.SetActive(true);
            InitVideoPlayer();
        }

        if (String.IsNullOrEmpty(seInfo.description))
        {
            tipsContentPanel.SetActive(false);
        }
        else
        {
            tipsContentPanel.SetActive(true);
            InitTips(seInfo.exercise_name, seInfo.description);
        }
    }

    private void CloseExerciseInfo()
    {
        exerciseInfoContent.SetActive(false);
    }

    private void InitVideoPlayer()
    {
        var pd = new ProgressDialog.Builder().SetMessage(R.r_string.downloading).Show();
        mainController.GetDescriptionMedia((isSuccess, path) =>
        {
            pd.Dismiss();

            if (isSuccess)
            {
                vsc.Init(path);
            }
            else
            {
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_download_fail).SetPositiveButton(R.r_string.ok, null).Show();
            }
        });
    }

    private void InitTips(string title, string content)
    {
        tipsTitleText.text = String.Format("{0} {1}", title, R.r_string.tips);
        tipsContentText.text = content;
    }

    private void UpdateVideoStatus()
    {
        videoProgressBar.value = vsc.Progress;
        var time = (int)vsc.CurrentTime;
        // Same hours, minutes and seconds split as the step 1 preview.
        videoTimeText.text = String.Format("{0:00}:{1:00}:{2:00}", time / 60 / 60, time / 60 % 60, time % 60);

        videoPlayButton.image.sprite = vsc.IsPlaying ? pauseVideoIcon : playVideoIcon;
        // As in the preview, paused playback keeps the controls visible every frame.
        if (!vsc.IsPlaying)
        {
            videoControlPanel.SetActive(true);
        }
    }

    public void OnPointerEnterVideoPlayer()
    {
        videoControlPanel.SetActive(true);
    }

    public void OnPointerExitVideoPlayer()
    {
        videoControlPanel.SetActive(false);
    }

    public void OnClickVideoPlayButtonExercisseInfo()
    {
        if (vsc.IsPlaying)
        {
            vsc.Pause();
        }
        else
        {
            vsc.Play();
        }
    }

    public void OnClickCloseVideoButtonExercisseInfo()
    {
        exerciseInfoContent.SetActive(false);
        vsc.Stop();
    }

    #endregion

    #region Practice

    public TMP_Text currentFrequencyText;
    public TMP_Text currentPracticeTimeText;
    /// <summary>
    /// Seconds left in the current practice period, counted down by PracticeTimer.
    /// </summary>
    int currentPracticeTime;
    /// <summary>
    /// The rest countdown that is open, or null. It is cleared when the countdown finishes or
    /// practice stops.
    /// </summary>
    CountdownDialog restCountdownDialog;
    /// <summary>
    /// The running practice countdown coroutine, or null when none is running.
    /// </summary>
    private Coroutine practiceTimer;

    private void InitPracticeTimer()
    {
        // Called before each practice start, from calibration or step 5. StartRest resets the time
        // again when the rest ends.
        currentFrequency = 1;
        currentPracticeTime = mainController.PracticeTime;
        UpdateTimerText();
    }

    private void StartPractice()
    {
        // Every round, the first included, begins with a rest countdown.
        isPracticing = true;
        StartRest();
    }

    private void StopPractice()
    {
        isPracticing = false;

        // Stopping dismisses the rest dialog and ends the coroutine, so the coroutine cannot start
        // another rest afterwards.
        restCountdownDialog?.Dismiss();
        restCountdownDialog = null;

        if (practiceTimer != null)
        {
            StopCoroutine(practiceTimer);
            practiceTimer = null;
        }
    }

    private void StartRest()
    {
        // Any running practice countdown is stopped and an open rest dialog replaced, so only one
        // timer is active at a time.
        if (practiceTimer != null) { StopCoroutine(practiceTimer); }

        restCountdownDialog?.Dismiss();
        // When the RestTime countdown ends, the practice time is reset, shown, and counted down in
        // a coroutine.
        restCountdownDialog = new CountdownDialog.Builer().SetCountdown(mainController.RestTime).SetCountdownFinishListener(
            () =>
            {
                restCountdownDialog = null;
                currentPracticeTime = mainController.PracticeTime;
                UpdateTimerText();
                practiceTimer = StartCoroutine(PracticeTimer());
            }).Show();
    }

    private IEnumerator PracticeTimer()
    {
        // The post-decrement makes the loop run exactly PracticeTime times. With 3 it shows 00:02,
        // 00:01 and 00:00 one second apart and leaves -1, which is reset just after.
        while (currentPracticeTime-- > 0)
        {
            yield return new WaitForSeconds(1);
            UpdateTimerText();
        }

        // With Frequncy 2, finishing round 1 raises this to 2 and another rest starts. Finishing
        // round 2 raises it to 3, and the done dialog appears.
        currentFrequency++;
        currentPracticeTime = mainController.PracticeTime;
        if (currentFrequency <= mainController.Frequncy)
        {
            StartRest();
        }
        else
        {
            new AlertDialog.Builer().SetTitle(R.r_string.message)
                .SetMessage(R.r_string.msg_practice_finish)
                .SetPositiveButton(R.r_string.ok, () =>
                {
                    // Confirming ends practice and restarts the wizard at step 1.
                    isPracticing = false;
                    ShowSelector();
                })
                .Show();
        }
    }

    private void UpdateTimerText()
    {
        // Shown as round/total, such as 2/5, and the time as mm:ss, so 125 seconds shows 02:05.
        currentFrequencyText.text = string.Format("{0}/{1}", currentFrequency, mainController.Frequncy);
        currentPracticeTimeText.text = string.Format("{0:00}:{1:00}", currentPracticeTime / 60, currentPracticeTime % 60);
    }

    #endregion
}
