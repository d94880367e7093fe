/*
 * Runs the comparison screen's charts and toolbar. When ComparisonAngleController reports a
 * successful load, this class asks it to draw the charts. Update shows the record button only when
 * exactly one position is selected, and, for two listed site ids, shows the export button when any
 * position is selected. The buttons reopen the record selector canvas, save a report screenshot,
 * export angle data, switch the showcase between avatar and video, or return home; report and
 * export results appear in dialogs that offer to open the saved path.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ComparisonAngleUIController : MonoBehaviour
{
    public GameObject recordSelectorCanvas;
    public Toggle[] positionSelectors;
    public Button recordButton;
    public Button exportButton;

    private ComparisonAngleController mainController;
    /// <summary>
    /// Number of chart draw completions reported through OnDrawComplete.
    /// </summary>
    private int completeCount;
    private ProgressDialog pd;

    public Text comparisonAngleTitleText;
    public Text screenshotButtonText;
    public Text stratLine1Text;
    public Text endLine1Text;
    public Text stratLine2Text;
    public Text endLine2Text;
    public Text exportButtonText;
    private void Start()
    {
        mainController = GetComponent<ComparisonAngleController>();
        mainController.onLoadFileComplete += (isSuccess) =>
        {
            if (isSuccess)
            {
                InitChart();
            }
        };
        InitUIText();
    }

    /// <summary>
    /// Export is offered only to accounts whose site id matches one of two fixed ids.
    /// </summary>
    private bool CheckSitePermission()
    {
        return KinmasPrefs.GetAccountInfo().site_id == "aad6a8ec-df99-4609-887a-9d648f482237" ||
               KinmasPrefs.GetAccountInfo().site_id == "eb352a5e-4272-4923-81c5-5e9111ccff8d";

    }

    private void Update()
    {
        recordButton.gameObject.SetActive(mainController.selectPositionCount == 1);
        if (CheckSitePermission())
        {
            // For other sites this code never changes the export button's active state, so it
            // keeps whatever state the scene gave it.
            exportButton.gameObject.SetActive(mainController.selectPositionCount > 0);
        }
    }

    #region Button Callback
    public void OnClickGenerateReportButton()
    {
        // GenerateReport returns the saved file path. Backslashes become forward slashes only in
        // the message text; the Open button starts the unchanged path.
        string path = mainController.GenerateReport();
        new AlertDialog.Builer()
                        .SetTitle(R.r_string.message)
                        .SetMessage(R.r_string.screenshot_success + "\n" + R.r_string.file_path + "\n" + path.Replace('\\', '/'))
                        .SetPositiveButton(R.r_string.ok, null)
                        .SetNegativeButton(R.r_string.open, () => System.Diagnostics.Process.Start(path))
                        .Show();
    }

    public void OnClickExportButton()
    {
        // A local dialog, separate from the pd field, closed in the export callback that receives
        // the output directory.
        ProgressDialog pd = new ProgressDialog.Builder()
                        .SetMessage(R.r_string.exporting)
                        .Show();
        mainController.ExportAngleData((dir) =>
        {
            pd.Dismiss();
            new AlertDialog.Builer()
                       .SetTitle(R.r_string.message)
                       .SetMessage(String.Format(R.r_string.msg_export, dir))
                       .SetPositiveButton(R.r_string.ok, null)
                       .SetNegativeButton(R.r_string.open, () => System.Diagnostics.Process.Start(dir))
                       .Show();
        });
    }

    private void InitUIText()
    {
        comparisonAngleTitleText.text = R.r_string.comparison_angle;
        screenshotButtonText.text = R.r_string.screenshot;
        stratLine1Text.text = R.r_string.start;
        endLine1Text.text = R.r_string.end;
        stratLine2Text.text = R.r_string.start;
        endLine2Text.text = R.r_string.end;
        exportButtonText.text = R.r_string.export;
    }

    public void OnClickLogoButton()
    {
        recordSelectorCanvas.SetActive(true);
    }

    public void OnClickCloseButton()
    {
        GameManager.Instance.LoadHomeScene();
    }
    #endregion

    private void InitChart()
    {
        mainController.InitChart(OnDrawComplete);
    }

    /// <summary>
    /// The count is never reset, so only the second completion since Start reaches the dismiss
    /// step; after two draws completeCount is 2 and any open dialog is closed, and later calls do
    /// nothing more.
    /// </summary>
    private void OnDrawComplete()
    {
        completeCount++;
        if (completeCount == 2)
        {
            if (pd != null)
            {
                pd.Dismiss();
                pd = null;
            }
        }
    }

    public void OnClickVideoPlayButton(ShowcaseUI showcase)
    {
        showcase.OnClickPlayButton();
    }

    /// <summary>
    /// Mode 0 selects the avatar view and 1 the video view; any other value does nothing.
    /// </summary>
    public void OnClickShowcaseOption(int mode)
    {
        switch (mode)
        {
            case 0:
                mainController.ChangeMode(ShowcaseUI.Mode.Avatar);
                break;
            case 1:
                mainController.ChangeMode(ShowcaseUI.Mode.Video);
                break;
        }
    }
}
