/*
 * Splits a user's evaluation records into report pages and tracks the current page for on-screen
 * paging and PDF export. It also turns each record into per-angle results and uploads them as one
 * spreadsheet row. Init must run first, because every other member reads the user, recordList or
 * pageData fields that it fills. The BeginGenerateReport and EndGenerateReport overrides save
 * currentPage and then restore it, so stepping through pages during export leaves the viewer on
 * the page it started from.
 */
using KinmasMaster.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class ReportController : ReportBaseController {

    /// <summary>
    /// These are floats so that the division in Init is floating point and can round up.
    /// </summary>
    private const float MaxCountPage = 3;
    private const float MaxCountLine = 3;
    private const float MaxLinePage = 4;

    private team_member_info user;
    private List<member_evaluation_record> recordList;
    private List<List<member_evaluation_record>> pageData;
    private List<member_evaluation_record> data;
    /// <summary>
    /// This field is separate from the base class's private tempPage and holds the page to restore
    /// after export.
    /// </summary>
    private int tempPage;

    public bool IsFisrtPage {
        get {
            return currentPage == 1;
        }
    }
    public bool IsLastPage {
        get {
            return currentPage == TotalPage;
        }
    }
    private int TotalPage {
        get {
            return pageData.Count;
        }
    }

    /// <summary>
    /// Pages are numbered from 1, and GetCurrentPageData maps page n to pageData[n - 1].
    /// </summary>
    private int currentPage = 1;

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="user">使用者</param>
    /// <param name="recordList">使用者的評估紀錄</param>
    public void Init(team_member_info user, List<member_evaluation_record> recordList) {
		this.user = user;
		this.recordList = recordList;
		currentPage = 1;

		pageData = new List<List<member_evaluation_record>>();
		data = new List<member_evaluation_record>();
        int lines = 0;

		for (int i = 0; i < recordList.Count; i++) {
            member_evaluation_record r = recordList[i];

            List<site_exercise_info_evaluation_standard> standards = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao
                    .GetByExerciseId(r.site_id, r.site_exercise_id).Where(ees => ees.evaluation_order == 1).ToList();

            // A record needs one line per three level-1 standards, rounded up; for example 4
            // standards / 3 = 1.33, which gives 2 lines, and 0 standards gives 0 lines.
            int newLines = Mathf.CeilToInt(standards.Count / MaxCountLine);

            lines = AddDataToPage(r, lines, newLines);
        }
        // The last page is always added, so an empty recordList still gives one empty page and
        // TotalPage is 1.
        pageData.Add(data);
    }

    private int AddDataToPage(member_evaluation_record r, int lines, int newLines) {
        // A new page starts when adding this record would go past 4 lines, or would reach exactly
        // 4 while the page already holds two or more records; for example, with 3 lines used, 2
        // records and newLines 1, the record moves to a new page.
        if (lines + newLines > MaxLinePage || (lines + newLines == MaxLinePage && data.Count >= 2)) {                pageData.Add(data);
            data = new List<member_evaluation_record>();
            lines = 0;
        }
        data.Add(r);
        lines += newLines;
        return lines;
    }

    /// <summary>
    /// The levels come from the first record's site, so recordList must not be empty.
    /// </summary>
    public site_exercise_info_evaluation_standard_level[] GetLevel() {
        return DBHelper.Instance.siteExerciseInfoEvaluationStandardLevelDao.GetBySite(recordList.First().site_id)
            .ToArray();
    }

    public void GetLogo(Action<Texture2D> onComplete) {
        team_info team = DBHelper.Instance.teamInfoDao.Get(user.team_id);
        // A null or empty logo path calls back at once with null instead of loading a texture.
        if (team.team_logo != null && team.team_logo != "") {
            FileUtil.GetLogo(team.team_logo,texture => {
                onComplete.Invoke(texture);
            });
        } else {
            onComplete.Invoke(null);
        }
    }

    /// <summary>
    /// 取得當前頁面的資料
    /// </summary>
    public List<member_evaluation_record> GetCurrentPageData() {
        return pageData[currentPage - 1];
    }

    /// <summary>
    /// 下一頁
    /// </summary>
    public void NextPage() {
        // Neither NextPage nor PreviousPage limits the page; moving outside 1..TotalPage makes
        // GetCurrentPageData throw.
        currentPage++;
    }

    /// <summary>
    /// 上一頁
    /// </summary>
    public void PreviousPage() {
        currentPage--;
    }

    public void ChangePage(int page) {
        this.currentPage = page;
    }

    /// <summary>
    /// 取得預設的檔案名稱 使用者名子_現在的時間(年月日時分秒)
    /// 名子是中文時會被轉為**_日期
    /// </summary>
    /// <returns>檔名</returns>
    public string GetDefaultReportFileName() {
        return GetDefaultReportFileName(user);
    }

    /// <summary>
    /// Because this uses new rather than override, the save and restore happen only when the call
    /// is made through a ReportController reference.
    /// </summary>
    public new void BeginGenerateReport(string path) {
        tempPage = currentPage;
        base.BeginGenerateReport(path);
    }

    public new void EndGenerateReport() {
        base.EndGenerateReport();
        currentPage = tempPage;
    }

    public async Task UploadAI() {
        member_evaluation_record firstRecord = recordList[0];
        member_info memberInfo = DBHelper.Instance.memberInfoDao.Get(user.member_id);
        team_info teamInfo = DBHelper.Instance.teamInfoDao.Get(user.team_id);
        site_class_info siteClassInfo = DBHelper.Instance.siteClassInfoDao.Get(firstRecord.site_id,
            firstRecord.site_class_id);

        List<KeyValuePair<string, List<ReportData>>> exerciseReportData = new List<KeyValuePair<string, List<ReportData>>>();
        // Each record adds one entry in record order, even when two records share an exercise.
        foreach (member_evaluation_record record in recordList) {
            site_exercise_info exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id,
                record.site_exercise_id);
            List<ReportData> rd = GetReportData(exerciseInfo, record);
            // Kept in record order; two records of one exercise each get their own entry.
            exerciseReportData.Add(new KeyValuePair<string, List<ReportData>>(exerciseInfo.exercise_name, rd));
        }

        // The first space-separated word becomes firstName and the rest becomes lastName; for
        // example "A B C" gives "A" and "B C".
        string[] nameArray = user.name.Split(' ');
        string firstName = nameArray[0];
        string lastName = "";
        if (nameArray.Length > 1) {
            lastName = user.name.Replace(firstName + " ", "");
        }
        // The row holds five fixed columns, and then for each exercise its name followed by angle
        // name, level minus one and angle for every angle result.
        List<String> data = new List<string>() {
            memberInfo.email, firstName, lastName, teamInfo.team_name, siteClassInfo.class_name
        };
        foreach (KeyValuePair<string, List<ReportData>> exercise in exerciseReportData) {
            data.Add(exercise.Key);
            foreach (var rd in exercise.Value) {
                data.Add(rd.angleConfig.angleName);
                data.Add($"{rd.level.evaluation_level - 1}");
                data.Add($"{rd.angle}");
            }
        }

        await GoogleSheetManager.Instance.AddRow("Sheet 1 ALL", data.ToArray());
    }

    /// <summary>
    /// Frames are loaded from the record's motion file and the exercise's standards are grouped by
    /// their angle configuration. For each group, one angle is measured per frame after adjusting
    /// the frame to the exercise's initial pose, and ReportData.Factory.Create turns those angles
    /// and that group's standards into one result. How standards are grouped depends on how
    /// AngleConfig compares as a dictionary key.
    /// </summary>
    public List<ReportData> GetReportData(site_exercise_info exerciseInfo, member_evaluation_record record) {
        var motionDatas = MotionDataConverter.FromFile(FileUtil.GetFilePath(DBHelper.Instance.memberRecordFileDao
            .GetById(record.member_id, record.record_file_id)), 10);
        var es = DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.GetByExerciseId(record.site_id,
            record.site_exercise_id);
        Dictionary<AngleConfig, List<site_exercise_info_evaluation_standard>> exerciseStandard = new Dictionary<AngleConfig,
            List<site_exercise_info_evaluation_standard>>();
        es.ForEach(s => {
            angle_configuration ac = DBHelper.Instance.angleConfigurationDao.Get(s.site_id, s.angle_configuration_id);
            AngleConfig key = new AngleConfig(ac.angle_group_name, ac.angle_name);
            if (!exerciseStandard.ContainsKey(key)) {
                exerciseStandard.Add(key, new List<site_exercise_info_evaluation_standard>());
            }
            exerciseStandard[key].Add(s);
        });
        List<ReportData> result = new List<ReportData>();
        foreach (AngleConfig k in exerciseStandard.Keys) {
            List<site_exercise_info_evaluation_standard> list = exerciseStandard[k];
            List<float> angles = new List<float>();
            motionDatas.ForEach(md => {
                angles.Add(AngleConfigurationUtil.GetAngle(k.groupName, k.angleName, MotionDataConverter.ChangeInitialPose(md, (MoxiEnum.InitialPose) exerciseInfo.initial_pose_id, true)).angle);
            });
            result.Add(ReportData.Factory.Create(k, angles, list));
        }
        return result;
    }
}
