/*
 * Builds radar-chart data and summary scores for a report from one or more lists of report
 * records, with one list per chart category. Init stores the inputs and resolves the tester and
 * report form, then InitReportData sets the floor value, builds the axis names in InitRadarGroup
 * and queues one task per record list. DoInitTask runs those tasks one at a time through UniRx,
 * fills RadarCategories on the main thread and calls onComplete with true or false at the end.
 * Axis names come from GetGroupName and values from GetRadarValue, which scores motion files
 * against per-exercise angle standards. Analysis and GetAnalysisEvaluation reuse these on the last
 * record list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

public class RadarReportMelnoTixController : ReportBaseController {
    /// <summary>
    /// Data
    /// </summary>
    private team_member_info user;
    /// <summary>
    /// Each list becomes one radar category, and its position in the array is the index that
    /// DoInitTask passes along.
    /// </summary>
    private List<report_record>[] recordArray;
    private Action<bool> onComplete;
    /// <summary>
    /// Subscriptions started by DoInitTask, kept here so OnDestroy can dispose them; the list is
    /// created in InitReportData.
    /// </summary>
    private List<IDisposable> allTask;
    /// <summary>
    /// Floor for evaluation scores and fill value for axes without data, set per report form in
    /// InitReportData; it stays 0 for any form other than the two handled there.
    /// </summary>
    private int defaultValue = 0;

    /// <summary>
    /// Public Member
    /// </summary>
    public team_member_info Tester { get; private set; }

    public KinmasReportForm KinmasReportForm { get; private set; }

    /// <summary>
    /// Public Application Function
    /// </summary>
    /// <param name="user"></param>
    /// <param name="recordArray"></param>
    /// <param name="onComplete"></param>
    public void Init(team_member_info user, List<report_record>[] recordArray, Action<bool> onComplete) {
        this.user = user;
        this.recordArray = recordArray;
        this.onComplete = onComplete;

        string testerId = recordArray[0].First()?.tester_member_id;
        // A record without a tester id makes the subject their own tester.
        if (string.IsNullOrEmpty(testerId)) {
            Tester = user;
        } else {
            Tester = DBHelper.Instance.teamMemberInfoDao.Get(user.team_id, testerId);
        }

        // The report form comes from the site of the logged-in account, and it decides the floor
        // value, the axis names and how evaluation groups are named.
        KinmasReportForm = (KinmasReportForm)DBHelper.Instance.siteInfoDao.Get(KinmasPrefs.GetAccountInfo().site_id).site_report_form;

        InitReportData();
    }

    private void OnDestroy() {
        // Unsubscribing stops results of tasks still running from reaching this object after it is
        // destroyed.
        allTask.ForEach((t) => {
            t.Dispose();
        });
    }

    /// <summary>
    /// Radar Map
    /// </summary>
    public string[] RadarGroups { get; private set; }

    /// <summary>
    /// Radar Chart
    /// </summary>
    public Dictionary<string, List<RadarReportData>> RadarCategories { get; private set; }


    private void InitReportData() {
        switch (KinmasReportForm) {
            case KinmasReportForm.MelnoTix:
                // Values below this floor are raised to it and missing groups are filled with it,
                // so with MelnoTix a motion score of 12 is shown as 30.
                defaultValue = 30;
                break;
            case KinmasReportForm.DALNETRO:
                defaultValue = 0;
                break;
        }

        // Must run before the tasks below are built, because each task reads RadarGroups to filter
        // and fill its axes.
        InitRadarGroup();

        RadarCategories = new Dictionary<string, List<RadarReportData>>();

        allTask = new List<IDisposable>();


        // Init Radar Chart
        Queue<Func<List<RadarReportData>>> tasks = new Queue<Func<List<RadarReportData>>>();
        // The lambda captures this list, so each task works only on its own records.
        foreach (List<report_record> record in recordArray) {
            tasks.Enqueue(
                new Func<List<RadarReportData>>(() => {
                    List<RadarReportData> rrdList = new List<RadarReportData>();
                    record.ForEach(r => {
                        string groupName = GetGroupName(r);
                        // Records whose group is not an axis are dropped; under MelnoTix this
                        // drops exercises outside the chosen classes.
                        if (RadarGroups.Contains(groupName)) {
                            double radarValue = GetRadarValue(r);
                            rrdList.Add(new RadarReportData { groupName = groupName, value = radarValue });
                        }
                    });

                    // Every axis ends with at least one entry. With axes A, B, C and a single
                    // record for A scoring 45, the MelnoTix list ends as A=45, B=30, C=30. Two
                    // records on the same axis both stay in the list.
                    foreach (var radarGroupName in RadarGroups) {
                        bool hasData = false;
                        rrdList.ForEach((r) => {
                            if (r.groupName == radarGroupName) {
                                hasData = true;
                            }
                        });
                        if (!hasData) {
                            rrdList.Add(new RadarReportData { groupName = radarGroupName, value = defaultValue });
                        }
                    }

                    return rrdList;
                })
            );
        }
        // Starts at list index 0 with no errors; the index tracks which recordArray list the head
        // task belongs to.
        DoInitTask(tasks, 0, 0);
    }

    /// <summary>
    /// Runs the queued tasks in order and reports true once the queue is empty, or false after
    /// repeated failures. Each run starts the task anew, so a retry computes it again.
    /// </summary>
    private void DoInitTask(Queue<Func<List<RadarReportData>>> tasks, int i, int errorCount) {
        Debug.Log($"DoInitTask : {i} / {tasks.Count} , Error Count : {errorCount}");
        // Tasks leave the queue only on success, so an empty queue means every list produced its
        // data.
        if (tasks.Count == 0) {
            onComplete?.Invoke(true);
            return;
        }
        // Peek, not Dequeue, keeps the task at the head so a failed run can be retried.
        Func<List<RadarReportData>> task = tasks.Peek();
        // Observable.Start runs the task off the main thread, and ObserveOnMainThread hands the
        // result or error back to Unity's main thread before the handlers below run.
        allTask.Add(
            Observable.Start(task)
                .ObserveOnMainThread()
                .DoOnError(ex => {
                    Debug.Log($"DoInitTask : {i} fail, try again!\n{ex}");
                    // A failed task stays at the head of the queue and is retried for the same
                    // recordArray index. After three retries in a row the process stops.
                    if (errorCount++ < 3) {
                        // The post-increment compares the old count, so failures one to three
                        // retry with counts 1, 2 and 3, and the fourth failure in a row ends with
                        // false.
                        DoInitTask(tasks, i, errorCount);
                    } else {
                        onComplete?.Invoke(false);
                        return;
                    }
                })
                .Subscribe(
                    result => {
                        Debug.Log($"DoInitTask : {i} success");
                        // The queue shrinks by one per successful list, and the next call moves to
                        // index i + 1 with the error count reset.
                        tasks.Dequeue();
                        // The category key is the list's report name, or the converted report time
                        // of its first record when the name is empty. Dictionary.Add throws if two
                        // lists give the same key.
                        if (string.IsNullOrEmpty(recordArray[i].First().report_name)) {
                            RadarCategories.Add(KinmasUtil.GetCurrentTimeZoneDatetime(recordArray[i].First().report_datetime), result);
                        } else {
                            RadarCategories.Add(recordArray[i].First().report_name, result);
                        }
                        DoInitTask(tasks, i + 1, 0);
                    },
                    // The error was handled in DoOnError, so it is not thrown again here.
                    ex => { }
                )
        );
    }

    /// <summary>
    /// MelnoTix uses every behaviour type plus the first exercise of the newest classes whose name
    /// contains "第", up to 12 axes in total. DALNETRO uses every group that appears in the records.
    /// </summary>
    private void InitRadarGroup() {
        switch (KinmasReportForm) {
            case KinmasReportForm.MelnoTix:
                List<string> group = new List<string>();

                // Sorted by name in descending order, which is the order the behaviour axes appear
                // on the chart.
                List<human_behaviors_type> behaviorTypeList = DBHelper.Instance.humanBehaviorsTypeDao
                    .GetAll()
                    .OrderByDescending(t => t.human_behaviors_type_name)
                    .ToList();
                // Newest class first, so the 12-axis cap keeps the most recently created classes.
                List<site_class_info> siteClassList = DBHelper.Instance.siteClassInfoDao
                    .GetByTeamId(KinmasPrefs.GetAccountInfo().team_id)
                    .OrderByDescending(sci => sci.create_datetime)
                    .ToList();

                behaviorTypeList.ForEach(type => {
                    group.Add(type.human_behaviors_type_name);
                });

                siteClassList.ForEach(c => {
                    List<site_exercise_info> exerciseList = DBHelper.Instance.siteExerciseInfoDao.GetByClassId(c.site_id, c.site_class_id);
                    // The cap applies only to classes, after all behaviour types are added. With 4
                    // behaviour types and 10 matching classes, the first 8 classes get an axis. A
                    // matching class must have at least one exercise.
                    if (group.Count < 12 && c.class_name.Contains("第")) {
                        group.Add(exerciseList.First().exercise_name);
                    }
                });
                RadarGroups = group.ToArray();
                break;

            case KinmasReportForm.DALNETRO:
                // The set keeps each group name once, whichever list it comes from.
                HashSet<string> groupSet = new HashSet<string>();
                recordArray.ToList().ForEach(list => {
                    list.ForEach(r => {
                        groupSet.Add(GetGroupName(r));
                    });
                });
                RadarGroups = groupSet.ToArray();
                break;
        }
    }

    /// <summary>
    /// Behaviour records are named by behaviour type. Evaluation records are named by exercise,
    /// with the class name as a prefix under DALNETRO, so they match the names from InitRadarGroup.
    /// </summary>
    private string GetGroupName(report_record r) {
        string groupName = "";
        // An empty record_file_id marks a behaviour record; otherwise the id points at a motion
        // evaluation record.
        if (String.IsNullOrEmpty(r.record_file_id)) {
            human_behaviors_record hbr =
                DBHelper.Instance.humanBehaviorsRecordDao.Get(r.team_id, r.member_id, r.human_behaviors_record_id);
            groupName = DBHelper.Instance.humanBehaviorsTypeDao.Get(hbr.human_behaviors_type_id)
                .human_behaviors_type_name;
        } else {
            member_evaluation_record mer =
                DBHelper.Instance.memberEvaluationRecordDao.Get(r.team_id, r.member_id, r.record_file_id);
            site_exercise_info sei = DBHelper.Instance.siteExerciseInfoDao.Get(mer.site_id, mer.site_exercise_id);

            groupName = sei.exercise_name;
            if (KinmasReportForm == KinmasReportForm.DALNETRO) {
                groupName =
                    DBHelper.Instance.siteClassInfoDao.Get(mer.site_id, mer.site_class_id).class_name + "-" +
                    sei.exercise_name;
            }
        }
        return groupName;
    }

    /// <summary>
    /// Behaviour records return their level score unchanged; only motion evaluation scores are
    /// raised to defaultValue.
    /// </summary>
    private double GetRadarValue(report_record r) {
        if (String.IsNullOrEmpty(r.record_file_id)) {
            human_behaviors_record hbr =
                DBHelper.Instance.humanBehaviorsRecordDao.Get(r.team_id, r.member_id, r.human_behaviors_record_id);
            return DBHelper.Instance.humanBehaviorsLevelDao.Get(hbr.human_behaviors_level_id)
                .human_behaviors_level_scores;
        } else {
            member_evaluation_record mer =
                DBHelper.Instance.memberEvaluationRecordDao.Get(r.team_id, r.member_id, r.record_file_id);
            double motionScore = GetRadarValue(mer);
            return motionScore > defaultValue ? motionScore : defaultValue;
        }
    }

    /// <summary>
    /// Reads the recording file into per-frame joint rotations and groups the exercise's standards
    /// by angle. Each angle then adds the score of the band its extreme value falls in. Two angles
    /// scoring 40 and 45 give 85. An angle with no frames adds nothing, and an exercise with no
    /// standards scores 0.
    /// </summary>
    private double GetRadarValue(member_evaluation_record record) {
        List<Dictionary<MoxiPosition, Quaternion>> mdList = MotionDataConverter.FromFile(FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao.GetById(record.member_id, record.record_file_id)), 10);
        site_exercise_info exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id, record.site_exercise_id);
        List<site_exercise_info_evaluation_standard> list = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(record.site_id, record.site_exercise_id);

        Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>> exerciseStandard = new Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>>();
        // Standards that share an angle group and angle name go into one list, which
        // GetEvaluationResult treats as one banded scale.
        list.ForEach(s => {
            angle_configuration ac = DBHelper.Instance.angleConfigurationDao.Get(s.site_id, s.angle_configuration_id);
            AngleConfig key = new AngleConfig(ac.angle_group_name, ac.angle_name);
            if (!exerciseStandard.ContainsKey(key)) {
                exerciseStandard.Add(key, new List<site_exercise_info_evaluation_standard>());
            }
            exerciseStandard[key].Add(s);
        });

        double score = 0;

        foreach (AngleConfig k in exerciseStandard.Keys) {
            List<site_exercise_info_evaluation_standard> standards = exerciseStandard[k];
            List<float> angles = new List<float>();

            mdList.ForEach(md => {
                angles.Add(AngleConfigurationUtil.GetAngle(k.groupName, k.angleName, MotionDataConverter.ChangeInitialPose(md, (InitialPose)exerciseInfo.initial_pose_id, true)).angle);
            });

            // The first standard of the group decides whether the maximum or minimum angle is
            // used. Any other type leaves value at 0, and that 0 is then scored like an angle.
            short eigenvalues = standards.First().evaluation_eigenvalues_id;
            float value = 0f;

            if (angles.Count > 0) {
                switch (eigenvalues) {
                    case (short)ReportEigenvalueType.Maximum:
                        value = angles.Max();
                        break;
                    case (short)ReportEigenvalueType.Minimum:
                        value = angles.Min();
                        break;
                }

                score += GetEvaluationResult(standards, value).evaluation_score;
            }
        }

        return score;
    }

    /// <summary>
    /// When the first standard's evaluation_fix_level is not 0, the standard with that level is
    /// returned whatever the angle, and such a standard must exist. Otherwise the standards,
    /// ordered by evaluation_order, form bands between neighbouring thresholds.
    /// </summary>
    private site_exercise_info_evaluation_standard GetEvaluationResult(List<site_exercise_info_evaluation_standard> list, float angle) {
        if (list.First().evaluation_fix_level != 0) {
            return list.Where((s) => s.evaluation_level == list.First().evaluation_fix_level).First();
        }

        switch (list.First().evaluation_eigenvalues_id) {
            default:
                site_exercise_info_evaluation_standard[] standards = list.OrderBy(s => s.evaluation_order).ToArray();
                if (standards.Length == 1) {
                    return standards[0];
                }
                // A falling pair takes angles in (next, current] and a rising pair takes angles in
                // [current, next). With thresholds 90, 60, 30, an angle of 75 returns the 90
                // standard; with 0, 30, 60, an angle of 45 returns the 30 standard. An angle
                // outside every band falls through to the last standard.
                for (int i = 0; i < standards.Length - 1; ++i) {
                    if (standards[i].evaluation_value > standards[i + 1].evaluation_value) {
                        if (angle <= standards[i].evaluation_value && angle > standards[i + 1].evaluation_value) {
                            return standards[i];
                        }
                    } else {
                        if (angle >= standards[i].evaluation_value && angle < standards[i + 1].evaluation_value) {
                            return standards[i];
                        }
                    }
                }

                return standards.Last();
        }
    }

    /// <summary>
    /// Analysis
    /// </summary>
    /// <returns></returns>
    public double[] Analysis() {
        // The UI shows slot 0 as the eat score, 1 as the walk score and 2 as the excretion score.
        // A slot with no matching record stays 0.
        double[] result = new double[3];
        // Only the last record list is analysed.
        recordArray.Last().ToList().ForEach(r => {
            if (String.IsNullOrEmpty(r.record_file_id)) {
                human_behaviors_record hbr = DBHelper.Instance.humanBehaviorsRecordDao.Get(r.team_id, r.member_id, r.human_behaviors_record_id);
                human_behaviors_type type = DBHelper.Instance.humanBehaviorsTypeDao.Get(hbr.human_behaviors_type_id);

                // A later record of a matching type overwrites an earlier one, and a type name
                // containing both characters only fills slot 0.
                if (type.human_behaviors_type_name.Contains("吃")) {
                    result[0] = GetRadarValue(r);
                } else if (type.human_behaviors_type_name.Contains("排")) {
                    result[2] = GetRadarValue(r);
                }
            } else {
                member_evaluation_record mer = DBHelper.Instance.memberEvaluationRecordDao.Get(r.team_id, r.member_id, r.record_file_id);
                // The raw motion score is used, not the floored one, and only recordings scoring
                // 80 or more count. Slot 1 keeps the highest class score among them.
                if (GetRadarValue(mer) >= 80) {
                    site_class_info sci = DBHelper.Instance.siteClassInfoDao.Get(mer.site_id, mer.site_class_id);
                    int score = GetAnalysisEvaluationScores(sci.class_name);
                    result[1] = score > result[1] ? score : result[1];
                }
            }
        });
        return result;
    }

    private int GetAnalysisEvaluationScores(string className) {
        Debug.Log(className);
        // Cases are tried in order and the first character found wins, so a name containing both 一
        // and 十 returns 10. A name with none of them returns 0.
        switch (className) {
            case string e when e.Contains("一"):
                return 10;
            case string e when e.Contains("二"):
                return 20;
            case string e when e.Contains("三"):
                return 30;
            case string e when e.Contains("四"):
                return 40;
            case string e when e.Contains("五"):
                return 50;
            case string e when e.Contains("六"):
                return 60;
            case string e when e.Contains("七"):
                return 70;
            case string e when e.Contains("八"):
                return 80;
            case string e when e.Contains("九"):
                return 90;
            case string e when e.Contains("十"):
                return 100;
        }
        return 0;
    }

    public string GetAnalysisEvaluation() {
        // Starting at -1 lets the first record with a non-negative score be taken, and with >= a
        // tie goes to the later record. With no evaluation records the result stays empty.
        double max = -1;
        string result = "";
        recordArray.Last().ToList().ForEach(r => {
            if (String.IsNullOrEmpty(r.record_file_id) == false) {
                member_evaluation_record mer = DBHelper.Instance.memberEvaluationRecordDao.Get(r.team_id, r.member_id, r.record_file_id);
                double v = GetRadarValue(mer);
                if (v >= max) {
                    max = v;
                    site_class_info sci = DBHelper.Instance.siteClassInfoDao.Get(mer.site_id, mer.site_class_id);
                    result = $"{sci.class_name} {v} 分";
                }
            }
        });
        return result;
    }

    /// <summary>
    /// Others
    /// </summary>
    /// <returns>The default report file name.</returns>
    public string GetDefaultReportFileName() {
        // Passes the report's subject, not the tester, to the base controller.
        return GetDefaultReportFileName(user);
    }
}
