/*
 * Builds the per-page data for an evaluation report, with one page per evaluation record. Init
 * picks the tester, sizes the per-page edit buffers and computes page 1. Each page change calls
 * RefreshReportData, which reads the record's motion file and the exercise's evaluation standards.
 * It then measures one angle per angle configuration, grades it against the standards, sums the
 * scores and picks the comment set whose score range holds the total. ReportDalnetroUI reads
 * ReportData, TotalScores, Comments and the edit texts after each page change.
 */
using UnityEngine;
using System.Collections.Generic;
using MoxiEnum;
using KinmasMaster.Models;
using System.Linq;

public class ReportDalnetroController : ReportBaseController
{
    /// <summary>
    /// Resolved once in Init from the first record's tester id, so every page shows the same
    /// tester.
    /// </summary>
    public team_member_info Tester { get; private set; }
    public Dictionary<AnglePosition, ReportData> ReportData { get; private set; }
    /// <summary>
    /// Valid only after Init has sized the buffers. The text is indexed by the 1-based current
    /// page, so each page keeps its own edit.
    /// </summary>
    public string EditCommentText
    {
        get { return editCommentTextArray[currentPage - 1]; }
        set { editCommentTextArray[currentPage - 1] = value; }
    }
    public string EditSuggestText
    {
        get { return editSuggestTextArray[currentPage - 1]; }
        set { editSuggestTextArray[currentPage - 1] = value; }
    }
    /// <summary>
    /// One page per record; 0 before Init.
    /// </summary>
    private int TotalPage
    {
        get
        {
            if (recordList != null)
            {
                return recordList.Count;
            }
            return 0;
        }
    }
    public bool IsFisrtPage { get { return currentPage == 1; } }
    public bool IsLastPage { get { return currentPage == TotalPage; } }
    public member_evaluation_record CurrentRecord { get { return recordList[currentPage - 1]; } }
    private team_member_info user;
    private List<member_evaluation_record> recordList;
    private int currentPage = 1;
    private string[] editCommentTextArray;
    private string[] editSuggestTextArray;
    /// <summary>
    /// Holds the page shown before report generation so EndGenerateReport can restore it.
    /// </summary>
    private int tempPage;

