/*
 * Reads and deletes a site's exercise records in site_exercise_info, turning each row into a
 * site_exercise_info through ParseObject, which reads columns by position. Every lookup builds its
 * SQL text with string.Format and passes each string id through EscapeSql first. GetByClassId
 * walks the class-to-exercise mappings of another DAO reached through DBHelper.Instance. Delete
 * clears the exercise's detail, evaluation standard and evaluation comment rows through their DAOs
 * before it removes the exercise row. The constructor sets the table name and key columns that the
 * BaseDao members use.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;

using KinmasMaster.Models;
using System.Data;

public class SiteExerciseInfoDao : BaseDao<site_exercise_info>
{
    public SiteExerciseInfoDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_exercise_info";
        PRIMARY_KEY_COL = new string[] {"site_id", "site_exercise_id"};
    }

    /// <summary>
    /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. a'b becomes
    /// a''b. A null stays null, and string.Format writes that as an empty string, so the query then
    /// matches ''.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Reads every matching row and keeps the last one, so it returns null when nothing matches.
    /// </summary>
    public site_exercise_info Get(string sid, string eid) {
        site_exercise_info record = null;
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}'",TABLE_NAME, EscapeSql(sid), EscapeSql(eid)));
        while (reader.Read()) {
            record = ParseObject(reader);
        }
        reader.Close();
        return record;
    }

    public List<site_exercise_info> GetByClassId(string sid, string cid) {
        List<site_exercise_info> dataList = new List<site_exercise_info>();
        // Runs one query per mapping row, so the results follow the order of the mapping list.
        // Unlike GetAll, it does not filter out rows flagged ACTION_FLAG_DELETE, and a mapping
        // listed twice yields the exercise twice.
        DBHelper.Instance.siteClassInfoExerciseDao.GetByClassId(sid, cid).ForEach(delegate(site_class_info_exercise m)
        {
            SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}'", TABLE_NAME, EscapeSql(m.site_id), EscapeSql(m.site_exercise_id)));
            while (reader.Read())
            {
                dataList.Add(ParseObject(reader));
            }
            reader.Close();
        });
        return dataList;
    }

    public List<site_exercise_info> GetAll(string site_id)
    {
        List<site_exercise_info> dataList = new List<site_exercise_info>();
        // Skips rows whose action_flag is ACTION_FLAG_DELETE and puts the newest create_datetime
        // first, compared as text.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag!={2} ORDER BY create_datetime DESC", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_DELETE));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        reader.Close();
        return dataList;
    }

    public List<site_exercise_info> GetModifyList(string site_id)
    {
        List<site_exercise_info> dataList = new List<site_exercise_info>();
        // Returns only rows whose action_flag equals ACTION_FLAG_MODIFY, in no set order because
        // the query has no ORDER BY.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag={2}", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_MODIFY));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        return dataList;
    }

    public List<site_exercise_info> GetAddList(string site_id)
    {
        List<site_exercise_info> dataList = new List<site_exercise_info>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag={2}", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_INSERT));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        return dataList;
    }

    public void Delete(site_exercise_info sei)
    {
        // The dependent rows go first, each looked up by this exercise's site_id and
        // site_exercise_id; if one of these calls throws, the exercise row itself is kept.
        DBHelper.Instance.siteExerciseInfoDetailDao.Delete(sei);
        DBHelper.Instance.siteExerciseInfoEvaluationStandardDao.Delete(sei);
        DBHelper.Instance.siteExerciseInfoEvaluationCommentsDao.Delete(sei);
        base.Delete(sei);
    }

    protected override site_exercise_info ParseObject(SqliteDataReader reader)
    {
        // Columns are read by position, so n must follow the table's column order as SELECT *
        // returns it; a column added or moved shifts every later field.
        int n = 0;

        site_exercise_info model = new site_exercise_info();

        model.site_id = reader.GetString(n++);
        model.site_exercise_id = reader.GetString(n++);
        model.exercise_name = reader.GetString(n++);
        model.initial_pose_id = reader.GetInt16(n++);
        model.create_datetime = reader.GetString(n++);
        model.active_flag = reader.GetInt16(n++);
        model.action_flag = reader.GetInt16(n++);

        // GetValue().ToString() turns an SQL NULL (DBNull) into an empty string, so a missing
        // description or media value comes back as "" rather than going through a typed getter.
        model.description = reader.GetValue(n++).ToString();
        model.description_media = reader.GetValue(n++).ToString();
        model.exercise_time = reader.GetInt32(n);

        return model;
     }
}
