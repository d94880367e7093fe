/*
 * Reads the exercise rows of site classes from site_class_info_exercise, either for one class in
 * exercise_order or for a whole site. Both queries go through GetList, which turns each row into a
 * record with ParseObject.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// The exercises of a class with their order, keyed by site, class and exercise.
/// </summary>
public class SiteClassInfoExerciseDao : BaseDao<site_class_info_exercise>
{
    public SiteClassInfoExerciseDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "site_class_info_exercise";
        PRIMARY_KEY_COL = new string[] { "site_id", "site_class_id", "site_exercise_id" };
    }

    /// <summary>
    /// The class's exercises in exercise_order.
    /// </summary>
    public List<site_class_info_exercise> GetByClassId(string site_id, string site_class_id)
    {
        return GetList("SELECT * FROM site_class_info_exercise WHERE site_id=? AND site_class_id=? ORDER BY exercise_order", site_id, site_class_id);
    }

    public List<site_class_info_exercise> GetBySiteId(string site_id)
    {
        // With no ORDER BY, rows of different classes come back in whatever order SQLite returns
        // them.
        return GetList("SELECT * FROM site_class_info_exercise WHERE site_id=?", site_id);
    }

    private List<site_class_info_exercise> GetList(string sql, params object[] values)
    {
        var list = new List<site_class_info_exercise>();
        // A query that matches nothing gives an empty list, not null.
        var reader = db.executeQuery(sql, values);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override site_class_info_exercise ParseObject(SqliteDataReader reader)
    {
        // Columns are read by position, so SELECT * must yield site_id, site_class_id,
        // site_exercise_id and exercise_order in that order.
        var i = 0;
        return new site_class_info_exercise
        {
            site_id = reader.GetString(i++),
            site_class_id = reader.GetString(i++),
            site_exercise_id = reader.GetString(i++),
            exercise_order = reader.GetInt16(i),
        };
    }
}
