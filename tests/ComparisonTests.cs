using System;
using System.IO;
using System.Linq;
using ChartAndGraph;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// The angle comparison screen as its scene holds it, signed in as the seed's team manager, on two
/// recordings of the seed's team member.
/// </summary>
public class ComparisonTests
{
    /// <summary>
    /// Compares a record only the cloud holds (its files are downloaded) with a local one, selects
    /// one angle on its row toggle, then takes the screenshot and exports the angles.
    /// </summary>
    [Fact]
    public void AngleComparisonLoadsTwoRecordsDrawsTheSelectedAngleAndExportsIt()
    {
        TestApp.OpenScene(GameManager.Scene_ComparisonAngle);
        TestApp.SignIn("DemoTeam", "manager@kinmas.test", "manager123");
        member_record_file[] records = { TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Squat", KinmasUtil.GetNowDatetimeUTC()), TestApp.Recording(TestApp.Team, TestApp.Member, "Team Member_Basic Mobility_Lunge", KinmasUtil.GetNowDatetimeUTC()) };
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

        string png = controller.GenerateReport();
        Assert.StartsWith(Path.Combine(FileUtil.GetReportFolder(), angle.groupName + "-" + angle.angleName + "_"), png);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(png).Take(4));

        string dir = null;
        controller.ExportAngleData(d => dir = d);
        Assert.True(TestApp.RunUntil(() => dir != null));
        Assert.Equal(Path.Combine(Application.dataPath, "manager@kinmas.test", "AngleData"), dir);
        Assert.Single(Directory.GetFiles(dir, records[1].record_name + "_*.csv"));
        string[] csv = File.ReadAllLines(Directory.GetFiles(dir, records[0].record_name + "_*.csv").Single());
        Assert.Equal(angle.groupName + "-" + angle.angleName + ",", csv[0]);
        Assert.Equal(curve.Select(a => a + ","), csv.Skip(1));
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
        ui.recordButton = Child<Button>(root, "RecordButton");
        ui.exportButton = Child<Button>(root, "ExportButton");
        typeof(ComparisonAngleUIController).GetFields().Where(f => f.FieldType == typeof(Text)).ToList().ForEach(f => f.SetValue(ui, Child<Text>(root, f.Name)));
        ChartController[] charts = { root.AddComponent<ChartController>(), root.AddComponent<ChartController>() };
        root.AddComponent<ChartLabelController>();
        controller.chart = Child<GraphChart>(root, "Chart");
        controller.showcase1 = Showcase(root, "Showcase1", controller.chart);
        controller.showcase2 = Showcase(root, "Showcase2", controller.chart);
        controller.line1 = controller.showcase1.GetComponent<ChartProgressLine>();
        controller.line2 = controller.showcase2.GetComponent<ChartProgressLine>();
        controller.chartScroll1 = controller.showcase1.GetComponent<ChartScrollController>();
        controller.chartScroll2 = controller.showcase2.GetComponent<ChartScrollController>();
        charts[0].progressBar = controller.showcase1.transform.Find("Progress").GetComponent<Slider>();
        charts[1].progressBar = controller.showcase2.transform.Find("Progress").GetComponent<Slider>();
        controller.slc = Child<ScoreLineController>(root, "ScoreLine");
        controller.slc.scoreLineArea = Child<Transform>(controller.slc.gameObject, "Area").gameObject;
        controller.slc.bestLine = Child<Slider>(controller.slc.gameObject, "Best");
        controller.slc.averageLine = Child<Slider>(controller.slc.gameObject, "Average");
        controller.slc.poorLine = Child<Slider>(controller.slc.gameObject, "Poor");
        controller.psc = Child<PrintScreenController>(root, "PrintScreen");
        controller.psc.titleText = Child<Text>(controller.psc.gameObject, "Title");
        controller.psc.reportCamera = Child<Camera>(controller.psc.gameObject, "ReportCamera");
        controller.positionUI = Child<PositionUI>(root, "Position");
        controller.positionUI.lvPosition = Child<PositionListView>(controller.positionUI.gameObject, "List");
        controller.positionUI.lvPosition.GridWithItem = Child<LayoutGroup>(controller.positionUI.lvPosition.gameObject, "Grid").gameObject;
        controller.positionUI.lvPosition.itemView = PositionRow();
        root.SetActive(true);
        return controller;
    }

    /// <summary>
    /// One record's view: the avatar replay (its avatar comes from Prefab/Avatar), the video, the
    /// play button, the progress bar, the start and end sliders, and the chart's progress markers.
    /// </summary>
    private static ShowcaseUI Showcase(GameObject root, string name, GraphChart chart)
    {
        GameObject view = Child<RawImage>(root, name).gameObject;
        Child<Text>(view, "Name");
        Button play = Child<Button>(view, "Play");
        play.gameObject.AddComponent<Image>();
        Child<Image>(play.gameObject, "Icon");
        Child<Slider>(view, "Progress");
        var showcase = view.AddComponent<ShowcaseUI>();
        showcase.startPoint = Child<Slider>(view, "StartPoint");
        showcase.endPoint = Child<Slider>(view, "EndPoint");
        showcase.vsc = Child<VideoPlayer>(view, "Video").gameObject.AddComponent<VideoShowcaseController>();
        GameObject avatar = Child<Camera>(Child<Transform>(view, "AvatarView").gameObject, "Camera").transform.parent.gameObject;
        showcase.asc = avatar.AddComponent<AvatarShowcaseController>();
        showcase.asc.avatarBornPosition = Child<Transform>(avatar, "BornPosition");
        RectTransform markers = Child<RectTransform>(view, "Markers");
        markers.sizeDelta = new Vector2(800, 200);
        var line = view.AddComponent<ChartProgressLine>();
        line.line = Child<Transform>(markers.gameObject, "Line");
        line.startPointLine = Child<Transform>(markers.gameObject, "StartLine");
        line.endPointLine = Child<Transform>(markers.gameObject, "EndLine");
        line.startPoint = showcase.startPoint;
        line.endPoint = showcase.endPoint;
        view.AddComponent<ChartScrollController>().chart = chart;
        return showcase;
    }

    /// <summary>
    /// The angle list's row prefab (an asset: kept under an inactive holder, so only its copies wake).
    /// </summary>
    private static GameObject PositionRow()
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject row = Child<Button>(holder, "PositionItem").gameObject;
        var item = row.AddComponent<PositionItemView>();
        item.toggle = Child<Toggle>(row, "Toggle");
        item.toggle.targetGraphic = item.toggle.gameObject.AddComponent<Image>();
        item.toggle.graphic = Child<Image>(item.toggle.gameObject, "Checkmark");
        item.label = Child<Text>(row, "Label");
        RectTransform labels = Child<RectTransform>(row, "AngleLabels");
        labels.sizeDelta = new Vector2(60, 200);
        item.angleLabel1 = Child<Text>(labels.gameObject, "Angle1").gameObject.AddComponent<ChartLabel>();
        item.angleLabel2 = Child<Text>(labels.gameObject, "Angle2").gameObject.AddComponent<ChartLabel>();
        return row;
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }
}
