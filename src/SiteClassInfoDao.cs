using System.Collections.Generic;
using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// Classes (sets of exercises) of a site, keyed by site_id plus site_class_id. A team sees the
/// classes that team_class_mapping links to it.
/// </summary>
public class SiteClassInfoDao : BaseDao<site_class_info>
{
    public SiteClassInfoDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "site_class_info";
        PRIMARY_KEY_COL = new string[] { "site_id", "site_class_id" };
    }

    public List<site_class_info> GetByTeamId(string team_id)
    {
        var list = new List<site_class_info>();
        var reader = db.executeQuery("SELECT c.* FROM site_class_info c JOIN team_class_mapping m ON m.site_id=c.site_id AND m.site_class_id=c.site_class_id WHERE m.team_id=?", team_id);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    /// <summary>
    /// description may hold NULL, which is read as "".
    /// </summary>
    protected override site_class_info ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new site_class_info
        {
            site_id = reader.GetString(i++),
            site_class_id = reader.GetString(i++),
            class_name = reader.GetString(i++),
            description = reader.GetValue(i++).ToString(),
            create_datetime = reader.GetString(i),
        };
    }
}
