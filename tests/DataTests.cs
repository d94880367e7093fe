/*
 * Tests the local database layer on a private DBHelper per test. The constructor points
 * KINMAS_PERSISTENT_DATA_PATH at a new folder only while it builds that instance, then restores
 * the variable. Each test inserts rows, mostly member_record_file rows from Record, and checks
 * lookups, deletes and lists filtered by action flag. Dispose closes that instance.
 */
using System;
using System.IO;
using System.Linq;
using KinmasMaster.Models;
using Xunit;

/// <summary>
/// The local database through DBHelper and its DAOs, on a new database file in a fresh folder.
/// </summary>
public class DataTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, and the Guid gives each one its own folder
    /// and database.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "kinmas-data-" + Guid.NewGuid());
    private readonly DBHelper db;

    public DataTests()
    {
        Directory.CreateDirectory(folder);
        // The old value is put back after construction; if it was unset, setting null at the end
        // removes the variable again.
        string appFolder = Environment.GetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH");
        Environment.SetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH", folder);
        // DBHelper.Instance keeps the first instance of the process; its private constructor opens
        // the database exactly as Instance does, here under this test's folder.
        db = (DBHelper)Activator.CreateInstance(typeof(DBHelper), true);
        Environment.SetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH", appFolder);
    }

    public void Dispose()
    {
        db.Close();
    }

    /// <summary>
    /// All rows share team t1 and member m1, so GetById("m1", id) and the lists by member or team
    /// find them.
    /// </summary>
    private static member_record_file Record(string id, short actionFlag, string name = "squat")
    {
        return new member_record_file { team_id = "t1", member_id = "m1", record_file_id = id, record_name = name, initial_pose_id = 1, start_datetime = "2024-01-02 03:04:05", end_datetime = "", time_offset = 1.5f, active_flag = 1, action_flag = actionFlag };
    }

    [Fact]
    public void SingleKeyInsertOrUpdateFallsBackToUpdate()
    {
        db.memberInfoDao.Insert(new member_info { member_id = "m1", email = "a@x" });
        // Same member_id as the row above, so this updates that row instead of adding a second
        // one: the old email no longer matches and there is one row.
        db.memberInfoDao.InsertOrUpdate(new member_info { member_id = "m1", email = "b@x" });

        Assert.Null(db.memberInfoDao.GetByEmail("a@x"));
        Assert.Equal("m1", db.memberInfoDao.GetByEmail("b@x").member_id);
        Assert.Single(db.memberInfoDao.GetAll());
    }

    [Fact]
    public void CompositeKeyDeleteRemovesOnlyThatRow()
    {
        db.memberRecordFileDao.Insert(Record("r1", 0));
        db.memberRecordFileDao.Insert(Record("r2", 0));

        // A new object with equal keys, so the row is found by its key values.
        db.memberRecordFileDao.Delete(Record("r1", 0));

        Assert.Null(db.memberRecordFileDao.GetById("m1", "r1"));
        Assert.Equal(1.5f, db.memberRecordFileDao.GetById("m1", "r2").time_offset);
    }

    [Fact]
    public void ListsAndDeleteAllFollowTheActionFlag()
    {
        db.memberRecordFileDao.Insert(Record("new", (short)Database.ActionFlag.ADD));
        db.memberRecordFileDao.Insert(Record("changed", (short)Database.ActionFlag.MODIFY));
        db.memberRecordFileDao.Insert(Record("synced", (short)Database.ActionFlag.NONE));

        Assert.Equal("new", db.memberRecordFileDao.GetAddList("m1").Single().record_file_id);
        Assert.Equal("new", db.memberRecordFileDao.GetAddListByTeam("t1").Single().record_file_id);
        Assert.Equal("changed", db.memberRecordFileDao.GetModifyList("m1").Single().record_file_id);

        // Rows still waiting to be synced survive.
        db.memberRecordFileDao.DeleteAll("m1");
        // The ids are sorted before comparing, so the list's own order does not matter.
        Assert.Equal(new[] { "changed", "new" }, db.memberRecordFileDao.GetAll("m1").Select(r => r.record_file_id).OrderBy(s => s));
    }

    [Fact]
    public void TextWithQuotesRoundTripsThroughInsertAndUpdate()
    {
        // Single and double quotes in both the key and the name; the update below appends more of
        // each.
        const string name = "O'Neil \"push-up\"";
        db.memberRecordFileDao.Insert(Record(name, 0, name));
        Assert.Equal(name, db.memberRecordFileDao.GetById("m1", name).record_name);

        db.memberRecordFileDao.InsertOrUpdate(Record(name, 0, name + "'\""));
        Assert.Equal(name + "'\"", db.memberRecordFileDao.GetById("m1", name).record_name);
    }
}
