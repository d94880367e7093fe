/*
 * Shows a ReportController's report one page at a time and exports it to PDF. PreviewReport must
 * run first. It initialises the controller, then sets the name, date, logo and level labels once.
 * After that, each page change only reloads the exercise list view from GetCurrentPageData. Update
 * sets the paging buttons from the controller's page flags every frame, and export and AI upload
 * each run behind a progress dialog.
 */
using KinmasMaster.Models;
using MoxiEnum;
using SFB;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using TMPro;

/// <summary>
/// Report preview for ReportController; the upload-to-AI action is offered only for the MM report
/// form.
/// </summary>
public class ReportUI : MonoBehaviour
{
    public RawImage logo;
    public Text userNameText;
    public Text dateText;
    public ReportExerciseListView lv;
    public Button prePageButton;
    public Button nextPageButton;
    public Text[] levelTextArray;
    public Button uploadAiButton;
    private ReportController mainController;

    public TMP_Text nameTitleText;
    public TMP_Text dateTitleText;
    public TMP_Text generateReportButtonText;
    public TMP_Text cancelButtonText;

    /// <summary>
    /// PreviewReport may already have looked up the controller before Start runs, so the lookup
    /// only happens while the field is still unset.
    /// </summary>
    private void Start()
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportController>();
        }
        InitUIText();
    }

    /// <summary>
    /// Because this runs every frame, the buttons follow page changes from both the buttons and the
    /// export walk without any separate refresh call.
    /// </summary>
    private void Update()
    {
        prePageButton.gameObject.SetActive(!mainController.IsFisrtPage);
        nextPageButton.gameObject.SetActive(!mainController.IsLastPage);
    }

    public void PreviewReport(team_member_info user, List<member_evaluation_record> recordList, KinmasReportForm reportForm)
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportController>();
        }
        // Init comes before everything else so that the later controller calls see this member and
        // record list.
        mainController.Init(user, recordList);
        uploadAiButton.gameObject.SetActive(reportForm == KinmasReportForm.MM);
        userNameText.text = user.name;
        // The first record's eval_datetime is shown exactly as stored, without any time zone
        // conversion.
        dateText.text = recordList[0].eval_datetime;
        // The texture is assigned whenever the controller invokes this callback, which may be
        // after PreviewReport has returned.
        mainController.GetLogo(t => logo.texture = t);
        var levels = mainController.GetLevel();
        // When there are more label slots than levels, the extra slots repeat the last level's
        // name; the catch handles the index going out of range.
        if (levels.Length != 0)
        {
            for (int i = 0; i < levelTextArray.Length; i++)
            {
                try
                {
                    levelTextArray[i].text = levels[i].evaluation_level_name;
                }
                catch
                {
                    levelTextArray[i].text = levels.Last().evaluation_level_name;
                }
            }
        }
        RefreshReport();
    }

    private void RefreshReport()
    {
        lv.SetValue(mainController.GetCurrentPageData());
    }

    /// <summary>
    /// Same page walk as the other report, but it waits 0.1 s per page instead of one frame; the
    /// last page is written after the loop.
    /// </summary>
    private IEnumerator GenerateReport(string path)
    {
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.generating).Show();
        mainController.BeginGenerateReport(path);

        // Export always starts at page 1, whatever page was being viewed. The walk leaves the last
        // page current, so the RefreshReport after EndGenerateReport shows that page.
        mainController.ChangePage(1);
        RefreshReport();
        while (!mainController.IsLastPage)
        {
            yield return new WaitForSeconds(0.1f);
            mainController.GenerateReport();
            OnClickNextPageButton();
        }
        yield return new WaitForSeconds(0.1f);
        mainController.GenerateReport();

        mainController.EndGenerateReport();
        RefreshReport();
        pd.Dismiss();

        new AlertDialog.Builer()
        .SetTitle(R.r_string.message)
        .SetMessage(R.r_string.generate_report_success + "\n" + R.r_string.file_path + "\n" + path.Replace('\\', '/'))
        .SetPositiveButton(R.r_string.ok, null)
        .SetNegativeButton(R.r_string.open, () => { Process.Start(path); })
        .Show();
    }

    private void InitUIText()
    {
        nameTitleText.text = R.r_string.name;
        dateTitleText.text = R.r_string.date;
        generateReportButtonText.text = R.r_string.generate_report;
        cancelButtonText.text = R.r_string.cancel;
    }

    public void OnClickGenerateReportButton()
    {
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", "", mainController.GetDefaultReportFileName(), "pdf", path =>
        {
            // An empty or whitespace path starts no export.
            if (!string.IsNullOrWhiteSpace(path))
            {
                StartCoroutine(GenerateReport(path));
            }
        });
    }

    public void OnClickCancelButton()
    {
        Debug.Log("OnClickCancelButton");
        // Destroying the GameObject also removes the ReportController component that was fetched
        // from it.
        Destroy(gameObject);

    }

    public void OnClickNextPageButton()
    {
        mainController.NextPage();
        RefreshReport();
    }

    public void OnClickPreviousPageButton()
    {
        mainController.PreviousPage();
        RefreshReport();
    }

    public void OnClickUploadAiButton()
    {
        new AlertDialog.Builer()
            .SetTitle(R.r_string.message)
            .SetMessage("Generate AI Exercises, OK?")
            .SetPositiveButton("OK", async () =>
            {
                // The progress dialog stays up until UploadAI completes. The OK callback is async,
                // so Unity's frame loop keeps running while the upload is awaited.
                ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.generating).Show();
                await mainController.UploadAI();
                pd.Dismiss();
            })
            .SetNegativeButton("Cancel", null)
            .Show();
    }
}
