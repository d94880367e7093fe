/*
 * Keeps one scene-persistent manager for the app and handles scene changes. The first instance
 * turns off Unity logging, initialises the crypto, file and resource helpers, loads the
 * loading-canvas prefab and remembers the starting scene, while later copies destroy themselves.
 * LoadScene always ends a device session before switching. A running device is told to disconnect
 * and the load is retried a frame after its command succeeds. Loading runs in a coroutine that
 * drives the loading canvas slider. The last scene name feeds LoadPreScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;

public class GameManager : MonoBehaviour {

    public static GameManager Instance;

    public static string Scene_Login = "Login";
    public static string Scene_Launcher = "Launcher";
    public static string Scene_LiveDemo = "LiveDemo";
    public static string Scene_Evaluation = "Evaluation";
    public static string Scene_Practice = "Practice";
    public static string Scene_ComparisonAngle = "ComparisonAngle";
    public static string Scene_HistoryReport = "HistoryReport";
    public static string Scene_Exercise = "Exercise";
    public static string Scene_Exercise_Editor = "ExerciseEditor";

    public static string AppVersion = "";

    private GameObject loadingCanvas;
    private string lastSceneName;

    private void Awake() {
        if (Instance == null) {
            // This silences Debug.Log output app-wide, including the log calls in the other
            // screens.
            Debug.unityLogger.logEnabled = false;

            CyptoUtil.Init();
            FileUtil.Init();

            Instance = this;
            DontDestroyOnLoad(this.gameObject);

            AppVersion = Application.version;

            lastSceneName = SceneManager.GetActiveScene().name;

            loadingCanvas = Resources.Load<GameObject>("Prefab/LoadingCanvas");

            R.Init();

        } else if (Instance != this) {
            Destroy(this.gameObject);
        }
    }

    public void LoadScene(string scene) {
        if (KinMASDeviceConnectionController.Instance.IsDeviceRunning) {
            // The handler wipes onCommandSuccess completely, removing every subscriber, and defers
            // the retry one frame, where the same running and connected checks apply again.
            KinMASDeviceConnectionController.Instance.onCommandSuccess += () => {
                KinMASDeviceConnectionController.Instance.onCommandSuccess = null;
                Observable.NextFrame().Subscribe(_ => LoadScene(scene));
            };
            KinMASDeviceConnectionController.Instance.Disconnect();
        } else {
            if (KinMASDeviceConnectionController.Instance.IsDeviceConnected) {
                KinMASDeviceConnectionController.Instance.Disconnect();
            }
            // The current scene is recorded before loading, so LoadPreScene returns to the scene
            // being left. LoadPreScene itself neither updates this name nor disconnects the
            // device.
            lastSceneName = SceneManager.GetActiveScene().name;
            StartCoroutine(StartLoading(Instantiate(loadingCanvas), scene));
        }
    }

    public void LoadHomeScene() {
        LoadScene(Scene_Launcher);
    }

    IEnumerator StartLoading(GameObject loadingCanvas, string scene) {
        AsyncOperation loadingAsync = SceneManager.LoadSceneAsync(scene);

        while (!loadingAsync.isDone) {
            float p = loadingAsync.progress;
            // Unity's async load progress stops at 0.9 until scene activation, so anything at or
            // above that is shown as a full bar.
            if (p >= 0.9f) {
                p = 1;
            }
            loadingCanvas.GetComponentInChildren<Slider>().value = p;
            yield return null;
        }
    }

    public void LoadPreScene() {
        StartCoroutine(StartLoading(Instantiate(loadingCanvas), lastSceneName));
    }

    public void Logout() {
        KinmasPrefs.Clear();

        LoadScene(Scene_Login);
    }

    public void QuitGame() {
        KinMASDeviceConnectionController.Instance.Disconnect();
        Application.Quit();
    }

    private void OnDestroy() {
        // Only the registered instance tears down the device connection and database, so destroyed
        // duplicates do not.
        if (Instance == this) {
            KinMASDeviceConnectionController.Instance.Disconnect();
            DBHelper.Instance.Close();
        }

    }

}
