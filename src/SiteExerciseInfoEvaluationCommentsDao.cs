/*
 * Reads and deletes the evaluation comment rows attached to an exercise, keyed by site, exercise
 * and max_score, each giving a comment and a suggestion for a score band from min_score to
 * max_score. Delete(site_exercise_info) fetches all of an exercise's rows with GetByExerciseId and
 * removes each one through the inherited Delete.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class SiteExerciseInfoEvaluationCommentsDao : BaseDao<site_exercise_info_evaluation_comments>
{
    public SiteExerciseInfoEvaluationCommentsDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_exercise_info_evaluation_comments";
        PRIMARY_KEY_COL = new string[] {"site_id", "site_exercise_id", "max_score"};
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// There is no action_flag filter and no ORDER BY, so every matching row comes back in whatever
    /// order SQLite returns it.
    /// </summary>
    public List<site_exercise_info_evaluation_comments> GetByExerciseId(string sid, string eid) {
        List<site_exercise_info_evaluation_comments>list = new List<site_exercise_info_evaluation_comments>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}'",
            TABLE_NAME, EscapeSql(sid), EscapeSql(eid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public void Delete(site_exercise_info sei)
    {
        List<site_exercise_info_evaluation_comments> dataList = GetByExerciseId(sei.site_id, sei.site_exercise_id);
        dataList.ForEach(delegate(site_exercise_info_evaluation_comments data) {
            Delete(data);
        });
    }

    protected override site_exercise_info_evaluation_comments ParseObject(SqliteDataReader reader)
     {
        // Reads six columns by position; the two score bounds are read as floats.
        int n = 0;

        site_exercise_info_evaluation_comments model = new site_exercise_info_evaluation_comments();
     
        model.site_id = reader.GetString(n ++);
        model.site_exercise_id = reader.GetString(n ++);
        model.max_score = reader.GetFloat(n ++);
        model.min_score = reader.GetFloat(n ++);
        model.evaluation_comment = reader.GetString(n ++);
        model.evaluation_suggest = reader.GetString(n);

        return model;
     }
}
