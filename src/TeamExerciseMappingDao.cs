/*
 * Removes all exercise mappings of one team from team_exercise_mapping and maps its rows to
 * team_exercise_mapping objects by column position, leaving lookups to the inherited BaseDao
 * members.
 */
using Mono.Data.Sqlite;
using System;
using KinmasMaster.Models;

public class TeamExerciseMappingDao : BaseDao<team_exercise_mapping>
{
    public TeamExerciseMappingDao(Database db) {
        this.db = db;
        TABLE_NAME = "team_exercise_mapping";
        PRIMARY_KEY_COL = new string[] { "site_id", "team_id", "site_exercise_id" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public void DeleteAll(string tid)
    {
        // Matches on team_id only, with the escaped id quoted as a string literal, so the team's
        // mappings under every site are removed.
        db.deleteAccordData(TABLE_NAME, new string[] { "team_id" }, new string[] { string.Format("'{0}'", EscapeSql(tid)) });
    }

    protected override team_exercise_mapping ParseObject(SqliteDataReader reader)
    {
       int n = 0;

       team_exercise_mapping model = new team_exercise_mapping();

        model.site_id = reader.GetString(n ++);
        model.team_id = reader.GetString(n ++);
        model.site_exercise_id = reader.GetString(n);

        return model;
     }
}
