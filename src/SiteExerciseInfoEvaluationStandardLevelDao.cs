/*
 * Looks up the named evaluation levels that each site defines in
 * site_exercise_info_evaluation_standard_level, keyed by site and level number. Get returns one
 * level, and GetBySite lists a site's levels in ascending level order. ParseObject maps the three
 * columns by position.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class SiteExerciseInfoEvaluationStandardLevelDao : BaseDao<site_exercise_info_evaluation_standard_level>
{
    public SiteExerciseInfoEvaluationStandardLevelDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_exercise_info_evaluation_standard_level";
        PRIMARY_KEY_COL = new string[] { "site_id", "evaluation_level" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public site_exercise_info_evaluation_standard_level Get(string sid, short level)
    {
        site_exercise_info_evaluation_standard_level record = null;
        // The short level is written as a bare, unquoted number, e.g. level 2 gives
        // evaluation_level=2. If several rows match, the last one read is returned, and null is
        // returned when none matches.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and evaluation_level={2}", TABLE_NAME, EscapeSql(sid), level));
        while (reader.Read())
        {
            record = ParseObject(reader);
        }
        return record;
    }

    public List<site_exercise_info_evaluation_standard_level> GetBySite(string sid)
    {
        List<site_exercise_info_evaluation_standard_level> list = new List<site_exercise_info_evaluation_standard_level>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' ORDER BY evaluation_level ASC", TABLE_NAME, EscapeSql(sid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override site_exercise_info_evaluation_standard_level ParseObject(SqliteDataReader reader)
    {
        int n = 0;

        site_exercise_info_evaluation_standard_level model = new site_exercise_info_evaluation_standard_level();

        model.site_id = reader.GetString(n ++);
        model.evaluation_level = reader.GetInt16(n ++);
        model.evaluation_level_name = reader.GetString(n);

        return model;
     }
}
