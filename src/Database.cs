using System.IO;
using Mono.Data.Sqlite;
using UnityEngine;

/// <summary>
/// The local SQLite database: one file under Application.persistentDataPath, one connection shared by
/// DBHelper and every DAO. The table helpers take their values as ready SQL literals (quoted and
/// escaped by the caller, see JsonUtil); member ids and flags are bound as parameters.
/// </summary>
public class Database
{
    /// <summary>
    /// action_flag of a row: NONE matches the server, ADD waits to be uploaded, MODIFY waits to be
    /// sent as a change, DELETE waits to be deleted on the server.
    /// </summary>
    public enum ActionFlag
    {
        NONE = 0,
        ADD = 1,
        MODIFY = 2,
        DELETE = 3
    }

    private readonly string path;

    private SqliteConnection connection;

    public Database(string name)
    {
        path = Path.Combine(Application.persistentDataPath, name);
    }

    public void openDatabaseConnecting()
    {
        connection = new SqliteConnection("Data Source=" + path);
        connection.Open();
    }

    public void closeDatabaseConnecting()
    {
        connection.Close();
    }

    public void releaseDatabaseAllResources()
    {
        connection.Dispose();
        connection = null;
    }

    /// <summary>
    /// Runs every statement of sql in turn (a schema batch included) and returns the reader of the
    /// first one that gives rows. The values are bound to the ? placeholders in order.
    /// </summary>
    public SqliteDataReader executeQuery(string sql, params object[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var value in values)
        {
            command.Parameters.Add(new SqliteParameter { Value = value });
        }
        return command.ExecuteReader();
    }

    private void execute(string sql)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }
    }

    public bool isTableExists(string table)
    {
        using (var reader = executeQuery("SELECT name FROM sqlite_master WHERE type='table' AND name=?", table))
        {
            return reader.Read();
        }
    }

    /// <summary>
    /// The values go in the table's column order.
    /// </summary>
    public void insertInto(string table, string[] values)
    {
        execute("INSERT INTO " + table + " VALUES (" + string.Join(", ", values) + ")");
    }

    /// <summary>
    /// Sets cols to values in the rows where every key column equals its key value.
    /// </summary>
    public void updateInto(string table, string[] cols, string[] values, string[] keyCols, string[] keyValues)
    {
        execute("UPDATE " + table + " SET " + Conditions(cols, values, ", ") + " WHERE " + Conditions(keyCols, keyValues, " AND "));
    }

    /// <summary>
    /// Deletes the rows where every column equals its value.
    /// </summary>
    public void deleteAccordData(string table, string[] cols, string[] values)
    {
        execute("DELETE FROM " + table + " WHERE " + Conditions(cols, values, " AND "));
    }

    public void deleteAllData(string table)
    {
        execute("DELETE FROM " + table);
    }

    private static string Conditions(string[] cols, string[] values, string separator)
    {
        var conditions = new string[cols.Length];
        for (var i = 0; i < cols.Length; i++)
        {
            conditions[i] = cols[i] + "=" + values[i];
        }
        return string.Join(separator, conditions);
    }

    public SqliteDataReader searchFullTable(string table)
    {
        return executeQuery("SELECT * FROM " + table);
    }

    public SqliteDataReader searchFullTable(string table, string member_id)
    {
        return executeQuery("SELECT * FROM " + table + " WHERE member_id=?", member_id);
    }

    public SqliteDataReader searchFullTable(string table, string member_id, string orderByCol, string orderByRule)
    {
        return executeQuery("SELECT * FROM " + table + " WHERE member_id=? ORDER BY " + orderByCol + " " + orderByRule, member_id);
    }

    public SqliteDataReader searchAddData(string table)
    {
        return searchActionFlag(table, ActionFlag.ADD);
    }

    public SqliteDataReader searchAddData(string table, string member_id)
    {
        return searchActionFlag(table, ActionFlag.ADD, member_id);
    }

    public SqliteDataReader searchModifyData(string table)
    {
        return searchActionFlag(table, ActionFlag.MODIFY);
    }

    public SqliteDataReader searchModifyData(string table, string member_id)
    {
        return searchActionFlag(table, ActionFlag.MODIFY, member_id);
    }

    public SqliteDataReader searchDeleteData(string table)
    {
        return searchActionFlag(table, ActionFlag.DELETE);
    }

    public SqliteDataReader searchDeleteData(string table, string member_id)
    {
        return searchActionFlag(table, ActionFlag.DELETE, member_id);
    }

    private SqliteDataReader searchActionFlag(string table, ActionFlag flag)
    {
        return executeQuery("SELECT * FROM " + table + " WHERE action_flag=?", (short)flag);
    }

    private SqliteDataReader searchActionFlag(string table, ActionFlag flag, string member_id)
    {
        return executeQuery("SELECT * FROM " + table + " WHERE member_id=? AND action_flag=?", member_id, (short)flag);
    }
}
