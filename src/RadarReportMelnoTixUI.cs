/*
 * Shows a radar-chart report and exports it. PreviewReport hides the panel behind a progress
 * dialog while the RadarReportMelnoTixController on the same GameObject builds the data. It then
 * fills the labels, tags, chart and analysis scores and shows the panel, or shows an alert if the
 * build fails. The save button asks for a PDF path and runs the controller's generate steps, and
 * each close path destroys the whole GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using ChartAndGraph;
using KinmasMaster.Models;
using MoxiEnum;
using UniRx;

public class RadarReportMelnoTixUI : MonoBehaviour {
    public Text subjectText;
    public TMP_Text testDateText;
    public Text testerText;
    public TMP_Text eatScoresText;
    public Text walkExerciseText;
    public TMP_Text walkScoresText;
    public TMP_Text excretionScoresText;
    public Transform tags;
    public GameObject tagPrefab;
    public RadarChart radar;

    private RadarReportMelnoTixController mainController;
    /// <summary>
    /// Chart line materials. Tag i and chart category i use the same entry, so there must be at
    /// least as many materials as categories.
    /// </summary>
    private Material[] lineColors;

    public GameObject radarBackground;
    public GameObject analysisPanel;

    public TMP_Text generateReportButtonText;
    public TMP_Text cancelButtonText;

    public void PreviewReport(team_member_info user, params List<report_record>[] recordArray) {
        // Kept hidden while the data loads, so the empty chart is not shown.
        gameObject.SetActive(false);
        // Cancelling destroys this GameObject, and the controller's OnDestroy then disposes the
        // running tasks.
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.report_creating).SetOnClickCancelListener(() => {
            OnClickCancelButton();
        }).Show();
        mainController = GetComponent<RadarReportMelnoTixController>();
        mainController.Init(user, recordArray, (isSuccess) => {
            pd.Dismiss();
            if (isSuccess) {
                subjectText.text = user.name;
                testDateText.text = KinmasUtil.GetNowDatetime();
                testerText.text = mainController.Tester.name;
                // The background and the analysis panel are used only by the MelnoTix form.
                radarBackground.SetActive(mainController.KinmasReportForm == KinmasReportForm.MelnoTix);
                analysisPanel.SetActive(mainController.KinmasReportForm == KinmasReportForm.MelnoTix);
                // Loaded before InitReportTag and InitReport, which both index into it.
                lineColors = Resources.LoadAll<Material>("Material/Radar Chart");
                InitUIText();
                InitReportTag();
                InitReport();
                InitReportAnalysisResult();
                gameObject.SetActive(true);
            } else {
                new AlertDialog.Builer().SetTitle(R.r_string.error).SetMessage(R.r_string.error_report_creating_fail).SetPositiveButton(R.r_string.ok, () => {
                    OnClickCancelButton();
                }).Show();
            }
        });
    }

    private void InitReportTag() {
        int i = 0;
        // Walks the same Keys as InitReport with its own counter starting at 0, so each tag's
        // colour matches its chart line.
        mainController.RadarCategories.Keys.ToList().ForEach(k => {
            GameObject go = Instantiate(tagPrefab, tags);
            go.GetComponentInChildren<Text>().text = k;
            go.GetComponentInChildren<Image>().material = lineColors[i++];
        });
    }

    private void InitReport() {
        // Clearing first stops a repeated call from adding groups and categories twice.
        radar.DataSource.ClearGroups();
        radar.DataSource.ClearCategories();

        string[] radarGroups = mainController.RadarGroups;
        Dictionary<string, List<RadarReportData>> radarCategories = mainController.RadarCategories;

        radarGroups.ToList().ForEach(g => {
            Debug.Log("Add group : " + g);
            radar.DataSource.AddGroup(g);
        });

        int i = 0;
        radarCategories.Keys.ToList().ForEach(k => {
            // Values are set only after every group and this category exist on the chart.
            radar.DataSource.AddCategory(k, null, lineColors[i++]);
            radarCategories[k].ForEach(v => {
                Debug.Log("Add value : " + k + " " + v.groupName + " " + v.value);
                radar.DataSource.SetValue(k, v.groupName, v.value);
            });
        });
    }

    private void InitReportAnalysisResult() {
        double[] scores = mainController.Analysis();
        eatScoresText.text = scores[0].ToString();
        walkScoresText.text = scores[1].ToString();
        excretionScoresText.text = scores[2].ToString();
        walkExerciseText.text = mainController.GetAnalysisEvaluation();
    }

    private void GenerateReport(string path) {
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.generating).Show();
        // The three steps run in this order on the calling thread while the progress dialog is
        // shown.
        mainController.BeginGenerateReport(path);
        mainController.GenerateReport();
        mainController.EndGenerateReport();
        pd.Dismiss();
        new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(R.r_string.generate_report_success + "\n" + R.r_string.file_path + "\n" + path.Replace('\\', '/')).SetPositiveButton(R.r_string.ok, () => {
            OnClickCancelButton();
        }).SetNegativeButton(R.r_string.open, () => {
            // Hands the saved path to the operating system to open.
            System.Diagnostics.Process.Start(path);
            OnClickCancelButton();
        }).Show();
    }

    private void InitUIText() {
        generateReportButtonText.text = R.r_string.generate_report;
        cancelButtonText.text = R.r_string.cancel;
    }

    /// <summary>
    /// UI Callback
    /// </summary>
    public void OnClickGenerateReportButton() {
        SFB.StandaloneFileBrowser.SaveFilePanelAsync("Save File", "", mainController.GetDefaultReportFileName(), "pdf", path => {
            // A blank path, such as one from a cancelled dialog, generates nothing.
            if (!string.IsNullOrWhiteSpace(path)) {
                GenerateReport(path);
            }
        });
    }

    /// <summary>
    /// UI Callback
    /// </summary>
    public void OnClickCancelButton() {
        Destroy(gameObject);
    }
}
