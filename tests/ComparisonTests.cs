using System;
using System.IO;
using System.Linq;
using ChartAndGraph;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The angle comparison screen as its scene holds it, signed in as the seed's team manager, on two
/// recordings of the seed's team member.
/// </summary>
public class ComparisonTests
{
    /// <summary>
    /// Compares two sessions of one exercise, one only the cloud holds (its files are downloaded) and
    /// a local one, selects one angle on its row toggle, then takes the screenshot and exports the
    /// angles.
    /// </summary>
    [Fact]
    public void AngleComparisonLoadsTwoRecordsDrawsTheSelectedAngleAndExportsIt()
    {
        TestApp.OpenScene(GameManager.Scene_ComparisonAngle);
        TestApp.SignIn("DemoTeam", "manager@kinmas.test", "manager123");
        member_record_file[] records = { TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Squat", KinmasUtil.GetNowDatetimeUTC()), TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Squat", KinmasUtil.GetNowDatetimeUTC()) };
        TestApp.Sync();
        FileUtil.GetFilePath(records[0]).ToList().ForEach(File.Delete);

        ComparisonAngleController controller = Scene();
        Assert.True(TestApp.RunUntil(() => controller.GetComponentsInChildren<Avatar>().Length == 2));
        bool? loaded = null;
        controller.onLoadFileComplete += ok => loaded = ok;
        controller.ComparisonAngle(records.Select(r => new CombineRecord(r)).ToArray());
        Assert.True(TestApp.RunUntil(() => loaded != null, 30));
        Assert.True(loaded);
        Assert.All(FileUtil.GetFilePath(records[0]), path => Assert.True(File.Exists(path)));
        Assert.Equal(29, controller.GetDataLength(0));

        // A click on the left knee's row toggle in the angle list.
        PositionItemView row = controller.positionUI.lvPosition.GridWithItem.GetComponentsInChildren<PositionItemView>().Single(r => r.label.text == "Lower Body\nLeft Knee");
        row.toggle.isOn = true;
        Assert.Equal(1, controller.selectPositionCount);
        AngleConfig angle = controller.positionUI.GetSelectedPositions().Single();
        float[] curve = controller.GetAngle(0, angle);
        Assert.NotEqual(curve.Min(), curve.Max());
        Assert.True(TestApp.RunUntil(() => controller.chart.DataSource.VerticalViewSize > 0));
        Assert.Equal(curve.Min(), controller.chart.DataSource.VerticalViewOrigin, 3);
        Assert.Equal(curve.Max() - curve.Min(), controller.chart.DataSource.VerticalViewSize, 3);
        // The score lines span the chart's view as they read it: from its origin to origin plus size.
        Assert.True(TestApp.RunUntil(() => controller.slc.bestLine.minValue != 0));
        Assert.InRange(controller.slc.bestLine.maxValue, controller.slc.bestLine.minValue, curve.Max());

