/*
 * Reads site member records from site_member_info, keyed by site and member id. Get builds its
 * query from ids escaped by EscapeSql and maps the row through ParseObject, which reads ten
 * columns by position.
 */
using Mono.Data.Sqlite;
using System;
using KinmasMaster.Models;

public class SiteMemberInfoDao : BaseDao<site_member_info>
{
    public SiteMemberInfoDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_member_info";
        PRIMARY_KEY_COL = new string[] {"site_id", "member_id"};
    }

    private static string EscapeSql(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    public site_member_info Get(string sid, string mId)
    {
        // Keeps the last matching row read and returns null when no member matches.
        site_member_info record = null;
        SqliteDataReader reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE site_id='{1}' and member_id='{2}'", TABLE_NAME, EscapeSql(sid), EscapeSql(mId)));
        while (reader.Read())
        {
            record = ParseObject(reader);
        }
        return record;
    }

    protected override site_member_info ParseObject(SqliteDataReader reader)
    {
       // The column order must match the table: password sits at index 3 and action_flag at index
       // 9.
       int n = 0;

       site_member_info model = new site_member_info();

        model.site_id = reader.GetString(n ++);
        model.member_id = reader.GetString(n ++);
        model.member_identity = reader.GetInt16(n ++);
        model.password = reader.GetString(n ++);
        model.name = reader.GetString(n ++);
        model.gender = reader.GetInt16(n ++);
        model.photo = reader.GetString(n ++);
        model.app_version = reader.GetString(n ++);
        model.create_datetime = reader.GetString(n ++); 
        model.action_flag = reader.GetInt16(n);

        return model;
     }
}
