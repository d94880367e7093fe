/*
 * Turns an object into SQL-ready column names and literal values. It serializes the object with
 * Json.NET and walks its properties in declaration order, so GetDBCol and GetDBValue line up index
 * by index.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JsonUtil
{
    public static string[] GetDBCol<T>(T item)
    {
        List<string> dbCol = new List<string>();
        foreach(JProperty prop in JObject.FromObject(item).Properties())
        {
            dbCol.Add(prop.Name);
        }

        return dbCol.ToArray();
    }

    public static string[] GetDBValue<T>(T item)
    {
        var dbValue = new List<string>();

        foreach (JToken value in JObject.FromObject(item).Values())
        {
            // Strings are single-quoted with inner quotes doubled, e.g. O'Neil becomes 'O''Neil'.
            // Nulls become the empty literal '' rather than NULL.
            if(value.Type == JTokenType.String)
            {
                dbValue.Add(string.Format("'{0}'", value.ToString().Replace("'", "''")));
            }
            else if(value.Type == JTokenType.Null)
            {
                dbValue.Add("''");
            }
            else
            {
                dbValue.Add(value.ToString());
            }
        }

        return dbValue.ToArray();
    }

    public static string[] GetDBSelectValue<T>(T item, string[] selectCols)
    {
        var dbValue = new List<string>();
        // Keeps only the properties named in selectCols, in the object's own order rather than the
        // order of selectCols. Names absent from the object are skipped.
        foreach(JProperty prop in JObject.FromObject(item).Properties())
        {
            if (FindItem<string>(prop.Name, selectCols))
            {
                JToken value = prop.Value;
                if (value.Type == JTokenType.String)
                {
                    dbValue.Add(string.Format("'{0}'", value.ToString().Replace("'", "''")));
                }
                else if (value.Type == JTokenType.Null)
                {
                    dbValue.Add("''");
                }
                else
                {
                    dbValue.Add(value.ToString());
                }
            }
        }

        return dbValue.ToArray();
    }
   
    /// <summary>
    /// Linear search with Equals; a null entry in items throws.
    /// </summary>
    static bool FindItem<T>(T item, T[] items)
    {
        foreach (T value in items)
        {
            if (value.Equals(item))
            {
                return true;
            }
        }
        return false;
    }
}
