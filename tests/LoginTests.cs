using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using KinmasMaster.Models;
using MoxiEnum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The login side against the API stand-in: log in, forgot password, token refresh, the new
/// version's download and the sync of each identity.
/// </summary>
public class LoginTests
{
    [Fact]
    public void LogInKeepsTokenAccountAndMember()
    {
        TestApp.Boot();
        bool? latest = null;
        new GameObject("LoginController").AddComponent<LoginController>().Login("DemoTeam", "member@kinmas.test", "member123", false,
            isLatestVersion => latest = isLatestVersion, error => Assert.Fail(error.ResponseCode + " " + error.Message));
        Assert.True(TestApp.RunUntil(() => latest != null));

        Assert.True(latest);
        // The new token stays valid for more than a minute.
        Assert.True(KinmasPrefs.GetToken().expires_in > KinmasUtil.GetNowTotalSeconds() + 60);
        Assert.Equal(TestApp.Team, KinmasPrefs.GetAccountInfo().team_id);
        Assert.Equal(TestApp.Site, KinmasPrefs.GetAccountInfo().site_id);
        Assert.Equal((int)MemberIdentity.Normal, KinmasPrefs.GetAccountInfo().member_identity);
        Assert.Equal(TestApp.Member, KinmasPrefs.GetMemberID());
        Assert.Equal(TestApp.Member, DBHelper.Instance.memberInfoDao.GetByEmail("member@kinmas.test").member_id);
    }

    /// <summary>
    /// The server's version is told newer or not by its numbers: 1.0.10 is newer than 1.0.9.
    /// </summary>
    [Fact]
    public void LogInComparesVersionsByTheirNumbers()
    {
        TestApp.Boot();
        string appVersion = GameManager.AppVersion;
        string serverVersion = TestApp.Api.Version;
        try
        {
            // Numbers, not text: an ordinal compare puts "1.0.9" after "1.0.10" because '9' is
            // greater than '1'. That would flip both results.
            foreach (var (app, server, latest) in new[] { ("1.0.9", "1.0.10", false), ("1.0.10", "1.0.9", true) })
            {
                GameManager.AppVersion = app;
                TestApp.Api.Version = server;
                bool? isLatest = null;
                new GameObject("LoginController").AddComponent<LoginController>().Login("DemoTeam", "member@kinmas.test", "member123", false,
                    isLatestVersion => isLatest = isLatestVersion, error => Assert.Fail(error.ResponseCode + " " + error.Message));
                Assert.True(TestApp.RunUntil(() => isLatest != null));
                Assert.Equal(latest, isLatest);
            }
        }
        finally
        {
            // Both values are shared statics and are restored for the other tests.
            GameManager.AppVersion = appVersion;
            TestApp.Api.Version = serverVersion;
        }
    }

    [Fact]
    public void WrongPasswordAndWrongGroupShowTheirMessages()
    {
        TestApp.Boot();
        LoginUI screen = LoginScreen();

        screen.ifGroupName.text = "DemoTeam";
        screen.ifEmail.text = "member@kinmas.test";
        screen.ifPassword.text = "wrong";
        screen.OnClickLoginButton();
        // A wrong password gives the account message.
        Assert.Equal(R.r_string.error_login_404_account, AlertMessage());

        // The OK button closes the alert, so the next AlertMessage sees only the new one.
        Alert().positiveButton.onClick.Invoke();
        screen.ifGroupName.text = "NoSuchTeam";
        screen.ifPassword.text = "member123";
        screen.OnClickLoginButton();
        Assert.Equal(R.r_string.error_login_404_group, AlertMessage());
        Alert().positiveButton.onClick.Invoke();
    }

    [Fact]
    public void ForgotPasswordAsksTheServerForATemporaryPassword()
    {
        TestApp.Boot();
        LoginUI screen = LoginScreen();
        screen.ifGroupName.text = "DemoTeam";
        screen.ifEmail.text = "member@kinmas.test";

        screen.OnClickForgotPasswordButton();

        Assert.Equal(R.r_string.complete, AlertMessage());
        Alert().positiveButton.onClick.Invoke();
    }

    [Fact]
    public void ExpiringTokenIsRefreshedBeforeTheCall()
    {
        TestApp.Boot();
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        TokenDO old = KinmasPrefs.GetToken();
        // With thirty seconds left, the token is inside the refresh window.
        old.expires_in = KinmasUtil.GetNowTotalSeconds() + 30;
        KinmasPrefs.SetToken(old);

        TokenDO used = null;
        // The callback reads the stored token, so it sees whatever CheckTokenExpireTime left
        // there.
        ApiManager.CheckTokenExpireTime(() => used = KinmasPrefs.GetToken());
        Assert.True(TestApp.RunUntil(() => used != null));

        Assert.NotEqual(old.access_token, used.access_token);
        Assert.True(used.expires_in > KinmasUtil.GetNowTotalSeconds() + 60);
        member_info member = null;
        // The API must accept the refreshed token.
        ApiManager.Instance.GetApiService<IMemberApiService>().Get(used.access_token).Subscribe(m => member = m, e => Assert.Fail(e.ToString()));
        Assert.True(TestApp.RunUntil(() => member != null));
        Assert.Equal(TestApp.Member, member.member_id);
    }

