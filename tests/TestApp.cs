using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A test run is one program, as the player starts it: its data folders under one new temporary
/// folder, the Wi-Fi hub announcing on 127.0.0.1, the cloud API replaced by stubs/ApiServer on
/// 127.0.0.1. The test's thread plays the main thread.
/// </summary>
public static class TestApp
{
    public static string Root;
    public static ApiServer Api;

    // The ids of stubs/ApiServer/seed/seed.json.
    public const string Site = "97b77c74-b43b-4134-a37a-a99b3d6a42fc";
    public const string Team = "92ea548d-3e80-45cf-9464-4eada54c4cf7";
    public const string Manager = "9b734714-2c85-413f-a7c1-17a87d1bdb6f";
    public const string Member = "6408d608-62d6-4d64-bdaf-e4ba4f6bb91b";
    public const string SiteManager = "b04cc9da-db3f-4e18-b3f4-78d44b5461eb";
    public const string Class = "ca0c8c20-1f2f-4496-9e21-e7b281050094";
    public const string Squat = "12053a09-6c50-4c91-af43-9c6d6bc97a7e";

    [ModuleInitializer]
    internal static void Init()
    {
        Root = Directory.CreateTempSubdirectory("kinmas-test-").FullName;
        Environment.SetEnvironmentVariable("KINMAS_DATA_PATH", Path.Combine(Root, "Data"));
        Environment.SetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH", Path.Combine(Root, "Persistent"));
        Environment.SetEnvironmentVariable("KINMAS_SHEETS_PATH", Path.Combine(Root, "Sheets"));
        Environment.SetEnvironmentVariable("KINMAS_BROADCAST_ADDRESS", "127.0.0.1");
        Api = new ApiServer(Path.Combine(Root, "Api"), 0);
        Api.Start();
        Environment.SetEnvironmentVariable("KINMAS_API_URL", Api.BaseUrl);
    }

    /// <summary>
    /// The start as the player does it, once per run: the GameManager lives as long as the program
    /// and closes the database when it is destroyed, so no test may destroy it or reset the engine.
    /// </summary>
    public static GameManager Boot()
    {
        if (GameManager.Instance == null)
        {
            Player.Start();
        }
        return GameManager.Instance;
    }

    /// <summary>
    /// Opens a screen's scene as a scene change does: what earlier tests left in the scene is
    /// destroyed, the GameManager (DontDestroyOnLoad) stays.
    /// </summary>
    public static void OpenScene(string scene)
    {
        Boot();
        AsyncOperation load = SceneManager.LoadSceneAsync(scene);
        Assert.True(RunUntil(() => load.isDone));
    }

    /// <summary>
    /// Runs frames until the condition holds or the time is up; says whether it held.
    /// </summary>
    public static bool RunUntil(Func<bool> condition, double seconds = 10)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            PlayerLoop.RunFrame();
            Thread.Sleep(5);
        }
        return true;
    }

    /// <summary>
    /// Logs in as the Login scene does (LoginController.Login), then syncs, as LoginUI does before it
    /// opens the Launcher.
    /// </summary>
    public static void SignIn(string group, string email, string password)
    {
        bool loggedIn = false;
        new GameObject("LoginController").AddComponent<LoginController>().Login(group, email, password, false,
            isLatestVersion => loggedIn = true,
            error => Assert.Fail("login: " + error.ResponseCode + " " + error.Message));
        Assert.True(RunUntil(() => loggedIn));
        Sync();
    }

    /// <summary>
    /// A sync through the sync canvas (SyncUI + SyncController), as LoginUI and the settings panel
    /// (UserSettingPanel.OnClickSyncButton) start it.
    /// </summary>
    public static void Sync()
    {
        GameObject syncCanvas = new GameObject("SyncCanvas");
        syncCanvas.AddComponent<SyncController>();
        SyncUI syncUI = syncCanvas.AddComponent<SyncUI>();
        syncUI.progressBar = syncCanvas.AddComponent<Slider>();
        bool synced = false;
        syncUI.StartSync(() => synced = true);
        Assert.True(RunUntil(() => synced, 60));
    }

    /// <summary>
    /// A recording of a member as the garment's recorder leaves it, waiting for upload: its rows and
    /// its upper and lower motion files (copies of tests/data/wifi_*.txt).
    /// </summary>
    public static member_record_file Recording(string teamId, string memberId, string name, string datetime)
    {
        var record = new member_record_file { team_id = teamId, member_id = memberId, record_file_id = KinmasUtil.CreateGUID(), record_name = name, initial_pose_id = 1, start_datetime = datetime, end_datetime = datetime, time_offset = KinmasUtil.GetTimeOffset(), action_flag = 1, active_flag = 1 };
        DBHelper.Instance.memberRecordFileDao.Insert(record);
        foreach (var (clothing, part) in new[] { (0, "Upper"), (1, "Lower") })
        {
            var detail = new member_record_file_detail { team_id = teamId, member_id = memberId, record_file_id = record.record_file_id, data_type = (short)RecordFileDataType.MotionData, clothing_type = (short)clothing, file_name = $"{record.record_name}_{record.record_file_id}_{part}.txt", file_path = "", active_flag = 1, action_flag = 1 };
            DBHelper.Instance.memberRecordFileDetailDao.Insert(detail);
            File.Copy(Data($"wifi_{part}.txt"), FileUtil.GetFilePath(detail));
        }
        return record;
    }

    /// <summary>
    /// A file of tests/data.
    /// </summary>
    public static string Data(string name, [CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "data", name);
    }
}
