/*
 * Reads device firmware records from device_version and can empty the table. GetByVersion picks
 * the newest record that is compatible with a given software version. Rows are mapped by column
 * position.
 */
using KinmasMaster.Models;
using Mono.Data.Sqlite;

public class DeviceVersionDao : BaseDao<device_version>
{
    public DeviceVersionDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "device_version";
        PRIMARY_KEY_COL = new string[] { "device_version_id" };
    }

    public device_version GetByVersion(string v)
    {
        device_version dv = null;
        // Among rows whose downward_compatible_sw is at most v, the row with the highest
        // device_version_id is returned. When no row qualifies, the result is null.
        var reader = db.executeQuery(string.Format("SELECT * FROM {0} WHERE downward_compatible_sw <= '{1}' ORDER BY device_version_id DESC LIMIT 1 ", TABLE_NAME, Escape(v))); 
        while (reader.Read())
        {
            dv = ParseObject(reader);
        }
        reader.Close();
        return dv;
    }
    public void DeleteAll()
    {
        db.deleteAllData(TABLE_NAME);
    }


    protected override device_version ParseObject(SqliteDataReader reader)
    {
        // Positional reads: id, firmware version, file path, local path and compatible software
        // version, in that order.
        var i = 0;
        return new device_version
        {
            device_version_id = reader.GetInt32(i++),
            device_fw_version = reader.GetString(i++),
            file_path = reader.GetString(i++),
            file_local_path = reader.GetString(i++),
            downward_compatible_sw = reader.GetString(i)
        };
    }

}
