/*
 * Reads the file rows of recordings from member_record_file_detail. The constructor fills the
 * table name and five-column key inherited from BaseDao. Both queries go through GetList, which
 * binds the arguments to the ? marks in order through Database.executeQuery and turns each row
 * into an object with ParseObject.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// The files of a recording, one row per data_type and clothing_type.
/// </summary>
public class MemberRecordFileDetailDao : BaseDao<member_record_file_detail>
{
    public MemberRecordFileDetailDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "member_record_file_detail";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id", "record_file_id", "data_type", "clothing_type" };
    }

    /// <summary>
    /// team_id is not matched, so one member and record id stored under two teams returns the rows
    /// of both.
    /// </summary>
    public List<member_record_file_detail> GetByRecordId(string member_id, string record_file_id)
    {
        return GetList("SELECT * FROM member_record_file_detail WHERE member_id=? AND record_file_id=?", member_id, record_file_id);
    }

    /// <summary>
    /// Files of every member of the team still waiting to be uploaded.
    /// </summary>
    public List<member_record_file_detail> GetAddListByTeam(string team_id)
    {
        return GetList("SELECT * FROM member_record_file_detail WHERE team_id=? AND action_flag=?", team_id, ACTION_FLAG_INSERT);
    }

    private List<member_record_file_detail> GetList(string sql, params object[] values)
    {
        // Stays empty when no row matches.
        var list = new List<member_record_file_detail>();
        var reader = db.executeQuery(sql, values);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override member_record_file_detail ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        // Columns are read by position, so they must follow the table's column order; inserting or
        // moving a column shifts every later read.
        return new member_record_file_detail
        {
            team_id = reader.GetString(i++),
            member_id = reader.GetString(i++),
            record_file_id = reader.GetString(i++),
            data_type = reader.GetInt16(i++),
            clothing_type = reader.GetInt16(i++),
            file_name = reader.GetString(i++),
            file_path = reader.GetString(i++),
            file_size = reader.GetInt64(i++),
            active_flag = reader.GetInt16(i++),
            action_flag = reader.GetInt16(i),
        };
    }
}
