/*
 * Reads angle_configuration rows from the local SQLite database, either by site or by team, and
 * turns each row into a model through positional column reads. A team lookup first asks the
 * team-to-angle-configuration mapping DAO for the team's mappings, then queries this table once
 * per mapped id, so results follow mapping order. Generic queries and writes come from the base
 * DAO.
 */
using System.Collections.Generic;
using KinmasMaster.Models;
using Mono.Data.Sqlite;
using UnityEngine;

public class AngleConfigurationDao : BaseDao<angle_configuration>
{
    public AngleConfigurationDao(Database db)
    {
        this.db = db;
        this.TABLE_NAME = "angle_configuration";
        // The key has two columns, so the base Get expects two values in this order: site id, then
        // configuration id.
        PRIMARY_KEY_COL = new string[] { "site_id", "angle_configuration_id" };
    }

    public List<angle_configuration> GetBySiteId(string sid)
    {
        var list = new List<angle_configuration>();
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}'", TABLE_NAME, Escape(sid)));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        reader.Close();

        return list;
    }

    public List<angle_configuration> GetByTeamId(string tid)
    {

        var mappings = DBHelper.Instance.teamAngleConfigurationMappingDao.GetByTeamId(tid);

        var list = new List<angle_configuration>();

        // Each mapping runs its own query. A mapping id that appears twice adds its rows twice,
        // and an id with no matching row adds nothing.
        mappings.ForEach(m =>
        {
            var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE angle_configuration_id='{1}'", TABLE_NAME, Escape(m.angle_configuration_id)));
            while (reader.Read())
            {
                list.Add(ParseObject(reader));
            }
        });
        return list;
    }

    protected override angle_configuration ParseObject(SqliteDataReader reader)
    {
        // Columns are read by position, so this order must match the table's column order. One
        // inserted or swapped column shifts every later field.
        var i = 0;
        return new angle_configuration
        {
            site_id = reader.GetString(i++),
            angle_configuration_id = reader.GetString(i++),
            angle_group_name = reader.GetString(i++),
            angle_name = reader.GetString(i++),
            angle_type_id = reader.GetInt16(i++),
            vector_id_1 = reader.GetInt16(i++),
            plane_id_1 = reader.GetInt16(i++),
            quaternion_position_id_1 = reader.GetInt16(i++),
            vector_id_2 = reader.GetInt16(i++),
            quaternion_position_id_2 = reader.GetInt16(i++),
            direction_id = reader.GetInt16(i++),
            angle_range = reader.GetByte(i++),
            derivation = reader.GetByte(i++),
            axis_id = reader.GetByte(i),

        };

    }
}
