/*
 * Shows and exports the evaluation report held by the ReportDalnetroController on the same
 * GameObject. PreviewReport initializes the controller and fills the header. Each page change
 * calls the controller and then RefreshReport, which redraws the angle views, total score,
 * exercise name and comment texts. Export walks every page from the first, generating output for
 * each one in a coroutine, then shows a result dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KinmasMaster.Models;
using System.IO;
using TMPro;
using SFB;

public class ReportDalnetroUI : MonoBehaviour
{
    /// <summary>
    /// Fetched lazily in both Awake and PreviewReport, so either may run first.
    /// </summary>
    private ReportDalnetroController mainController;

    public Text reportTitleText;
    public Text subjectText;
    public Text testDateText;
    public Text testerText;
    public ReportMelnoTixAnglePositionView[] anglePositionViewArray;
    public TMP_Text scoresText;
    public Text exerciseInfoText;
    public Text commentText;
    public Text suggestText;
    public Button prePageButton;
    public Button nextPageButton;
    public InputField commentInputField;
    public InputField suggestInputField;

    public TMP_Text subjectTitleText;
    public TMP_Text dateTitleText;
    public TMP_Text testerTitleText;
    public TMP_Text scoresTitleText;
    public TMP_Text diagnosisTitleText;
    public TMP_Text suggestTitleText;
    public TMP_Text generateReportButtonText;
    public TMP_Text cancelButtonText;

    void Awake()
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportDalnetroController>();
        }
        InitUIText();
    }
    void Update()
    {
        // Checked every frame, so the page buttons hide themselves on the first and last page.
        prePageButton.gameObject.SetActive(!mainController.IsFisrtPage);
        nextPageButton.gameObject.SetActive(!mainController.IsLastPage);
    }
    public void PreviewReport(team_member_info user, List<member_evaluation_record> recordList)
    {
        if (mainController == null)
        {
            mainController = GetComponent<ReportDalnetroController>();
        }

        // recordList must be non-empty; the header below reads its first record.
        mainController.Init(user, recordList);

        this.reportTitleText.text = DBHelper.Instance.siteInfoDao.Get(new string[] { recordList[0].site_id }).site_name;
        this.subjectText.text = user.name;
        this.testDateText.text = KinmasUtil.GetCurrentTimeZoneDatetime(recordList[0].eval_datetime);
        this.testerText.text = mainController.Tester.name;

        RefreshReport();
    }
    private void RefreshReport()
    {
        member_evaluation_record record = mainController.CurrentRecord;

        // Views are looked up again on each refresh rather than kept from the inspector.
        anglePositionViewArray = GetComponentsInChildren<ReportMelnoTixAnglePositionView>();

        foreach (ReportMelnoTixAnglePositionView pv in anglePositionViewArray)
        {
            // A position missing from ReportData throws KeyNotFoundException, and the catch shows
            // it as no angle with score 0 at level 0.
            try
            {
                var reportData = mainController.ReportData[pv.anglePosition];
                float scores = reportData.level.evaluation_score;
                pv.SetScores(scores, reportData.level.evaluation_level);
                if (reportData.level.evaluation_fix_level == 0)//第0等級時
                {
                    pv.SetAngle(reportData.angle);
                }
                else
                {
                    // A nonzero fix level means the level was set, not derived from the angle, so
                    // no angle is shown.
                    pv.SetNoAngle();
                }
            }
            catch (System.Exception)
            {
                pv.SetNoAngle();
                pv.SetScores(0, 0);
                continue;
            }
        }
        scoresText.text = mainController.TotalScores.ToString();
        // Totals below 60 are shown in red.
        if (mainController.TotalScores < 60)
        {
            scoresText.color = Color.red;
        }
        else
        {
            scoresText.color = Color.black;
        }
        site_class_info exerciseClass = DBHelper.Instance.siteClassInfoDao.Get(new string[] { record.site_id, record.site_class_id });
        site_exercise_info exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id, record.site_exercise_id);
        this.exerciseInfoText.text = string.Format("{0} / {1}", exerciseClass.class_name, exerciseInfo.exercise_name);

        if (mainController.Comments != null)
        {
            // Filled only when empty, so text the user edited on a page survives page changes.
            if (string.IsNullOrEmpty(mainController.EditCommentText))
            {
                mainController.EditCommentText = mainController.Comments.evaluation_comment;
            }

            if (string.IsNullOrEmpty(mainController.EditSuggestText))
            {
                mainController.EditSuggestText = mainController.Comments.evaluation_suggest;
            }
        }
        else
        {
            // Without standard texts the page keeps what the user typed on it.
            mainController.EditCommentText = mainController.EditCommentText ?? "";
            mainController.EditSuggestText = mainController.EditSuggestText ?? "";
        }

        this.commentText.text = mainController.EditCommentText;
        this.suggestText.text = mainController.EditSuggestText;
        this.commentInputField.text = mainController.EditCommentText;
        this.suggestInputField.text = mainController.EditSuggestText;

    }

    /// <summary>
    /// Runs as a coroutine, so the progress dialog stays up while pages are produced.
    /// </summary>
    IEnumerator GenerateReport(string path)
    {
        var pd = new ProgressDialog.Builder().SetMessage(R.r_string.generating).Show();

        mainController.BeginGenerateReport(path);
        mainController.ChangePage(1);
        RefreshReport();

        // Each pass waits 0.1 s, generates the current page, then moves on. The last page is
        // generated after the loop, so a single record skips the loop entirely.
        while (!mainController.IsLastPage)
        {
            yield return new WaitForSeconds(0.1f);
            mainController.GenerateReport();
            OnClickNextPageButton();
        }
        yield return new WaitForSeconds(0.1f);
        mainController.GenerateReport();
        // Restores the page saved in BeginGenerateReport before the view is redrawn.
        mainController.EndGenerateReport();
        RefreshReport();

        pd.Dismiss();

        new AlertDialog.Builer()
            .SetTitle(R.r_string.message)
            .SetMessage(R.r_string.generate_report_success + "\n" + R.r_string.file_path + "\n" + path.Replace('\\', '/'))
            .SetPositiveButton(R.r_string.ok, () =>
            {
                OnClickCancelButton();
            })
            .SetNegativeButton(R.r_string.open, () =>
            {
                 // Passes the saved file path to Process.Start, then closes the report.
                 System.Diagnostics.Process.Start(path);
                OnClickCancelButton();
            })
            .Show();
    }

    private void InitUIText()
    {
        generateReportButtonText.text = R.r_string.generate_report;
        cancelButtonText.text = R.r_string.cancel;
    }
    public void OnClickGenerateReportButton()
    {
        StandaloneFileBrowser.SaveFilePanelAsync("Save File",
                  "", mainController.GetDefaultReportFileName(), "pdf", (string path) =>
                  {
                      // A null or whitespace path from the save panel starts no export.
                      if (!string.IsNullOrWhiteSpace(path)) {
                          StartCoroutine(GenerateReport(path));
                      }
                  });
    }
    public void OnClickCancelButton()
    {
        // Destroys the whole GameObject, including the controller on it.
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
        // Stored for the current page only, and mirrored to the display text.
        mainController.EditCommentText = text;
        commentText.text = text;
    }
    public void OnSuggestTextChanged(string text)
    {
        mainController.EditSuggestText = text;
        suggestText.text = text;
    }
}
