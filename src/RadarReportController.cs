/*
 * Builds and loads reports for a team member. Awake reads the account's role and the site's report
 * form, and for non-managers fixes SelectedUser to the logged-in member. UI code then narrows
 * choices step by step: a member, a behaviour type then a level, or a class then an exercise then
 * an evaluation record. Each lookup reads the Selected property set by the step before it, with an
 * optional substring filter. CreateReportData turns the current selection into report content, and
 * SaveReportRecord writes a list of that content under one shared report id.
 * SetSelectedReportRecord loads saved reports and passes each linked record file to
 * FileUtil.CheckFileAndDownload in turn before reporting the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;

public class RadarReportController : MonoBehaviour
{
    public human_behaviors_type SelectedType { get; set; }
    public human_behaviors_level SelectedLevel { get; set; }

    public team_member_info SelectedUser { get; set; }
    public site_class_info SelectedClass { get; set; }
    public site_exercise_info SelectedExercise { get; set; }
    public member_evaluation_record SelectedRecord { get; set; }

    public bool IsTeamManager { get; private set; }
    public List<report_record>[] SelectedReportRecord { get; private set; }

    public KinmasReportForm KinmasReportForm { get; private set; }

    void Awake()
    {
        IsTeamManager = KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager;

        var siteInfo = DBHelper.Instance.siteInfoDao.Get(KinmasPrefs.GetAccountInfo().site_id);
        KinmasReportForm = (KinmasReportForm)siteInfo.site_report_form;

        // Managers leave SelectedUser unset here, so it must be assigned, for example from
        // GetUserValue, before any method that reads SelectedUser fields is called.
        if (!IsTeamManager)
        {
            SelectedUser = DBHelper.Instance.teamMemberInfoDao.Get(KinmasPrefs.GetAccountInfo().team_id, KinmasPrefs.GetMemberID());
        }
    }

    public List<team_member_info> GetUserValue(string searchText = "")
    {
        var list = DBHelper.Instance.teamMemberInfoDao.GetAll(KinmasPrefs.GetAccountInfo().team_id);
        // An empty search returns the DAO list itself; otherwise a new list holds members whose
        // name contains the text, matched case-sensitively.
        if (searchText == "") return list;

        List<team_member_info> searchedData = new List<team_member_info>();
        list.ForEach(tmi =>
        {
            if (tmi.name.Contains(searchText)) searchedData.Add(tmi);
        });
        return searchedData;
    }

    public List<report_record> GetReportRecordListValue()
    {
        // Keeps only rows whose report_order equals ReportOrder.First; since orders within one
        // saved report are distinct, this yields at most one row per report.
        return DBHelper.Instance.reportRecordDao.GetByMemberId(SelectedUser.team_id, SelectedUser.member_id).Where(item => item.report_order == (int)ReportOrder.First).ToList();
    }

    public List<human_behaviors_type> GetHumanBehaviorsTypeValue(string searchText = "")
    {
        var list = DBHelper.Instance.humanBehaviorsTypeDao.GetAll();
        if (searchText == "") return list;

        List<human_behaviors_type> searchedData = new List<human_behaviors_type>();
        list.ForEach(sci =>
        {
            if (sci.human_behaviors_type_name.Contains(searchText)) searchedData.Add(sci);
        });
        return searchedData;
    }
    public List<human_behaviors_level> GetHumanBehaviorsLevelValue(string searchText = "")
    {
        // Levels are fetched per type, so SelectedType must be set first.
        var list = DBHelper.Instance.humanBehaviorsLevelDao.GetByTypeId(SelectedType.human_behaviors_type_id);
        if (searchText == "") return list;

        List<human_behaviors_level> searchedData = new List<human_behaviors_level>();
        list.ForEach(sci =>
        {
            if (sci.human_behaviors_level_name.Contains(searchText)) searchedData.Add(sci);
        });
        return searchedData;
    }

    /// <summary>
    /// Inserts the row at once, so calling CreateReportData for a behaviours record writes to the
    /// database even if the report is never saved.
    /// </summary>
    private human_behaviors_record CreateHumanBehaviorsRecord()
    {
        var record = new human_behaviors_record
        {
            team_id = SelectedUser.team_id,
            member_id = SelectedUser.member_id,
            human_behaviors_record_id = KinmasUtil.CreateGUID(),
            human_behaviors_type_id = SelectedType.human_behaviors_type_id,
            human_behaviors_level_id = SelectedLevel.human_behaviors_level_id,
            human_behaviors_record_datetime = KinmasUtil.GetNowDatetimeUTC(),
            tester_member_id = KinmasPrefs.GetMemberID(),
            active_flag = 1,
            action_flag = (int)ActionFlag.Create,
        };
        DBHelper.Instance.humanBehaviorsRecordDao.Insert(record);

        return record;
    }

    public List<site_class_info> GetEvaluationValue(string searchText = "")
    {
        // Sorting by create_datetime happens before filtering, so filtered results keep the
        // creation order.
        var list = DBHelper.Instance.siteClassInfoDao.GetByTeamId(KinmasPrefs.GetAccountInfo().team_id).OrderBy(sc => sc.create_datetime).ToList();
        if (searchText == "") return list;

        List<site_class_info> searchedData = new List<site_class_info>();
        list.ForEach(sci =>
        {
            if (sci.class_name.Contains(searchText)) searchedData.Add(sci);
        });
        return searchedData;
    }
    public List<site_exercise_info> GetExerciseValue(string searchText = "")
    {
        // Needs SelectedClass set; the query uses both its site id and class id.
        var list = DBHelper.Instance.siteExerciseInfoDao.GetByClassId(SelectedClass.site_id, SelectedClass.site_class_id);
        if (searchText == "") return list;

        List<site_exercise_info> searchedData = new List<site_exercise_info>();
        list.ForEach(sci =>
        {
            if (sci.exercise_name.Contains(searchText)) searchedData.Add(sci);
        });
        return searchedData;
    }
    public List<member_evaluation_record> GetEvaluationRecordValue(string searchText = "")
    {
        List<member_evaluation_record> distinctRecords = new List<member_evaluation_record>();

        // Needs SelectedUser, SelectedClass and SelectedExercise set. Records sharing an
        // eval_datetime are collapsed to the first one returned.
        DBHelper.Instance.memberEvaluationRecordDao.GetByClassIdAndExercise(SelectedUser.team_id, SelectedUser.member_id, SelectedClass.site_class_id, SelectedExercise.site_exercise_id)
        .ForEach(t =>
        {
            if (!CheckEvaluationRecordExists(distinctRecords, t))
                distinctRecords.Add(t);
        });

        if (searchText == "") return distinctRecords;

        List<member_evaluation_record> searchedRecords = new List<member_evaluation_record>();

        distinctRecords.ForEach(mer =>
        {
            // The search text is matched against the evaluation date-time string, not a name.
            if (mer.eval_datetime.Contains(searchText)) searchedRecords.Add(mer);
        });

        return searchedRecords;
    }

    public RadarReportContentData CreateReportData(int dataType)
    {
        RadarReportContentData reportData = new RadarReportContentData { dataType = dataType };

        // Any other dataType value returns content with only dataType filled in.
        switch (dataType)
        {
            case (int)ReportDataType.EvaluationRecord:
                reportData.evaluationRecord = SelectedRecord;
                break;
            case (int)ReportDataType.HumanBehaviorsRecord:
                reportData.humanBehaviorsRecord = CreateHumanBehaviorsRecord();
                break;
        }

        return reportData;
    }

    public void SaveReportRecord(List<RadarReportContentData> list, string name)
    {
        var createTime = KinmasUtil.GetNowDatetimeUTC();

        // The order starts at 1 and rises per item, so a three-item list is saved as orders 1, 2
        // and 3, all sharing reportId and createTime.
        short index = 1;
        var reportId = KinmasUtil.CreateGUID();
        list.ForEach(item =>
        {
            report_record reportRecord = new report_record
            {
                team_id = SelectedUser.team_id,
                member_id = SelectedUser.member_id,
                report_record_id = reportId,
                report_datetime = createTime,
                report_order = index++,
                tester_member_id = KinmasPrefs.GetMemberID(),
                active_flag = 1,
                action_flag = (int)ActionFlag.Create,
                report_name = name,
            };

            // Any item whose type is not EvaluationRecord is handled as a behaviours record, so
            // its humanBehaviorsRecord must be non-null.
            if (item.dataType == (int)ReportDataType.EvaluationRecord)
                reportRecord.record_file_id = item.evaluationRecord.record_file_id;
            else
                reportRecord.human_behaviors_record_id = item.humanBehaviorsRecord.human_behaviors_record_id;

            DBHelper.Instance.reportRecordDao.Insert(reportRecord);
        });
    }

    /// <summary>
    /// Compares only eval_datetime with a full linear scan, so deduplicating n records costs about
    /// n squared comparisons.
    /// </summary>
    private bool CheckEvaluationRecordExists(List<member_evaluation_record> list, member_evaluation_record data)
    {
        bool isExists = false;
        list.ForEach(item =>
        {
            if (item.eval_datetime == data.eval_datetime)
                isExists = true;
        });
        return isExists;
    }

    public void SetSelectedReportRecord(List<report_record> list, System.Action<bool> onComplete)
    {
        // One slot per chosen report; each slot holds every row stored under that report's id.
        SelectedReportRecord = new List<report_record>[list.Count];

        Queue<member_record_file> downloadQ = new Queue<member_record_file>();

        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            SelectedReportRecord[i] = DBHelper.Instance.reportRecordDao.GetByReportId(item.team_id, item.member_id, item.report_record_id);
            SelectedReportRecord[i].ForEach(r =>
            {
                // Only rows that reference a record file queue a lookup; behaviour-record rows are
                // skipped.
                if (!string.IsNullOrEmpty(r.record_file_id))
                {
                    downloadQ.Enqueue(DBHelper.Instance.memberRecordFileDao.GetById(r.member_id, r.record_file_id));
                }
            });
        }

        CheckAndDownload(downloadQ, onComplete);
    }

    void CheckAndDownload(Queue<member_record_file> q, System.Action<bool> onComplete)
    {
        // An empty queue, including the case where no report linked any file, ends the chain with
        // success.
        if (q.Count == 0)
        {
            onComplete?.Invoke(true);
            return;
        }

        // Files are handled one at a time. A true return moves straight on to the next file. The
        // callback continues the chain on success and ends it with false on failure.
        if (FileUtil.CheckFileAndDownload(q.Dequeue(), isSuccess =>
        {
            if (isSuccess)
                CheckAndDownload(q, onComplete);
            else
                onComplete?.Invoke(false);
        }))
        {
            CheckAndDownload(q, onComplete);
        }
    }
}