    [Fact]
    public void RefusedRefreshShowsTheAlertWhoseOkLogsOut()
    {
        TestApp.Boot();
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        TokenDO token = KinmasPrefs.GetToken();
        token.expires_in = KinmasUtil.GetNowTotalSeconds();
        token.refresh_token = "refused";
        KinmasPrefs.SetToken(token);

        // Alerts left open by other tests would hide this one from AlertMessage.
        CloseAlerts();
        bool called = false;
        ApiManager.CheckTokenExpireTime(() => called = true);
        Assert.Equal(R.r_string.error_account_expired, AlertMessage());
        Alert().positiveButton.onClick.Invoke();

        // The callback never runs after a refused refresh, and OK clears the token.
        Assert.False(called);
        Assert.Null(KinmasPrefs.GetToken());
    }

    /// <summary>
    /// The download is written to the setup file. Launching it needs the Windows installer host:
    /// here Process.Start of the .exe fails (Permission denied), so the completion never runs.
    /// </summary>
    [Fact]
    public void NewVersionIsDownloadedWithProgressIntoTheSetupFile()
    {
        TestApp.Boot();
        string served = Path.Combine(TestApp.Root, "Api", "files", "firmware", "KinMAS_B14.bin");
        var progress = new List<float>();
        new GameObject("LoginController").AddComponent<LoginController>().Download(TestApp.Api.BaseUrl + "files/firmware/KinMAS_B14.bin",
            p => progress.Add(p), isSuccess => { });

        string temp = Path.Combine(Application.dataPath, "Temp");
        // Completion is progress reaching 1 with exactly one .exe in Temp. The saved name ends in
        // .exe even though the URL ends in .bin.
        Assert.True(TestApp.RunUntil(() => progress.Contains(1) && Directory.Exists(temp) && Directory.GetFiles(temp, "*.exe").Length == 1));
        Assert.Equal(File.ReadAllBytes(served), File.ReadAllBytes(Directory.GetFiles(temp, "*.exe")[0]));
    }

    [Fact]
    public void TeamMemberSyncs()
    {
        SyncAs("DemoTeam", "member@kinmas.test", "member123", TestApp.Member);
    }

    [Fact]
    public void TeamManagerSyncs()
    {
        SyncAs("DemoTeam", "manager@kinmas.test", "manager123", TestApp.Manager);
    }

    [Fact]
    public void SiteManagerSyncs()
    {
        SyncAs("DemoSite", "site@kinmas.test", "site123", TestApp.SiteManager);
    }

