using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using KinmasMaster.Models;
using MoxiDevice;
using MoxiEnum;
using MoxiSdk;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Evaluation screen's work through its record button, EvaluationController and the report
/// prefabs: the team manager evaluates "Team Member" on the seed's class "Basic Mobility" (3
/// exercises, knees and shoulders against 3 levels) wearing the Wi-Fi garment stand-in, uploads to
/// the API stand-in and opens the report in each form, as EvaluationUI does.
/// </summary>
[Collection("Wi-Fi hub")]
public class EvaluationTests : IDisposable
{
    readonly KinMASDeviceConnectionController device;
    readonly WifiGarment garment;

    public EvaluationTests()
    {
        TestApp.OpenScene(GameManager.Scene_Evaluation);
        TestApp.SignIn("DemoTeam", "manager@kinmas.test", "manager123");
        device = KinMASDeviceConnectionController.Instance;
        garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B13");
        TestApp.Avatar();
    }

    /// <summary>
    /// The garment connects over Wi-Fi and streams.
    /// </summary>
    void Connect()
    {
        device.ConnectWifiDevice();
        garment.Connect();
        Assert.True(TestApp.RunUntil(() => device.DeviceLinkStatus == DeviceLinkStatus.All));
        device.StartMotionCapture();
    }

    public void Dispose()
    {
        SetReportForm(KinmasReportForm.General);
        device.StopMotionCapture();
        TestApp.RunUntil(() => !device.IsDeviceRunning);
        garment.Close();
        TestApp.RunUntil(() => !device.IsDeviceConnected);
        MoxiManager.Instance.Disconnect();
        foreach (string name in new[] { "Avatar", "Evaluation", "EvaluationUI", "RecordingSignalViewCanvas(Clone)", "Report(Clone)", "ReportMelnoTix(Clone)", "ReportDALNETRO(Clone)", "AlertDialogCanvas(Clone)" })
        {
            for (GameObject left = GameObject.Find(name); left != null; left = GameObject.Find(name))
            {
                left.SetActive(false);
                UnityEngine.Object.Destroy(left);
            }
        }
        PlayerLoop.RunFrame();
    }

    [Fact]
    public void EvaluateAMemberAndUpload()
    {
        EvaluationController evaluation = Evaluate(KinmasReportForm.General);
        List<member_evaluation_record> records = evaluation.CurrentEvaluationRecordList;
        Assert.Equal(3, records.Count);
        Assert.All(records, r => Assert.All(FileUtil.GetFilePath(Db.memberRecordFileDao.GetById(TestApp.Member, r.record_file_id)),
            f => Assert.True(new FileInfo(f).Length > 0)));

        // A token the server refuses: ApiFail, and every row stays pending.
        TokenDO token = KinmasPrefs.GetToken();
        TokenDO refused = JsonConvert.DeserializeObject<TokenDO>(JsonConvert.SerializeObject(token));
        refused.access_token = "refused";
        KinmasPrefs.SetToken(refused);
        ApiErrorCode? error = null;
        evaluation.UploadRecord(() => Assert.Fail("uploaded"), e => error = e);
        Assert.True(TestApp.RunUntil(() => error != null));
        KinmasPrefs.SetToken(token);
        Assert.Equal(ApiErrorCode.ApiFail, error);
        Assert.All(records, r => Assert.Equal(1, Db.memberRecordFileDao.GetById(TestApp.Member, r.record_file_id).action_flag));

        bool uploaded = false;
        evaluation.UploadRecord(() => uploaded = true, e => Assert.Fail("upload: " + e));
        Assert.True(TestApp.RunUntil(() => uploaded, 30));
        JObject server = JObject.Parse(File.ReadAllText(Path.Combine(TestApp.Root, "Api", "data.json")));
        foreach (member_evaluation_record r in records)
        {
            Assert.Equal(0, Db.memberRecordFileDao.GetById(TestApp.Member, r.record_file_id).action_flag);
            Assert.All(Db.memberRecordFileDetailDao.GetByRecordId(TestApp.Member, r.record_file_id), d => Assert.Equal(0, d.action_flag));
            Assert.All(Db.memberEvaluationRecordDao.GetByEvalDatetime(r.eval_datetime), e => Assert.Equal(0, e.action_flag));
            Assert.Single(server["member_record_file"], row => (string)row["record_file_id"] == r.record_file_id);
            Assert.Single(server["member_evaluation_record"], row => (string)row["record_file_id"] == r.record_file_id);
            List<JToken> details = server["member_record_file_detail"].Where(row => (string)row["record_file_id"] == r.record_file_id).ToList();
            Assert.Equal(2, details.Count);
            Assert.All(details, d => Assert.True(File.Exists(Path.Combine(TestApp.Root, "Api", (string)d["file_path"]))));
            Assert.All(details, d => Assert.StartsWith("Team Member_Basic Mobility_", (string)d["file_name"]));
        }
    }

