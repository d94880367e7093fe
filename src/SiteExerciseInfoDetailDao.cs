/*
 * Reads and deletes the per-exercise detail rows in site_exercise_info_detail, each keyed by site,
 * exercise, data type and clothing type and holding a file name, path and size. Queries are built
 * with string.Format over ids escaped by EscapeSql, and ParseObject maps columns by position.
 * Deleting an exercise's details runs Delete(site_exercise_info), then GetByExerciseId, then
 * Delete(site_exercise_info_detail) for each row. That last call hands the record to
 * FileUtil.DeleteFile before the inherited row delete.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class SiteExerciseInfoDetailDao : BaseDao<site_exercise_info_detail>
{
    public SiteExerciseInfoDetailDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_exercise_info_detail";
        PRIMARY_KEY_COL = new string[] { "site_id", "site_exercise_id", "data_type", "clothing_type" };
    }

    /// <summary>
    /// Doubles single quotes for use inside quoted SQL literals; a null passes through, and
    /// string.Format writes it as an empty string.
    /// </summary>
    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Leaves out rows whose action_flag is ACTION_FLAG_DELETE.
    /// </summary>
    public List<site_exercise_info_detail> GetByExerciseId(string site_id, string exercise_id) {
        List<site_exercise_info_detail> dataList = new List<site_exercise_info_detail>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and site_exercise_id='{2}' and action_flag!={3}", 
            TABLE_NAME, EscapeSql(site_id), EscapeSql(exercise_id), ACTION_FLAG_DELETE));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        reader.Close();
        return dataList;
    }
    public List<site_exercise_info_detail> GetAll(string site_id)
    {
        List<site_exercise_info_detail> dataList = new List<site_exercise_info_detail>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag!={2}", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_DELETE));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        return dataList;
    }
    public List<site_exercise_info_detail> GetModifyList(string site_id)
    {
        List<site_exercise_info_detail> dataList = new List<site_exercise_info_detail>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag={2}", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_MODIFY));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        return dataList;
    }

    public List<site_exercise_info_detail> GetAddList(string site_id)
    {
        List<site_exercise_info_detail> dataList = new List<site_exercise_info_detail>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and action_flag={2}", TABLE_NAME, EscapeSql(site_id), ACTION_FLAG_INSERT));
        while (reader.Read())
        {
            dataList.Add(ParseObject(reader));
        }
        return dataList;
    }
    /// <summary>
    /// Removes only the details that GetByExerciseId returns, so rows already flagged
    /// ACTION_FLAG_DELETE stay in place; with no matching rows it does nothing.
    /// </summary>
    public void Delete(site_exercise_info sei)
    {
        List<site_exercise_info_detail> dataList = GetByExerciseId(sei.site_id, sei.site_exercise_id);
        dataList.ForEach(delegate(site_exercise_info_detail data) {
            Delete(data);
        });
    }

    public void Delete(site_exercise_info_detail seid)
    {
        // The file step runs before the row delete, so if it throws, the row is kept.
        FileUtil.DeleteFile(seid);
        base.Delete(seid);
    }

    protected override site_exercise_info_detail ParseObject(SqliteDataReader reader)
    {
       // Reads nine columns by position: file_size as a 64-bit integer and the other numeric
       // columns as 16-bit.
       int n = 0;

       site_exercise_info_detail model = new site_exercise_info_detail();

        model.site_id = reader.GetString(n ++);
        model.site_exercise_id = reader.GetString(n ++);
        model.data_type = reader.GetInt16(n ++);
        model.clothing_type = reader.GetInt16(n ++);
        model.file_name = reader.GetString(n ++);
        model.file_path = reader.GetString(n ++);
        model.file_size = reader.GetInt64(n ++);
        model.active_flag = reader.GetInt16(n ++);
        model.action_flag = reader.GetInt16(n);

        return model;
     }
}
