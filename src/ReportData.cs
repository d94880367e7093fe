/*
 * Builds one report row for an angle: it reduces the recorded angle samples to one value, grades
 * it against the site's evaluation standards and notes the level-1 target value. The first
 * standard in the list decides both the reduction, maximum or minimum, and the grading method.
 * Grading sorts the standards by evaluation order and maps the matched position to one
 * representative row per site level, taken from GetLevel.
 */
using System.Collections.Generic;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;

public class ReportData
{
    public site_exercise_info_evaluation_standard level { get; set; }
    public AngleConfig angleConfig;
    public float angle { get; set; }
    public float targetStandard { get; set; }

    public static class Factory
    {
        public static ReportData Create(AngleConfig ac, List<float> angles, List<site_exercise_info_evaluation_standard> standard)
        {
            ReportData data = new ReportData();
            // Other eigenvalue types leave angle at 0; an empty angles or standard list makes Max,
            // Min or First throw InvalidOperationException.
            switch ((ReportEigenvalueType)standard.First().evaluation_eigenvalues_id)
            {
                case ReportEigenvalueType.Maximum:
                    data.angle = angles.Max();
                    break;
                case ReportEigenvalueType.Minimum:
                    data.angle = angles.Min();
                    break;
            }

            data.angleConfig = ac;
            data.level = GetEvaluationResult(standard, data.angle);
            data.targetStandard = GetTargetValue(standard);
            return data;
        }

        static site_exercise_info_evaluation_standard GetEvaluationResult(List<site_exercise_info_evaluation_standard> list, float angle)
        {
            // Every entry is treated as sharing the first entry's method; standards is sorted by
            // order while levels keeps the site's level order.
            ReportMethod method = (ReportMethod)list.First().evaluation_method_id;
            site_exercise_info_evaluation_standard[] standards = list.OrderBy(s => s.evaluation_order).ToArray();

            if (standards.Length == 1)  //等級為一級
            {
                return standards[0];
            }
            //等級為二級以上
            List<site_exercise_info_evaluation_standard> levels = GetLevel(list);
            switch (method)
            {
                case ReportMethod.PreferredBiggerAngle:
                    // The first standard after the first whose value the angle exceeds picks
                    // levels[i - 1]; with sorted values 100, 90, 60 and angle 75, i = 2 matches
                    // and levels[1] is returned. If none is exceeded the switch falls through to
                    // levels.Last().
                    for (int i = 1; i < standards.Length; i++)
                    {
                        if (angle > standards[i].evaluation_value)
                        {
                            return levels[i - 1];
                        }
                    }
                    break;
                case ReportMethod.PreferredSmallerAngle:
                    // Mirror of the case above: the first value the angle is below picks levels[i
                    // - 1], otherwise the last level.
                    for (int i = 1; i < standards.Length; i++)
                    {
                        if (angle < standards[i].evaluation_value)
                        {
                            return levels[i - 1];
                        }
                    }
                    break;
                case ReportMethod.SpecificTarget:
                    // order is the position of the first value above the angle, or the count if
                    // none; the level index is its distance from the middle. With five values 10
                    // to 50 and angle 25, order is 2 and 5 / 2 is 2, so levels[0] is returned with
                    // evaluation_order set to 3.
                    int order = standards.Length;
                    for (int i = 0; i < standards.Length; i++)
                    {
                        if (angle < standards[i].evaluation_value)
                        {
                            order = i;
                            break;
                        }
                    }
                    int index = Mathf.Abs(order - standards.Length / 2);
                    site_exercise_info_evaluation_standard result = levels[index];
                    result.evaluation_order = (byte)(order + 1);
                    return result;
            }
            return levels.Last();
        }

        static List<site_exercise_info_evaluation_standard> GetLevel(List<site_exercise_info_evaluation_standard> list)
        {
            // Only the site's levels that this angle has standards for, so each has a row to pick.
            short[] levels = DBHelper.Instance.siteExerciseInfoEvaluationStandardLevelDao.GetBySite(list.First().site_id).Select(l => l.evaluation_level).Where(l => list.Any(s => s.evaluation_level == l)).ToArray();

            List<site_exercise_info_evaluation_standard> results = new List<site_exercise_info_evaluation_standard>();
            // For each level the row with the highest score wins, ties going to the first in list
            // order; level 2 rows scored 60 and 80 give the 80 row.
            for (int i = 0; i < levels.Length; i++)
            {
                site_exercise_info_evaluation_standard[] standards = list.Where(s => s.evaluation_level == levels[i]).ToArray();
                float score = standards.Max(s => s.evaluation_score);
                site_exercise_info_evaluation_standard result = standards.Where(s => s.evaluation_score == score).First();
                results.Add(result);
            }
            return results;
        }

        static float GetTargetValue(List<site_exercise_info_evaluation_standard> list)
        {
            // Throws InvalidOperationException if no standard has level 1.
            return list.Where(l => l.evaluation_level == 1).First().evaluation_value;
        }
    }
}
