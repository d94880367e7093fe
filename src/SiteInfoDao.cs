/*
 * Maps each row of site_info to a site_info object by column position, and leaves the table name
 * and the site_id key to the inherited BaseDao members.
 */
using Mono.Data.Sqlite;
using KinmasMaster.Models;
using UnityEngine;

public class SiteInfoDao : BaseDao<site_info>
{
    public SiteInfoDao(Database db) {
        this.db = db;
        TABLE_NAME = "site_info";
        PRIMARY_KEY_COL = new string[] {"site_id"};
    }

    protected override site_info ParseObject(SqliteDataReader reader)
    {
       // Reads twelve columns in table order, with site_report_form last at index 11.
       int n = 0;

       site_info model = new site_info();

        model.site_id = reader.GetString(n ++);
        model.site_name = reader.GetString(n ++);
        model.site_url = reader.GetString(n ++);
        model.site_logo = reader.GetString(n ++);
        model.site_status = reader.GetInt16(n ++);
        model.site_country = reader.GetString(n ++);
        model.site_address = reader.GetString(n ++);
        model.contact_email = reader.GetString(n ++);
        model.contact_name = reader.GetString(n ++);
        model.permission_level = reader.GetInt16(n ++);
        model.create_datetime = reader.GetString(n ++);
        model.site_report_form = reader.GetInt16(n);

        return model;
     }
}
