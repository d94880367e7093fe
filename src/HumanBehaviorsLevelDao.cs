/*
 * Reads behavior levels in ascending level order, either all of them or those of one behavior
 * type. This GetAll hides the base parameterless GetAll rather than overriding it. Callers that
 * hold this type get the sorted query, while calls through a BaseDao reference still run the
 * unsorted base version.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Mono.Data.Sqlite;

public class HumanBehaviorsLevelDao : BaseDao<human_behaviors_level>
{
    public HumanBehaviorsLevelDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "human_behaviors_level";
        PRIMARY_KEY_COL = new string[] { "human_behaviors_level_id" };
    }

    public List<human_behaviors_level> GetAll()
    {
        var list = new List<human_behaviors_level>();
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} order by level asc", TABLE_NAME));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<human_behaviors_level> GetByTypeId(string tId)
    {
        var list = new List<human_behaviors_level>();
        // Filters on one behavior type id, escaped into a quoted literal, and keeps the ascending
        // level order.
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE human_behaviors_type_id='{1}' order by level asc", TABLE_NAME, Escape(tId)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }
    protected override human_behaviors_level ParseObject(SqliteDataReader reader)
    {
        // Six positional reads. Level and scores are read as 16-bit integers, so those columns
        // must hold values in that range.
        var i = 0;
        return new human_behaviors_level
        {
            human_behaviors_level_id = reader.GetString(i++),
            human_behaviors_type_id = reader.GetString(i++),
            level= reader.GetInt16(i++),
            human_behaviors_level_name = reader.GetString(i++),
            human_behaviors_level_description = reader.GetString(i++),
            human_behaviors_level_scores = reader.GetInt16(i),
        };
    }

}
