/*
 * Drives a calibration wizard for a motion-capture device: the user picks an initial pose, then
 * which sensors to use, then the device calibrates and this object destroys itself. Button
 * handlers send a command to the KinMASDeviceConnectionController singleton and open a progress
 * dialog. OnCommandSuccess closes that dialog and uses the step counter to move to the next panel.
 * Calibration is a coroutine whose phases start from PrepareCalibration, from Update once every
 * watched sensor reports ready, and from OnInitializationFinish. The finish and error handlers
 * defer their UI work to the next Update frame on the main thread through UniRx.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;
using UniRx;
using MoxiEnum;

public class MotionCapturePreoperationUI : MonoBehaviour
{
    /// <summary>
    /// Invoked after the finish screen has shown, just before this object is destroyed; the call is
    /// skipped when no listener is set.
    /// </summary>
    public Action onCalibrationFinish;

    // step1 : select initial pose
    // step2 : select sensor disable
    // step3 : calibration start
    // step4 : calibrating
    int step = 1;

    /// <summary>
    /// Progress dialog opened by a Next button. It is kept so the next command success or device
    /// error can dismiss it, and it is reset to null afterwards.
    /// </summary>
    ProgressDialog pd;
    /// <summary>
    /// Latest per-position readiness map from the device, stored by reference when the
    /// status-change event fires. It stays null until the first event, which keeps Update from
    /// polling.
    /// </summary>
    private Dictionary<MoxiPosition, bool> status;

    // InitialPosePanel
    public Text selectInitialPoseTitleText;
    public Text initialPoseNPoseText;
    public Text initialPoseSitText;
    public Text initialPoseLieDownText;
    public Text nextButtonText;

    // SelectSensorDisablePanel
    public Text selectSensorDisableTitleText;
    public Text selectSensorDisablePositionLeftArmText;
    public Text selectSensorDisablePositionLeftForearmText;
    public Text selectSensorDisablePositionRightArmText;
    public Text selectSensorDisablePositionRightForearmText;
    public Text selectSensorDisablePositionLeftThighText;
    public Text selectSensorDisablePositionLeftCalfText;
    public Text selectSensorDisablePositionRightThighText;
    public Text selectSensorDisablePositionRightCalfText;
    public Text nextButtonSelectSensorDisableText;

    // CalibrationPanel
    public Text calibrationStep1DescriptionText;
    public Text calibrationStep1TitleText;
    public Text positionChestText;
    public Text positionLeftArmText;
    public Text positionLeftForearmText;
    public Text positionRightArmText;
    public Text positionRightForearmText;
    public Text positionHipText;
    public Text positionLeftThighText;
    public Text positionLeftCalfText;
    public Text positionRightThighText;
    public Text positionRightCalfText;
    public Text calibrationStep2DescriptionText;
    public Text calibrationStep2Text;
    public Text calibrationFinishText;

    /// <summary>
    /// Subscribes to the controller's events for the object's lifetime. OnDestroy removes the same
    /// four handlers, so any path that destroys the object also detaches it.
    /// </summary>
    void Start()
    {
        step = 1;
        InitUIText();
        KinMASDeviceConnectionController.Instance.onCommandSuccess += OnCommandSuccess;
        KinMASDeviceConnectionController.Instance.onDeviceError += OnDeviceError;
        KinMASDeviceConnectionController.Instance.onInitializationFinish += OnInitializationFinish;
        KinMASDeviceConnectionController.Instance.onCalibrationStatusChange += OnCalibrationStep2StatusChange;
    }

    void OnDestroy()
    {
        KinMASDeviceConnectionController.Instance.onCommandSuccess -= OnCommandSuccess;
        KinMASDeviceConnectionController.Instance.onDeviceError -= OnDeviceError;
        KinMASDeviceConnectionController.Instance.onInitializationFinish -= OnInitializationFinish;
        KinMASDeviceConnectionController.Instance.onCalibrationStatusChange -= OnCalibrationStep2StatusChange;
    }

    /// <summary>
    /// Polls only while step is 1 and a status map has arrived. Each frame it copies each watched
    /// sensor's readiness onto its toggle and ANDs the values together.
    /// </summary>
    void Update()
    {
        // Calibration Step2の処理
        if (status != null && step == 1)
        {
            string debugText = "";

            // Starting from positions.Count > 0 means an empty watch list never counts as all
            // clear.
            bool isAllClear = positions.Count > 0;

            foreach (Toggle position in positions)
            {
                // Each toggle's name must be a MoxiPosition member and a key of the map, or
                // Enum.Parse or the dictionary indexer throws.
                bool isPositionClear = status[(MoxiPosition)Enum.Parse(typeof(MoxiPosition), position.name)];
                position.isOn = isPositionClear;
                isAllClear &= isPositionClear;
                debugText += string.Format("{0} {1} {2}\n", position.name, isPositionClear, isAllClear);
            }

            if (isAllClear)
            {
                isAllClear = false;
                // Calibration(2) sets step to 2 before its first yield, so polling stops from the
                // next frame and this coroutine is started only once.
                StartCoroutine(Calibration(2));
            }
        }
    }

    /// <summary>
    /// Dismisses the pending dialog and advances the wizard by the step the command was sent at: 1
    /// after the initial pose, 2 after the sensor selection.
    /// </summary>
    void OnCommandSuccess()
    {
        Debug.Log("OnCommandSuccess step: " + step);

        pd?.Dismiss();
        pd = null;

        switch (step)
        {
            case 1:
                CloseInitialPosePanel();
                ShowSelectSensorDisablePanel();
                break;
            case 2:
                CloseSelectSensorDisablePanel();
                PrepareCalibration();
                break;
        }
        // After case 2, the coroutine from PrepareCalibration has already set step to 0 before
        // yielding, so this increment leaves it at 1. Trace: step 2, Calibration(0) sets 0, ++
        // gives 1.
        step++;
    }


    /// <summary>
    /// Fills every label from the R.r_string table. Each Text field used here must be assigned in
    /// the Inspector, or setting its text throws.
    /// </summary>
    void InitUIText()
    {
        // InitialPosePanel
        selectInitialPoseTitleText.text = R.r_string.select_initial_pose;
        initialPoseNPoseText.text = R.r_string.n_pose;
        initialPoseSitText.text = R.r_string.sit;
        initialPoseLieDownText.text = R.r_string.lie_down;
        nextButtonText.text = R.r_string.next;

        // SelectSensorDisablePanel
        selectSensorDisableTitleText.text = R.r_string.select_sensor_enable;
        selectSensorDisablePositionLeftArmText.text = R.r_string.position_left_arm;
        selectSensorDisablePositionLeftForearmText.text = R.r_string.position_left_forearm;
        selectSensorDisablePositionRightArmText.text = R.r_string.position_right_arm;
        selectSensorDisablePositionRightForearmText.text = R.r_string.position_right_forearm;
        selectSensorDisablePositionLeftThighText.text = R.r_string.position_left_thigh;
        selectSensorDisablePositionLeftCalfText.text = R.r_string.position_left_calf;
        selectSensorDisablePositionRightThighText.text = R.r_string.position_right_thigh;
        selectSensorDisablePositionRightCalfText.text = R.r_string.position_right_calf;
        nextButtonSelectSensorDisableText.text = R.r_string.next;

        // CalibrationPanel
        calibrationStep1DescriptionText.text = R.r_string.calibration_description_1;
        calibrationStep1TitleText.text = R.r_string.calibration_1_title;
        positionChestText.text = R.r_string.position_chest;
        positionLeftArmText.text = R.r_string.position_left_arm;
        positionLeftForearmText.text = R.r_string.position_left_forearm;
        positionRightArmText.text = R.r_string.position_right_arm;
        positionRightForearmText.text = R.r_string.position_right_forearm;
        positionHipText.text = R.r_string.position_hip;
        positionLeftThighText.text = R.r_string.position_left_thigh;
        positionLeftCalfText.text = R.r_string.position_left_calf;
        positionRightThighText.text = R.r_string.position_right_thigh;
        positionRightCalfText.text = R.r_string.position_right_calf;
        calibrationStep2DescriptionText.text = R.r_string.calibration_description_2;
        calibrationStep2Text.text = R.r_string.calibrating;
    }

    public GameObject initialPosePanel;
    public ToggleGroup initialPoseSelector;
    public GameObject selectSensorDisablePanel;
    public GameObject sensorPositionContent;
    public GameObject calibrationPanel;
    public GameObject step1Description;
    public GameObject step1;

    public GameObject upperPosition;
    public GameObject lowerPosition;
    public List<Toggle> positions;

    public GameObject step2Description;
    public GameObject step2;
    public GameObject calibrationFinish;

    public void ShowInitialPosePanel()
    {
        initialPosePanel.SetActive(true);
    }

    public void CloseInitialPosePanel()
    {
        initialPosePanel.SetActive(false);
    }

    /// <summary>
    /// Falls back to N_Pose when no toggle is active or a toggle name matches none of the cases.
    /// </summary>
    public InitialPose GetSelectedInitialPose()
    {
        InitialPose result = InitialPose.N_Pose;
        // ActiveToggles yields only toggles that are on; if several of them match a case, the last
        // one listed wins.
        foreach (Toggle toggle in initialPoseSelector.ActiveToggles())
        {
            if (toggle.isOn)
            {
                switch (toggle.name)
                {
                    case "N-Pose":
                        result = InitialPose.N_Pose;
                        break;
                    case "Sit":
                        result = InitialPose.Sit;
                        break;
                    case "LieDown":
                        result = InitialPose.Lie_down;
                        break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Destroying the object also runs OnDestroy, which detaches the device event handlers.
    /// </summary>
    public void OnClickCloseButtonInitialPosePanel()
    {
        CloseInitialPosePanel();
        Destroy(gameObject);
    }

    public void OnInitialPosesNextButtonClick()
    {
        InitialPose initialPose = GetSelectedInitialPose();
        // Requires an active object named "Avatar" that carries an Avatar component; otherwise
        // Find returns null and this line throws.
        GameObject.Find("Avatar").GetComponent<Avatar>().ChangePose(initialPose);
        KinMASDeviceConnectionController.Instance.SetDeviceInitialPose(initialPose);

        // The dialog stays open until OnCommandSuccess or OnDeviceError dismisses it.
        pd = new ProgressDialog.Builder().Show();
    }

    /// <summary>
    /// Pre-checks each sensor toggle whose position is in the controller's default list; every
    /// toggle name must parse as a MoxiPosition.
    /// </summary>
    public void ShowSelectSensorDisablePanel()
    {
        selectSensorDisablePanel.SetActive(true);
        List<MoxiPosition> defaultSensorDisable = KinMASDeviceConnectionController.Instance.GetDefaultSensorDisable();
        sensorPositionContent.GetComponentsInChildren<Toggle>().ToList().ForEach(t =>
        {
            MoxiPosition pos = (MoxiPosition)Enum.Parse(typeof(MoxiPosition), t.name);
            t.isOn = defaultSensorDisable.Contains(pos);
        });
    }

    public void CloseSelectSensorDisablePanel()
    {
        selectSensorDisablePanel.SetActive(false);
    }

    public void OnClickCloseButtonSelectSensorDisablePanel()
    {
        CloseSelectSensorDisablePanel();
        Destroy(gameObject);
    }

    public void OnSelectSensorDisablePanelNextButtonClick()
    {
        // Only toggles on active children are found. The positions of the unchecked ones are sent
        // as the list to disable.
        List<Toggle> sensorInactivePositions = sensorPositionContent.GetComponentsInChildren<Toggle>().Where(t => t.isOn == false).ToList();

        List<MoxiPosition> sensorDisableList = new List<MoxiPosition>();

        sensorInactivePositions.ForEach(t =>
        {
            sensorDisableList.Add((MoxiPosition)Enum.Parse(typeof(MoxiPosition), t.name));
        });
        KinMASDeviceConnectionController.Instance.SetDeviceSensorDisable(sensorDisableList);

        // Same dialog handling as the pose step; on success the wizard moves on through step 2.
        pd = new ProgressDialog.Builder().Show();
    }

    /// <summary>
    /// Builds the list of position toggles to watch from the link status. Upper sensors are used
    /// for Upper, lower for Lower, and both for All. Any other status leaves the list empty.
    /// </summary>
    private void PrepareCalibration()
    {
        calibrationPanel.SetActive(true);

        positions = new List<Toggle>();
        switch (KinMASDeviceConnectionController.Instance.DeviceLinkStatus)
        {
            case DeviceLinkStatus.All:
                // Each group is activated before its toggles are collected, because
                // GetComponentsInChildren(false) skips inactive objects.
                upperPosition.SetActive(true);
                lowerPosition.SetActive(true);
                positions.AddRange(upperPosition.GetComponentsInChildren<Toggle>(false));
                positions.AddRange(lowerPosition.GetComponentsInChildren<Toggle>(false));
                break;
            case DeviceLinkStatus.Upper:
                upperPosition.SetActive(true);
                lowerPosition.SetActive(false);
                positions.AddRange(upperPosition.GetComponentsInChildren<Toggle>(false));
                break;
            case DeviceLinkStatus.Lower:
                upperPosition.SetActive(false);
                lowerPosition.SetActive(true);
                positions.AddRange(lowerPosition.GetComponentsInChildren<Toggle>(false));
                break;
        }

        // Calibration(0) runs synchronously up to its first yield, so the first description screen
        // is shown before this method returns.
        StartCoroutine(Calibration(0));
    }
    /// <summary>
    /// Runs one calibration phase; the parameter shadows the step field and is copied into it at
    /// once. Phase 0 either opens the sensor-check path or goes straight to motion capture. The
    /// sensor-check path ends with StartCalibration and step 1, so Update starts watching sensors.
    /// Phase 2 follows a passed sensor check, and phase 3 shows the result and ends the wizard.
    /// </summary>
    private IEnumerator Calibration(int step)
    {

        Debug.Log("Calibration step : " + step);

        this.step = step;
        switch (step)
        {
            case 0:
                // The calibration type from saved device settings picks the path. With a sensor
                // status check, motion capture starts only later, in phase 2.
                if (KinmasPrefs.GetDeviceSetting().calibrationType == (int)DeviceSettingCommand.CalibrationSensorStatusCheck)
                {
                    ShowStep(step1Description);
                    yield return new WaitForSeconds(2);
                    ShowStep(step1);
                    KinMASDeviceConnectionController.Instance.StartCalibration();
                    this.step = 1;
                }
                else
                {
                    ShowStep(step2Description);
                    yield return new WaitForSeconds(2);
                    ShowStep(step2);
                    KinMASDeviceConnectionController.Instance.StartMotionCapture();
                }
                break;
            case 2:
                ShowStep(step2Description);
                yield return new WaitForSeconds(1);
                ShowStep(step2);
                if (KinmasPrefs.GetDeviceSetting().calibrationType == (int)DeviceSettingCommand.CalibrationSensorStatusCheck) {
                     KinMASDeviceConnectionController.Instance.StartMotionCapture();
                }
                break;
            case 3:
                ShowStep(calibrationFinish);
                yield return new WaitForSeconds(0.5f);
                calibrationPanel.SetActive(false);
                onCalibrationFinish?.Invoke();
                // Listeners run before the object is destroyed. OnDestroy then unsubscribes from
                // the controller.
                Destroy(gameObject);
                break;
        }
    }

    void OnInitializationFinish(InitializationResult result)
    {
        // Waits until the next Update frame on the main thread before touching UI objects and
        // starting the coroutine.
        Observable.NextFrame(FrameCountType.Update).SubscribeOnMainThread().Subscribe(_ =>
        {
            // Shows the result's enum name. A result other than Good, Poor or Bad keeps the text's
            // current color.
            calibrationFinishText.text = result.ToString();
            switch (result)
            {
                case InitializationResult.Good:
                    calibrationFinishText.color = Color.green;
                    break;
                case InitializationResult.Poor:
                    calibrationFinishText.color = Color.yellow;
                    break;
                case InitializationResult.Bad:
                    calibrationFinishText.color = Color.red;
                    break;
            }
            StartCoroutine(Calibration(3));
        });
    }

    void OnCalibrationStep2StatusChange(Dictionary<MoxiPosition, bool> status)
    {
        this.status = status;
    }

    /// <summary>
    /// Hides all five phase objects and then shows the given one, so exactly one of them is visible
    /// when current is one of the five.
    /// </summary>
    void ShowStep(GameObject current)
    {
        step1Description.SetActive(false);
        step1.SetActive(false);
        step2Description.SetActive(false);
        step2.SetActive(false);
        calibrationFinish.SetActive(false);

        current.SetActive(true);
    }

    /// <summary>
    /// Any device error closes the whole wizard, and the progress dialog of a Next button with it,
    /// on the main thread. An exception from Destroy is swallowed.
    /// </summary>
    void OnDeviceError(string msg)
    {
        Observable.NextFrame(FrameCountType.Update).SubscribeOnMainThread().Subscribe(_ =>
        {
            pd?.Dismiss();
            // Clearing pd keeps a later OnCommandSuccess from dismissing the same dialog again.
            pd = null;
            try
            {
                Destroy(gameObject);
            }
            catch { }
        });
    }
}
