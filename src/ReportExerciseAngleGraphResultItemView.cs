/*
 * Shows one ReportData as a gauge. Init loads all standards for the result's angle configuration
 * and reads the evaluation method, then lays out the dashboard, the pointer and the texts in that
 * order. The two preferred-angle methods use the dashboard with up to three segments, and
 * SpecificTarget uses the five-segment dashboard5. Both InitDashboard and InitPointer depend on
 * standardList and evaluation_method, which are set first.
 */
using KinmasMaster.Models;
using MoxiEnum;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReportExerciseAngleGraphResultItemView : MonoBehaviour {

    public Transform dashboard;
    public Transform dashboard5;

    public RectTransform pointer;

    public Text angleNameText;
    public Text angleValueText;


    private ReportData rd;

    private List<site_exercise_info_evaluation_standard> standardList;

    private byte evaluation_method;


    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="rd">報告資料</param>
    public void Init(ReportData rd) {
        this.rd = rd;
        this.standardList = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByAngleConfigId(rd.level.site_id,
            rd.level.site_exercise_id, rd.level.angle_configuration_id);
        this.evaluation_method = rd.level.evaluation_method_id;


        InitDashboard();
        InitPointer();
        InitAngle();
    }

    /// <summary>
    /// 初始化錶板
    /// </summary>
    private void InitDashboard() {
        switch (evaluation_method) {
            case (byte) ReportMethod.PreferredBiggerAngle:
            case (byte) ReportMethod.PreferredSmallerAngle:
                dashboard.gameObject.SetActive(true);
                dashboard5.gameObject.SetActive(false);
                int levels = standardList.Count;
                Transform l1 = dashboard.Find("Level1");
                Transform l2 = dashboard.Find("Level2");
                Transform l3 = dashboard.Find("Level3");
                List<Transform> segments = new List<Transform>();

                // With two levels the middle segment is hidden and Level1 is half filled, and the
                // two labels go to Level1 and Level3. Only counts of 1 to 3 have segments here, so
                // any other count makes the label loop below fail or do nothing.
                switch (levels) {
                    case 3:
                        segments.Add(l1);
                        segments.Add(l2);
                        segments.Add(l3);
                        break;
                    case 2:
                        l2.gameObject.SetActive(false);
                        l1.GetComponent<Image>().fillAmount = 0.5f;
                        segments.Add(l1);
                        segments.Add(l3);
                        break;
                    case 1:
                        segments.Add(l1);
                        break;
                }
                for (int i = 0; i < levels; i++) {
                    var info = DBHelper.Instance.siteExerciseInfoEvaluationStandardLevelDao.Get(standardList[i].site_id,
                        standardList[i].evaluation_level);
                    segments[i].GetComponentInChildren<Text>().text = $"{standardList[i].evaluation_value}";
                }

                break;
            case (byte) ReportMethod.SpecificTarget:
                dashboard.gameObject.SetActive(false);
                dashboard5.gameObject.SetActive(true);
                // Labels run from Level5 down to Level1 and need at least four standards; for
                // example, values 10, 20, 30 and 40 give "<10", "10-19", "20-29", "30-39" and
                // ">40".
                for (int i = 0; i < 5; i++) {
                    Text t = dashboard5.Find($"Level{5 - i}").GetComponentInChildren<Text>();
                    if (i == 0) {
                        t.text = $"<{standardList[i].evaluation_value}";
                    } else if (i == 4) {
                        t.text = $">{standardList[i - 1].evaluation_value}";
                    } else {
                        t.text = $"{standardList[i - 1].evaluation_value}-" +
                            $"{standardList[i].evaluation_value - 1}";
                    }
                }
                break;
        }
    }

    /// <summary>
    /// 初始化指標
    /// </summary>
    private void InitPointer() {
        switch (evaluation_method) {
            case (byte) ReportMethod.PreferredBiggerAngle:
            case (byte) ReportMethod.PreferredSmallerAngle:
                int levels = standardList.Count;
                // The 180° gauge is split evenly and the pointer points at the middle of the
                // level's segment; for example, with 3 levels and level 2, the step is 60 and the
                // offset is 30, so z = 180 - 90 = 90.
                float step = 180f / levels;
                float offset = step / 2;
                pointer.localEulerAngles = new Vector3(180, 0, 180 - ((rd.level.evaluation_level - 1) * step + offset));
                break;
            case (byte) ReportMethod.SpecificTarget:
                // The five bands of 36° each cover 180°, and the band is chosen by
                // evaluation_order; for example, order 3 gives 2 * 36 + 18 = 90.
                step = 36;
                offset = step / 2;
                pointer.localEulerAngles = new Vector3(180, 0, (rd.level.evaluation_order - 1) * step + offset);
                break;
        }
    }

    /// <summary>
    /// 初始化角度
    /// </summary>
    private void InitAngle() {
        angleNameText.text = $"{rd.angleConfig.groupName}\n{rd.angleConfig.angleName}";
        // The format shows up to two decimals and drops trailing zeros, so 12.3 shows as "12.3"
        // and 90 shows as "90".
        angleValueText.text = $"{ rd.angle:0.##}";
    }
}