    /// <summary>
    /// Signs in (the first sync), uploads local rows waiting with ADD (the second), then removes
    /// them locally and checks that a third sync brings back everything the server holds for the
    /// member.
    /// </summary>
    private static void SyncAs(string group, string email, string password, string memberId)
    {
        TestApp.Boot();
        TestApp.SignIn(group, email, password);
        // Site managers upload site exercises and get no team or record tables.
        bool site = KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.SiteManager;
        // One Guid keys every row, so a server row is found by any property equal to it.
        string id = Guid.NewGuid().ToString();
        short add = (short)Database.ActionFlag.ADD;
        DBHelper db = DBHelper.Instance;
        var device = new device_info { member_id = memberId, device_serial_number = id, device_fw_version = "B14", last_datetime = "2026-02-01 10:00:00", action_flag = add };
        db.deviceInfoDao.Insert(device);
        var exercise = new site_exercise_info { site_id = TestApp.Site, site_exercise_id = id, exercise_name = "Lunge " + id, initial_pose_id = 1, create_datetime = "2026-02-01 10:00:00", active_flag = 1, action_flag = add, description = "", description_media = "", exercise_time = 10 };
        var exerciseDetail = new site_exercise_info_detail { site_id = TestApp.Site, site_exercise_id = id, data_type = (short)RecordFileDataType.MotionData, clothing_type = 0, file_name = "lunge_Upper.txt", file_path = "", active_flag = 1, action_flag = add };
        var record = new member_record_file { team_id = TestApp.Team, member_id = memberId, record_file_id = id, record_name = "squat", initial_pose_id = 1, start_datetime = "2026-02-01 10:00:00", end_datetime = "2026-02-01 10:00:10", time_offset = 8, active_flag = 1, action_flag = add };
        var detail = new member_record_file_detail { team_id = TestApp.Team, member_id = memberId, record_file_id = id, data_type = (short)RecordFileDataType.MotionData, clothing_type = 0, file_name = id + "_Upper.txt", file_path = "", active_flag = 1, action_flag = add };
        var evaluation = new member_evaluation_record { team_id = TestApp.Team, member_id = memberId, record_file_id = id, site_id = TestApp.Site, site_class_id = "", site_exercise_id = "", eval_datetime = "2026-02-01 10:00:00", active_flag = 1, action_flag = add, tester_member_id = memberId };
        var behaviour = new human_behaviors_record { team_id = TestApp.Team, member_id = memberId, human_behaviors_record_id = id, human_behaviors_type_id = "", human_behaviors_level_id = "", human_behaviors_record_datetime = "2026-02-01 10:00:00", tester_member_id = memberId, active_flag = 1, action_flag = add };
        var report = new report_record { team_id = TestApp.Team, member_id = memberId, report_record_id = id, report_order = 0, report_datetime = "2026-02-01 10:00:00", record_file_id = id, human_behaviors_record_id = "", tester_member_id = memberId, active_flag = 1, action_flag = add, report_name = "report" };
        if (site)
        {
            db.siteExerciseInfoDao.Insert(exercise);
            db.siteExerciseInfoDetailDao.Insert(exerciseDetail);
            // The detail needs a file on disk for its upload.
            File.WriteAllText(FileUtil.GetFilePath(exerciseDetail), "motion");
        }
        else
        {
            db.memberRecordFileDao.Insert(record);
            db.memberRecordFileDetailDao.Insert(detail);
            File.WriteAllText(FileUtil.GetFilePath(detail), "motion");
            db.memberEvaluationRecordDao.Insert(evaluation);
            db.humanBehaviorsRecordDao.Insert(behaviour);
            db.reportRecordDao.Insert(report);
        }

        TestApp.Sync();

        // Each table is paired with a reader of the local action_flag, which the upload must reset
        // to 0.
        var uploads = site
            ? new (string, Func<short>)[] { ("device_info", () => db.deviceInfoDao.Get(memberId, id).action_flag), ("site_exercise_info", () => db.siteExerciseInfoDao.Get(TestApp.Site, id).action_flag), ("site_exercise_info_detail", () => db.siteExerciseInfoDetailDao.GetByExerciseId(TestApp.Site, id).Single().action_flag) }
            : new (string, Func<short>)[] { ("device_info", () => db.deviceInfoDao.Get(memberId, id).action_flag), ("member_record_file", () => db.memberRecordFileDao.GetById(memberId, id).action_flag), ("member_record_file_detail", () => db.memberRecordFileDetailDao.GetByRecordId(memberId, id).Single().action_flag), ("member_evaluation_record", () => db.memberEvaluationRecordDao.Get(TestApp.Team, memberId, id).action_flag), ("human_behaviors_record", () => db.humanBehaviorsRecordDao.Get(TestApp.Team, memberId, id).action_flag), ("report_record", () => db.reportRecordDao.Get(TestApp.Team, memberId, id, "0").action_flag) };
        foreach (var (table, flag) in uploads)
        {
            Assert.Contains(ServerRows(table), r => r.Properties().Any(p => (string)p.Value == id));
            Assert.Equal(0, flag());
        }
        // The local rows are deleted so that only the third sync can bring them back.
        if (site)
        {
            db.siteExerciseInfoDao.Delete(exercise);
        }
        else
        {
            db.memberRecordFileDao.Delete(record);
            db.memberRecordFileDetailDao.Delete(detail);
            db.memberEvaluationRecordDao.Delete(evaluation);
            db.humanBehaviorsRecordDao.Delete(behaviour);
            db.reportRecordDao.Delete(report);
        }
        db.deviceInfoDao.Delete(device);

        TestApp.Sync();

        AssertLocalHoldsServerRows(memberId);
    }

