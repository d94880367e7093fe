using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using ChartAndGraph;
using KinmasMaster.Models;
using MoxiEnum;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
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
    /// Types a name into the open name dialog (EditorTextDialog) and presses its positive button.
    /// </summary>
    public static void EnterName(string name)
    {
        PlayerLoop.RunFrame();
        EditorTextDialog dialog = GameObject.Find("EditorTextDialogCanvas(Clone)").GetComponent<EditorTextDialog>();
        dialog.inputField.text = name;
        dialog.positiveButton.onClick.Invoke();
    }

    /// <summary>
    /// The scene's avatar (Prefab/Avatar under the name the screens look it up by).
    /// </summary>
    public static Avatar Avatar()
    {
        GameObject avatar = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Avatar"));
        avatar.name = "Avatar";
        return avatar.GetComponent<Avatar>();
    }

    /// <summary>
    /// A screen with its public widget and object fields filled with plain children (a widget with
    /// a TMP_Text label; a button with an image; a KinmasButton on a Button with a Text label), as its
    /// prefab would have them, enabled once filled.
    /// </summary>
    public static T Screen<T>() where T : MonoBehaviour
    {
        GameObject root = new GameObject(typeof(T).Name);
        root.SetActive(false);
        T screen = root.AddComponent<T>();
        foreach (FieldInfo field in typeof(T).GetFields().Where(f => f.DeclaringType == typeof(T)))
        {
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(screen, Child(root, field.Name));
            }
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                GameObject widget = Child(root, field.Name);
                Child(widget, "Label").AddComponent<TMP_Text>();
                if (field.FieldType == typeof(KinmasButton))
                {
                    widget.AddComponent<Button>();
                    Child(widget, "Text").AddComponent<Text>();
                }
                Component component = widget.AddComponent(field.FieldType);
                if (component is Selectable selectable)
                {
                    selectable.targetGraphic = widget.AddComponent<Image>();
                }
                field.SetValue(screen, component);
            }
        }
        root.SetActive(true);
        return screen;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// One record's view: the avatar replay (its avatar comes from Prefab/Avatar), the video, the
    /// play button, the progress bar, the start and end sliders, and the chart's progress markers.
    /// </summary>
    public static ShowcaseUI Showcase(GameObject root, string name, GraphChart chart)
    {
        GameObject view = Child<RawImage>(root, name).gameObject;
        Child<Text>(view, "Name");
        Button play = Child<Button>(view, "Play");
        play.gameObject.AddComponent<Image>();
        Child<Image>(play.gameObject, "Icon");
        Child<Slider>(view, "Progress");
        var showcase = view.AddComponent<ShowcaseUI>();
        showcase.startPoint = Child<Slider>(view, "StartPoint");
        showcase.endPoint = Child<Slider>(view, "EndPoint");
        showcase.vsc = Child<VideoPlayer>(view, "Video").gameObject.AddComponent<VideoShowcaseController>();
        GameObject avatar = Child<Camera>(Child<Transform>(view, "AvatarView").gameObject, "Camera").transform.parent.gameObject;
        showcase.asc = avatar.AddComponent<AvatarShowcaseController>();
        showcase.asc.avatarBornPosition = Child<Transform>(avatar, "BornPosition");
        RectTransform markers = Child<RectTransform>(view, "Markers");
        markers.sizeDelta = new Vector2(800, 200);
        var line = view.AddComponent<ChartProgressLine>();
        line.line = Child<Transform>(markers.gameObject, "Line");
        line.startPointLine = Child<Transform>(markers.gameObject, "StartLine");
        line.endPointLine = Child<Transform>(markers.gameObject, "EndLine");
        line.startPoint = showcase.startPoint;
        line.endPoint = showcase.endPoint;
        view.AddComponent<ChartScrollController>().chart = chart;
        return showcase;
    }

    /// <summary>
    /// The angle list (PositionUI) with its list view and row prefab.
    /// </summary>
    public static PositionUI AngleList(GameObject root)
    {
        PositionUI positionUI = Child<PositionUI>(root, "Position");
        positionUI.lvPosition = Child<PositionListView>(positionUI.gameObject, "List");
        positionUI.lvPosition.GridWithItem = Child<LayoutGroup>(positionUI.lvPosition.gameObject, "Grid").gameObject;
        positionUI.lvPosition.itemView = PositionRow();
        return positionUI;
    }

    /// <summary>
    /// The angle list's row prefab (an asset: kept under an inactive holder, so only its copies wake).
    /// </summary>
    private static GameObject PositionRow()
    {
        GameObject holder = new GameObject("Prefabs");
        holder.SetActive(false);
        GameObject row = Child<Button>(holder, "PositionItem").gameObject;
        var item = row.AddComponent<PositionItemView>();
        item.toggle = Child<Toggle>(row, "Toggle");
        item.toggle.targetGraphic = item.toggle.gameObject.AddComponent<Image>();
        item.toggle.graphic = Child<Image>(item.toggle.gameObject, "Checkmark");
        item.label = Child<Text>(row, "Label");
        RectTransform labels = Child<RectTransform>(row, "AngleLabels");
        labels.sizeDelta = new Vector2(60, 200);
        item.angleLabel1 = Child<Text>(labels.gameObject, "Angle1").gameObject.AddComponent<ChartLabel>();
        item.angleLabel2 = Child<Text>(labels.gameObject, "Angle2").gameObject.AddComponent<ChartLabel>();
        return row;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = Child(parent, name);
        return child.GetComponent<T>() ?? child.AddComponent<T>();
    }

    /// <summary>
    /// A file of tests/data.
    /// </summary>
    public static string Data(string name, [CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "data", name);
    }
}
