// Stands in for the cloud REST API's database: the rows the server holds, one JObject per row, kept
// per table and keyed by the table's primary-key columns, persisted as JSON in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// All members lock the store, because the web server answers requests on several threads.
/// </summary>
public class Store
{
    /// <summary>
    /// The primary keys of the app's tables (DBHelper.CreateDB), and the server's own token table.
    /// </summary>
    private static readonly Dictionary<string, string[]> KEYS = new Dictionary<string, string[]>
    {
        { "site_info", new[] { "site_id" } },
        { "member_info", new[] { "member_id" } },
        { "team_info", new[] { "team_id" } },
        { "initial_pose", new[] { "initial_pose_id" } },
        { "team_member_info", new[] { "team_id", "member_id" } },
        { "site_member_info", new[] { "site_id", "member_id" } },
        { "member_record_file", new[] { "team_id", "member_id", "record_file_id" } },
        { "member_record_file_detail", new[] { "team_id", "member_id", "record_file_id", "data_type", "clothing_type" } },
        { "member_evaluation_record", new[] { "team_id", "member_id", "record_file_id" } },
        { "site_exercise_info", new[] { "site_id", "site_exercise_id" } },
        { "site_exercise_info_detail", new[] { "site_id", "site_exercise_id", "data_type", "clothing_type" } },
        { "site_exercise_info_evaluation_standard_level", new[] { "site_id", "evaluation_level" } },
        { "site_exercise_info_evaluation_standard", new[] { "site_id", "site_exercise_id", "angle_configuration_id", "evaluation_level", "evaluation_order" } },
        { "site_exercise_info_evaluation_comments", new[] { "site_id", "site_exercise_id", "max_score" } },
        { "site_class_info", new[] { "site_id", "site_class_id" } },
        { "site_class_info_exercise", new[] { "site_id", "site_class_id", "site_exercise_id" } },
        { "angle_configuration", new[] { "site_id", "angle_configuration_id" } },
        { "device_version", new[] { "device_version_id" } },
        { "device_info", new[] { "member_id", "device_serial_number" } },
        { "human_behaviors_type", new[] { "human_behaviors_type_id" } },
        { "human_behaviors_level", new[] { "human_behaviors_level_id" } },
        { "human_behaviors_record", new[] { "team_id", "member_id", "human_behaviors_record_id" } },
        { "report_record", new[] { "team_id", "member_id", "report_record_id", "report_order" } },
        { "token", new[] { "access_token" } },
    };

    private readonly string path;
    private readonly JObject tables;

    /// <summary>
    /// Loads data.json from the folder, or on a first start the tables of the seed.
    /// </summary>
    public Store(string folder, JObject seedTables)
    {
        path = Path.Combine(folder, "data.json");
        tables = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : (JObject)seedTables.DeepClone();
        foreach (var table in KEYS.Keys)
        {
            if (tables[table] == null)
            {
                tables[table] = new JArray();
            }
        }
        Save();
    }

    public List<JObject> Where(string table, Func<JObject, bool> match)
    {
        lock (tables)
        {
            return RowsOf(table).Where(match).Select(r => (JObject)r.DeepClone()).ToList();
        }
    }

    public JObject Find(string table, Func<JObject, bool> match)
    {
        return Where(table, match).FirstOrDefault();
    }

    public bool Contains(string table, JObject row)
    {
        lock (tables)
        {
            return RowsOf(table).Any(r => SameKey(table, r, row));
        }
    }

    /// <summary>
    /// Adds the row unless one with the same key is held; returns whether it was added.
    /// </summary>
    public bool Insert(string table, JObject row)
    {
        lock (tables)
        {
            if (RowsOf(table).Any(r => SameKey(table, r, row)))
            {
                return false;
            }
            Rows(table).Add(row.DeepClone());
            Save();
            return true;
        }
    }

    /// <summary>
    /// Replaces the row with the same key, or adds it.
    /// </summary>
    public void Put(string table, JObject row)
    {
        lock (tables)
        {
            Remove(table, r => SameKey(table, r, row));
            Rows(table).Add(row.DeepClone());
            Save();
        }
    }

    public List<JObject> Remove(string table, Func<JObject, bool> match)
    {
        lock (tables)
        {
            var removed = RowsOf(table).Where(match).ToList();
            removed.ForEach(r => r.Remove());
            Save();
            return removed;
        }
    }

    private JArray Rows(string table)
    {
        return (JArray)tables[table];
    }

    private IEnumerable<JObject> RowsOf(string table)
    {
        return Rows(table).Cast<JObject>();
    }

    private static bool SameKey(string table, JObject a, JObject b)
    {
        return KEYS[table].All(k => (string)a[k] == (string)b[k]);
    }

    private void Save()
    {
        File.WriteAllText(path, tables.ToString(Formatting.Indented));
    }
}