    /// <summary>
    /// The record button on the screen as the scene holds it, its class and member picked, the garment
    /// connected once the screen has started: after the countdown a take; the button then re-records,
    /// and only the last take's files stay.
    /// </summary>
    [Fact]
    public void ReRecordKeepsOnlyTheLastTake()
    {
        EvaluationUI screen = TestApp.Screen<EvaluationUI>();
        EvaluationController evaluation = Controller(KinmasReportForm.General, screen.gameObject);
        PlayerLoop.RunFrame();
        Connect();
        string folder = Path.Combine(Environment.GetEnvironmentVariable("KINMAS_DATA_PATH"), "member@kinmas.test", "MotionData");
        string[] before = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        screen.OnClickRecordButton();
        Assert.True(TestApp.RunUntil(() => device.IsRecording));
        screen.OnClickRecordButton();
        string[] take = Directory.GetFiles(folder).Except(before).ToArray();
        Assert.Equal(2, take.Length);

        // The countdown gives the next take other file names, which carry the time to the second.
        screen.OnClickRecordButton();
        Assert.True(TestApp.RunUntil(() => device.IsRecording));
        TestApp.RunUntil(() => false, 0.3);
        screen.OnClickRecordButton();
        screen.OnClickNextExerciseButton();
        Assert.All(take, f => Assert.False(File.Exists(f)));
        string[] kept = FileUtil.GetFilePath(Db.memberRecordFileDao.GetById(TestApp.Member, evaluation.CurrentEvaluationRecordList.Single().record_file_id));
        Assert.Equal(kept.OrderBy(f => f), Directory.GetFiles(folder).Except(before).OrderBy(f => f));
        Assert.All(kept, f => Assert.True(new FileInfo(f).Length > 0));
    }

    /// <summary>
    /// The garment's link drops while the screen's calibration canvas is open: the canvas closes
    /// and no new one opens.
    /// </summary>
    [Fact]
    public void LinkDropClosesTheCalibration()
    {
        EvaluationUI screen = TestApp.Screen<EvaluationUI>();
        Controller(KinmasReportForm.General, screen.gameObject);
        PlayerLoop.RunFrame();
        screen.OnClickConnectKinmasButton();
        device.ConnectWifiDevice();
        garment.Connect();
        Assert.True(TestApp.RunUntil(() => screen.motionCaptureButton.GetComponent<Button>().interactable));
        screen.OnClickMotionCaptureButton();
        Assert.NotNull(GameObject.Find("MotionCapturePreoperationCanvas(Clone)"));

        garment.Close();
        Assert.True(TestApp.RunUntil(() => GameObject.Find("MotionCapturePreoperationCanvas(Clone)") == null));
        TestApp.RunUntil(() => false, 0.2);
        Assert.Null(GameObject.Find("MotionCapturePreoperationCanvas(Clone)"));
    }

