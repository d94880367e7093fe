/*
 * Reads and deletes evaluation standard rows of an exercise, keyed by site, exercise, angle
 * configuration, evaluation level and evaluation order. GetByExerciseId returns all of an
 * exercise's rows grouped by angle configuration, and GetByAngleConfigId narrows them to one
 * configuration. Delete(site_exercise_info) removes each row that GetByExerciseId finds through
 * the inherited Delete. DeleteAll empties the whole table.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class SiteExerciseInfoEvaluationStandardDao : BaseDao<site_exercise_info_evaluation_standard>
{
    public SiteExerciseInfoEvaluationStandardDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_exercise_info_evaluation_standard";
        PRIMARY_KEY_COL = new string[] {"site_id", "site_exercise_id", "angle_configuration_id", "evaluation_level", "evaluation_order"};
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public List<site_exercise_info_evaluation_standard> GetByExerciseId(string sid, string eid) {
        List<site_exercise_info_evaluation_standard>list = new List<site_exercise_info_evaluation_standard>();
        // Sorts by angle_configuration_id, then by evaluation_order. ASC binds only to the second
        // key, but the first key sorts ascending by default as well.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}' ORDER BY angle_configuration_id,evaluation_order ASC",
            TABLE_NAME, EscapeSql(sid), EscapeSql(eid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public List<site_exercise_info_evaluation_standard> GetByAngleConfigId(string sid, string eid, string aid)
    {
        List<site_exercise_info_evaluation_standard> list = new List<site_exercise_info_evaluation_standard>();
        // Compares angle_configuration_id as quoted text, matching the GetString read in
        // ParseObject.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}' and angle_configuration_id='{3}' ORDER BY evaluation_order ASC",
            TABLE_NAME, EscapeSql(sid), EscapeSql(eid), EscapeSql(aid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public void Delete(site_exercise_info sei)
    {
        List<site_exercise_info_evaluation_standard> dataList = GetByExerciseId(sei.site_id, sei.site_exercise_id);
        dataList.ForEach(delegate(site_exercise_info_evaluation_standard data) {
            Delete(data);
        });
    }

    public void DeleteAll()
    {
        // Passes no site or exercise filter, so the standards of every site are removed.
        db.deleteAllData(TABLE_NAME);
    }
    protected override site_exercise_info_evaluation_standard ParseObject(SqliteDataReader reader)
    {
        // Reads ten columns by position; evaluation_method_id and evaluation_order are read with
        // GetByte, and the other integer columns with GetInt16.
        int n = 0;

        site_exercise_info_evaluation_standard model = new site_exercise_info_evaluation_standard();
     
        model.site_id = reader.GetString(n ++);
        model.site_exercise_id = reader.GetString(n ++);
        model.angle_configuration_id = reader.GetString(n ++);
        model.evaluation_level = reader.GetInt16(n ++);
        model.evaluation_value = reader.GetFloat(n ++);
        model.evaluation_score = reader.GetFloat(n ++);
        model.evaluation_fix_level = reader.GetInt16(n ++);
        model.evaluation_eigenvalues_id = reader.GetInt16(n ++);
        model.evaluation_method_id = reader.GetByte(n ++);
        model.evaluation_order = reader.GetByte(n);

        return model;
     }
}
