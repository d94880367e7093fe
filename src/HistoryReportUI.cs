/*
 * Runs the history-report screen as a numbered step flow: pick a user, pick an evaluation, pick a
 * record, then preview. HistoryReportController holds the data and the selections. The step starts
 * at 0. The site's report form decides whether the screen opens on a general/radar type selector
 * or goes straight to step 1. NextStep and PreStep move the step and HistoryReportStep shows the
 * matching panel. Members who are not team managers skip user selection with themselves as the
 * user. Choosing a record downloads its files before the report prefab for the site's form is
 * shown.
 */
using KinmasMaster.Models;
using MoxiEnum;
using static R;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HistoryReportUI : MonoBehaviour {

    HistoryReportController mainController;

    ProgressDialog pd;

    // For general type
    public TMP_Text reportTypeSelectorTitleText;

    public TMP_Text reportTypeSelectorCancelButtonText;

    public TMP_Text selectUserTitleText;
    public Text searchUserPlaceholderText;
    public TMP_Text selectUserPreviousButtonText;
    public TMP_Text selectUserCancelButtonText;

    public TMP_Text selectClassTitleText;
    public Text searchClassPlaceholderText;
    public TMP_Text selectClassPreviousButtonText;
    public TMP_Text selectClassCancelButtonText;

    public TMP_Text selectRecordTitleText;
    public Text searchRecordPlaceholderText;
    public TMP_Text selectRecordPreviousButtonText;

    public GameObject reportTypeSelectorPanel;
    public StringListView reportTypeSelectorListView;
    public Button rtsCancelButton;

    public GameObject generalReportPanel;
    /// <summary>
    /// Values of step, which holds 0 until the first NextStep.
    /// </summary>
    const int STEP_0_BACK_TO_REPORT_TYPE_SELECTOR = 0;
    const int STEP_1_SELECT_USER = 1;
    const int STEP_2_SELECT_CLASS = 2;
    const int STEP_3_SELECT_RECORD = 3;
    const int STEP_4_PREVIEW_REPORT = 4;
    int step;

    public GameObject selectUserPanel;
    public UserSelectorListView userSelectorListView;
    public Button suPreviousButton;
    public Button suCancelButton;

    public GameObject selectClassPanel;
    public EvaluationSelectorListView evaluationSelectorListView;
    public Button scPreviousButton;
    public Button scCancelButton;

    public GameObject selectRecordPanel;
    public EvaluationRecordListView evaluationRecordSelectorListView;

    /* Radar Report ***************************************/
    public RadarReportUI radarReportUI;
    /*******************************************************/

    private void Start() {
        mainController = this.GetComponent<HistoryReportController>();

        InitUIText();

        // General and MM sites go straight to the step flow; MelnoTix and DALNETRO first pick
        // between general and radar reports.
        switch (mainController.KinmasReportForm) {
            default:
                break;
            case KinmasReportForm.General:
            case KinmasReportForm.MM:
                ShowGeneralReport();
                break;
            case KinmasReportForm.MelnoTix:
            case KinmasReportForm.DALNETRO:
                ShowReportTypeSelector();
                break;
        }
    }

    void InitUIText() {
        reportTypeSelectorTitleText.text = r_string.select_report_type;
        reportTypeSelectorCancelButtonText.text = r_string.cancel;

        selectUserTitleText.text = r_string.select_user;
        searchUserPlaceholderText.text = r_string.search;
        selectUserPreviousButtonText.text = r_string.previous;
        selectUserCancelButtonText.text = r_string.cancel;

        selectClassTitleText.text = r_string.select_evaluation;
        searchClassPlaceholderText.text = r_string.search;
        selectClassPreviousButtonText.text = r_string.previous;
        selectClassCancelButtonText.text = r_string.cancel;

        selectRecordTitleText.text = r_string.select_record;
        searchRecordPlaceholderText.text = r_string.search;
        selectRecordPreviousButtonText.text = r_string.previous;
    }

    public void OnClickHomeButton() {
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickCancelButton() {
        GameManager.Instance.LoadHomeScene();
    }

    /// <summary>
    /// Previous buttons on every panel share this handler and step back one.
    /// </summary>
    public void OnClickPreviousButtonGeneralReport() {
        PreStep();
    }

    void ShowReportTypeSelector() {
        reportTypeSelectorPanel.SetActive(true);

        reportTypeSelectorListView.SetValue(new string[] { r_string.report_type_general, r_string.report_type_radar });
        // Each call reassigns the click handler, replacing the previous one. Matching is done on
        // the localized item text. Choosing general advances from step 0 to 1.
        reportTypeSelectorListView.onItemClick = (_, p, item) => {
            if (item == r_string.report_type_general) {
                ShowGeneralReport();
            } else if (item == r_string.report_type_radar) {
                ShowRadarReportPanel();
            }
            reportTypeSelectorPanel.SetActive(false);
        };
    }

    void ShowGeneralReport() {
        NextStep();
    }

    void NextStep() {
        // The step has no bounds check; every move re-renders the panel for the new value.
        step++;
        HistoryReportStep();
    }

    void PreStep() {
        step--;
        HistoryReportStep();
    }

    void HistoryReportStep() {
        Debug.Log(step);

        // The general panel is switched on first, so the step-0 case has to turn it back off.
        generalReportPanel.SetActive(true);
        switch (step) {
            default:
                break;
            // This step is reached by Previous from user selection, which only the type-selector
            // forms show.
            case STEP_0_BACK_TO_REPORT_TYPE_SELECTOR:
                generalReportPanel.SetActive(false);
                ShowReportTypeSelector();
                break;
            case STEP_1_SELECT_USER:
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager) {
                    ShowSelectUserPanel();
                    CloseSelectClassPanel();
                } else {
                    // For member select himself evaluation
                    mainController.SelectedUser = DBHelper.Instance.teamMemberInfoDao.Get(KinmasPrefs.GetAccountInfo().team_id, KinmasPrefs.GetMemberID());
                    NextStep();
                }
                break;
            case STEP_2_SELECT_CLASS:
                ShowSelectClassPanel();
                CloseSelectUserPanel();
                CloseSelectRecordPanel();
                break;
            case STEP_3_SELECT_RECORD:
                ShowSelectRecordPanel();
                CloseSelectClassPanel();
                break;
            case STEP_4_PREVIEW_REPORT:
                ShowPreviewReport();
                break;
        }
    }

    void ShowSelectUserPanel() {
        selectUserPanel.SetActive(true);
        InitUserSelectorListView();
        // General and MM have no type selector to return to, so only Cancel is shown; MelnoTix
        // and DALNETRO show Previous instead.
        switch (mainController.KinmasReportForm) {
            default:
                break;
            case KinmasReportForm.General:
            case KinmasReportForm.MM:
                suPreviousButton.gameObject.SetActive(false);
                suCancelButton.gameObject.SetActive(true);
                break;
            case KinmasReportForm.MelnoTix:
            case KinmasReportForm.DALNETRO:
                suPreviousButton.gameObject.SetActive(true);
                suCancelButton.gameObject.SetActive(false);
                break;
        }
    }

    void CloseSelectUserPanel() {
        selectUserPanel.SetActive(false);
    }

    void InitUserSelectorListView() {
        userSelectorListView.SetValue(mainController.GetUserValue());
        userSelectorListView.onItemClick = (_, p, item) => {
            mainController.SelectedUser = item;
            NextStep();
        };
    }

    public void OnSearchUserTextChange(string s) {
        userSelectorListView.SetValue(mainController.GetUserValue(s));
    }

    void ShowSelectClassPanel() {
        selectClassPanel.SetActive(true);
        InitEvaluationSelectorListView();

        // Previous is shown only to team managers and Cancel only to Normal members. Any other
        // identity value shows neither.
        scPreviousButton.gameObject.SetActive(KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager);
        scCancelButton.gameObject.SetActive(KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.Normal);
    }

    void CloseSelectClassPanel() {
        selectClassPanel.SetActive(false);
    }

    void InitEvaluationSelectorListView() {
        evaluationSelectorListView.SetValue(mainController.GetEvaluationValue());
        evaluationSelectorListView.onItemClick = (_, p, item) => {
            mainController.SelectedClass = item;
            NextStep();
        };
    }

    public void OnSearchClassTextChange(string s) {
        evaluationSelectorListView.SetValue(mainController.GetEvaluationValue(s));
    }

    void ShowSelectRecordPanel() {
        selectRecordPanel.SetActive(true);
        InitEvaluationRecordSelectorListView();
    }

    void CloseSelectRecordPanel() {
        selectRecordPanel.SetActive(false);
    }

    void InitEvaluationRecordSelectorListView() {
        evaluationRecordSelectorListView.SetValue(mainController.GetEvaluationRecordValue());
        // The dialog covers the record query and the file downloads. If a download fails, the
        // alert's OK steps back from record selection to class selection.
        evaluationRecordSelectorListView.onItemClick = (_, p, item) => {
            pd = new ProgressDialog.Builder().Show();
            mainController.SetSelectEvaluationRecordList(item, (isSuccess) => {
                pd?.Dismiss();
                pd = null;
                if (isSuccess) {
                    NextStep();
                } else {
                    new AlertDialog.Builer().SetTitle(r_string.error).SetMessage(r_string.error_download_fail).SetPositiveButton(r_string.ok, () => PreStep()).Show();
                }
            });
        };
    }

    public void OnSearchRecordTextChange(string s) {
        evaluationRecordSelectorListView.SetValue(mainController.GetEvaluationRecordValue(s));
    }

    public void ShowPreviewReport() {
        // The step drops back to 3 at once, re-showing the record list, so the step never rests at
        // 4 and closing the report returns to record selection. General and MM share ReportUI,
        // which takes the form as an argument.
        PreStep();
        switch (mainController.KinmasReportForm) {
            default:
                break;
            case KinmasReportForm.General:
            case KinmasReportForm.MM:
                var reportUi = Instantiate(Resources.Load<GameObject>("Prefab/Report")).GetComponent<ReportUI>();
                reportUi.PreviewReport(mainController.SelectedUser, mainController.SelectedRecordList, mainController.KinmasReportForm);
                break;
            case KinmasReportForm.MelnoTix:
                var reportMelnoTixui = Instantiate(Resources.Load<GameObject>("Prefab/ReportMelnoTix")).GetComponent<ReportMelnoTixUI>();
                reportMelnoTixui.PreviewReport(mainController.SelectedUser, mainController.SelectedRecordList);
                break;
            case KinmasReportForm.DALNETRO:
                var reportDalnetroUi = Instantiate(Resources.Load<GameObject>("Prefab/ReportDALNETRO")).GetComponent<ReportDalnetroUI>();
                reportDalnetroUi.PreviewReport(mainController.SelectedUser, mainController.SelectedRecordList);
                break;
        }
    }

    void ShowRadarReportPanel() {
        radarReportUI.gameObject.SetActive(true);
        radarReportUI.Show();
        // Closing the radar report returns to the type selector with the step still at 0.
        radarReportUI.OnCloseListener = () => {
            ShowReportTypeSelector();
        };
    }
}
