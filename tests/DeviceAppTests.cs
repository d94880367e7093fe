/*
 * Runs the device screens' own handlers against a simulated two-part Wi-Fi garment: connecting,
 * calibrating, capturing, recording and uploading, resetting and updating firmware. The
 * constructor opens the live demo scene, signs in if needed and creates a connection controller.
 * Tests reach the device through ConnectWifi. Objects a test creates pass through Made or Screen
 * into one list, and Dispose destroys that list together with any dialogs the app spawned. Dispose
 * also stops capture and drops the link, so the next test starts with an empty scene and a
 * disconnected device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using KinmasMaster.Models;
using MoxiDevice;
using MoxiEnum;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The device jobs as the screens run them (DeviceConnectionController, the calibration wizard,
/// UserSettingPanel, LiveDemoController, DeviceUpdateUI, GameManager) through the app's
/// KinMASDeviceConnectionController, against the Wi-Fi garment stand-in (upper and lower garment)
/// and the API stand-in, signed in as DemoTeam's manager.
/// </summary>
[Collection("Wi-Fi hub")]
public class DeviceAppTests : IDisposable
{
    /// <summary>
    /// Compared with the stored account so sign-in runs only when another account, or none, is
    /// stored; it is also the folder name under which the recorded motion files are expected.
    /// </summary>
    const string Email = "manager@kinmas.test";
    /// <summary>
    /// Two data files feed the garment, upper then lower; the lower file's first row is later
    /// compared with the captured hip rotation.
    /// </summary>
    readonly WifiGarment garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B14");
    /// <summary>
    /// Everything registered here is destroyed in Dispose, so a test's objects do not leak into the
    /// next one.
    /// </summary>
    readonly List<GameObject> made = new List<GameObject>();
    readonly DeviceConnectionController connection;
    /// <summary>
    /// Set by the connect callback; xUnit builds a new instance for each test, so it starts false
    /// every time.
    /// </summary>
    bool connected;

    public DeviceAppTests()
    {
        TestApp.OpenScene(GameManager.Scene_LiveDemo);
        // With no stored account the null-conditional gives null, which differs from Email, so
        // sign-in runs.
        if (KinmasPrefs.GetAccountInfo()?.email != Email)
        {
            TestApp.SignIn("DemoTeam", Email, "manager123");
        }
        connection = Made(new GameObject("DeviceConnectionCanvas")).AddComponent<DeviceConnectionController>();
        // One frame lets the new component's Start run before any test calls into it.
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// Capture is stopped before the garment closes; the link is awaited down before Disconnect is
    /// called.
    /// </summary>
    public void Dispose()
    {
        if (MoxiManager.Instance.IsDeviceRunning)
        {
            MoxiManager.Instance.StopMotionCapture();
        }
        garment.Close();
        TestApp.RunUntil(() => !MoxiManager.Instance.IsDeviceConnected);
        MoxiManager.Instance.Disconnect();
        // Find returns null for dialogs that never opened or are inactive, so only live ones are
        // added.
        made.AddRange(new[] { "ProgressDialogCanvas(Clone)", "AlertDialogCanvas(Clone)", "RecordingSignalViewCanvas(Clone)" }.Select(GameObject.Find).Where(d => d != null));
        // Unity defers Destroy to the end of the frame, hence the frame run after it.
        made.ForEach(UnityEngine.Object.Destroy);
        PlayerLoop.RunFrame();
    }

    GameObject Made(GameObject root)
    {
        // Returns its argument so creation and registration chain in one expression.
        made.Add(root);
        return root;
    }

    static KinMASDeviceConnectionController Device => KinMASDeviceConnectionController.Instance;

    void ConnectWifi()
    {
        // The app side starts listening before the garment is told to connect; any error callback
        // fails the test with its code and message.
        Assert.NotEmpty(connection.StartConnectDeviceWifi(() => connected = true, (code, message) => Assert.Fail(code + " " + message)));
        garment.Connect();
        Assert.True(TestApp.RunUntil(() => connected));
    }

    [Fact]
    public void ConnectOverWifi()
    {
        // Counted before connecting so the assertion below can show that a Wi-Fi connect adds no
        // device rows.
        int rows = DBHelper.Instance.deviceInfoDao.GetAll(KinmasPrefs.GetMemberID()).Count;
        ConnectWifi();
        Assert.Equal(DeviceLinkStatus.All, connection.GetDeviceLinkStatue());
        Assert.Equal(DeviceConnectionMode.Wifi, Device.DeviceConnectionMode);
        // OnDeviceConnected records device_info only for USB: the Wi-Fi hub gives no serial numbers.
        Assert.Equal(rows, DBHelper.Instance.deviceInfoDao.GetAll(KinmasPrefs.GetMemberID()).Count);
    }

    [Fact]
    public void CalibrateAsTheWizardDoes()
    {
        // Fast mode is stored in the user configuration and survives between tests, so it is
        // switched off here to get the full calibration.
        SetFastMode(false);
        ConnectWifi();
        MotionCapturePreoperationUI wizard = Wizard();
        // Both panels start hidden so that their activation by the wizard can be observed.
        wizard.selectSensorDisablePanel.SetActive(false);
        wizard.calibrationPanel.SetActive(false);
        int statusChanges = 0;
        Device.onCalibrationStatusChange += s => statusChanges++;
        bool finished = false;
        wizard.onCalibrationFinish = () => finished = true;

        wizard.OnInitialPosesNextButtonClick();
        Assert.True(TestApp.RunUntil(() => wizard.selectSensorDisablePanel.activeSelf));
        // With a condition that never holds, RunUntil acts as a fixed wait of its time limit; here
        // it gives the wizard time to advance wrongly before the checks.
        TestApp.RunUntil(() => false, 0.5);
        // Both garments acknowledge the pose; the wizard moves one step.
        Assert.False(wizard.calibrationPanel.activeSelf);
        Assert.Null(GameObject.Find("ProgressDialogCanvas(Clone)"));

        wizard.OnSelectSensorDisablePanelNextButtonClick();
        Assert.True(TestApp.RunUntil(() => wizard.calibrationPanel.activeSelf));
        // Calibration runs through several device rounds, so it gets a longer limit of 15.
        Assert.True(TestApp.RunUntil(() => finished, 15));
        Assert.True(statusChanges > 0);
        // Every position toggle built by Wizard must be switched on once calibration is done.
        Assert.True(wizard.positions.All(t => t.isOn));
        // The file's chest and hip headings are 30 degrees apart.
        Assert.Equal("Poor", wizard.calibrationFinishText.text);
        // Capture is left running after calibration; Dispose stops it.
        Assert.True(Device.IsDeviceRunning);
    }

    /// <summary>
    /// A sensor comes loose before the initial pose is sent: the pose's answers bring its error,
    /// and the wizard closes with its progress dialog.
    /// </summary>
    [Fact]
    public void DeviceErrorClosesTheWizardWithItsDialogAndIsReportedOnce()
    {
        ConnectWifi();
        // The connection canvas closes once connected.
        UnityEngine.Object.Destroy(connection.gameObject);
        MotionCapturePreoperationUI wizard = Wizard();
        // The disconnect is reported on the first garment; the short wait lets it arrive before
        // the pose is sent.
        garment.ReportSensorDisconnect(0, 0x02);
        TestApp.RunUntil(() => false, 0.3);
        wizard.OnInitialPosesNextButtonClick();
        // The progress dialog opens synchronously on the click, before any answer comes back.
        Assert.NotNull(GameObject.Find("ProgressDialogCanvas(Clone)"));
        // Unity's overloaded equality makes a destroyed wizard compare equal to null.
        Assert.True(TestApp.RunUntil(() => wizard == null));
        Assert.Null(GameObject.Find("ProgressDialogCanvas(Clone)"));

        // The sensor is back: the next wizard's pose moves it one step.
        wizard = Wizard();
        wizard.selectSensorDisablePanel.SetActive(false);
        // The panel starts hidden so that this click's single step is visible.
        wizard.OnInitialPosesNextButtonClick();
        Assert.True(TestApp.RunUntil(() => wizard.selectSensorDisablePanel.activeSelf));
    }

    [Fact]
    public void FastModeSkipsTheSensorCalibration()
    {
        UserSettingPanel panel = SetFastMode(true);
        // Fast mode is stored as the calibration type that covers only the initial pose.
        Assert.Equal((int)DeviceSettingCommand.CalibrationOnlyInitialPose, KinmasPrefs.GetUserConfiguration().deviceSetting.calibrationType);
        panel.gameObject.SetActive(false);
        // Clearing the toggle while the panel is inactive, then reactivating it, shows that the
        // panel restores the toggle from the stored setting.
        panel.fastModeToggle.isOn = false;
        panel.gameObject.SetActive(true);
        Assert.True(panel.fastModeToggle.isOn);

        ConnectWifi();
        MotionCapturePreoperationUI wizard = Wizard();
        wizard.selectSensorDisablePanel.SetActive(false);
        int statusChanges = 0;
        Device.onCalibrationStatusChange += s => statusChanges++;
        bool finished = false;
        wizard.onCalibrationFinish = () => finished = true;
        wizard.OnInitialPosesNextButtonClick();
        Assert.True(TestApp.RunUntil(() => wizard.selectSensorDisablePanel.activeSelf));
        wizard.OnSelectSensorDisablePanelNextButtonClick();
        Assert.True(TestApp.RunUntil(() => finished, 15));
        // No calibration status event fires, because the sensor calibration step is skipped.
        Assert.Equal(0, statusChanges);
        Assert.True(Device.IsDeviceRunning);
    }

    [Fact]
    public void MotionCaptureFollowsTheGarmentAndStopsWithTheProgressDialog()
    {
        ConnectWifi();
        LiveDemoController live = Made(new GameObject("LiveDemoController")).AddComponent<LiveDemoController>();
        PlayerLoop.RunFrame();
        int stops = 0;
        // Counts each successful command; the stop below must produce exactly one.
        live.onCommandSuccess = () => stops++;
        Device.StartMotionCapture();
        // Identity is the value before any sample arrives, so a changed right arm means data is
        // flowing.
        Assert.True(TestApp.RunUntil(() => Device.MotionData[MoxiPosition.RightArm] != Quaternion.identity));
        Quaternion hip = Device.MotionData[MoxiPosition.Hip];
        // Columns 3 to 6 of the row hold w, x, y, z; the Quaternion constructor takes x, y, z, w,
        // hence the reordering.
        float[] line = File.ReadLines(TestApp.Data("wifi_Lower.txt")).First().Split(',').Select(float.Parse).ToArray();
        Assert.Equal(new Quaternion(line[4], line[5], line[6], line[3]), hip);

        live.StopMotionCapture();
        // The dialog opens at once and closes only when the stop succeeds.
        Assert.NotNull(GameObject.Find("ProgressDialogCanvas(Clone)"));
        Assert.True(TestApp.RunUntil(() => stops == 1));
        Assert.Null(GameObject.Find("ProgressDialogCanvas(Clone)"));
        Assert.False(Device.IsDeviceRunning);
    }

    [Fact]
    public void SceneChangeWhileCapturingWaitsForTheStop()
    {
        ConnectWifi();
        Device.StartMotionCapture();
        // While capturing, the scene does not switch at once; it waits behind a progress dialog
        // until capture stops.
        GameManager.Instance.LoadScene(GameManager.Scene_Launcher);
        Assert.NotEqual(GameManager.Scene_Launcher, SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("ProgressDialogCanvas(Clone)"));
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Launcher));
        Assert.False(Device.IsDeviceRunning);
        // The garment's side must see its connection closed within five seconds of the scene
        // change.
        Assert.True(garment.WaitClosed(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public void RecordALiveDemoAndUploadIt()
    {
        string name = RecordLiveDemo("demo-upload", out LiveDemoUI screen);
        // A second click stops the recording and starts the upload, shown by the progress dialog;
        // the upload gets up to 30.
        screen.OnClickRecordButton();
        Assert.NotNull(GameObject.Find("ProgressDialogCanvas(Clone)"));
        Assert.True(TestApp.RunUntil(() => GameObject.Find("ProgressDialogCanvas(Clone)") == null, 30));
        Assert.Null(GameObject.Find("AlertDialogCanvas(Clone)"));

        member_record_file record = Row(name);
        // 0 marks an uploaded row; a row left pending carries 1.
        Assert.Equal(0, record.action_flag);
        var details = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(record.member_id, record.record_file_id);
        // One detail row is expected per garment part, compared as the sorted short values of the
        // device types.
        Assert.Equal(new short[] { (short)MoxiDeviceType.Upper, (short)MoxiDeviceType.Lower }, details.Select(d => d.clothing_type).OrderBy(t => t));
        using HttpClient http = new HttpClient();
        foreach (member_record_file_detail detail in details)
        {
            string file = FileUtil.GetFilePath(detail);
            // Local files live under the data path, then the account's email, then MotionData.
            Assert.Equal(Path.Combine(Application.dataPath, Email, "MotionData", detail.file_name), file);
            Assert.Equal(Path.GetFileName(file), detail.file_name);
            Assert.Equal(0, detail.action_flag);
            Assert.True(new FileInfo(file).Length > 0);
            // The server copy, fetched through the detail's file_path, must match the local bytes
            // exactly.
            Assert.Equal(File.ReadAllBytes(file), http.GetByteArrayAsync(detail.file_path).Result);
        }

        // An empty name is refused: nothing records.
        screen.OnClickRecordButton();
        TestApp.EnterName("");
        // The alert's text must be exactly the empty-name error resource.
        Assert.Equal(R.r_string.error_exercise_name_empty, GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().messsageText.text);
        Assert.False(Device.IsRecording);
    }

    [Fact]
    public void RecordWithoutNetworkKeepsTheRowsPending()
    {
        string name = RecordLiveDemo("demo-offline", out LiveDemoUI screen);
        LiveDemoController live = screen.GetComponent<LiveDemoController>();
        ApiErrorCode? error = null;
        int unshared = -1;
        Exception thrown = null;
        // The network check (wininet stand-in) sees the interfaces of the calling thread's network
        // namespace: a new one (CLONE_NEWNET; needs root, as CI runs) has only a loopback, down.
        Thread offline = new Thread(() =>
        {
            // unshare returns 0 on success and -1 on failure.
            unshared = unshare(0x40000000);
            thrown = Record.Exception(() => live.StopRecord(() => Assert.Fail("uploaded"), code => error = code));
        });
        offline.Start();
        offline.Join();

        Assert.Equal(0, unshared);
        Assert.Null(thrown);
        Assert.Equal(ApiErrorCode.NoNetwork, error);
        member_record_file record = Row(name);
        // The record and each of its details stay at 1, so they remain pending for a later upload.
        Assert.Equal(1, record.action_flag);
        Assert.All(DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(record.member_id, record.record_file_id), d => Assert.Equal(1, d.action_flag));
    }

    [Fact]
    public void FactoryResetAndReinitialiseAreUsbOnly()
    {
        ConnectWifi();
        UserSettingPanel panel = Screen<UserSettingPanel>();
        // Both reset handlers run in turn over the Wi-Fi link.
        foreach (Action click in new Action[] { panel.OnClickFactoryResetButton, panel.OnClickDeviceResetButton })
        {
            click();
            GameObject alert = GameObject.Find("AlertDialogCanvas(Clone)");
            Assert.Equal(R.r_string.error_supprot_usb_only, alert.GetComponent<AlertDialog>().messsageText.text);
            Assert.Null(GameObject.Find("ProgressDialogCanvas(Clone)"));
            // Each alert is destroyed, with a frame to flush it, so the next Find sees only the
            // next click's alert.
            UnityEngine.Object.Destroy(alert);
            PlayerLoop.RunFrame();
        }
        // Neither click dropped the link.
        Assert.Equal(DeviceLinkStatus.All, Device.DeviceLinkStatus);
    }

    [Fact]
    public void FirmwareUpdateDownloadsTheFileThenFlashesOverUsbOnly()
    {
        ConnectWifi();
        device_version version = DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion);
        // An empty local path makes the update download the file again.
        version.file_local_path = "";
        DBHelper.Instance.deviceVersionDao.Update(version);
        DeviceUpdateUI update = Screen<DeviceUpdateUI>();
        update.UpdateDevice();
        Assert.True(TestApp.RunUntil(() => DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion).file_local_path != ""));
        string local = DBHelper.Instance.deviceVersionDao.GetByVersion(GameManager.AppVersion).file_local_path;
        // The download goes into a tmp folder under the persistent data path.
        Assert.Equal(Path.Combine(Application.persistentDataPath, "tmp"), Path.GetDirectoryName(local));
        using HttpClient http = new HttpClient();
        Assert.Equal(http.GetByteArrayAsync(version.file_path).Result, File.ReadAllBytes(local));
        // Over Wi-Fi MoxiManager.StartUpdateDevice answers false and nothing is flashed.
        TestApp.RunUntil(() => false, 0.5);
        // The message stays at "preparing" because flashing never starts.
        Assert.Equal(R.r_string.preparing, update.messageText.text);
        // Starting a repair also reports failure while connected over Wi-Fi.
        Assert.False(Device.StartRepairDevice(t => { }, (t, m) => { }, (t, p) => { }));
    }

    /// <summary>
    /// Connects, starts capture and records for half a second from the live demo screen's record
    /// button, typing the record's name into its dialog; gives the record's name and the screen.
    /// </summary>
    string RecordLiveDemo(string name, out LiveDemoUI screen)
    {
        ConnectWifi();
        Made(TestApp.Avatar().gameObject);
        screen = Screen<LiveDemoUI>();
        screen.gameObject.AddComponent<LiveDemoController>();
        PlayerLoop.RunFrame();
        Device.StartMotionCapture();
        Assert.True(TestApp.RunUntil(() => Device.MotionData[MoxiPosition.RightArm] != Quaternion.identity));

        // The "N" format gives 32 hex digits with no hyphens; six of them are appended, so Row
        // finds exactly one row across repeated runs.
        name += Guid.NewGuid().ToString("N").Substring(0, 6);
        screen.OnClickRecordButton();
        TestApp.EnterName(name);
        Assert.True(Device.IsRecording);
        Assert.NotNull(GameObject.Find("RecordingSignalViewCanvas(Clone)"));
        // Half a second of data is captured before the caller stops the recording.
        TestApp.RunUntil(() => false, 0.5);
        return name;
    }

    static member_record_file Row(string name)
    {
        // Single throws if no row or more than one row carries the name.
        return DBHelper.Instance.memberRecordFileDao.GetAll(KinmasPrefs.GetMemberID()).Single(r => r.record_name == name);
    }

    /// <summary>
    /// Sets the fast-mode toggle of the settings panel and clicks it.
    /// </summary>
    UserSettingPanel SetFastMode(bool on)
    {
        UserSettingPanel panel = Screen<UserSettingPanel>();
        panel.fastModeToggle.isOn = on;
        // Setting isOn does not by itself store the setting; the click handler does.
        panel.OnClickFastModeToggle();
        return panel;
    }

    /// <summary>
    /// The calibration wizard as its canvas holds it: the pose toggles (Sit chosen), the sensor
    /// toggles and the calibration position toggles, named after the positions; an Avatar in the scene.
    /// </summary>
    MotionCapturePreoperationUI Wizard()
    {
        // An Avatar object is added to the scene, and registered for Dispose, before the wizard
        // screen is created.
        Made(new GameObject("Avatar")).AddComponent<Avatar>();
        MotionCapturePreoperationUI wizard = Screen<MotionCapturePreoperationUI>();
        // The Sit toggle joins the pose group and is switched on, so the pose selection finds it
        // chosen.
        Toggle sit = TestApp.Child(wizard.initialPoseSelector.gameObject, "Sit").AddComponent<Toggle>();
        sit.group = wizard.initialPoseSelector;
        sit.isOn = true;
        // For example LeftArm and its mapped LeftThigh each get a sensor toggle; LeftArm also gets
        // an upper toggle and LeftThigh a lower one.
        foreach (MoxiPosition p in new[] { MoxiPosition.LeftArm, MoxiPosition.LeftForearm, MoxiPosition.RightArm, MoxiPosition.RightForearm })
        {
            TestApp.Child(wizard.sensorPositionContent, p.ToString()).AddComponent<Toggle>();
            TestApp.Child(wizard.sensorPositionContent, Lower(p).ToString()).AddComponent<Toggle>();
            TestApp.Child(wizard.upperPosition, p.ToString()).AddComponent<Toggle>();
            TestApp.Child(wizard.lowerPosition, Lower(p).ToString()).AddComponent<Toggle>();
        }
        TestApp.Child(wizard.upperPosition, "Chest").AddComponent<Toggle>();
        TestApp.Child(wizard.lowerPosition, "Hip").AddComponent<Toggle>();
        // One frame lets the wizard's Start see the toggles just added.
        PlayerLoop.RunFrame();
        return wizard;
    }

    static MoxiPosition Lower(MoxiPosition upper)
    {
        // The default arm maps RightForearm, and any other position passed in, to RightCalf.
        return upper switch
        {
            MoxiPosition.LeftArm => MoxiPosition.LeftThigh,
            MoxiPosition.LeftForearm => MoxiPosition.LeftCalf,
            MoxiPosition.RightArm => MoxiPosition.RightThigh,
            _ => MoxiPosition.RightCalf,
        };
    }

    T Screen<T>() where T : MonoBehaviour
    {
        // The screen's root object is registered for Dispose, and its component of type T is
        // returned.
        return Made(TestApp.Screen<T>().gameObject).GetComponent<T>();
    }

    /// <summary>
    /// SetLastError keeps errno available through Marshal.GetLastWin32Error after a failed call.
    /// </summary>
    [DllImport("libc", SetLastError = true)]
    static extern int unshare(int flags);
}
