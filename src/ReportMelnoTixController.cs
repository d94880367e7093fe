/*
 * Builds per-page report data from a list of evaluation records. Init stores the records and
 * resolves the tester, and every page change reruns RefreshReportData for the record at the
 * 1-based currentPage. RefreshReportData loads that record's motion frames and evaluation
 * standards. It reduces each configured angle to one maximum or minimum value, grades that value
 * against its standards, sums the scores and picks the comment whose score range holds the total.
 * ReportData, TotalScores and Comments are replaced on each refresh and read by the view, while
 * the edited comment text of each page persists across page changes until Init runs again.
 */
using KinmasMaster.Models;
using MoxiEnum;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ReportMelnoTixController : ReportBaseController
{
    /// <summary>
    /// The member the report is about; Init falls back to it as tester, and
    /// GetDefaultReportFileName passes it to the base class.
    /// </summary>
    private team_member_info user;
    /// <summary>
    /// One record per page in list order, so page n shows recordList[n - 1].
    /// </summary>
    private List<member_evaluation_record> recordList;
    /// <summary>
    /// One user-edited comment per page, sized to the page count in Init, so text typed on a page
    /// stays with that page while paging.
    /// </summary>
    private string[] editCommentTextArray;
    public team_member_info Tester { get; private set; }
    public Dictionary<AnglePosition, ReportData> ReportData { get; private set; }
    public string EditCommentText
    {
        // Reads and writes the slot for the current page; it must not be used before Init
        // allocates the array.
        get { return editCommentTextArray[currentPage - 1]; }
        set { editCommentTextArray[currentPage - 1] = value; }
    }
    private int TotalPage
    {
        // The page count equals the record count, or 0 before Init has stored a list.
        get
        {
            if (recordList != null)
            {
                return recordList.Count;
            }
            return 0;
        }
    }
    /// <summary>
    /// 是否是第一页
    /// </summary>
    public bool IsFisrtPage
    {
        get
        {
            return currentPage == 1;
        }
    }
    /// <summary>
    /// 是否是最后一页
    /// </summary>
    public bool IsLastPage
    {
        get
        {
            return currentPage == TotalPage;
        }
    }
    /// <summary>
    /// 当前页面的数据
    /// </summary>
    public member_evaluation_record CurrentRecord
    {
        get
        {
            return recordList[currentPage - 1];
        }
    }

    /// <summary>
    /// Precondition: recordList has at least one element, because First() throws
    /// InvalidOperationException on an empty list.
    /// </summary>
    public void Init(team_member_info user, List<member_evaluation_record> recordList)
    {
        this.user = user;
        this.recordList = recordList;

        var first = recordList.First();
        // The tester comes from the first record only and applies to every page; a null first
        // record or an empty tester id makes the subject their own tester.
        var testerId = first == null ? null : first.tester_member_id;
        if (string.IsNullOrEmpty(testerId))
        {
            Tester = user;
        }
        else
        {
            // The tester is looked up within the subject's team.
            Tester = DBHelper.Instance.teamMemberInfoDao.Get(user.team_id, testerId);
        }

        currentPage = 1;
        // Every slot starts null; the view fills a slot with the default comment the first time
        // that page is shown.
        editCommentTextArray = new string[TotalPage];
        RefreshReportData();
    }

    /// <summary>
    /// There is no bounds check, so callers must stop at TotalPage or RefreshReportData indexes
    /// past the list; the view hides the button on the last page.
    /// </summary>
    public void NextPage()
    {
        currentPage++;
        RefreshReportData();
    }

    public void PreviousPage()
    {
        currentPage--;
        RefreshReportData();
    }

    /// <summary>
    /// page is 1-based and valid from 1 to TotalPage.
    /// </summary>
    public void ChangePage(int page)
    {
        currentPage = page;
        RefreshReportData();
    }

    public float TotalScores { get; private set; }
    public site_exercise_info_evaluation_comments Comments { get; private set; }

    private void RefreshReportData()
    {
        var currentRecord = recordList[currentPage - 1];
        // Motion frames come from the file that the record's record_file_id points to.
        var mdList = MotionDataConverter.FromFile(FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao.GetById(currentRecord.member_id, currentRecord.record_file_id)), 10);
        var siteId = currentRecord.site_id;
        var exerciseId = currentRecord.site_exercise_id;
        var exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(siteId, exerciseId);
        var preAngleStandardList = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(siteId, exerciseId);
        // Standards are grouped by angle group and angle name, so several level rows for one angle
        // become one list.
        var exerciseStandard = new Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>>();
        preAngleStandardList.ForEach(s =>
        {
            var angleConfig = DBHelper.Instance.angleConfigurationDao.Get(new string[] { s.site_id, s.angle_configuration_id });
            var angleConfigKey = new AngleConfig(angleConfig.angle_group_name, angleConfig.angle_name);
            if (!exerciseStandard.ContainsKey(angleConfigKey))
            {
                exerciseStandard.Add(angleConfigKey, new List<site_exercise_info_evaluation_standard>());
            }
            exerciseStandard[angleConfigKey].Add(s);
        });

        // Totals and report data are reset because each page is computed from scratch.
        TotalScores = 0;
        ReportData = new Dictionary<AnglePosition, ReportData>();
        foreach (var k in exerciseStandard.Keys)
        {
            var standardList = exerciseStandard[k];
            var angles = new List<float>();
            // Each frame is first converted to the exercise's initial pose, and the configured
            // angle is then measured on it.
            mdList.ForEach(md => angles.Add(AngleConfigurationUtil.GetAngle(k.groupName, k.angleName,
                MotionDataConverter.ChangeInitialPose(md, (InitialPose)exerciseInfo.initial_pose_id, true)).angle));

            var data = new ReportData();
            //计算EvaluationStandard为1 还是 2 //1最大值 2最小值
            var eigenvalues = standardList.First().evaluation_eigenvalues_id;
            // With no frames a single 0 is added, so Max and Min, which throw on an empty
            // sequence, yield 0.
            if (angles.Count == 0)
            {
                angles.Add(0);
            }
            // The reduction follows the first standard of the group only; any other eigenvalue id
            // leaves data.angle as newly constructed.
            switch (eigenvalues)
            {
                case (short)ReportEigenvalueType.Maximum:
                    data.angle = angles.Max();
                    break;
                case (short)ReportEigenvalueType.Minimum:
                    data.angle = angles.Min();
                    break;
                default:
                    break;
            }
            data.angleConfig = k;
            // Example: standards with values 90, 60 and 30 and a measured maximum of 75 grade as
            // the first level, whose evaluation_score is then added to the total.
            data.level = GetEvaluationResult(standardList, data.angle);
            data.targetStandard = GetTargetValue(standardList);
            TotalScores += data.level.evaluation_score;
            // Add throws ArgumentException if two angle configs map to the same AnglePosition.
            ReportData.Add(GetAnglePosition(k), data);
        }
        //根据评估分数从评语集中拿到对应的评语
        var comments = DBHelper.Instance.siteExerciseInfoEvaluationCommentsDao.GetByExerciseId(siteId, exerciseId);
        Comments = null;
        // When score ranges overlap, the last matching comment wins; with no match Comments stays
        // null and the UI shows only what was typed on the page.
        comments.ForEach(c =>
        {
            // Both bounds are inclusive, so a total exactly equal to min_score or max_score
            // matches.
            if (TotalScores <= c.max_score && TotalScores >= c.min_score)
            {
                Comments = c;
            }
        });
    }

    private site_exercise_info_evaluation_standard GetEvaluationResult(List<site_exercise_info_evaluation_standard> list, float angle)
    {
        // A non-zero evaluation_fix_level on the first standard bypasses the angle and returns the
        // standard with that evaluation_level; First throws if no standard has it.
        if(list.First().evaluation_fix_level != 0)
        {
            return list.Where(s => s.evaluation_level == list.First().evaluation_fix_level).First();
        }

        // Otherwise the standards, sorted by evaluation_order, act as thresholds. A falling pair
        // gives the range (next, current], a rising pair gives [current, next), and the
        // lower-ordered standard of the first matching pair wins.
        var standards = list.OrderBy(s => s.evaluation_order).ToArray();
        if (standards.Length == 1)
        {
            return standards[0];
        }
        else
        {
            // Example with values 90, 60 and 30: angle 75 matches (60, 90] at i = 0, and 45
            // matches (30, 60] at i = 1; 20 matches neither pair and falls through to the last
            // standard.
            for (var i = 0; i < standards.Length - 1; i++)
            {
                if (standards[i].evaluation_value > standards[i + 1].evaluation_value)
                {
                    if (angle <= standards[i].evaluation_value && angle > standards[i + 1].evaluation_value)
                    {
                        return standards[i];
                    }
                }
                else
                {
                    if (angle >= standards[i].evaluation_value && angle < standards[i + 1].evaluation_value)
                    {
                        return standards[i];
                    }
                }
            }
            return standards.Last();
        }
    }

    private float GetTargetValue(List<site_exercise_info_evaluation_standard> list)
    {
        // The target is the value of the standard with evaluation_order 1; First throws
        // InvalidOperationException if there is no such standard.
        return list.Where(s => s.evaluation_order == 1).First().evaluation_value;
    }

    private AnglePosition GetAnglePosition(AngleConfig angleCfg)
    {
        // Trunk angles need the group name, because both groups use the angle name Trunk.
        if (angleCfg.groupName == "Upper Body" && angleCfg.angleName == "Trunk")
        {
            return AnglePosition.UpperTrunk;
        }
        else if (angleCfg.groupName == "Lower Body" && angleCfg.angleName == "Trunk")
        {
            return AnglePosition.LowerTrunk;
        }
        else if (angleCfg.angleName == "TrunkLateralFlexion" || angleCfg.angleName == "Lateralbending")
        {
            return AnglePosition.Lateralbending;
        }
        else
        {
            // Other names map by enum name once spaces are removed, so "Hip Flexion" parses as
            // HipFlexion; a name with no matching member makes Enum.Parse throw ArgumentException.
            return (AnglePosition)Enum.Parse(typeof(AnglePosition), angleCfg.angleName.Replace(" ", ""));
        }
    }

    public void GetCommentSuggestLink(ref string[] textArray, ref string[] linkArray)
    {
        // Requires Comments to be non-null. evaluation_suggest is split on the ideographic comma,
        // and each part is both the shown text and an index into suggestVideoLinkArray: "3、12"
        // gives the texts "3" and "12" with the links at indices 3 and 12. A non-numeric part
        // makes int.Parse throw FormatException, and an index past the table throws
        // IndexOutOfRangeException.
        var suggestions = Comments.evaluation_suggest.Split('、');
        textArray = new string[suggestions.Length];
        linkArray = new string[suggestions.Length];
        for (var i = 0; i < suggestions.Length; i++)
        {
            textArray[i] = suggestions[i];
            linkArray[i] = suggestVideoLinkArray[int.Parse(suggestions[i])];
        }
    }
    public string GetDefaultReportFileName()
    {
        return GetDefaultReportFileName(user);
    }


    /// <summary>
    /// 当前页
    /// </summary>
    private int currentPage = 1;

    /// <summary>
    /// Link table indexed by the suggestion numbers in a comment's evaluation_suggest, so each
    /// entry's position is its number.
    /// </summary>
    private static readonly string[] suggestVideoLinkArray = new string[]
    {
        "",
        "https://youtu.be/xtGvt_BN6G8",
        "https://youtu.be/a7jesMrVY5k",
        "https://youtu.be/s2Nrka22xNw",
        "https://youtu.be/qS4Cl-7uSVo",
        "https://youtu.be/rK3_Z1Nv58k",
        "https://youtu.be/IW2KYyEuVWw",
        "https://youtu.be/RKz08a6gmzs",
        "https://youtu.be/73KsSNdtpJI",
        "https://youtu.be/IiJ2jK0ErOo",
        "https://youtu.be/a3EjSoW3u2c",
        "https://youtu.be/5Ouf9pavDAA",
        "https://youtu.be/mmErSI8AXrc",
        "https://youtu.be/vTOqsivawAw",
        "https://youtu.be/hzHpW_MLowY",
        "https://youtu.be/2OmIKVotu-g",
        "https://youtu.be/9PCg2XX5TLI",
        "https://youtu.be/Cu1Jx52sU1c",
        "https://youtu.be/C4IAjc_cM8U",
        "https://youtu.be/7zOLGqdc-4A",
        "https://youtu.be/ytxHaZ94ek4",
        "https://youtu.be/u03zBqG4XQk",
        "https://youtu.be/6O7wP3-wCjY",
        "https://youtu.be/bdHk5YmNl48",
        "https://youtu.be/4yv98LZa24I",
        "https://youtu.be/IgWplB-AAhg",
        "https://youtu.be/hUmOYKr13KQ",
        "https://youtu.be/YWXojUytT5E",
        "https://youtu.be/moZ3oUX0kfw",
        "https://youtu.be/31MjGFE5VeU",
        "https://youtu.be/jTdkwd95xvM",
        "https://youtu.be/PuRoy6fO_xo",
        "https://youtu.be/0JmPDSujmbk",
        "https://youtu.be/xZcH21nZmkY",
        "https://youtu.be/tblWxT-nhVg",
        "https://youtu.be/bXWPAO3A4Cs",
        "https://youtu.be/zpENwWDomGY",
        "https://youtu.be/Edl1JnApTrY",
        "https://youtu.be/4RzOgcwOw04",
        "https://youtu.be/KKg65hgh0mg",
        "https://youtu.be/m2PdlLU9dEI",
        "https://youtu.be/F42Sw0AGU_I",
        "https://youtu.be/9E9ycVhw32w",
        "https://youtu.be/E4TcifLTZWo",
        "https://youtu.be/Tn0-5Spam9I",
        "https://youtu.be/kCGIytOjbIs",
        "https://youtu.be/uMn302Sa7uU",
        "https://youtu.be/gfZCX9D7Sig",
        "https://youtu.be/btDCmGgj898",
        "https://youtu.be/Hidkyauv0jc",
        "https://youtu.be/H6zlapAXnRQ",
        "https://youtu.be/0B8RYwunnII",
        "https://youtu.be/6VowhWj0AIo",
        "https://youtu.be/NEWwn3UDcX0",
        "https://youtu.be/R1Skoymqvyk",
        "https://youtu.be/mViACMxSpUk",
        "https://youtu.be/lvDQoCK7DSo",
        "https://youtu.be/lvDQoCK7DSo",
        "https://youtu.be/uMqQniemGS4",
        "https://youtu.be/FzBuAW8G-pQ",
        "https://youtu.be/1Zr0GkiM2Lk",
        "https://youtu.be/xkAaJ5LWO2U",
        "https://youtu.be/nXPV8UvOCcw",
        "https://youtu.be/MfSQ3RDV-Rw",
        "https://youtu.be/dtZf1b6UxCk",
        "https://youtu.be/fS1V2n5AlWY",
        "https://youtu.be/OwFVpgrqBag",
        "https://youtu.be/dxcSxHyvw7A",
        "https://youtu.be/O_TrwKPNE6k",
        "https://youtu.be/wAxoDSvArYk",
        "https://youtu.be/DV4PeOuKNzg",
        "https://youtu.be/-gJ22M9uvYU",
        "https://youtu.be/2daYJFQFxLw",
        "https://youtu.be/F8ckX283f60",
        "https://youtu.be/JWHS_D8YLd4",
        "https://youtu.be/JDt7LtyPkWQ",
        "https://youtu.be/R7gTpQBM3g0",
        "https://youtu.be/sZkmGz-YjFY",
        "https://youtu.be/DLCFLmNMn-w",
        "https://youtu.be/AoOxrz3iVDA",
        "https://youtu.be/DosEgcqI-LM",
    };
}
