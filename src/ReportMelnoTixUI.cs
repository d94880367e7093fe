/*
 * Lays out one page of the controller's report and exports all pages to a PDF path. PreviewReport
 * initializes the controller and the header once. RefreshReport then redraws the angle views,
 * total score, exercise name, comment and suggestion links for the current page, and every page
 * change goes through the controller first and RefreshReport second. Update shows or hides the
 * paging buttons each frame from the controller's first and last page state. GenerateReport walks
 * every page from the first and captures each one between the controller's begin and end calls.
 */
using KinmasMaster.Models;
using SFB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Preview and PDF export view for ReportMelnoTixController; it reads all data from the
/// controller and only lays it out.
/// </summary>
public class ReportMelnoTixUI : MonoBehaviour
{
    public Text reportTitleText;
    public Text subjectText;
    public Text testDateText;
    public Text testerText;

    public ReportMelnoTixAnglePositionView[] anglePositionViewArray;

    public TMP_Text scoresText;
    public Text exerciseInfoText;

    public Text commentText;
    public Transform suggestPanel;

    public Button prePageButton;
    public Button nextPageButton;

    public Transform suggestDisplayPanel;
    public GameObject hyperlinkTextPrefab;
    public GameObject hyperlinkSymbolTextPrefab;
    public InputField commentInputField;

    /// <summary>
    /// Resolved from the same GameObject in Awake or in PreviewReport, whichever runs first.
    /// </summary>
    private ReportMelnoTixController mainController;