    /// <summary>
    /// General: one page (each exercise takes one line); MelnoTix and DALNETRO: a page per record.
    /// </summary>
    [Theory]
    [InlineData(KinmasReportForm.General, 1)]
    [InlineData(KinmasReportForm.MelnoTix, 3)]
    [InlineData(KinmasReportForm.DALNETRO, 3)]
    public void ReportPreviewAndPdf(KinmasReportForm form, int pages)
    {
        if (form == KinmasReportForm.MelnoTix)
        {
            // MelnoTix suggestions are numbers of its video links.
            Db.siteExerciseInfoEvaluationCommentsDao.GetAll().Where(c => c.site_id == TestApp.Site).ToList()
                .ForEach(c => { c.evaluation_suggest = "1、2"; Db.siteExerciseInfoEvaluationCommentsDao.Update(c); });
        }
        EvaluationController evaluation = Evaluate(form);
        MonoBehaviour ui = OpenReport(evaluation);
        TestApp.RunUntil(() => false, 0.2);
        switch (ui)
        {
            case ReportUI report:
                Assert.Equal(new[] { "Good", "Fair", "Poor" }, report.levelTextArray.Select(t => t.text));
                Assert.False(report.uploadAiButton.gameObject.activeSelf);
                ReportExerciseItemView[] exercises = report.lv.GridWithItem.GetComponentsInChildren<ReportExerciseItemView>();
                Assert.Equal(new[] { "Squat", "Arm Raise", "Seated Knee Extension" }, exercises.Select(e => e.graphTitleText.text));
                Assert.All(exercises, e => Assert.Equal(2, e.lvGR.GridWithItem.GetComponentsInChildren<ReportExerciseAngleGraphResultItemView>().Length));
                break;
            case ReportMelnoTixUI melnoTix:
                AssertScores(melnoTix.anglePositionViewArray, melnoTix.scoresText.text, "Squat");
                Assert.Equal("Basic Mobility / Squat", melnoTix.exerciseInfoText.text);
                Assert.Equal(3, melnoTix.suggestDisplayPanel.childCount);
                break;
            case ReportDalnetroUI dalnetro:
                AssertScores(dalnetro.anglePositionViewArray, dalnetro.scoresText.text, "Squat");
                Assert.Equal("Team Manager", dalnetro.testerText.text);
                Assert.Equal(Comment(TestApp.Squat, float.Parse(dalnetro.scoresText.text)).evaluation_suggest, dalnetro.suggestText.text);
                break;
        }

        string folder = Directory.CreateTempSubdirectory("kinmas-report-").FullName;
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            (ui as ReportUI)?.OnClickGenerateReportButton();
            (ui as ReportMelnoTixUI)?.OnClickGenerateReportButton();
            (ui as ReportDalnetroUI)?.OnClickGenerateReportButton();
            Assert.True(TestApp.RunUntil(() => GameObject.Find("AlertDialogCanvas(Clone)") != null));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
        string pdf = Directory.GetFiles(folder, "*.pdf").Single();
        Assert.Equal(pages, PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount);
    }

    /// <summary>
    /// The squat's total in no comment range: a comment typed on its page stays when the user pages
    /// to the arm raise and back, and the arm raise's page shows no knee values (nor MelnoTix the
    /// arm raise's suggestions on the squat's page).
    /// </summary>
    [Theory]
    [InlineData(KinmasReportForm.MelnoTix)]
    [InlineData(KinmasReportForm.DALNETRO)]
    public void ReportPagesKeepTypedCommentsAndShowOnlyTheirRecord(KinmasReportForm form)
    {
        // MelnoTix suggestions are numbers of its video links.
        Db.siteExerciseInfoEvaluationCommentsDao.GetAll().Where(c => c.site_id == TestApp.Site).ToList()
            .ForEach(c => { c.evaluation_suggest = "1、2"; Db.siteExerciseInfoEvaluationCommentsDao.Update(c); });
        List<site_exercise_info_evaluation_comments> squat = Db.siteExerciseInfoEvaluationCommentsDao.GetByExerciseId(TestApp.Site, TestApp.Squat);
        squat.ForEach(c => { c.min_score += 100; Db.siteExerciseInfoEvaluationCommentsDao.Update(c); });
        try
        {
            dynamic report = OpenReport(Evaluate(form));
            report.OnCommentTextChanged("Typed on the squat");
            report.OnClickNextPageButton();
            foreach (ReportMelnoTixAnglePositionView knee in ((ReportMelnoTixAnglePositionView[])report.anglePositionViewArray).Where(v => v.anglePosition == AnglePosition.LeftKnee || v.anglePosition == AnglePosition.RightKnee))
            {
                Assert.Equal(("-", "0"), (knee.angle.text, knee.scores.text));
            }
            report.OnClickPreviousPageButton();
            TestApp.RunUntil(() => false, 0.2);
            Assert.Equal("Typed on the squat", (string)report.commentText.text);
            if (form == KinmasReportForm.MelnoTix)
            {
                Assert.Equal(0, ((ReportMelnoTixUI)report).suggestDisplayPanel.childCount);
            }
        }
        finally
        {
            squat.ForEach(c => { c.min_score -= 100; Db.siteExerciseInfoEvaluationCommentsDao.Update(c); });
        }
    }

