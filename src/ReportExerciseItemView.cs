/*
 * Fills one exercise card from an evaluation record. Init loads the recorded motion frames and the
 * exercise's standards and groups the standards by angle configuration. It then measures one angle
 * per frame for each group, builds one ReportData per group and hands the list to lvGR under the
 * exercise name. GetEvaluationResult, GetLevel and GetTargetValue pick a standard for an angle
 * from a list of standards.
 */
using KinmasMaster.Models;
using MoxiEnum;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ReportExerciseItemView : MonoBehaviour {

    private List<ReportData> rdList;
    private site_exercise_info exerciseInfo;

    public Text graphTitleText;
    public ReportExerciseAngleGraphResultListView lvGR;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="record">評估紀錄</param>
    public void Init(member_evaluation_record record) {
        var motionDatas = MotionDataConverter.FromFile(FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao
            .GetById(record.member_id, record.record_file_id)), 10);

        exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id, record.site_exercise_id);

        var es = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(record.site_id,
            record.site_exercise_id);

        Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>> exerciseStandard = new Dictionary<AngleConfig,
            List<site_exercise_info_evaluation_standard>>();

        // Standards that share an angle configuration are collected under one key, so each angle
        // gives exactly one ReportData.
        es.ForEach(s => {
            angle_configuration ac = DBHelper.Instance.angleConfigurationDao.Get(s.site_id, s.angle_configuration_id);
            AngleConfig key = new AngleConfig(ac.angle_group_name, ac.angle_name);

            if (!exerciseStandard.ContainsKey(key)) {
                exerciseStandard.Add(key, new List<site_exercise_info_evaluation_standard>());
            }
            exerciseStandard[key].Add(s);
        });

        rdList = new List<ReportData>();
        foreach (AngleConfig k in exerciseStandard.Keys) {
            List<site_exercise_info_evaluation_standard> list = exerciseStandard[k];
            List<float> angles = new List<float>();
            motionDatas.ForEach(md => {
                angles.Add(AngleConfigurationUtil.GetAngle(k.groupName, k.angleName, 
                    MotionDataConverter.ChangeInitialPose(md,
                    (InitialPose) exerciseInfo.initial_pose_id, true)).angle);
            });
            rdList.Add(ReportData.Factory.Create(k, angles, list));
        }
        InitGraphResult();
    }

    /// <summary>
    /// 取得評估結果
    /// </summary>
    private site_exercise_info_evaluation_standard GetEvaluationResult(List<site_exercise_info_evaluation_standard> list, float angle) {
        // The method is read from the first standard, so the list must not be empty.
        ReportMethod method = (ReportMethod) list.First().evaluation_method_id;

        site_exercise_info_evaluation_standard[] standards = list.OrderBy(s =>
            s.evaluation_order).ToArray();

        if(standards.Length == 1) {
            return standards[0];
        }

        List<site_exercise_info_evaluation_standard> levels = GetLevel(list);

        switch (method) {
            case ReportMethod.PreferredBiggerAngle:
                // Thresholds are checked in evaluation order from the second one onward, and the
                // first one the angle exceeds picks the level. For example, with values 90, 60 and
                // 30, an angle of 70 gives levels[0], 50 gives levels[1], and 20 falls through to
                // levels.Last().
                for (int i = 1; i < standards.Length; i++) {
                    if (angle > standards[i].evaluation_value) {
                        return levels[i - 1];
                    }
                }
                break;
            case ReportMethod.PreferredSmallerAngle:
                // This is the mirror of the case above: the first later threshold that the angle
                // is below picks the level.
                for (int i = 1; i < standards.Length; i++) {
                    if (angle < standards[i].evaluation_value) {
                        return levels[i - 1];
                    }
                }
                break;
            case ReportMethod.SpecificTarget:
                // oIndex is the band the angle falls in, and its distance from the middle band
                // picks the level. For example, with values 10, 20, 30 and 40, an angle of 25
                // gives oIndex 2, lIndex 0 and order 3; an angle of 5 gives lIndex 2 and order 1;
                // an angle of 45 gives lIndex 2 and order 5.
                int oIndex = standards.Length;
                for (int i = 0; i < standards.Length; i++) {
                    if (angle < standards[i].evaluation_value) {
                        oIndex = i;
                        break;
                    }
                }
                int lIndex = Mathf.Abs(oIndex - standards.Length / 2);
                site_exercise_info_evaluation_standard target = levels[lIndex];
                target.evaluation_order = (byte) (oIndex + 1);
                return target;
        }
        return levels.Last();
    }

    /// <summary>
    /// For each site level, in the order the DAO returns them, this takes that level's standard
    /// with the highest score, using the first on ties. A level with no standard in the list makes
    /// Max throw.
    /// </summary>
    private List<site_exercise_info_evaluation_standard> GetLevel(List<site_exercise_info_evaluation_standard> list) {
        short[] levels = DBHelper.Instance.siteExerciseInfoEvaluationStandardLevelDao.GetBySite(list.First().site_id)
            .Select(l => l.evaluation_level).ToArray();

        List<site_exercise_info_evaluation_standard> rst = new List<site_exercise_info_evaluation_standard>();
        for (int i = 0; i < levels.Length; i++) {
            site_exercise_info_evaluation_standard[] sesArray = list.Where(s => s.evaluation_level == levels[i]).ToArray();
            float score = sesArray.Max(s => s.evaluation_score);
            site_exercise_info_evaluation_standard ses = sesArray.Where(s => s.evaluation_score == score).First();
            rst.Add(ses);
        }
        return rst;
    }

    /// <summary>
    /// This throws if the list has no level-1 standard.
    /// </summary>
    private float GetTargetValue(List<site_exercise_info_evaluation_standard> list) {
        return list.Where(s => s.evaluation_level == 1).First().evaluation_value;
    }

    /// <summary>
    /// 初始化分析結果
    /// </summary>
    private void InitGraphResult() {
        graphTitleText.text = exerciseInfo.exercise_name;
        lvGR.SetValue(rdList);
    }
}
