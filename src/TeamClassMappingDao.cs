/*
 * Lists and removes a team's class mappings in team_class_mapping, where each row links a site, a
 * team and a site class. GetByTeamId and DeleteAll match on team_id only, and ParseObject reads
 * the three columns in table order.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class TeamClassMappingDao : BaseDao<team_class_mapping>
{
    public TeamClassMappingDao(Database db) {
        this.db = db;
        TABLE_NAME = "team_class_mapping";
        PRIMARY_KEY_COL = new string[] { "site_id", "team_id", "site_class_id" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public List<team_class_mapping> GetByTeamId(string tid)
    {
        List<team_class_mapping> list = new List<team_class_mapping>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}' ", TABLE_NAME, EscapeSql(tid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public void DeleteAll(string tid)
    {
        // Escapes and quotes the team id before deleteAccordData so it is matched as a string
        // literal; a null tid becomes ''.
        db.deleteAccordData(TABLE_NAME, new string[] { "team_id" }, new string[] { string.Format("'{0}'", EscapeSql(tid)) });
    }

    protected override team_class_mapping ParseObject(SqliteDataReader reader)
    {
       int n = 0;

       team_class_mapping model = new team_class_mapping();

        model.site_id = reader.GetString(n ++);
        model.team_id = reader.GetString(n ++);
        model.site_class_id = reader.GetString(n);

        return model;
     }
}
