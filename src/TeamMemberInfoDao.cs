/*
 * Reads team member records from team_member_info, keyed by team and member id. Get returns one
 * member, and GetAll returns all members of a team. Both build their query from ids escaped by
 * EscapeSql and map rows through ParseObject. ParseObject reads ten columns by position in the
 * same layout as site_member_info, with team_id in place of site_id.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class TeamMemberInfoDao : BaseDao<team_member_info>
{
    public TeamMemberInfoDao(Database db) {
        this.db = db;
        TABLE_NAME = "team_member_info";
        PRIMARY_KEY_COL = new string[] { "team_id", "member_id" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public team_member_info Get(string tid, string mId)
    {
        team_member_info record = null;
        // Returns the last row read, or null when the member is not in the team.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}' and member_id='{2}'", TABLE_NAME, EscapeSql(tid), EscapeSql(mId)));
        while (reader.Read())
        {
            record = ParseObject(reader);
        }
        return record;
    }

    public List<team_member_info> GetAll(string tid)
    {
        List<team_member_info> list = new List<team_member_info>();
        // Has no ORDER BY, so members come back in the order SQLite returns them.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}'", TABLE_NAME, EscapeSql(tid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override team_member_info ParseObject(SqliteDataReader reader)
    {
       int n = 0;

       team_member_info model = new team_member_info();

        model.team_id = reader.GetString(n ++);
        model.member_id = reader.GetString(n ++);
        model.member_identity = reader.GetInt16(n ++);
        model.password = reader.GetString(n ++);
        model.name = reader.GetString(n ++);
        model.gender = reader.GetInt16(n ++);
        model.photo = reader.GetString(n ++);
        model.app_version = reader.GetString(n ++);
        model.create_datetime = reader.GetString(n ++);
        model.action_flag = reader.GetInt16(n);

        return model;
     }
}
