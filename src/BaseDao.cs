/*
 * Shared SQLite access for table-specific DAOs. Each subclass sets db, TABLE_NAME and
 * PRIMARY_KEY_COL in its constructor and supplies ParseObject, which turns the current reader row
 * into a model. Read methods get a reader, either from a query built here or from a Database
 * search helper, and pass each row to ParseObject. The Add, Modify and Delete lists select rows by
 * their action flag, optionally for one member. Writes turn the model into column and value
 * strings through JsonUtil, and updates and deletes match rows on the primary-key columns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mono.Data.Sqlite;
using System.Text;


public abstract class BaseDao<T>
{
    protected Database db;

    protected string TABLE_NAME;

    protected string[] PRIMARY_KEY_COL;

    protected const short ACTION_FLAG_INSERT = (short)Database.ActionFlag.ADD;
    protected const short ACTION_FLAG_MODIFY = (short)Database.ActionFlag.MODIFY;
    protected const short ACTION_FLAG_DELETE = (short)Database.ActionFlag.DELETE;

    #region Item

    protected abstract T ParseObject(SqliteDataReader reader);

    /// <summary>
    /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
    /// becomes O''Neil. A null value stays null.
    /// </summary>
    protected static string Escape(string value)
    {
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// Values pair with PRIMARY_KEY_COL by position and must be at least as many as the key
    /// columns; extra values are ignored. Example with keys site_id, angle_configuration_id and
    /// values ("s1","a1"): SELECT * FROM t WHERE site_id='s1' and angle_configuration_id='a1'.
    /// </summary>
    public T Get(params string[] values)
    {
        var sb = new StringBuilder();
        sb.Append("SELECT * FROM " + TABLE_NAME + " WHERE ");
        sb.Append(PRIMARY_KEY_COL[0] + "='" + Escape(values[0]) + "' ");
        for (var i = 1; i < PRIMARY_KEY_COL.Length; i++)
        {
            sb.Append("and " + PRIMARY_KEY_COL[i] + "='" + Escape(values[i]) + "' ");
        }

        T result = default(T);
        var reader = db.executeQuery(sb.ToString());
        // When several rows match, the last one read is returned. With no match the result stays
        // default(T), which is null for class models.
        while (reader.Read())
        {
            result = ParseObject(reader);
        }
        return result;
    }



    public List<T> GetAll()
    {
        var list = new List<T>();
        var reader = db.searchFullTable(TABLE_NAME);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<T> GetAll(string member_id)
    {
        var list = new List<T>();
        var reader = db.searchFullTable(TABLE_NAME, member_id);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<T> GetAll(string member_id, string orderByCol, string orderByRule)
    {
        var list = new List<T>();
        var reader = db.searchFullTable(TABLE_NAME, member_id, orderByCol, orderByRule);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<T> GetAddList()
    {
        var list = new List<T>();
        var reader = db.searchAddData(TABLE_NAME);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<T> GetAddList(string member_id)
    {
        var list = new List<T>();
        var reader = db.searchAddData(TABLE_NAME, member_id);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }

        return list;
    }

    public List<T> GetModifyList()
    {
        var list = new List<T>();
        var reader = db.searchModifyData(TABLE_NAME);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public List<T> GetModifyList(string member_id)
    {
        var list = new List<T>();
        var reader = db.searchModifyData(TABLE_NAME, member_id);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public List<T> GetDeleteList()
    {
        var list = new List<T>();
        var reader = db.searchDeleteData(TABLE_NAME);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    public List<T> GetDeleteList(string member_id)
    {
        var list = new List<T>();
        var reader = db.searchDeleteData(TABLE_NAME, member_id);
        while (reader.Read())
        {
            list.Add(ParseObject(reader));
        }
        return list;
    }

    /// <summary>
    /// Tries an insert first. If SQLite raises an error, for example on a duplicate primary key, it
    /// falls back to updating the row that matches the item's key.
    /// </summary>
    public void InsertOrUpdate(T item)
    {
        try
        {
            Insert(item);
        }
        catch (SqliteException e)
        {
            Update(item);
        }
    }

    public void Insert(T item)
    {
        db.insertInto(TABLE_NAME, JsonUtil.GetDBValue(item));
    }

    public void Update(T item)
    {
        // Sets every column from the item, but only on rows whose key columns equal the item's own
        // key values.
        db.updateInto(TABLE_NAME, JsonUtil.GetDBCol(item), JsonUtil.GetDBValue(item), PRIMARY_KEY_COL, JsonUtil.GetDBSelectValue(item, PRIMARY_KEY_COL));
    }


    public void Delete(T item)
    {
        db.deleteAccordData(TABLE_NAME, PRIMARY_KEY_COL, JsonUtil.GetDBSelectValue(item, PRIMARY_KEY_COL));
    }

    /// <summary>
    /// Removes this member's rows only where action_flag is NONE, so rows flagged for add, modify
    /// or delete stay. The member id is escaped and quoted, while the flag is passed as a bare
    /// number.
    /// </summary>
    public void DeleteAll(string member_id)
    {
        db.deleteAccordData(TABLE_NAME, new string[] { "member_id", "action_flag" },
            new string[] { string.Format("'{0}'", Escape(member_id)), string.Format("{0}", ((short)Database.ActionFlag.NONE)) });
    }

    #endregion
}
