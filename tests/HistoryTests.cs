/*
 * Sets up a squat evaluation of the seeded team member while signed in as the team manager, lets a
 * sync upload it, then deletes its local motion files, so any report that needs them has to
 * download them again. The general history test walks the controller's selection chain down to one
 * evaluation record, downloads the files and renders a PDF. The radar tests save a two-row report
 * record and check its order and how the next sync clears its pending flags. They then render the
 * radar PDF with its scores. PDF tests point the process's current directory at a folder under
 * TestApp.Root and restore it, along with any seed rows they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using Xunit;

/// <summary>
/// History report and radar reports, signed in as the seed's team manager, on
/// evaluations of the seed's team member.
/// </summary>
public class HistoryTests
{
    [Fact]
    public void GeneralHistoryReportListsFromTheDatabaseAndDownloadsTheMissingFiles()
    {
        member_evaluation_record uploaded = UploadedEvaluation();
        var controller = new GameObject("HistoryReport").AddComponent<HistoryReportController>();

        // The radar PDF test switches the site to DALNETRO and puts General back in its finally
        // block, so this default check depends on that reset.
        Assert.Equal(KinmasReportForm.General, controller.KinmasReportForm);
        // Each selection narrows the next lookup, and Single requires exactly one match. The fresh
        // UTC eval_datetime is what picks the evaluation just planted out of any earlier ones.
        controller.SelectedUser = controller.GetUserValue("Member").Single();
        controller.SelectedClass = controller.GetEvaluationValue().Single(c => c.site_class_id == TestApp.Class);
        member_evaluation_record picked = controller.GetEvaluationRecordValue(uploaded.eval_datetime).Single();
        bool? done = null;
        // This completes asynchronously once the missing motion files have been downloaded, so
        // RunUntil pumps frames for up to 30 s while waiting for the callback's result.
        controller.SetSelectEvaluationRecordList(picked, ok => done = ok);

        Assert.True(TestApp.RunUntil(() => done != null, 30));
        Assert.True(done);
        Assert.Equal(uploaded.record_file_id, controller.SelectedRecordList.Single().record_file_id);
        // Each downloaded file must match the seed data it was recorded from: a path ending in
        // _Upper.txt is compared with wifi_Upper.txt, and any other path with wifi_Lower.txt.
        Assert.All(RecordFiles(uploaded), path => Assert.Equal(File.ReadAllText(TestApp.Data(path.EndsWith("_Upper.txt") ? "wifi_Upper.txt" : "wifi_Lower.txt")), File.ReadAllText(path)));

        // HistoryReportUI.ShowPreviewReport for a General site, then its PDF.
        var report = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Report")).GetComponent<ReportUI>();
        report.PreviewReport(controller.SelectedUser, controller.SelectedRecordList, controller.KinmasReportForm);
        Assert.True(TestApp.RunUntil(() => report.gameObject.activeSelf, 30));
        string folder = Environment.CurrentDirectory;
        // The PDF is written into the current directory, which the GetFiles search below relies
        // on, so a folder of its own keeps this test's file apart from the radar test's.
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(TestApp.Root, "History")).FullName;
        try
        {
            report.OnClickGenerateReportButton();
            Assert.True(TestApp.RunUntil(() => GameObject.Find("AlertDialogCanvas(Clone)") != null, 30));
            Assert.StartsWith("%PDF", File.ReadAllText(Directory.GetFiles(Environment.CurrentDirectory, "TeamMember_*.pdf").Single()));
        }
        finally
        {
            // Restored in finally so that later tests run in the original directory even when an
            // assertion above throws.
            Environment.CurrentDirectory = folder;
        }
    }

    [Fact]
    public void RadarReportRecordIsSavedInOrderAndUploadedByTheNextSync()
    {
        member_evaluation_record evaluation = UploadedEvaluation();
        RadarReportController controller = RadarController(evaluation);

        RadarReportContentData behaviour = controller.CreateReportData((int)ReportDataType.HumanBehaviorsRecord);
        // Creating the behaviour content data stores a human behaviours row with action_flag 1,
        // meaning it waits for upload.
        Assert.Equal(1, DBHelper.Instance.humanBehaviorsRecordDao.Get(TestApp.Team, TestApp.Member, behaviour.humanBehaviorsRecord.human_behaviors_record_id).action_flag);
        string name = "radar " + Guid.NewGuid().ToString("N");
        // The list order sets report_order: the evaluation item is saved first and the behaviour
        // item second.
        controller.SaveReportRecord(new List<RadarReportContentData> { controller.CreateReportData((int)ReportDataType.EvaluationRecord), behaviour }, name);

        List<report_record> rows = Saved(controller, name);
        Assert.Equal(new[] { 1, 2 }, rows.Select(r => (int)r.report_order));
        // Ordered by report_order, the first row is the evaluation item, so it carries the
        // evaluation's record_file_id.
        Assert.Equal(evaluation.record_file_id, rows[0].record_file_id);
        Assert.All(rows, r => Assert.Equal(1, r.action_flag));

        // The sync uploads the pending rows and resets their action_flag to 0. data.json under
        // TestApp.Root/Api holds what the test server stored, so the report id turning up there
        // proves the upload.
        TestApp.Sync();
        Assert.All(Saved(controller, name), r => Assert.Equal(0, r.action_flag));
        Assert.Equal(0, DBHelper.Instance.humanBehaviorsRecordDao.Get(TestApp.Team, TestApp.Member, behaviour.humanBehaviorsRecord.human_behaviors_record_id).action_flag);
        Assert.Contains(rows[0].report_record_id, File.ReadAllText(Path.Combine(TestApp.Root, "Api", "data.json")));
    }

    [Fact]
    public void RadarReportPdfHoldsTheGroupsAndValuesOfTheSelectedRecords()
    {
        member_evaluation_record evaluation = UploadedEvaluation();
        site_info site = DBHelper.Instance.siteInfoDao.Get(TestApp.Site);
        // Switching the site to DALNETRO makes this the radar report form; the finally block sets
        // it back to General.
        site.site_report_form = (short)KinmasReportForm.DALNETRO;
        DBHelper.Instance.siteInfoDao.Update(site);
        // The squat's first standard row is held so its evaluation_fix_level can be changed below
        // and reset in finally.
        site_exercise_info_evaluation_standard first = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(TestApp.Site, TestApp.Squat).First();
        string folder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(TestApp.Root, "Radar")).FullName;
        try
        {
            RadarReportController controller = RadarController(evaluation);
            string name = "radar " + Guid.NewGuid().ToString("N");
            controller.SaveReportRecord(new List<RadarReportContentData> { controller.CreateReportData((int)ReportDataType.EvaluationRecord), controller.CreateReportData((int)ReportDataType.HumanBehaviorsRecord) }, name);
            bool? done = null;
            // Selecting the saved report's first row downloads the evaluation's deleted motion
            // files before the callback reports success.
            controller.SetSelectedReportRecord(new List<report_record> { Saved(controller, name)[0] }, ok => done = ok);
            Assert.True(TestApp.RunUntil(() => done != null, 30));
            Assert.True(done);
            Assert.All(RecordFiles(evaluation), path => Assert.True(File.Exists(path)));

            var ui = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/RadarReportMelnoTix")).GetComponent<RadarReportMelnoTixUI>();
            ui.PreviewReport(controller.SelectedUser, controller.SelectedReportRecord);
            Assert.True(TestApp.RunUntil(() => ui.gameObject.activeSelf, 30));
            var report = ui.GetComponent<RadarReportMelnoTixController>();
            // One radar group for the evaluated class-exercise pair and one for the chosen
            // behaviour type.
            Assert.Equal(new[] { "Basic Mobility-Squat", "Balance" }, report.RadarGroups);
            // The squat's score from the seed's standards over the recorded motion, then the level's score.
            Assert.Equal(new[] { 6.0, 3.0 }, report.RadarCategories[name].Select(v => v.value));
            // No class scores 80 or more, so the walk score is 0.
            Assert.Equal("0", ui.walkScoresText.text);

            ui.OnClickGenerateReportButton();
            string pdf = Directory.GetFiles(Environment.CurrentDirectory, "TeamMember_*.pdf").Single();
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));

            // A fixed level 2 on the first standard row of the squat's left knee scores 6 for it.
            first.evaluation_fix_level = 2;
            DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.Update(first);
            // A fresh prefab and preview are made so the scores are computed again from the
            // updated standard row.
            ui = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/RadarReportMelnoTix")).GetComponent<RadarReportMelnoTixUI>();
            ui.PreviewReport(controller.SelectedUser, controller.SelectedReportRecord);
            Assert.True(TestApp.RunUntil(() => ui.gameObject.activeSelf, 30));
            // Fixing that row's level moves the first category from 6.0 to 9.0 and leaves the
            // behaviour score untouched.
            Assert.Equal(9.0, ui.GetComponent<RadarReportMelnoTixController>().RadarCategories[name][0].value);
        }
        finally
        {
            // The seed rows are put back even on failure, because other tests read the same site
            // and standards.
            first.evaluation_fix_level = 0;
            DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.Update(first);
            Environment.CurrentDirectory = folder;
            site.site_report_form = (short)KinmasReportForm.General;
            DBHelper.Instance.siteInfoDao.Update(site);
        }
    }

    /// <summary>
    /// Signs in the team manager and records a squat of the team member as EvaluationController
    /// does (its rows, and the motion files as the garment's recorder writes them), lets the next
    /// sync upload them, then removes the local files, so that only the cloud has them.
    /// </summary>
    private static member_evaluation_record UploadedEvaluation()
    {
        TestApp.OpenScene(GameManager.Scene_HistoryReport);
        TestApp.SignIn("DemoTeam", "manager@kinmas.test", "manager123");
        string datetime = KinmasUtil.GetNowDatetimeUTC();
        // TestApp.Recording writes the Upper and Lower motion files and the member_record_file row
        // that points to them.
        member_record_file record = TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Squat", datetime);
        // An action_flag of 1 marks the row as pending upload, and the tester is the signed-in
        // manager.
        var evaluation = new member_evaluation_record { team_id = TestApp.Team, member_id = TestApp.Member, record_file_id = record.record_file_id, site_id = TestApp.Site, site_class_id = TestApp.Class, site_exercise_id = TestApp.Squat, eval_datetime = datetime, active_flag = 1, action_flag = 1, assist = 0, tester_member_id = KinmasPrefs.GetMemberID() };
        DBHelper.Instance.memberEvaluationRecordDao.Insert(evaluation);

        TestApp.Sync();
        // A flag of 0 after the sync shows the evaluation reached the server before its local
        // files are removed.
        Assert.Equal(0, DBHelper.Instance.memberEvaluationRecordDao.Get(TestApp.Team, TestApp.Member, record.record_file_id).action_flag);
        RecordFiles(evaluation).ForEach(File.Delete);
        return evaluation;
    }

    /// <summary>
    /// A radar report controller as the HistoryReport scene holds it, with the team member, the
    /// first behaviour type and level and the given evaluation chosen.
    /// </summary>
    private static RadarReportController RadarController(member_evaluation_record evaluation)
    {
        var controller = new GameObject("RadarReport").AddComponent<RadarReportController>();
        // Each lookup must match exactly one seeded entry; Single throws otherwise, so a changed
        // seed fails here rather than later.
        controller.SelectedUser = controller.GetUserValue("Member").Single();
        controller.SelectedType = controller.GetHumanBehaviorsTypeValue("Balance").Single();
        controller.SelectedLevel = controller.GetHumanBehaviorsLevelValue("Steady").Single();
        controller.SelectedClass = controller.GetEvaluationValue().Single(c => c.site_class_id == TestApp.Class);
        controller.SelectedExercise = controller.GetExerciseValue("Squat").Single();
        controller.SelectedRecord = controller.GetEvaluationRecordValue(evaluation.eval_datetime).Single();
        return controller;
    }

    private static List<report_record> Saved(RadarReportController controller, string name)
    {
        // The list holds one entry per report name. Its report_record_id then fetches every row of
        // that report, sorted by report_order so that index 0 is the evaluation item.
        report_record first = controller.GetReportRecordListValue().Single(r => r.report_name == name);
        return DBHelper.Instance.reportRecordDao.GetByReportId(TestApp.Team, TestApp.Member, first.report_record_id).OrderBy(r => r.report_order).ToList();
    }

    private static List<string> RecordFiles(member_evaluation_record evaluation)
    {
        // The record file row gives the local paths of both garment files, whether or not they are
        // currently on disk.
        return FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao.GetById(TestApp.Member, evaluation.record_file_id)).ToList();
    }
}
