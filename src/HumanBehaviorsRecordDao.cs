/*
 * Reads behavior records keyed by team, member and record id. GetByMemberId returns one member's
 * records within one team, newest first by record datetime. GetAddListByTeam narrows the base add
 * list to one team by also matching action_flag to ActionFlag.ADD. Rows are mapped by column
 * position.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Mono.Data.Sqlite;

public class HumanBehaviorsRecordDao : BaseDao<human_behaviors_record>
{
    public HumanBehaviorsRecordDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "human_behaviors_record";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id", "human_behaviors_record_id" };
    }

    public List<human_behaviors_record> GetByMemberId(string tId,string mId)
    {
        var list = new List<human_behaviors_record>();
        // Both team id and member id must match, and rows are ordered by
        // human_behaviors_record_datetime in descending order.
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}' and member_id='{2}' order by human_behaviors_record_datetime desc", TABLE_NAME,Escape(tId),Escape(mId)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public List<human_behaviors_record> GetAddListByTeam(string tid)
    {
        var list = new List<human_behaviors_record>();
        // The flag is written as the bare short value of ActionFlag.ADD, so it compares as a
        // number against action_flag.
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}' and action_flag={2}", TABLE_NAME, Escape(tid), ((short)Database.ActionFlag.ADD)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    protected override human_behaviors_record ParseObject(SqliteDataReader reader)
    {
        // Nine positional reads, ending with active_flag and action_flag, so the table must keep
        // this column order.
        var i = 0;
        return new human_behaviors_record
        {
            team_id = reader.GetString(i++),
            member_id= reader.GetString(i++),
            human_behaviors_record_id = reader.GetString(i++),
            human_behaviors_type_id = reader.GetString(i++),
            human_behaviors_level_id = reader.GetString(i++),
            human_behaviors_record_datetime = reader.GetString(i++),
            tester_member_id = reader.GetString(i++),
            active_flag = reader.GetInt16(i++),
            action_flag = reader.GetInt16(i),
        };
    }

}
