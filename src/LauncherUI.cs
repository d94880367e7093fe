/*
 * Start sets the version label, then uses the member identity in the stored account info to choose
 * which button panel is visible, and sets labels only on that panel's buttons from R.r_string.
 * Each public click handler passes one GameManager scene constant to the GameManager singleton, or
 * asks it to quit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;
/// <summary>
/// Home menu: shows the site or team panel by the stored member identity and opens the chosen
/// module scene.
/// </summary>
public class LauncherUI : MonoBehaviour
{
    public GameObject teamPanel;
    public Button btLiveDemo;
    public Button btEvaluation;
    public Button btPractice;
    public Button btComparisonAngle;
    public Button btReport;
    public GameObject sitePanel;
    public Button btExercise;
    public TMP_Text versionText;
    public GameObject userSettingPanel;


    void Start()
    {
        // Application.version is the player's version string, so "1.2.0" shows as "Ver 1.2.0".
        versionText.text = "Ver " + Application.version;
        // Needs stored account info; an identity not listed leaves both panels as set in the
        // scene.
        switch ((MemberIdentity)KinmasPrefs.GetAccountInfo().member_identity)
        {
            case MemberIdentity.DALNETRO:
            case MemberIdentity.SiteManager:
                teamPanel.SetActive(false);
                sitePanel.SetActive(true);
                // Each button needs a legacy UI Text on itself or a child; the first one found
                // gets the label that replaces the scene's text.
                btExercise.GetComponentInChildren<Text>().text = R.r_string.exercise;
                break;
            case MemberIdentity.User:
            case MemberIdentity.TeamManager:
                // User and TeamManager share the team panel, whose five buttons are all relabelled
                // here.
                teamPanel.SetActive(true);
                sitePanel.SetActive(false);
                btLiveDemo.GetComponentInChildren<Text>().text = R.r_string.live_demo;
                btEvaluation.GetComponentInChildren<Text>().text = R.r_string.evaluation;
                btPractice.GetComponentInChildren<Text>().text = R.r_string.practice_exercise;
                btComparisonAngle.GetComponentInChildren<Text>().text = R.r_string.comparison_angle;
                btReport.GetComponentInChildren<Text>().text = R.r_string.report;
                break;
        }
    }

    public void OnClickLiveDemoButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_LiveDemo);
    }

    public void OnClickEvaluationButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_Evaluation);
    }

    public void OnClickPracticeButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_Practice);
    }

    public void OnClickComparisonAngleButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_ComparisonAngle);
    }

    public void OnClickHistoryReportButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_HistoryReport);
    }

    public void OnClickExerciseButton()
    {
        GameManager.Instance.LoadScene(GameManager.Scene_Exercise);
    }
    
    public void OnClickQuitButton()
    {
        GameManager.Instance.QuitGame();
    }

    public void OnClickUserButton()
    {
        // Flips the panel's own active state, so a second click hides the panel again.
        userSettingPanel.SetActive(!userSettingPanel.activeSelf);
    }
}
