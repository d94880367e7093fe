/*
 * Reads and changes the schema version number kept in the database_version table. Get returns the
 * highest stored version, or null when the table is empty. UpdateVersion changes one stored value
 * into another.
 */
using KinmasMaster.Models;
using Mono.Data.Sqlite;
using UnityEngine;

public class DatabaseVersionDao : BaseDao<database_version>
{
    public DatabaseVersionDao(Database db)
    {
        this.db = db;
        this.TABLE_NAME = "database_version";
        PRIMARY_KEY_COL = new string[] { "version" };
    }

    public database_version Get()
    {
        database_version result = null;
        // Sorting by version in descending order with limit 1 returns the highest version even
        // when several rows exist.
        var reader = db.executeQuery(string.Format("SELECT * FROM database_version order by version desc limit 1" ));
        while (reader.Read())
        {
            result = ParseObject(reader);
        }
        reader.Close();

        return result;
    }

    public void UpdateVersion(short oldVersion,short newVersion)
    {
        // Targets the row whose version equals oldVersion and sets it to newVersion, e.g. from 3
        // to 4.
        db.updateInto(TABLE_NAME, new string[] { "version"}, new string[] {newVersion.ToString()}, new string[]{ "version" }, new string[] {oldVersion.ToString()});
    }

    protected override database_version ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new database_version
        {
            version = reader.GetInt16(i),
        };

    }
}
