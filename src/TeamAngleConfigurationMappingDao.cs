/*
 * Lists and removes a team's angle configuration mappings in team_angle_configuration_mapping,
 * where each row links a site, a team and an angle configuration. GetByTeamId and DeleteAll both
 * filter on team_id alone, so they include the team's mappings under every site.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class TeamAngleConfigurationMappingDao : BaseDao<team_angle_configuration_mapping>
{
    public TeamAngleConfigurationMappingDao(Database db) {
        this.db = db;
        TABLE_NAME = "team_angle_configuration_mapping";
        PRIMARY_KEY_COL = new string[] { "site_id", "team_id", "angle_configuration_id" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public List<team_angle_configuration_mapping> GetByTeamId(string tid)
    {
        List<team_angle_configuration_mapping> list = new List<team_angle_configuration_mapping>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}'", TABLE_NAME, EscapeSql(tid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public void DeleteAll(string tid)
    {
        // The value is escaped and wrapped in quotes here so that it reaches deleteAccordData as
        // an SQL string literal; for example, tid a'b becomes 'a''b'.
        db.deleteAccordData(TABLE_NAME, new string[] { "team_id" }, new string[] { string.Format("'{0}'", EscapeSql(tid)) });
    }

    protected override team_angle_configuration_mapping ParseObject(SqliteDataReader reader)
    {
       int n = 0;

        team_angle_configuration_mapping model = new team_angle_configuration_mapping();

        model.site_id = reader.GetString(n ++);
        model.team_id = reader.GetString(n ++);
        model.angle_configuration_id = reader.GetString(n);

        return model;
     }
}