    public TMP_Text subjectTitleText;
    public TMP_Text dateTitleText;
    public TMP_Text testerTitleText;
    public TMP_Text scoresTitleText;
    public TMP_Text diagnosisTitleText;
    public TMP_Text suggestTitleText;
    public TMP_Text generateReportButtonText;
    public TMP_Text cancelButtonText;
    private void Awake()
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportMelnoTixController>();
        }
        InitUIText();
    }

    private void Update()
    {
        // Runs every frame, so the buttons also follow page changes made during GenerateReport.
        prePageButton.gameObject.SetActive(!mainController.IsFisrtPage);
        nextPageButton.gameObject.SetActive(!mainController.IsLastPage);
    }

    public void PreviewReport(team_member_info user, List<member_evaluation_record> recordList)
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportMelnoTixController>();
        }
        mainController.Init(user, recordList);

        // The header fields use the first record and stay fixed while paging.
        reportTitleText.text = DBHelper.Instance.siteInfoDao.Get(new string[] { recordList[0].site_id }).site_name;
        subjectText.text = user.name;
        testDateText.text = KinmasUtil.GetCurrentTimeZoneDatetime(recordList[0].eval_datetime);
        testerText.text = mainController.Tester.name;

        RefreshReport();
    }

    private void RefreshReport()
    {
        var currentRecord = mainController.CurrentRecord;

        //刷新角度列表
        anglePositionViewArray = GetComponentsInChildren<ReportMelnoTixAnglePositionView>();
        foreach (var pv in anglePositionViewArray)
        {
            // Positions this exercise has no standard for throw KeyNotFoundException; the catch
            // clears those views, so no earlier page's values stay on them.
            try
            {
                ReportData reportData = mainController.ReportData[pv.anglePosition];
                float score = reportData.level.evaluation_score;
                pv.SetScores(score, reportData.level.evaluation_level);
                // A fixed level is not derived from an angle, so no angle value is shown.
                if (reportData.level.evaluation_fix_level == 0)
                {
                    pv.SetAngle(reportData.angle);
                }
                else
                {
                    pv.SetNoAngle();
                }
            }
            catch
            {
                pv.SetNoAngle();
                pv.SetScores(0, 0);
            }
        }
        scoresText.text = mainController.TotalScores.ToString() ?? "";
        // A total below 60, such as 59.5, is shown in red; 60 and above are shown in black.
        if (mainController.TotalScores < 60)
        {
            scoresText.color = Color.red;
        }
        else
        {
            scoresText.color = Color.black;
        }

        var siteClassInfo = DBHelper.Instance.siteClassInfoDao.Get(new string[] { currentRecord.site_id, currentRecord.site_class_id });
        var siteExerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(currentRecord.site_id, currentRecord.site_exercise_id);
        exerciseInfoText.text = string.Format("{0} / {1}", siteClassInfo.class_name, siteExerciseInfo.exercise_name);

        // This removes the old suggestion items from both panels before rebuilding them, also for
        // a page without comments. It assumes both panels have the same child count.
        for (int i = 0; i < suggestPanel.childCount; i++)
        {
            Destroy(suggestPanel.GetChild(i).gameObject);
            Destroy(suggestDisplayPanel.GetChild(i).gameObject);
        }

        if (mainController.Comments != null)
        {
            // The default comment is copied only into an empty slot, so edits survive leaving the
            // page and coming back.
            if (string.IsNullOrEmpty(mainController.EditCommentText))
            {
                mainController.EditCommentText = mainController.Comments.evaluation_comment;
            }

            string[] textArray = null;
            string[] linkArray = null;
            mainController.GetCommentSuggestLink(ref textArray, ref linkArray);

            // Each suggestion goes to both panels, black in suggestPanel and blue in
            // suggestDisplayPanel, with a separator between items, so three suggestions give three
            // links and two separators per panel.
            for (int i = 0; i < textArray.Length; i++)
            {
                GameObject hyperlink = Instantiate(hyperlinkTextPrefab, suggestPanel);
                hyperlink.GetComponent<HyperlinkText>().Init(textArray[i], linkArray[i], Color.black);
                hyperlink = Instantiate(hyperlinkTextPrefab, suggestDisplayPanel);
                hyperlink.GetComponent<HyperlinkText>().Init(textArray[i], linkArray[i], Color.blue);

                if (i < textArray.Length - 1)
                {
                    hyperlink = Instantiate(hyperlinkSymbolTextPrefab, suggestPanel);
                    hyperlink = Instantiate(hyperlinkSymbolTextPrefab, suggestDisplayPanel);
                }
            }
        }
        else
        {
            // Without a standard comment the page keeps what the user typed on it.
            mainController.EditCommentText = mainController.EditCommentText ?? "";
        }
        // The input field mirrors the stored text, so editing starts from the page's current
        // comment.
        commentText.text = mainController.EditCommentText;
        commentInputField.text = commentText.text;
    }

    private System.Collections.IEnumerator GenerateReport(string path)
    {
        // The progress dialog stays up for the whole export, which spans several frames.
        ProgressDialog pd = new ProgressDialog.Builder().SetMessage(R.r_string.generating).Show();
        mainController.BeginGenerateReport(path);

        // Export always starts from page 1, whatever page was being previewed.
        mainController.ChangePage(1);
        RefreshReport();
        while (!mainController.IsLastPage)
        {
            // Waiting for the end of the frame lets the refreshed page render before
            // GenerateReport captures it, and the capture runs before paging on, so page n is
            // captured before page n + 1 is shown.
            yield return new WaitForEndOfFrame();
            mainController.GenerateReport();
            OnClickNextPageButton();
        }
        // The loop stops once the last page is shown, so the last page is captured here.
        yield return new WaitForEndOfFrame();
        mainController.GenerateReport();

        mainController.EndGenerateReport();
        // Redraws the page left showing after the export, which is the last page.
        RefreshReport();
        pd.Dismiss();

        // Both buttons close the report; the open button first hands the saved path to the
        // operating system with Process.Start.
        new AlertDialog.Builer()
        .SetTitle(R.r_string.message)
        .SetMessage(R.r_string.generate_report_success + "\n" + R.r_string.file_path + "\n" + path.Replace('\\', '/'))
        .SetPositiveButton(R.r_string.ok, () => { OnClickCancelButton(); })
        .SetNegativeButton(R.r_string.open, () => { Process.Start(path); OnClickCancelButton(); })
        .Show();
    }

    private void InitUIText()
    {
        generateReportButtonText.text = R.r_string.generate_report;
        cancelButtonText.text = R.r_string.cancel;
    }

    public void OnClickGenerateReportButton()
    {

        // An empty or whitespace path means the save dialog was cancelled, and nothing is
        // generated.
        StandaloneFileBrowser.SaveFilePanelAsync("Save File", "", mainController.GetDefaultReportFileName(), "pdf", path =>
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                StartCoroutine(GenerateReport(path));
            }
        });
    }

    public void OnClickCancelButton()
    {
        // Destroying the GameObject also removes the controller component it carries.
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

    public void OnCommentTextChanged(string text)
    {
        // Keeps the controller's slot for the current page and the printed comment text in step
        // with the input field.
        mainController.EditCommentText = text;
        commentText.text = text;
    }
}