    public void Init(team_member_info user, List<member_evaluation_record> recordList)
    {
        this.user = user;
        this.recordList = recordList;

        // First throws on an empty list, so Init needs at least one record.
        string testerId = recordList.First()?.tester_member_id;
        if (string.IsNullOrEmpty(testerId))
        {
            Tester = user;
        }
        else
        {
            Tester = DBHelper.Instance.teamMemberInfoDao.Get(user.team_id, testerId);
        }

        currentPage = 1;
        // Entries start null; ReportDalnetroUI fills them with standard texts or user edits.
        editCommentTextArray = new string[TotalPage];
        editSuggestTextArray = new string[TotalPage];
        RefreshReportData();
    }
    /// <summary>
    /// The page is not range-checked here: callers must keep it within 1..TotalPage, or indexing
    /// recordList in RefreshReportData throws.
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
    public void ChangePage(int page)
    {
        currentPage = page;
        RefreshReportData();
    }
    public float TotalScores { get; private set; }
    public site_exercise_info_evaluation_comments Comments { get; private set; }
    private void RefreshReportData()
    {
        member_evaluation_record record = recordList[currentPage - 1];
        // Reads the current record's motion file into a list of frames, each mapping a position to
        // a rotation.
        List<Dictionary<MoxiPosition, Quaternion>> mdList = MotionDataConverter.FromFile(FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao.GetById(record.member_id, record.record_file_id)), 10);
        site_exercise_info exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id, record.site_exercise_id);

        List<site_exercise_info_evaluation_standard> list = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(record.site_id, record.site_exercise_id);
        // Groups standards by angle configuration, so each measured angle is graded against its
        // own list of levels.
        Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>> exerciseStandard = new Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>>();
        list.ForEach(s =>
        {
            Debug.Log(JsonUtility.ToJson(s));
            angle_configuration angleConfig = DBHelper.Instance.angleConfigurationDao.Get(new string[] { s.site_id, s.angle_configuration_id });
            AngleConfig cfg = new AngleConfig(angleConfig.angle_group_name, angleConfig.angle_name);
            if (!exerciseStandard.ContainsKey(cfg))
            {
                exerciseStandard.Add(cfg, new List<site_exercise_info_evaluation_standard>());
            }
            exerciseStandard[cfg].Add(s);
        });

        // Reset on each refresh, because the total covers only the current page's angles.
        TotalScores = 0;
        this.ReportData = new Dictionary<AnglePosition, ReportData>();
        foreach (var k in exerciseStandard.Keys)
        {
            var evaluationStandards = exerciseStandard[k];

            List<float> angles = new List<float>();
            // One angle per frame, computed after each frame is converted to the exercise's
            // initial pose.
            mdList.ForEach(md => angles.Add(AngleConfigurationUtil.GetAngle(k.groupName, k.angleName, MotionDataConverter.ChangeInitialPose(md, (InitialPose)exerciseInfo.initial_pose_id, true)).angle));

            ReportData reportData = new ReportData();

            // The first standard of the group picks whether the peak is the maximum or the minimum
            // angle; any other id leaves angle at 0.
            switch (evaluationStandards.First().evaluation_eigenvalues_id)
            {
                case (short)ReportEigenvalueType.Maximum:
                    reportData.angle = angles.Max();
                    break;
                case (short)ReportEigenvalueType.Minimum:
                    reportData.angle = angles.Min();
                    break;
            }

            reportData.angleConfig = k;
            reportData.level = GetEvaluationResult(evaluationStandards, reportData.angle);
            reportData.targetStandard = GetTargetValue(evaluationStandards);

            TotalScores += reportData.level.evaluation_score;

            // Add throws if two angle configurations map to the same AnglePosition.
            this.ReportData.Add(GetAnglePosition(k), reportData);
        }

        // A total outside every range leaves Comments null; if ranges overlap, the last match wins.
        Comments = null;
        DBHelper.Instance.siteExerciseInfoEvaluationCommentsDao.GetByExerciseId(record.site_id, record.site_exercise_id)
            .ForEach(comments =>
            {
                if (TotalScores <= comments.max_score
                    && TotalScores >= comments.min_score)
                {
                    Comments = comments;
                }
            });
    }
    /// <summary>
    /// A nonzero fix level on the first standard skips the angle and returns the standard at that
    /// level. Otherwise the standards are sorted by order and each adjacent pair is treated as a
    /// band. For values 90, 60, 30, angle 75 matches the 90–60 band and returns the first standard.
    /// Angle 95 or 20 matches no band and falls through to the last one.
    /// </summary>
    private site_exercise_info_evaluation_standard GetEvaluationResult(List<site_exercise_info_evaluation_standard> list, float angle)
    {
        if (list.First().evaluation_fix_level != 0)
        {
            // First throws if no standard has the fixed level.
            return list.Where(s => s.evaluation_level == list.First().evaluation_fix_level).First();
        }

        var evaluationStandards = list.OrderBy(s => s.evaluation_order).ToArray();

        if (evaluationStandards.Length == 1)
        {
            return evaluationStandards[0];
        }

        for (int i = 0; i < evaluationStandards.Length - 1; i++)
        {
            if (evaluationStandards[i].evaluation_value > evaluationStandards[i + 1].evaluation_value)
            {
                if (angle <= evaluationStandards[i].evaluation_value
                    && angle > evaluationStandards[i + 1].evaluation_value)
                {
                    return evaluationStandards[i];
                }
            }
            else
            {
                if (angle >= evaluationStandards[i].evaluation_value
                    && angle < evaluationStandards[i + 1].evaluation_value)
                {
                    return evaluationStandards[i];
                }
            }
        }

        return evaluationStandards.Last();
    }
    /// <summary>
    /// The target is the value of the standard with order 1; First throws if there is none.
    /// </summary>
    private float GetTargetValue(List<site_exercise_info_evaluation_standard> list)
    {
        return list.Where(s => s.evaluation_order == 1).First().evaluation_value;
    }
    /// <summary>
    /// Trunk appears in both body groups, so the group decides between UpperTrunk and LowerTrunk.
    /// Other names are parsed after removing spaces, so "Left Shoulder" becomes LeftShoulder.
    /// Enum.Parse throws when no member matches.
    /// </summary>
    private AnglePosition GetAnglePosition(AngleConfig angleCfg)
    {
        if (angleCfg.groupName == "Upper Body")
        {
            if (angleCfg.angleName == "Trunk")
            {
                return AnglePosition.UpperTrunk;
            }
        }
        else if (angleCfg.groupName == "Lower Body")
        {
            if (angleCfg.angleName == "Trunk")
            {
                return AnglePosition.LowerTrunk;
            }
        }

        return (AnglePosition)System.Enum.Parse(typeof(AnglePosition), angleCfg.angleName.Replace(" ", ""));
    }
    public string GetDefaultReportFileName()
    {
        return GetDefaultReportFileName(user);
    }
    /// <summary>
    /// Declared with new, not as an override, so this runs only when called through a
    /// ReportDalnetroController reference.
    /// </summary>
    public new void BeginGenerateReport(string path)
    {
        tempPage = currentPage;
        base.BeginGenerateReport(path);
    }
    public new void EndGenerateReport()
    {
        base.EndGenerateReport();
        currentPage = tempPage;
    }
}
