/*
 * Holds the history-report selections and queries the local database through DBHelper DAOs, scoped
 * to the logged-in account's team. Awake reads the site's report form once. The list methods
 * return whole lists, or the entries whose text contains a search string.
 * SetSelectEvaluationRecordList gathers every record of one evaluation session, sorted by
 * record-file start time, then checks each file in turn through FileUtil and reports a single
 * overall result.
 */
using KinmasMaster.Models;
using MoxiEnum;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HistoryReportController : MonoBehaviour {

    public team_member_info SelectedUser { get; set; }
    public site_class_info SelectedClass { get; set; }
    public List<member_evaluation_record> SelectedRecordList { get; private set; }
    public KinmasReportForm KinmasReportForm { get; private set; }

    private void Awake() {
        var siteInfo = DBHelper.Instance.siteInfoDao.Get(KinmasPrefs.GetAccountInfo().site_id);
        // The site's stored report form is cast directly to KinmasReportForm and decides the UI
        // flow.
        KinmasReportForm = (KinmasReportForm)siteInfo.site_report_form;
    }

    public List<team_member_info> GetUserValue(string searchText = "") {
        var list = DBHelper.Instance.teamMemberInfoDao.GetAll(KinmasPrefs.GetAccountInfo().team_id);

        // An empty search returns the DAO list itself. Otherwise the filter uses string.Contains,
        // which is ordinal and case-sensitive.
        if (searchText == "") {
            return list;
        }

        var result = new List<team_member_info>();
        list.ForEach(tmi => {
            if (tmi.name.Contains(searchText)) {
                result.Add(tmi);
            }
        });

        return result;
    }

    public List<site_class_info> GetEvaluationValue(string searchText = "") {
        var list = DBHelper.Instance.siteClassInfoDao.GetByTeamId(KinmasPrefs.GetAccountInfo().team_id);

        if (searchText == "") {
            return list;
        }

        var result = new List<site_class_info>();
        list.ForEach(sci => {
            if (sci.class_name.Contains(searchText)) {
                result.Add(sci);
            }
        });

        return result;
    }

    public List<member_evaluation_record> GetEvaluationRecordValue(string searchText = "") {
        var list = new List<member_evaluation_record>();
        // SelectedUser and SelectedClass must both be set before this call.
        var records = DBHelper.Instance.memberEvaluationRecordDao.GetByClassId(SelectedUser.team_id, SelectedUser.member_id, SelectedClass.site_class_id);
        Debug.Log($"{SelectedUser.team_id} {SelectedUser.member_id} {SelectedClass.site_class_id} {records.Count}");
        // Records are collapsed by eval_datetime, keeping the first record for each time, so the
        // list holds one entry per evaluation session.
        records.ForEach(t => {
            if (!CheckEvaluationRecordExists(list, t)) {
                list.Add(t);
            }
            Debug.Log(t.member_id + " " + t.eval_datetime);
        });

        if (searchText == "") {
            return list;
        }

        var result = new List<member_evaluation_record>();
        list.ForEach(mer => {
            if (mer.eval_datetime.Contains(searchText)) {
                result.Add(mer);
            }
        });

        return result;
    }

    /// <summary>
    /// Returns true if any item shares data's eval_datetime. The whole list is scanned even after a
    /// match.
    /// </summary>
    private bool CheckEvaluationRecordExists(List<member_evaluation_record> list, member_evaluation_record data) {
        var exists = false;
        list.ForEach(item => {
            if (item.eval_datetime == data.eval_datetime) {
                exists = true;
            }
        });

        return exists;
    }

    public void SetSelectEvaluationRecordList(member_evaluation_record mer, System.Action<bool> onComplete) {
        // Passing eval_datetime fetches every record of that one session. Each is ordered by the
        // start_datetime of its record file, looked up per record.
        SelectedRecordList = DBHelper.Instance.memberEvaluationRecordDao.GetByClassId(mer.team_id, mer.member_id, mer.site_class_id, mer.eval_datetime).OrderBy(r => {
                return DBHelper.Instance.memberRecordFileDao.GetById(r.member_id, r.record_file_id).start_datetime;
        }).ToList();

        var downloadQ = new Queue<member_record_file>();
        SelectedRecordList.ForEach(r => {
            downloadQ.Enqueue(DBHelper.Instance.memberRecordFileDao.GetById(r.member_id, r.record_file_id));
        });

        CheckAndDownload(downloadQ, onComplete);
    }

    /// <summary>
    /// Works through the queue one file at a time. An empty queue reports true at once. When
    /// CheckFileAndDownload returns true, the next file is checked immediately; otherwise the
    /// callback decides, moving on after success or stopping with false at the first failure.
    /// </summary>
    private void CheckAndDownload(Queue<member_record_file> q, System.Action<bool> onComplete) {
        if (q.Count == 0) {
            onComplete?.Invoke(true);
            return;
        }

        if (FileUtil.CheckFileAndDownload(q.Dequeue(), (isSuccess) => {
            if (isSuccess) {
                CheckAndDownload(q, onComplete);
            } else {
                onComplete?.Invoke(false);
            }
        })) {
            CheckAndDownload(q, onComplete);
        }
    }

}
