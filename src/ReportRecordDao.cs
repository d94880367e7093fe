using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// Radar reports: one row per entry, keyed by team, member, report_record_id and report_order. An
/// entry points at an evaluation record or at a behaviour record.
/// </summary>
public class ReportRecordDao : BaseDao<report_record>
{
    public ReportRecordDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "report_record";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id", "report_record_id", "report_order" };
    }

    /// <summary>
    /// Rows of every member of the team still waiting to be uploaded.
    /// </summary>
    public List<report_record> GetAddListByTeam(string team_id)
    {
        return GetList("SELECT * FROM report_record WHERE team_id=? AND action_flag=?", team_id, ACTION_FLAG_INSERT);
    }

    /// <summary>
    /// The member's report rows, newest first.
    /// </summary>
    public List<report_record> GetByMemberId(string team_id, string member_id)
    {
        return GetList("SELECT * FROM report_record WHERE team_id=? AND member_id=? ORDER BY report_datetime DESC", team_id, member_id);
    }

    /// <summary>
    /// The entries of one report in report_order.
    /// </summary>
    public List<report_record> GetByReportId(string team_id, string member_id, string report_record_id)
    {
        return GetList("SELECT * FROM report_record WHERE team_id=? AND member_id=? AND report_record_id=? ORDER BY report_order", team_id, member_id, report_record_id);
    }

    private List<report_record> GetList(string sql, params object[] values)
    {
        var list = new List<report_record>();
        var reader = db.executeQuery(sql, values);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override report_record ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new report_record
        {
            team_id = reader.GetString(i++),
            member_id = reader.GetString(i++),
            report_record_id = reader.GetString(i++),
            report_order = reader.GetInt16(i++),
            report_datetime = reader.GetString(i++),
            record_file_id = reader.GetString(i++),
            human_behaviors_record_id = reader.GetString(i++),
            tester_member_id = reader.GetString(i++),
            active_flag = reader.GetInt16(i++),
            action_flag = reader.GetInt16(i++),
            report_name = reader.GetString(i),
        };
    }
}
