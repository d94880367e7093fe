/*
 * Loads two motion recordings and compares their joint angles side by side. ComparisonAngle works
 * out each record's file paths and wires the position selector callbacks. CheckFile then walks the
 * records in order, making sure each file is present. Only when that succeeds are the quaternion
 * frames read, the two showcases initialised and the chart sized. Selected angles are computed
 * frame by frame from motionDataList, drawn through two ChartController components, and can be
 * written to CSV by ExportAngleData. Index 0 and 1 of the record array, motionDataList,
 * chart1/chart2 and the scroll and line pairs stay matched throughout.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.IO;
using System.Linq;
using MoxiEnum;
using UniRx;
using System;
using ChartAndGraph;

public class ComparisonAngleController : MonoBehaviour
{
    CombineRecord[] crArray;
    public ShowcaseUI showcase1;
    public ShowcaseUI showcase2;
    public GraphChart chart;
    ChartController chart1;
    ChartController chart2;

    public ChartProgressLine line1;
    public ChartProgressLine line2;

    public ChartScrollController chartScroll1;
    public ChartScrollController chartScroll2;

    public ScoreLineController slc;

    public PrintScreenController psc;
    public OnLoadFileComplete onLoadFileComplete;
    /// <summary>
    /// Passed to FromFileAsync, and frame counts are multiplied by it to get the chart's horizontal
    /// extents.
    /// </summary>
    public const int READ_SAMPLE_RATE = 10;
    /// <summary>
    /// This is the widest horizontal window the chart shows at once; the scroll controllers clamp
    /// their windows to it.
    /// </summary>
    public const int MAX_LENGTH = 50000;
    int dataLength = 0;
    public int selectPositionCount = 0;
    public PositionUI positionUI;
    List<Dictionary<MoxiPosition, Quaternion>>[] motionDataList
    = new List<Dictionary<MoxiPosition, Quaternion>>[]{
            new List<Dictionary<MoxiPosition, Quaternion>>(),
            new List<Dictionary<MoxiPosition, Quaternion>>()
        };
    int maxAngle = 180;
    public delegate void OnLoadFileComplete(bool isSuccess);
    public void ComparisonAngle(CombineRecord[] records)
    {
        crArray = records;
        string[] filePath1;
        // A record with no ExerciseRecord falls back to its MemberRecord, the same rule CheckFile
        // uses.
        if (records[0].ExerciseRecord == null)
        {
            filePath1 = FileUtil.GetFilePath(records[0].MemberRecord);
        }
        else
        {
            filePath1 = FileUtil.GetFilePath(records[0].ExerciseRecord);
        }
        string[] filePath2;
        if (records[1].ExerciseRecord == null)
        {
            filePath2 = FileUtil.GetFilePath(records[1].MemberRecord);
        }
        else
        {
            filePath2 = FileUtil.GetFilePath(records[1].ExerciseRecord);
        }
        selectPositionCount = 0;
        positionUI.ClearPositionSelected();
        // Keeps a count of selected positions that never goes below zero. The score line is shown
        // only when exactly one angle is selected, and that angle also names the report.
        positionUI.SetOnValueChanged((int index, bool isOn, AngleConfig config) =>
        {
            if (isOn)
            {
                selectPositionCount++;
                DrawChart(index, config);
            }
            else
            {
                selectPositionCount--;
                if (selectPositionCount < 0)
                {
                    selectPositionCount = 0;
                }
                ClearChart(index);
            }
            if (selectPositionCount == 1)
            {
                slc.EnableScoreLine();
                var selected = positionUI.GetSelectedPositions()[0];
                psc.AngleName = selected.groupName + "-" + selected.angleName;
            }
            else
            {
                slc.DisableScoreLine();
            }
        });
        // Changing the position set clears every selection and relabels both charts. It relies on
        // chart1 and chart2, which are assigned only by InitChart after a successful load.
        positionUI.onPositionChanged = () =>
            {
                selectPositionCount = 0;
                slc.DisableScoreLine();
                positionUI.ClearPositionSelected();
                chart1.ClearAll();
                chart2.ClearAll();
                chart1.InitChartLabel(positionUI.GetAngleLabels(1));
                chart2.InitChartLabel(positionUI.GetAngleLabels(2));
            };
        // The two files are read one after the other. onLoadFileComplete fires after loading and
        // initialisation, or right away with false, in which case the existing data is left as it
        // is.
        CheckFile(0, crArray, async isSuccess =>
            {
                if (isSuccess)
                {
                    maxAngle = 180;
                    InitMotionData();
                    motionDataList[0] = await MotionDataConverter.FromFileAsync(filePath1, READ_SAMPLE_RATE);
                    motionDataList[1] = await MotionDataConverter.FromFileAsync(filePath2, READ_SAMPLE_RATE);
                    InitShowcase(crArray);
                    InitChart();
                    selectPositionCount = 0;
                }
                onLoadFileComplete?.Invoke(isSuccess);
            });
    }

    /// <summary>
    /// An empty array reports true at once. When CheckFileAndDownload returns true the next record
    /// is checked straight away; otherwise the next step comes from its callback, and a false
    /// result ends the walk with false.
    /// </summary>
    void CheckFile(int index, CombineRecord[] crArray, Action<bool> onCheckFileComplete)
    {
        if (index >= crArray.Length)
        {
            onCheckFileComplete(true);
            return;
        }
        if (crArray[index].ExerciseRecord == null)
        {
            if (FileUtil.CheckFileAndDownload(crArray[index].MemberRecord, isSuccess =>
            {
                if (isSuccess)
                {
                    CheckFile(++index, crArray, onCheckFileComplete);
                }
                else
                {
                    onCheckFileComplete(false);
                }
            }))
            {
                CheckFile(++index, crArray, onCheckFileComplete);
            }
        }
        else
        {
            if (FileUtil.CheckFileAndDownload(crArray[index].ExerciseRecord, isSuccess =>
            {
                if (isSuccess)
                {
                    CheckFile(++index, crArray, onCheckFileComplete);
                }
                else
                {
                    onCheckFileComplete(false);
                }
            }))
            {
                CheckFile(++index, crArray, onCheckFileComplete);
            }
        }
    }

    public string GenerateReport()
    {
        return psc.GenerateReport();
    }

    /// <summary>
    /// dataLength is the longer recording's frame count, and the view size is min(dataLength ×
    /// READ_SAMPLE_RATE, MAX_LENGTH). Both scroll controllers get the shared upper bound but their
    /// own lengths. Each line's scale is its own length over the longest, so recordings of 800 and
    /// 1000 frames give 0.8 and 1.0. chart1 is the first ChartController on this GameObject.
    /// </summary>
    void InitChart()
    {
        chart.DataSource.Clear();
        ChartController[] controllers = GetComponents<ChartController>();
        chart1 = controllers[0];
        chart2 = controllers[1];
        dataLength = Mathf.Max(GetDataLength(0), GetDataLength(1));
        chart.DataSource.HorizontalViewSize = Mathf.Min(dataLength * READ_SAMPLE_RATE, MAX_LENGTH);
        chartScroll1.SetChartUpperBound(dataLength * READ_SAMPLE_RATE);
        chartScroll2.SetChartUpperBound(dataLength * READ_SAMPLE_RATE);
        chartScroll1.SetDataLength(GetDataLength(0) * READ_SAMPLE_RATE);
        chartScroll2.SetDataLength(GetDataLength(1) * READ_SAMPLE_RATE);
        line1.Init();
        line2.Init();
        line1.SetScale((float)GetDataLength(0) / dataLength);
        line2.SetScale((float)GetDataLength(1) / dataLength);
        slc.Init(chart);
    }

    /// <summary>
    /// This runs after the parameterless InitChart, which assigns chart1 and chart2.
    /// </summary>
    public void InitChart(Action OnDrawComplete)
    {
        chart1.Init(1, chart, OnDrawComplete);
        chart2.Init(2, chart, OnDrawComplete);
        chart1.InitChartLabel(positionUI.GetAngleLabels(1));
        chart2.InitChartLabel(positionUI.GetAngleLabels(2));
        chart1.SetDataLength(GetDataLength(0));
        chart2.SetDataLength(GetDataLength(1));
    }

    public bool CheckChart()
    {
        return chart1 != null && chart2 != null;
    }

    public void DrawChart(int position, AngleConfig config)
    {
        chart1.SetLinePoints(position, GetAngle(0, config));
        chart2.SetLinePoints(position, GetAngle(1, config));
    }

    public void ClearChart(int position)
    {
        chart1.ClearLinePoints(position);
        chart2.ClearLinePoints(position);
    }

    void InitShowcase(CombineRecord[] records)
    {
        showcase1.Init(records[0], motionDataList[0]);
        showcase2.Init(records[1], motionDataList[1]);
    }
    void InitMotionData()
    {
        foreach (var motionDataList in motionDataList)
        {
            motionDataList.Clear();
        }
    }
    /// <summary>
    /// Produces one angle per frame, each taken after the frame is converted to that record's
    /// initial pose.
    /// </summary>
    public float[] GetAngle(int index, AngleConfig config)
    {
        List<float> angles = new List<float>();
        foreach (var hmPositionQuaternion in motionDataList[index])
        {
            angles.Add(AngleConfigurationUtil.GetAngle(config.groupName, config.angleName, MotionDataConverter.ChangeInitialPose(hmPositionQuaternion, (InitialPose)crArray[index].InitialPoseId, true)).angle);
        }
        return angles.ToArray();
    }
    public int GetDataLength(int index)
    {
        return motionDataList[index].Count;
    }

    public void ChangeMode(ShowcaseUI.Mode mode)
    {
        showcase1.ChangeMode(mode);
        showcase2.ChangeMode(mode);
    }

    /// <summary>
    /// The work waits for the next frame and runs on the main thread. The HashSet collapses a
    /// record chosen twice into one file, and its index i also selects motionDataList. Each file
    /// has a header row of the selected angle names and then one row per frame, with every value
    /// followed by a comma. onComplete receives the angle data directory.
    /// </summary>
    public void ExportAngleData(Action<string> onComplete)
    {
        Observable.NextFrame()
            .ObserveOnMainThread()
            .SubscribeOn(Scheduler.ThreadPool)
            .Subscribe(_ =>
            {
                var timestamp = DateTime.Now.Ticks / 1000;
                HashSet<CombineRecord> crSet = new HashSet<CombineRecord>();
                foreach (var cr in crArray)
                {
                    crSet.Add(cr);
                }
                for (int i = 0; i < crSet.Count; i++)
                {
                    CombineRecord combineRecord = crSet.ElementAt(i);
                    List<Dictionary<MoxiPosition, Quaternion>> motionDataList = this.motionDataList[i];
                    // Both files of one export share the timestamp; the slot number keeps two
                    // records of one name (two sessions of an exercise) apart.
                    StreamWriter sw = FileUtil.Factory.CreateAngleDataFile($"{combineRecord.RecordName}_{i + 1}_{timestamp}.csv");
                    List<AngleConfig> positions = positionUI.GetSelectedPositions();
                    string label = "";
                    foreach (var config in positions)
                    {
                        label += $"{config.groupName}-{config.angleName},";
                    }
                    sw.WriteLine(label);
                    for (int j = 0; j < motionDataList.Count; j++)
                    {
                        string angles = "";
                        foreach (var config in positions)
                        {
                            angles += $"{AngleConfigurationUtil.GetAngle(config.groupName, config.angleName, MotionDataConverter.ChangeInitialPose(motionDataList[j], (InitialPose)combineRecord.InitialPoseId, true)).angle.ToString()},";
                        }
                        sw.WriteLine(angles);
                    }
                    sw.Flush();
                    sw.Close();
                }
                onComplete(FileUtil.GetAngleDataDir());
            });
    }
}
