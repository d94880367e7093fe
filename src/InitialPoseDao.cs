using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// The initial poses a recording starts from, keyed by initial_pose_id. Filled by the sync.
/// </summary>
public class InitialPoseDao : BaseDao<initial_pose>
{
    public InitialPoseDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "initial_pose";
        PRIMARY_KEY_COL = new string[] { "initial_pose_id" };
    }

    protected override initial_pose ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new initial_pose
        {
            initial_pose_id = reader.GetInt16(i++),
            initial_pose_name = reader.GetString(i),
        };
    }
}
