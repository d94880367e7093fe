using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ChartAndGraph;
using KinmasMaster.Models;
using MoxiDevice;
using MoxiEnum;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Exercise, ExerciseEditor and Practice jobs through their screens and controllers: a site
/// manager records a standard exercise from the garment stand-in, trims and uploads it; a team
/// member practises it.
/// </summary>
[Collection("Wi-Fi hub")]
public class ExerciseTests
{
    [Fact]
    public void RecordStandardExercise()
    {
        TestApp.OpenScene(GameManager.Scene_Exercise);
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        site_exercise_info info = Record("Record" + Environment.ProcessId);

        Assert.Equal(FlagConf.ACTION_FLAG_ADD, info.action_flag);
        Assert.Equal((short)InitialPose.N_Pose, info.initial_pose_id);
        Assert.InRange(info.exercise_time, 2, 3);
        List<site_exercise_info_detail> details = DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id);
        Assert.Equal(new short[] { (short)MoxiDeviceType.Upper, (short)MoxiDeviceType.Lower }, details.Select(d => d.clothing_type).OrderBy(t => t));
        foreach (site_exercise_info_detail detail in details)
        {
            string path = FileUtil.GetFilePath(detail);
            Assert.Equal(Path.Combine(Application.dataPath, "DemoSite", "Exercise", info.exercise_name, "MotionData"), Path.GetDirectoryName(path));
            Assert.Equal(FlagConf.ACTION_FLAG_ADD, detail.action_flag);
            Assert.Equal(new FileInfo(path).Length, detail.file_size);
            Assert.True(File.ReadAllLines(path).Length > 20);
        }
    }

    [Fact]
    public void EditTrimSaveAndSaveAsNew()
    {
        TestApp.OpenScene(GameManager.Scene_Exercise_Editor);
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        site_exercise_info info = Record("Edit" + Environment.ProcessId);
        ExerciseEditorController editor = Editor();
        Load(editor, info);
        string[] paths = FileUtil.GetFilePath(info);
        string[] original = File.ReadAllLines(paths[0]);

        // Start and end points trim a quarter from each end; the upload takes the site's pending rows.
        Save(fail => editor.SaveExercise(0.25f, 0.25f, () => fail(null), code => fail(code)));
        string[] trimmed = File.ReadAllLines(paths[0]);
        Assert.Equal(original[(int)(0.25f * original.Length)..(int)((1 - 0.25f) * original.Length)], trimmed);
        Assert.DoesNotContain(DBHelper.Instance.siteExerciseInfoDao.GetAll(info.site_id), e => e.action_flag != FlagConf.ACTION_FLAG_NOTHING);
        // Half of a take of about 2.5 s (a fresh exercise keeps its add flag until uploaded).
        Assert.InRange(DBHelper.Instance.siteExerciseInfoDao.Get(info.site_id, info.site_exercise_id).exercise_time, 1, 2);
        Assert.DoesNotContain(DBHelper.Instance.siteExerciseInfoDetailDao.GetAll(info.site_id), d => d.action_flag != FlagConf.ACTION_FLAG_NOTHING);

        // A sync serves them back; a missing file is downloaded when the exercise is opened.
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        Assert.Equal(2, DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id).Count(d => d.file_path.StartsWith(TestApp.Api.BaseUrl)));
        File.Delete(paths[0]);
        Load(editor, info);
        Assert.Equal(trimmed, File.ReadAllLines(paths[0]));

        // Save as new from its button, the name typed into the dialog.
        ExerciseEditorUI screen = editor.GetComponent<ExerciseEditorUI>();
        screen.showcase.startPoint.value = 0.1f;
        screen.showcase.endPoint.value = 0.1f;
        screen.OnClickSaveAsNewButton();
        TestApp.EnterName("Copy" + Environment.ProcessId);
        Assert.True(TestApp.RunUntil(() => GameObject.Find("ProgressDialogCanvas(Clone)") == null, 30));
        Assert.Null(GameObject.Find("AlertDialogCanvas(Clone)"));
        site_exercise_info copy = DBHelper.Instance.siteExerciseInfoDao.GetAll(info.site_id).Single(e => e.exercise_name == "Copy" + Environment.ProcessId);
        Assert.NotEqual(info.site_exercise_id, copy.site_exercise_id);
        string[] copyPaths = FileUtil.GetFilePath(copy);
        Assert.Equal(2, copyPaths.Length);
        Assert.All(copyPaths, p => Assert.Contains(Path.Combine("Exercise", copy.exercise_name, "MotionData"), p));
        Assert.Equal(trimmed[(int)(0.1f * trimmed.Length)..(int)((1 - 0.1f) * trimmed.Length)], File.ReadAllLines(copyPaths[0]));
        Assert.Equal(paths[0], FileUtil.GetFilePath(info)[0]);
        // Its rows name the files without their folder, as they went to the cloud.
        Assert.All(DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(copy.site_id, copy.site_exercise_id), d =>
        {
            Assert.StartsWith(TestApp.Api.BaseUrl, d.file_path);
            Assert.Equal(Path.GetFileName(FileUtil.GetFilePath(d)), d.file_name);
        });

        // A token the server refuses: ApiFail, and the edited rows stay pending.
        Load(editor, DBHelper.Instance.siteExerciseInfoDao.Get(info.site_id, info.site_exercise_id));
        TokenDO token = KinmasPrefs.GetToken();
        KinmasPrefs.SetToken(new TokenDO { access_token = "refused", refresh_token = token.refresh_token, expires_in = token.expires_in });
        ApiErrorCode? code = null;
        editor.SaveExercise(0, 0, () => Assert.Fail("saved with a refused token"), c => code = c);
        Assert.True(TestApp.RunUntil(() => code != null));
        KinmasPrefs.SetToken(token);
        Assert.Equal(ApiErrorCode.ApiFail, code);
        Assert.Equal(FlagConf.ACTION_FLAG_EDIT, DBHelper.Instance.siteExerciseInfoDao.Get(info.site_id, info.site_exercise_id).action_flag);
        Assert.All(DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id), d => Assert.Equal(FlagConf.ACTION_FLAG_EDIT, d.action_flag));
    }

    /// <summary>
    /// A member practises the exercise a site manager recorded: its motion is downloaded and read,
    /// the seeded description media is fetched, and the timer runs two rounds of 2 s, each after a
    /// 1 s rest, then says the practice is finished.
    /// </summary>
    [Fact]
    public void PracticeAgainstTheStandard()
    {
        TestApp.OpenScene(GameManager.Scene_Practice);
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        string name = "Practice" + Environment.ProcessId;
        Record(name);
        // The sync after a sign-in uploads it; the member's sync downloads it.
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        List<site_exercise_info> exercises = DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id);

        PracticeUI ui = TestApp.Screen<PracticeUI>();
        GameObject screen = ui.gameObject;
        PracticeController practice = screen.AddComponent<PracticeController>();
        TestApp.RunUntil(() => false, 0.1);

        practice.model = PracticeController.PracticeModel.Standard;
        practice.SelectedExercise = exercises.Single(e => e.exercise_name == name);
        bool? downloaded = null;
        Assert.False(practice.CheckPracticeMotionDataExist(ok => downloaded = ok));
        Assert.True(TestApp.RunUntil(() => downloaded != null));
        Assert.True(downloaded);
        Assert.True(practice.CheckPracticeMotionDataExist(ok => Assert.Fail("downloaded again")));
        Assert.True(practice.GetPracticeMotionData().Count > 10);

        practice.SelectedExercise = exercises.Single(e => e.exercise_name == "Seated Knee Extension");
        string media = null;
        practice.GetDescriptionMedia((ok, path) => media = ok ? path : "");
        Assert.True(TestApp.RunUntil(() => media != null));
        Assert.Equal(Path.Combine(Application.dataPath, "DemoTeam", "Exercise", "Seated Knee Extension", "Video", "knee_extension.mp4"), media);
        Assert.Equal("knee extension tip video\n", File.ReadAllText(media));

        practice.SetTimer(2, 2, 1);
        ui.OnClickPracticeButton();
        var rounds = new List<string>();
        int rests = 0;
        bool resting = false;
        DateTime start = DateTime.Now;
        Assert.True(TestApp.RunUntil(() =>
        {
            bool countdown = GameObject.Find("CountdownDialog(Clone)") != null;
            rests += countdown && !resting ? 1 : 0;
            resting = countdown;
            if (!rounds.Contains(ui.currentFrequencyText.text))
            {
                rounds.Add(ui.currentFrequencyText.text);
            }
            return GameObject.Find("AlertDialogCanvas(Clone)")?.activeSelf == true;
        }, 15));
        Assert.InRange((DateTime.Now - start).TotalSeconds, 6, 9);
        Assert.Equal(new[] { "1/2", "2/2" }, rounds.Where(r => r.Contains('/')));
        Assert.Equal(2, rests);
        Assert.Equal(R.r_string.msg_practice_finish, GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().messsageText.text);
        UnityEngine.Object.Destroy(screen);
    }

    /// <summary>
    /// A member practises against an earlier evaluation record of theirs whose motion files are only
    /// on the server: chosen from the history list as PracticeUI builds it, its files are downloaded
    /// and read.
    /// </summary>
    [Fact]
    public void PracticeAgainstAHistoryRecord()
    {
        TestApp.OpenScene(GameManager.Scene_Practice);
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        AccountInfo account = KinmasPrefs.GetAccountInfo();
        string member = KinmasPrefs.GetMemberID();
        site_exercise_info squat = DBHelper.Instance.siteExerciseInfoDao.GetAll(account.site_id).Single(e => e.exercise_name == "Squat");
        // An evaluation record as EvaluationController leaves it; the next sync uploads it, then only the server has its files.
        string datetime = KinmasUtil.GetNowDatetimeUTC();
        member_record_file record = TestApp.Recording(account.team_id, member, "Team Member_Basic Mobility_Squat", datetime);
        DBHelper.Instance.memberEvaluationRecordDao.Insert(new member_evaluation_record { team_id = account.team_id, member_id = member, record_file_id = record.record_file_id, site_id = account.site_id, site_class_id = TestApp.Class, site_exercise_id = squat.site_exercise_id, eval_datetime = datetime, active_flag = 1, action_flag = 1, assist = 0, tester_member_id = member });
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        string[] paths = FileUtil.GetFilePath(record);
        Array.ForEach(paths, File.Delete);

        PracticeController practice = new GameObject("Practice").AddComponent<PracticeController>();
        practice.SelectedExercise = squat;
        // PracticeUI's history list for a member: their own evaluation records of the exercise.
        member_record_file item = DBHelper.Instance.memberEvaluationRecordDao.GetByExerciseId(account.team_id, practice.SelectedExercise.site_exercise_id, member).Select(e => DBHelper.Instance.memberRecordFileDao.GetById(e.member_id, e.record_file_id)).Single(r => r.record_file_id == record.record_file_id);
        practice.model = PracticeController.PracticeModel.History;
        practice.SelectedHistoryRecord = item;
        bool? downloaded = null;
        Assert.False(practice.CheckPracticeMotionDataExist(ok => downloaded = ok));
        Assert.True(TestApp.RunUntil(() => downloaded != null, 30));
        Assert.True(downloaded);
        Assert.Equal(File.ReadAllText(TestApp.Data("wifi_Lower.txt")), File.ReadAllText(paths.Single(p => p.EndsWith("_Lower.txt"))));
        Assert.Equal(29, practice.GetPracticeMotionData().Count);
        UnityEngine.Object.Destroy(practice.gameObject);
    }

    /// <summary>
    /// A member back at the exercise list after two practices clicks an exercise with a tip video:
    /// one download and one dialog. A start with the practice time left empty is refused with a
    /// message.
    /// </summary>
    [Fact]
    public void PracticeStepsTakeOneClickOnceAndRefuseAnEmptyTime()
    {
        TestApp.OpenScene(GameManager.Scene_Practice);
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        PracticeUI ui = PracticeScreen();
        ui.OnClickFinishPracticeButton();
        ui.OnClickFinishPracticeButton();
        PlayerLoop.RunFrame();
        // The tip video is not yet here: the click's download keeps its dialog open.
        string media = Path.Combine(Application.dataPath, "DemoTeam", "Exercise", "Seated Knee Extension", "Video", "knee_extension.mp4");
        if (File.Exists(media))
        {
            File.Delete(media);
        }
        ui.exerciseSelectorListView.GridWithItem.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text == "Seated Knee Extension").onClick.Invoke();
        int dialogs = 0;
        for (GameObject dialog = GameObject.Find("ProgressDialogCanvas(Clone)"); dialog != null; dialog = GameObject.Find("ProgressDialogCanvas(Clone)"))
        {
            dialog.SetActive(false);
            dialogs++;
        }
        Assert.Equal(1, dialogs);

        ui.frequncyInputFiled.text = "2";
        // The practice time's fields cleared, as their edits report it.
        ui.minInputFiledPracticeTime.text = "";
        ui.OnValueChangeMin("");
        ui.secInputFiledPracticeTime.text = "";
        ui.OnValueChangeSec("");
        ui.OnClickStartButtonSetTimer();
        Assert.Equal(R.r_string.error_practice_time, GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().messsageText.text);
        UnityEngine.Object.Destroy(GameObject.Find("AlertDialogCanvas(Clone)"));
        UnityEngine.Object.Destroy(ui.gameObject);
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The garment's link drops while the practice screen's calibration canvas is open: the canvas
    /// closes, no new one opens, and the member is told.
    /// </summary>
    [Fact]
    public void PracticeLinkDropClosesTheCalibration()
    {
        TestApp.OpenScene(GameManager.Scene_Practice);
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        PracticeUI ui = PracticeScreen();
        KinMASDeviceConnectionController device = KinMASDeviceConnectionController.Instance;
        WifiGarment garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B14");
        // The connect button arms the link check; its dialog connects over Wi-Fi.
        ui.OnClickConnectKinmasButton();
        device.ConnectWifiDevice();
        garment.Connect();
        // The screen lets the capture button be pressed once it has seen the link.
        Assert.True(TestApp.RunUntil(() => ui.motionCaptureButton.GetComponent<Button>().interactable));
        ui.OnClickMotionCaptureButton();
        Assert.NotNull(GameObject.Find("MotionCapturePreoperationUI(Clone)"));

        garment.Close();
        Assert.True(TestApp.RunUntil(() => GameObject.Find("AlertDialogCanvas(Clone)") != null));
        PlayerLoop.RunFrame();
        Assert.Equal(R.r_string.msg_device_disconnected, GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().messsageText.text);
        Assert.Null(GameObject.Find("MotionCapturePreoperationUI(Clone)"));
        MoxiManager.Instance.Disconnect();
        UnityEngine.Object.Destroy(GameObject.Find("AlertDialogCanvas(Clone)"));
        UnityEngine.Object.Destroy(ui.gameObject);
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The practice screen with its controller, the scene's avatar, the calibration canvas prefab and
    /// the exercise list's row prefab and grid, started at step 1 (the exercise list).
    /// </summary>
    private static PracticeUI PracticeScreen()
    {
        TestApp.Avatar();
        PracticeUI ui = TestApp.Screen<PracticeUI>();
        ui.gameObject.AddComponent<PracticeController>();
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        ui.MotionCapturePreoperationCanvas = TestApp.Screen<MotionCapturePreoperationUI>().gameObject;
        ui.MotionCapturePreoperationCanvas.transform.parent = holder.transform;
        ui.exerciseSelectorListView.itemView = TestApp.Child<Button>(holder, "ExerciseItem").gameObject;
        TestApp.Child<Text>(ui.exerciseSelectorListView.itemView, "NameText");
        ui.exerciseSelectorListView.GridWithItem = TestApp.Child<LayoutGroup>(ui.exerciseSelectorListView.gameObject, "Grid").gameObject;
        PlayerLoop.RunFrame();
        return ui;
    }

    private static void Load(ExerciseEditorController editor, site_exercise_info info)
    {
        bool? loaded = null;
        editor.onLoadFileComplete += ok => loaded = ok;
        editor.EditExercise(info);
        Assert.True(TestApp.RunUntil(() => loaded != null));
        Assert.True(loaded);
        Assert.NotEmpty(editor.motionDataList);
    }

    /// <summary>
    /// The exercise editor's scene objects with the fields its inspector sets (ExerciseEditorUI,
    /// ExerciseEditorController and ChartController on one object), woken together as a scene load does.
    /// </summary>
    private static ExerciseEditorController Editor()
    {
        GameObject root = new GameObject("ExerciseEditor");
        root.SetActive(false);
        var editor = root.AddComponent<ExerciseEditorController>();
        var ui = root.AddComponent<ExerciseEditorUI>();
        typeof(ExerciseEditorUI).GetFields().Where(f => new[] { typeof(Text), typeof(TMP_Text), typeof(Slider) }.Contains(f.FieldType)).ToList()
            .ForEach(f => f.SetValue(ui, TestApp.Child(root, f.Name).AddComponent(f.FieldType)));
        ui.chart = TestApp.Child<GraphChart>(root, "Chart");
        ui.showcase = TestApp.Showcase(root, "Showcase", ui.chart);
        root.AddComponent<ChartController>().progressBar = ui.showcase.transform.Find("Progress").GetComponent<Slider>();
        root.AddComponent<ChartLabelController>();
        ui.positionUI = TestApp.AngleList(root);
        root.SetActive(true);
        return editor;
    }

    /// <summary>
    /// Runs an editor save (given a callback that takes null for success or the error code) until it
    /// ends; it must succeed.
    /// </summary>
    private static void Save(Action<Action<ApiErrorCode?>> save)
    {
        bool done = false;
        ApiErrorCode? error = null;
        save(code => { error = code; done = true; });
        Assert.True(TestApp.RunUntil(() => done, 30));
        Assert.Null(error);
    }

    /// <summary>
    /// Records an exercise of about 2.5 seconds from the Exercise screen's record button, typing its
    /// name into the dialog, with the garment stand-in connected over Wi-Fi and streaming; leaves the
    /// garment disconnected.
    /// </summary>
    private static site_exercise_info Record(string name)
    {
        KinMASDeviceConnectionController device = KinMASDeviceConnectionController.Instance;
        device.ConnectWifiDevice();
        WifiGarment garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B14");
        try
        {
            garment.Connect();
            Assert.True(TestApp.RunUntil(() => device.DeviceLinkStatus == DeviceLinkStatus.All));
            device.StartMotionCapture();
            Assert.True(TestApp.RunUntil(() => device.IsDeviceRunning));
            // The avatar in the pose that the calibration wizard chose.
            TestApp.Avatar().ChangePose(InitialPose.N_Pose);
            ExerciseUI screen = TestApp.Screen<ExerciseUI>();
            screen.gameObject.AddComponent<ExerciseController>();
            PlayerLoop.RunFrame();
            screen.OnClickRecordButton();
            TestApp.EnterName(name);
            TestApp.RunUntil(() => false, 2.5);
            screen.OnClickRecordButton();
            // It offers to open the editor: not now.
            GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().negativeButton.onClick.Invoke();
            MoxiManager.Instance.StopMotionCapture();
        }
        finally
        {
            garment.Close();
            TestApp.RunUntil(() => !device.IsDeviceConnected, 5);
            MoxiManager.Instance.Disconnect();
        }
        return DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id).Single(e => e.exercise_name == name);
    }
}
