using System;
using MoxiDevice;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start and the navigation jobs through GameManager, as the player starts it (TestApp.Boot).
/// </summary>
[Collection("Wi-Fi hub")]
public class StartTests
{
    [Fact]
    public void StartInitialisesTheAppAndRunsTheLoop()
    {
        GameManager gm = TestApp.Boot();
        Assert.Same(gm, GameManager.Instance);
        Assert.Equal(Application.version, GameManager.AppVersion);
        Assert.Equal("start", CyptoUtil.AESDecrypt(CyptoUtil.AESEncrypt("start")));
        Assert.False(string.IsNullOrEmpty(R.r_string.ok));
        // The database opens, and its schema is made, at its first use.
        Assert.Equal(9, DBHelper.Instance.databaseVersionDao.Get().version);
        Assert.True(PlayerLoop.RunFrame());
    }

    [Fact]
    public void ChangeSceneGoHomeAndGoBack()
    {
        GameManager gm = TestApp.Boot();
        gm.LoadScene(GameManager.Scene_Evaluation);
        GameObject canvas = GameObject.Find("LoadingCanvas(Clone)");
        Slider slider = canvas.GetComponentInChildren<Slider>();
        slider.value = 0.5f;
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Evaluation));
        // The canvas showed the load's progress each frame until the new scene replaced it.
        Assert.Equal(0, slider.value);
        Assert.True(canvas == null);

        gm.LoadHomeScene();
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Launcher));
        gm.LoadPreScene();
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Evaluation));
    }

    [Fact]
    public void LogOutClearsThePrefsAndLoadsLogin()
    {
        GameManager gm = TestApp.Boot();
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        gm.LoadHomeScene();
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Launcher));
        Assert.NotEqual("", KinmasPrefs.GetMemberID());

        gm.Logout();
        Assert.Equal("", KinmasPrefs.GetMemberID());
        Assert.Null(KinmasPrefs.GetToken());
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Login));

        // A second logout, with no account stored any more, loads Login again.
        gm.Logout();
        Assert.True(TestApp.RunUntil(() => SceneManager.GetActiveScene().name == GameManager.Scene_Login));
    }

    [Fact]
    public void QuitDisconnectsTheDeviceAndEndsTheLoop()
    {
        GameManager gm = TestApp.Boot();
        KinMASDeviceConnectionController.Instance.ConnectWifiDevice();
        var garment = new WifiGarment(new[] { TestApp.Data("wifi_Upper.txt"), TestApp.Data("wifi_Lower.txt") }, "B13");
        garment.Connect();
        try
        {
            Assert.True(TestApp.RunUntil(() => KinMASDeviceConnectionController.Instance.DeviceLinkStatus == MoxiEnum.DeviceLinkStatus.All));
            gm.QuitGame();
            Assert.True(garment.WaitClosed(TimeSpan.FromSeconds(5)));
            Assert.False(PlayerLoop.RunFrame());
        }
        finally
        {
            garment.Close();
            // The program has quit; the next test starts it again. The GameManager is let go
            // first, so that its OnDestroy leaves the run's shared database open.
            GameManager.Instance = null;
            PlayerLoop.Reset();
        }
    }
}