    /// <summary>
    /// Every row the server holds for the signed-in member (scoped as its routes scope them) is in
    /// the local table with the same values. The server keeps its own file paths (file_path,
    /// description_media) and the client stamps team_info.create_datetime, so those are not compared.
    /// </summary>
    private static void AssertLocalHoldsServerRows(string memberId)
    {
        AccountInfo account = KinmasPrefs.GetAccountInfo();
        Func<JObject, bool> all = r => true;
        Func<JObject, bool> site = r => (string)r["site_id"] == account.site_id;
        Func<JObject, bool> team = r => (string)r["team_id"] == account.team_id;
        Func<JObject, bool> member = r => (string)r["member_id"] == memberId;
        // A team account takes its members from team_member_info. An account with an empty team_id
        // takes them from site_member_info. member_info is scoped to those members.
        var groupMembers = ServerRows(account.team_id != "" ? "team_member_info" : "site_member_info").Where(account.team_id != "" ? team : site).Select(r => (string)r["member_id"]).ToList();
        var tables = new List<(string, Func<JObject, bool>)>
        {
            ("member_info", r => groupMembers.Contains((string)r["member_id"])), ("site_info", site), ("site_member_info", site),
            ("initial_pose", all), ("angle_configuration", site), ("site_exercise_info", site), ("site_exercise_info_detail", site),
            ("site_exercise_info_evaluation_standard_level", site), ("site_exercise_info_evaluation_standard", site),
            ("site_exercise_info_evaluation_comments", site), ("site_class_info", site), ("site_class_info_exercise", site),
            ("device_version", all), ("device_info", member),
        };
        if (account.member_identity != (int)MemberIdentity.SiteManager)
        {
            // A team manager holds the whole team's records, and a member holds only their own.
            Func<JObject, bool> records = account.member_identity == (int)MemberIdentity.TeamManager ? team : member;
            tables.AddRange(new[] { ("team_info", team), ("team_member_info", team), ("human_behaviors_type", all), ("human_behaviors_level", all),
                ("member_record_file", records), ("member_record_file_detail", records), ("member_evaluation_record", records),
                ("human_behaviors_record", records), ("report_record", records) });
        }

        // Reflection reads every column of the raw local table as text, independent of any DAO.
        object database = typeof(DBHelper).GetField("db", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DBHelper.Instance);
        foreach (var (table, scope) in tables)
        {
            var local = new List<Dictionary<string, string>>();
            using (var reader = (IDataReader)typeof(Database).GetMethod("executeQuery").Invoke(database, new object[] { "SELECT * FROM " + table, new object[0] }))
            {
                while (reader.Read())
                {
                    // The invariant culture keeps number text independent of the machine's locale.
                    local.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)));
                }
            }
            List<JObject> held = ServerRows(table).Where(scope).ToList();
            // A table with server rows must keep some in scope, so a wrong scope cannot pass with
            // nothing to compare.
            Assert.True(held.Count > 0 || ServerRows(table).Count == 0, table);
            foreach (JObject row in held)
            {
                // A local row matches if each server value is absent locally, is a skipped column,
                // is a float (whose text can differ), or has the same text.
                Assert.True(local.Any(l => row.Properties().All(p => !l.ContainsKey(p.Name) || p.Name == "file_path" || p.Name == "description_media" || (table == "team_info" && p.Name == "create_datetime")
                    || p.Value.Type == JTokenType.Float || l[p.Name] == p.Value.ToString())), table + " " + row.ToString(Formatting.None));
            }
        }
    }

    /// <summary>
    /// What the API stand-in holds in a table (its data.json).
    /// </summary>
    private static List<JObject> ServerRows(string table)
    {
        string json = File.ReadAllText(Path.Combine(TestApp.Root, "Api", "data.json"));
        // DateParseHandling.None keeps dates as the server's strings. Json.NET would otherwise
        // turn them into DateTime and change their text.
        JObject tables = JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        return tables[table].Cast<JObject>().ToList();
    }

    /// <summary>
    /// The Login scene's LoginUI with LoginController beside it and the objects its Start reads.
    /// </summary>
    private static LoginUI LoginScreen()
    {
        CloseAlerts();
        GameObject canvas = new GameObject("LoginCanvas");
        canvas.AddComponent<LoginController>();
        LoginUI screen = canvas.AddComponent<LoginUI>();
        screen.ifGroupName = Field();
        screen.ifEmail = Field();
        screen.ifPassword = Field();
        screen.versionText = new GameObject("VersionText").AddComponent<TMP_Text>();
        screen.loginButton = new GameObject("LoginButton").AddComponent<Button>();
        new GameObject("Text").AddComponent<Text>().transform.parent = screen.loginButton.transform;
        screen.loginPanel = new GameObject("LoginPanel");
        PlayerLoop.RunFrame();
        return screen;
    }

    private static InputField Field()
    {
        InputField field = new GameObject("InputField").AddComponent<InputField>();
        field.placeholder = new GameObject("Placeholder").AddComponent<Text>();
        return field;
    }

    /// <summary>
    /// Closes alerts other tests left open, so that Alert finds the one this test shows.
    /// </summary>
    private static void CloseAlerts()
    {
        // Several alerts may be open. Each Dismiss must take its alert out of Find's reach for the
        // loop to end.
        while (Alert() != null)
        {
            Alert().Dismiss();
        }
    }

    private static AlertDialog Alert()
    {
        return GameObject.Find("AlertDialogCanvas(Clone)")?.GetComponent<AlertDialog>();
    }

    private static string AlertMessage()
    {
        // Some alerts appear only after the server answers, so the method waits for one.
        Assert.True(TestApp.RunUntil(() => Alert() != null));
        return Alert().messsageText.text;
    }
}
