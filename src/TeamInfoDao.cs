/*
 * Reads team records from team_info, keyed by team_id alone. Get returns one team, and GetAll
 * returns every team with no filter or order. Both map rows through ParseObject, which reads
 * twelve columns by position.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using KinmasMaster.Models;

public class TeamInfoDao : BaseDao<team_info>
{
    public TeamInfoDao(Database db) {
        this.db = db;
        TABLE_NAME = "team_info";
        PRIMARY_KEY_COL = new string[] { "team_id" };
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public team_info Get(string tid)
    {
        team_info record = null;
        // Keeps the last matching row and returns null when the id is not found.
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE team_id='{1}'", TABLE_NAME, EscapeSql(tid)));
        while (reader.Read())
        {
            record = ParseObject(reader);
        }
        return record;
    }

    public List<team_info> GetAll()
    {
        List<team_info> list = new List<team_info>();
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0}", TABLE_NAME));
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    protected override team_info ParseObject(SqliteDataReader reader)
    {
       // site_id sits at index 9, after the contact columns, whereas the site tables put it first;
       // a column moved in the table shifts every later field.
       int n = 0;

       team_info model = new team_info();

        model.team_id = reader.GetString(n ++);
        model.team_name = reader.GetString(n ++);
        model.team_url = reader.GetString(n ++);
        model.team_logo = reader.GetString(n ++);
        model.team_status = reader.GetInt16(n ++);
        model.team_country = reader.GetString(n ++);
        model.team_address = reader.GetString(n ++);
        model.contact_email = reader.GetString(n ++);
        model.contact_name = reader.GetString(n ++);
        model.site_id = reader.GetString(n ++);
        model.permission_level = reader.GetInt16(n ++);
        model.create_datetime = reader.GetString(n);

        return model;
     }
}