        string png = controller.GenerateReport();
        Assert.StartsWith(Path.Combine(FileUtil.GetReportFolder(), angle.groupName + "-" + angle.angleName + "_"), png);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(png).Take(4));

        string dir = null;
        controller.ExportAngleData(d => dir = d);
        Assert.True(TestApp.RunUntil(() => dir != null));
        Assert.Equal(Path.Combine(Application.dataPath, "manager@kinmas.test", "AngleData"), dir);
        // Two sessions of one exercise: a file each.
        string[] files = Directory.GetFiles(dir, records[0].record_name + "_*.csv").Order().ToArray();
        Assert.Equal(2, files.Length);
        string[] csv = File.ReadAllLines(files[0]);
        Assert.Equal(angle.groupName + "-" + angle.angleName + ",", csv[0]);
        Assert.Equal(curve.Select(a => a + ","), csv.Skip(1));
    }

    /// <summary>
    /// Fills both slots of the record picker as a team manager walks it: the member, an exercise of
    /// the site, then the member's evaluation record of that exercise from the record list.
    /// </summary>
    [Fact]
    public void RecordPickerFillsBothSlotsWithARecordOfAnExercise()
    {
        TestApp.OpenScene(GameManager.Scene_ComparisonAngle);
        TestApp.SignIn("DemoTeam", "manager@kinmas.test", "manager123");
        string datetime = KinmasUtil.GetNowDatetimeUTC();
        member_record_file record = TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Squat", datetime);
        DBHelper.Instance.memberEvaluationRecordDao.Insert(new member_evaluation_record { team_id = TestApp.Team, member_id = TestApp.Member, record_file_id = record.record_file_id, site_id = TestApp.Site, site_class_id = TestApp.Class, site_exercise_id = TestApp.Squat, eval_datetime = datetime, active_flag = 1, action_flag = 1, assist = 0, tester_member_id = TestApp.Manager });
        ComparisonAngleRecordSelectorUIController picker = Picker(Scene().gameObject);
        PlayerLoop.RunFrame();

        string name = KinmasUtil.NormalizeRecordName(record.record_name + "_" + record.record_file_id);
        foreach (int slot in new[] { 0, 1 })
        {
            picker.OnClickRecordButton(slot);
            Click(picker.userListView, "Team Member");
            Click(picker.exerciseListView, "Squat");
            Click(picker.rfListView, name);
        }
        PlayerLoop.RunFrame();
        Assert.Equal(name, picker.recordButton1.GetComponentInChildren<Text>().text);
        Assert.Equal(name, picker.recordButton2.GetComponentInChildren<Text>().text);
        Assert.True(picker.comparisonButton.interactable);
    }

    /// <summary>
    /// A tap on the list's row of that name, a frame later (when the rows it replaced are gone).
    /// </summary>
    private static void Click<T>(ListView<T> list, string name)
    {
        PlayerLoop.RunFrame();
        list.GridWithItem.GetComponentsInChildren<Button>().Single(b => b.transform.Find("NameText").GetComponent<Text>().text == name).onClick.Invoke();
    }

    /// <summary>
    /// The record picker on the scene's object with the fields its inspector sets: a label on each
    /// button, and each list's row prefab (a button with a NameText).
    /// </summary>
    private static ComparisonAngleRecordSelectorUIController Picker(GameObject root)
    {
        var picker = root.AddComponent<ComparisonAngleRecordSelectorUIController>();
        typeof(ComparisonAngleRecordSelectorUIController).GetFields().ToList().ForEach(f => f.SetValue(picker, f.FieldType == typeof(GameObject) ? TestApp.Child(root, f.Name) : TestApp.Child(root, f.Name).AddComponent(f.FieldType)));
        new[] { picker.recordButton1, picker.recordButton2, picker.standardRecordButton }.ToList().ForEach(b => TestApp.Child<Text>(b.gameObject, "Label"));
        Rows(picker.userListView);
        Rows(picker.exerciseListView);
        Rows(picker.rfListView);
        return picker;
    }

    private static void Rows<T>(ListView<T> list)
    {
        list.GridWithItem = TestApp.Child<LayoutGroup>(list.gameObject, "Grid").gameObject;
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        list.itemView = TestApp.Child<Button>(holder, "Row").gameObject;
        TestApp.Child<Text>(list.itemView, "NameText");
    }

    /// <summary>
    /// The scene's objects with the fields its inspector sets, woken together as a scene load does.
    /// </summary>
    private static ComparisonAngleController Scene()
    {
        GameObject root = new GameObject("ComparisonAngle");
        root.SetActive(false);
        var controller = root.AddComponent<ComparisonAngleController>();
        var ui = root.AddComponent<ComparisonAngleUIController>();
        ui.recordButton = TestApp.Child<Button>(root, "RecordButton");
        ui.exportButton = TestApp.Child<Button>(root, "ExportButton");
        typeof(ComparisonAngleUIController).GetFields().Where(f => f.FieldType == typeof(Text)).ToList().ForEach(f => f.SetValue(ui, TestApp.Child<Text>(root, f.Name)));
        ChartController[] charts = { root.AddComponent<ChartController>(), root.AddComponent<ChartController>() };
        root.AddComponent<ChartLabelController>();
        controller.chart = TestApp.Child<GraphChart>(root, "Chart");
        controller.showcase1 = TestApp.Showcase(root, "Showcase1", controller.chart);
        controller.showcase2 = TestApp.Showcase(root, "Showcase2", controller.chart);
        controller.line1 = controller.showcase1.GetComponent<ChartProgressLine>();
        controller.line2 = controller.showcase2.GetComponent<ChartProgressLine>();
        controller.chartScroll1 = controller.showcase1.GetComponent<ChartScrollController>();
        controller.chartScroll2 = controller.showcase2.GetComponent<ChartScrollController>();
        charts[0].progressBar = controller.showcase1.transform.Find("Progress").GetComponent<Slider>();
        charts[1].progressBar = controller.showcase2.transform.Find("Progress").GetComponent<Slider>();
        controller.slc = TestApp.Child<ScoreLineController>(root, "ScoreLine");
        controller.slc.scoreLineArea = TestApp.Child<Transform>(controller.slc.gameObject, "Area").gameObject;
        controller.slc.bestLine = TestApp.Child<Slider>(controller.slc.gameObject, "Best");
        controller.slc.averageLine = TestApp.Child<Slider>(controller.slc.gameObject, "Average");
        controller.slc.poorLine = TestApp.Child<Slider>(controller.slc.gameObject, "Poor");
        controller.psc = TestApp.Child<PrintScreenController>(root, "PrintScreen");
        controller.psc.titleText = TestApp.Child<Text>(controller.psc.gameObject, "Title");
        controller.psc.reportCamera = TestApp.Child<Camera>(controller.psc.gameObject, "ReportCamera");
        controller.positionUI = TestApp.AngleList(root);
        root.SetActive(true);
        return controller;
    }
}
