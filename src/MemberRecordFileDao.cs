using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// Recordings, keyed by team, member and record_file_id. Their files are rows of
/// member_record_file_detail.
/// </summary>
public class MemberRecordFileDao : BaseDao<member_record_file>
{
    public MemberRecordFileDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "member_record_file";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id", "record_file_id" };
    }

    /// <summary>
    /// Returns null when the member has no such record.
    /// </summary>
    public member_record_file GetById(string member_id, string record_file_id)
    {
        return GetOne("SELECT * FROM member_record_file WHERE member_id=? AND record_file_id=?", member_id, record_file_id);
    }

    /// <summary>
    /// Looks a record up by its record_file_id alone (the comparison picker's fixed records). Returns
    /// null when it is absent.
    /// </summary>
    public member_record_file GetByName(string record_file_id)
    {
        return GetOne("SELECT * FROM member_record_file WHERE record_file_id=?", record_file_id);
    }

    /// <summary>
    /// Records of every member of the team still waiting to be uploaded.
    /// </summary>
    public List<member_record_file> GetAddListByTeam(string team_id)
    {
        var list = new List<member_record_file>();
        var reader = db.executeQuery("SELECT * FROM member_record_file WHERE team_id=? AND action_flag=?", team_id, ACTION_FLAG_INSERT);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    private member_record_file GetOne(string sql, params object[] values)
    {
        member_record_file result = null;
        var reader = db.executeQuery(sql, values);
        while (reader.Read())
        {
            result = ParseObject(reader);
        }
        return result;
    }

    protected override member_record_file ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new member_record_file
        {
            team_id = reader.GetString(i++),
            member_id = reader.GetString(i++),
            record_file_id = reader.GetString(i++),
            record_name = reader.GetString(i++),
            initial_pose_id = reader.GetInt16(i++),
            start_datetime = reader.GetString(i++),
            end_datetime = reader.GetString(i++),
            time_offset = reader.GetFloat(i++),
            active_flag = reader.GetInt16(i++),
            action_flag = reader.GetInt16(i),
        };
    }
}
