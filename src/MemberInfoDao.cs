using Mono.Data.Sqlite;
using KinmasMaster.Models;

/// <summary>
/// Members known on this machine (member_id and email), keyed by member_id.
/// </summary>
public class MemberInfoDao : BaseDao<member_info>
{
    public MemberInfoDao(Database db)
    {
        this.db = db;
        TABLE_NAME = "member_info";
        PRIMARY_KEY_COL = new string[] { "member_id" };
    }

    /// <summary>
    /// Returns null when no member has that email.
    /// </summary>
    public member_info GetByEmail(string email)
    {
        member_info result = null;
        var reader = db.executeQuery("SELECT * FROM member_info WHERE email=?", email);
        while (reader.Read())
        {
            result = ParseObject(reader);
        }
        return result;
    }

    protected override member_info ParseObject(SqliteDataReader reader)
    {
        var i = 0;
        return new member_info
        {
            member_id = reader.GetString(i++),
            email = reader.GetString(i),
        };
    }
}
