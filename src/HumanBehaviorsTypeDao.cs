/*
 * Lists behavior types sorted by name and maps each two-column row, id then name, into a model.
 * Its GetAll hides the base version, so the sorting applies only when called through this type.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Mono.Data.Sqlite;

public class HumanBehaviorsTypeDao : BaseDao<human_behaviors_type>
{
    public HumanBehaviorsTypeDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "human_behaviors_type";
        PRIMARY_KEY_COL = new string[] { "human_behaviors_type_id" };
    }

    public List<human_behaviors_type> GetAll()
    {
        var list = new List<human_behaviors_type>();
        // Ascending order by type name.
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} order by human_behaviors_type_name asc", TABLE_NAME));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }


    protected override human_behaviors_type ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new human_behaviors_type
        {
            human_behaviors_type_id = reader.GetString(i++),
            human_behaviors_type_name = reader.GetString(i),
        };
    }
}