    /// <summary>
    /// A fixed level on the first standard row of the squat's left knee: the knee gets that level's
    /// score whatever it measured.
    /// </summary>
    [Fact]
    public void DalnetroFixedLevelGivesThatLevelsScore()
    {
        site_exercise_info_evaluation_standard first = Db.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(TestApp.Site, TestApp.Squat).First();
        first.evaluation_fix_level = 2;
        Db.siteExerciseInfoEvaluationStandardDao.Update(first);
        try
        {
            ReportDalnetroUI report = (ReportDalnetroUI)OpenReport(Evaluate(KinmasReportForm.DALNETRO));
            Assert.Equal("6", report.anglePositionViewArray.Single(v => v.anglePosition == AnglePosition.LeftKnee).scores.text);
        }
        finally
        {
            first.evaluation_fix_level = 0;
            Db.siteExerciseInfoEvaluationStandardDao.Update(first);
        }
    }

    [Fact]
    public void MmReportRowGoesToTheSheet()
    {
        ReportUI report = (ReportUI)OpenReport(Evaluate(KinmasReportForm.MM));
        Assert.True(report.uploadAiButton.gameObject.activeSelf);
        string spreadsheet = Path.Combine(Environment.GetEnvironmentVariable("KINMAS_SHEETS_PATH"), "YOUR_SPREADSHEET_ID");
        Directory.CreateDirectory(spreadsheet);
        string sheet = Path.Combine(spreadsheet, "Sheet 1 ALL.json");
        int rows = File.Exists(sheet) ? JArray.Parse(File.ReadAllText(sheet)).Count : 0;

        report.OnClickUploadAiButton();
        GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().positiveButton.onClick.Invoke();
        Assert.True(TestApp.RunUntil(() => File.Exists(sheet) && JArray.Parse(File.ReadAllText(sheet)).Count == rows + 1));

        // email, first and last name, team, class; then each exercise: its name, and per angle its
        // name, level - 1 and value (PreferredBiggerAngle: over 90 is level 1, over 60 level 2).
        string[] row = JArray.Parse(File.ReadAllText(sheet)).Last.Select(v => (string)v).ToArray();
        Assert.Equal(new[] { "member@kinmas.test", "Team", "Member", "DemoTeam", "Basic Mobility", "Squat" }, row.Take(6));
        Assert.Equal(new[] { "Arm Raise", "Seated Knee Extension" }, new[] { row[12], row[19] });
        foreach (int i in new[] { 6, 9, 13, 16, 20, 23 })
        {
            float angle = float.Parse(row[i + 2], CultureInfo.InvariantCulture);
            Assert.Equal(angle > 90 ? "0" : angle > 60 ? "1" : "2", row[i + 1]);
        }

        // The arm raise renamed "Squat" keeps its own entry, and the squat's left knee without its
        // third level's standard gets level 1 over 90, else level 2.
        site_exercise_info armRaise = Db.siteExerciseInfoDao.GetByClassId(TestApp.Site, TestApp.Class).Single(e => e.exercise_name == "Arm Raise");
        site_exercise_info_evaluation_standard third = Db.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(TestApp.Site, TestApp.Squat).First(s => s.evaluation_level == 3);
        armRaise.exercise_name = "Squat";
        Db.siteExerciseInfoDao.Update(armRaise);
        Db.siteExerciseInfoEvaluationStandardDao.Delete(third);
        try
        {
            report.OnClickUploadAiButton();
            GameObject.Find("AlertDialogCanvas(Clone)").GetComponent<AlertDialog>().positiveButton.onClick.Invoke();
            Assert.True(TestApp.RunUntil(() => JArray.Parse(File.ReadAllText(sheet)).Count == rows + 2));
        }
        finally
        {
            armRaise.exercise_name = "Arm Raise";
            Db.siteExerciseInfoDao.Update(armRaise);
            Db.siteExerciseInfoEvaluationStandardDao.Insert(third);
        }
        row = JArray.Parse(File.ReadAllText(sheet)).Last.Select(v => (string)v).ToArray();
        Assert.Equal(new[] { "Squat", "Squat", "Seated Knee Extension" }, new[] { row[5], row[12], row[19] });
        Assert.Equal(float.Parse(row[8], CultureInfo.InvariantCulture) > 90 ? "0" : "1", row[7]);
    }

