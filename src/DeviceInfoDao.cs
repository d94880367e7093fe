/*
 * Maps device_info rows, keyed by member id and device serial number, to models. All reads and
 * writes come from the base DAO.
 */
using KinmasMaster.Models;
using Mono.Data.Sqlite;

public class DeviceInfoDao : BaseDao<device_info>
{
    public DeviceInfoDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "device_info";
        PRIMARY_KEY_COL = new string[] { "member_id", "device_serial_number" };
    }


    protected override device_info ParseObject(SqliteDataReader reader)
    {
        // Positional reads: the table's columns must be member, serial, firmware, last datetime
        // and action flag, in that order.
        var i = 0;
        return new device_info
        {
            member_id = reader.GetString(i++),
            device_serial_number = reader.GetString(i++),
            device_fw_version = reader.GetString(i++),
            last_datetime = reader.GetString(i++),
            action_flag = reader.GetInt16(i)
        };
    }
}