    static DBHelper Db => DBHelper.Instance;

    /// <summary>
    /// The site's report form as the app reads it (site_info.site_report_form, local row).
    /// </summary>
    static void SetReportForm(KinmasReportForm form)
    {
        site_info site = Db.siteInfoDao.Get(TestApp.Site);
        site.site_report_form = (short)form;
        Db.siteInfoDao.Update(site);
    }

    /// <summary>
    /// The controller on its screen's object, the seed's class and member picked.
    /// </summary>
    static EvaluationController Controller(KinmasReportForm form, GameObject screen)
    {
        SetReportForm(form);
        EvaluationController evaluation = screen.AddComponent<EvaluationController>();
        evaluation.SelectedClass = Db.siteClassInfoDao.Get(TestApp.Site, TestApp.Class);
        evaluation.SelectedUser = Db.teamMemberInfoDao.Get(TestApp.Team, TestApp.Member);
        return evaluation;
    }

    /// <summary>
    /// Records every exercise of the class, as EvaluationUI's record and next buttons do.
    /// </summary>
    EvaluationController Evaluate(KinmasReportForm form)
    {
        Connect();
        EvaluationController evaluation = Controller(form, new GameObject("Evaluation"));
        while (!evaluation.IsLastExercise)
        {
            evaluation.StartRecord();
            Thread.Sleep(300);
            evaluation.StopRecord();
            evaluation.NextExercise();
        }
        return evaluation;
    }

    /// <summary>
    /// EvaluationUI.OnClickGenerateReportButton's opening of the report.
    /// </summary>
    static MonoBehaviour OpenReport(EvaluationController evaluation)
    {
        switch (evaluation.KinmasReportForm)
        {
            case KinmasReportForm.MelnoTix:
                ReportMelnoTixUI melnoTix = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/ReportMelnoTix")).GetComponent<ReportMelnoTixUI>();
                melnoTix.PreviewReport(evaluation.SelectedUser, evaluation.CurrentEvaluationRecordList);
                return melnoTix;
            case KinmasReportForm.DALNETRO:
                ReportDalnetroUI dalnetro = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/ReportDALNETRO")).GetComponent<ReportDalnetroUI>();
                dalnetro.PreviewReport(evaluation.SelectedUser, evaluation.CurrentEvaluationRecordList);
                return dalnetro;
            default:
                ReportUI report = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Report")).GetComponent<ReportUI>();
                report.PreviewReport(evaluation.SelectedUser, evaluation.CurrentEvaluationRecordList, evaluation.KinmasReportForm);
                return report;
        }
    }

    /// <summary>
    /// The first page (Squat: both knees): each knee scores by its band of 120/90/60 (10, 6, else
    /// 3), the total is their sum and the comment is the one whose range holds it.
    /// </summary>
    static void AssertScores(ReportMelnoTixAnglePositionView[] views, string total, string exercise)
    {
        float sum = 0;
        foreach (ReportMelnoTixAnglePositionView view in views.Where(v => v.anglePosition == AnglePosition.LeftKnee || v.anglePosition == AnglePosition.RightKnee))
        {
            float angle = float.Parse(view.angle.text.TrimEnd('°'), CultureInfo.InvariantCulture);
            float score = angle <= 120 && angle > 90 ? 10 : angle <= 90 && angle > 60 ? 6 : 3;
            Assert.Equal(score.ToString(), view.scores.text);
            sum += score;
        }
        Assert.Equal(sum.ToString(), total);
    }

    static site_exercise_info_evaluation_comments Comment(string exercise, float total)
    {
        return Db.siteExerciseInfoEvaluationCommentsDao.GetByExerciseId(TestApp.Site, exercise).Single(c => total <= c.max_score && total >= c.min_score);
    }
}
