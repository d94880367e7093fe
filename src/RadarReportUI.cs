/*
 * Runs a step-driven report wizard whose panels are shown one at a time: a top-level counter moves
 * from choosing a team member (only when the controller says the user is a team manager), to
 * choosing up to five saved report records, to a preview. Creating a record opens a draft list
 * that two sub-wizards fill: one walks behaviour type then level, the other walks class, exercise
 * and evaluation record. Each list click stores the picked item in a Selected* property on
 * RadarReportController and advances its own counter, so that controller carries the selection
 * state between panels and later calls. Show must be called to start; it localizes the texts and
 * moves the counter from 0 to 1, and returning to 0 closes the panel and fires OnCloseListener.
 */
using System;
using System.Collections.Generic;
using KinmasMaster.Models;
using MoxiEnum;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RadarReportUI : MonoBehaviour {
    
    /// <summary>
    /// Fetched in Awake from the same GameObject; it supplies every list's data and receives every
    /// selection, so all panels share state through it.
    /// </summary>
    private RadarReportController mainController;

    /// <summary>
    /// Progress dialog tracked while PreviewReport waits for its callback; an earlier one is
    /// dismissed before a new one is made, so at most one is tracked.
    /// </summary>
    private ProgressDialog pd;

    /// <summary>
    /// These label fields are written by InitUIText, so each one must be assigned in the Inspector.
    /// </summary>
    public TMP_Text selectUserTitleText;
    public Text searchUserPlaceholderText;
    public TMP_Text selectUserPreviousButtonText;

    public TMP_Text selectReportRecordTitleText;
    public TMP_Text addReportRecordButtonText;
    public TMP_Text selectReportRecordPreviewButtonText;
    public TMP_Text selectReportRecordPreviousButtonText;

    public TMP_Text createReportRecordTitleText;
    public TMP_Text createReportRecordButtonText;
    public TMP_Text createReportRecordCancelButtonText;
    
    public TMP_Text selectHumanBehaviorsTypeTitleText;
    public Text     searchHumanBehaviorsTypePlaceholderText;
    public TMP_Text selectHumanBehaviorsTypePreviousButtonText;
    public TMP_Text selectHumanBehaviorsLevelTitleText;
    public Text     searchHumanBehaviorsLevelPlaceholderText;
    public TMP_Text selectHumanBehaviorsLevelPreviousButtonText;

    public TMP_Text selectClassTitleText;
    public Text     searchClassPlaceholderText;
    public TMP_Text selectClassPreviousButtonText;

    public TMP_Text selectExerciseTitleText;
    public Text     searchExercisePlaceholderText;
    public TMP_Text selectExercisePreviousButtonText;
    
    public TMP_Text selectRecordTitleText;
    public Text     searchRecordPlaceholderText;
    public TMP_Text selectRecordPreviousButtonText;

    public TMP_Text enterReportRecordNameTitle;
    public Text     enterReportRecordNamePlaceholderText;
    public TMP_Text enterReportRecordNameCreateButton;
    public TMP_Text enterReportRecordNameCancelButton;
    
    public GameObject reportPanel;
    
    /// <summary>
    /// Values of step; ReportStep matches only these four, so a value outside 0–3 just leaves the
    /// report panel active with nothing else changed.
    /// </summary>
    private const int STEP_0_CLOSE = 0;
    private const int STEP_1_SELECT_USER = 1;
    private const int STEP_2_SELECT_REPORT_RECORD = 2;
    private const int STEP_3_PREVIEW_REPORT = 3;
    
    /// <summary>
    /// Starts at the int default 0, so the first Show lands on 1; after a close it is 0 again, so a
    /// later Show restarts the same way.
    /// </summary>
    private int step;
    
    public GameObject selectUserPanel;
    public UserSelectorListView userSelectorListView;
    
    public GameObject selectReportRecordPanel;
    public RadarReportRecordListView radarReportRecordListView;
    public Button previewButton;
    /// <summary>
    /// Used both as the list view's selection cap and as the number formatted into the error shown
    /// when one more selection is refused.
    /// </summary>
    private const int MAX_RECORD_COUNT = 5;

    public GameObject createReportRecordPanel;
    public RadarReportContentListView radarReportContentListView;
    /// <summary>
    /// Draft items of the record being created; a new list is made each time the create panel
    /// opens, and the list view is handed this same instance on every refresh.
    /// </summary>
    private List<RadarReportContentData> currentReportContent;
    /// <summary>
    /// Minimum item count checked by CheckReportContent; it holds 1 until ShowAddReportContentPanel
    /// sets it for a form, and then keeps the last value set.
    /// </summary>
    private int ContentCountLimit = 1;

    public GameObject addReportContentPanel;

    public GameObject enterReportRecordNamePanel;
    public InputField reportNameInputField;

    public GameObject humanBehaviorsPanel;
    /// <summary>
    /// Sub-steps of the behaviour selector: 0 closes it with nothing added, 1 and 2 show the type
    /// and level lists, 3 closes it and adds an item.
    /// </summary>
    private const int Human_Behaviors_Record_Selector_STEP_0_CLOSE = 0;
    private const int Human_Behaviors_Record_Selector_STEP_1_SELECT_TYPE = 1;
    private const int Human_Behaviors_Record_Selector_STEP_2_SELECT_LEVEL = 2;
    private const int Human_Behaviors_Record_Selector_STEP_3_FINISH = 3;

    /// <summary>
    /// Reset to 0 each time the behaviour selector opens, then advanced to 1.
    /// </summary>
    private int humanBehaviorsRecordSelectorStep ;

    public GameObject selectHumanBehaviorsTypePanel;
    public HumanBehaviorsTypeSelectorListView humanBehaviorsTypeSelectorListView;

    public GameObject selectHumanBehaviorsLevelPanel;
    public HumanBehaviorsLevelSelectorListView humanBehaviorsLevelSelectorListView;

    public GameObject evaluationRecordPanel;
    /// <summary>
    /// Sub-steps of the evaluation selector: 0 closes it with nothing added, 1–3 show the class,
    /// exercise and record lists, 4 closes it and adds an item.
    /// </summary>
    private const int Evaluation_Record_Selector_STEP_0_CLOSE           = 0;
    private const int Evaluation_Record_Selector_STEP_1_SELECT_CLASS    = 1;
    private const int Evaluation_Record_Selector_STEP_2_SELECT_EXERCISE = 2;
    private const int Evaluation_Record_Selector_STEP_3_SELECT_RECORD   = 3;
    private const int Evaluation_Record_Selector_STEP_4_FINISH          = 4;

    /// <summary>
    /// Reset to 0 each time the evaluation selector opens, then advanced to 1.
    /// </summary>
    private int evaluationRecordSelectorStep ;

    public GameObject selectClassPanel;
    public EvaluationSelectorListView evaluationSelectorListView;

    public GameObject selectExercisePanel;
    public ExerciseSelectorListView exerciseSelectorListView;

    public GameObject selectRecordPanel;
    public EvaluationRecordListView evaluationRecordSelectorListView;

    #region REPORT_FUNCTION_FLOW

    /// <summary>
    /// Invoked by ReportStep when the step reaches 0, just before the report panel is hidden;
    /// null-conditional, so it may be left unset.
    /// </summary>
    public Action OnCloseListener { get; set; }
    
    #endregion

    #region BASE_FUNCTION

    /// <summary>
    /// Requires a RadarReportController on the same GameObject; every other method reaches the
    /// controller through this field.
    /// </summary>
    private void Awake() {
        mainController = GetComponent<RadarReportController>();
    }

    /// <summary>
    /// Runs on each Show, so every label is refreshed from R.r_string whenever the wizard opens.
    /// </summary>
    private void InitUIText() {
        selectUserTitleText.text                        = R.r_string.select_user;
        searchUserPlaceholderText.text                  = R.r_string.search;
        selectUserPreviousButtonText.text               = R.r_string.previous;
        
        selectReportRecordTitleText.text                = R.r_string.select_report_record;
        addReportRecordButtonText.text                  = R.r_string.create_report_record;
        selectReportRecordPreviewButtonText.text        = R.r_string.preview_report;
        selectReportRecordPreviousButtonText.text       = R.r_string.previous;
        
        createReportRecordTitleText.text                = R.r_string.create_report_record;
        createReportRecordButtonText.text               = R.r_string.create_report_record;
        createReportRecordCancelButtonText.text         = R.r_string.cancel;
        
        selectHumanBehaviorsTypeTitleText.text          = R.r_string.select_human_behaviors_type;
        searchHumanBehaviorsTypePlaceholderText.text    = R.r_string.search;
        selectHumanBehaviorsTypePreviousButtonText.text = R.r_string.previous;
        selectHumanBehaviorsLevelTitleText.text         = R.r_string.select_human_behaviors_level;
        searchHumanBehaviorsLevelPlaceholderText.text   = R.r_string.search;
        selectHumanBehaviorsLevelPreviousButtonText.text= R.r_string.previous;

        selectClassTitleText.text                       = R.r_string.select_evaluation;
        searchClassPlaceholderText.text                 = R.r_string.search;
        selectClassPreviousButtonText.text              = R.r_string.previous;

        selectExerciseTitleText.text                    = R.r_string.select_exercise;
        searchExercisePlaceholderText.text              = R.r_string.search;
        selectExercisePreviousButtonText.text           = R.r_string.previous;

        selectRecordTitleText.text                      = R.r_string.select_record;
        searchRecordPlaceholderText.text                = R.r_string.search;
        selectRecordPreviousButtonText.text             = R.r_string.previous;
        
        enterReportRecordNameTitle.text                 = R.r_string.enter_report_record_name_title;
        enterReportRecordNamePlaceholderText.text       = R.r_string.enter_report_record_name_placeholder;
        enterReportRecordNameCreateButton.text          = R.r_string.create_report_record;
        enterReportRecordNameCancelButton.text          = R.r_string.cancel;
    }

    #endregion

    #region UI_EVENT_LISTENER

    public void OnClickPreviousButton() {
        PreStep();
    }

    public void OnClickNextButton() {
        NextStep();
    }

    public void OnClickAddReportContentButton() {
        ShowAddReportContentPanel();
    }

    /// <summary>
    /// The record list is hidden before the create panel opens, so the two are never shown
    /// together.
    /// </summary>
    public void OnClickCreateReportRecordButton() {
        CloseSelectReportRecordPanel();
        ShowCreateReportRecordPanel();
    }

    /// <summary>
    /// Unlike the Next button, this path first hands the chosen records to the controller before
    /// showing the preview.
    /// </summary>
    public void OnClickPreviewReportButton() {
        PreviewReport();
    }

    public void OnClickPreviousButtonEvaluationRecordSelector() {
        EvaluationRecordSelectorPreStep();
    }

    public void OnClickNextButtonEvaluationRecordSelector() {
        EvaluationRecordSelectorNextStep();
    }

    public void OnClickPreviousButtonHumanBehaviorsRecordSelector() {
        HumanBehaviorsRecordSelectorPreStep();
    }

    public void OnClickNextButtonHumanBehaviorsRecordSelector() {
        HumanBehaviorsRecordSelectorNextStep();
    }

    /// <summary>
    /// CloseCreateReportRecordPanel clears the draft, so cancelling discards every added item;
    /// showing the list again also re-disables the preview button.
    /// </summary>
    public void OnClickCancelButtonCreateReportRecord() {
        CloseCreateReportRecordPanel();
        ShowSelectReportRecordPanel();
    }
    
    /// <summary>
    /// Only checks the draft's size; naming and saving happen after the name panel's create button.
    /// </summary>
    public void OnClickCreateButtonCreateReportRecord() {
        CheckReportContent();
    }

    /// <summary>
    /// The entered name is passed as typed; no check on an empty name is made here.
    /// </summary>
    public void OnClickCreateButtonCreateReportRecordReportName() {
        CreateReportRecord();
    }

    public void OnClickCancelButtonCreateReportRecordReportName() {
        CloseEnterReportRecordNamePanel();
    }
    
    #endregion

    #region REPORT_FUNCTION_FLOW

    /// <summary>
    /// Entry point: labels first, then NextStep moves step from 0 to 1 and ReportStep shows the
    /// first panel.
    /// </summary>
    public void Show() {
        InitUIText();
        NextStep();
    }

    private void NextStep() {
        step++;
        ReportStep();
    }

    /// <summary>
    /// Non-managers never stop at step 1, so backing out of step 2 goes 2 → 1 → forced to 0 and
    /// closes the wizard, while a manager lands on the user list again.
    /// </summary>
    private void PreStep() {
        step--;
        if ( !mainController.IsTeamManager && step == 1 ) {
            step = 0;
        }
        ReportStep();
    }
    
    /// <summary>
    /// The report panel is activated before the switch so every step runs with it visible; only the
    /// close case deactivates it again.
    /// </summary>
    private void ReportStep() {
        
        Debug.Log( "Radar Report Step : " + step );

        reportPanel.SetActive(true);
        
        switch ( step ) {
            case STEP_0_CLOSE:
                OnCloseListener?.Invoke();
                reportPanel.SetActive(false);
                break;
            
            // For a non-manager NextStep is called from inside this switch, re-entering ReportStep
            // with step 2, so step 1 is passed through without a panel.
            case STEP_1_SELECT_USER:
                if ( mainController.IsTeamManager ) {
                    ShowSelectUserPanel();
                    CloseSelectReportRecordPanel();
                } else { 
                    NextStep();
                }
                break;
            
            case STEP_2_SELECT_REPORT_RECORD:
                ShowSelectReportRecordPanel();
                CloseSelectUserPanel();
                break;
            
            // Only instantiates the preview; no records are handed to the controller here, unlike
            // the PreviewReport path.
            case STEP_3_PREVIEW_REPORT:
                ShowPreviewReport();
                break;
        }
    }

    #endregion

    #region SELECT_USER

    private void ShowSelectUserPanel() {
        selectUserPanel.SetActive(true);
        InitUserSelectorListView();
    }

    private void CloseSelectUserPanel() {
        selectUserPanel.SetActive(false);
    }

    /// <summary>
    /// The list is rebuilt each time the panel opens; a click stores the item via an as-cast to
    /// team_member_info (null for any other type) and moves to step 2.
    /// </summary>
    private void InitUserSelectorListView() {
        userSelectorListView.SetValue( mainController.GetUserValue() );
        userSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedUser = item as team_member_info;
            NextStep();
        });
    }

    /// <summary>
    /// Filtering only rebinds the data; the click handler set in InitUserSelectorListView stays in
    /// place.
    /// </summary>
    public void OnSearchUserTextChange( string s ) {
        userSelectorListView.SetValue( mainController.GetUserValue( s ) );
    }

    #endregion

    #region RADAR_REPORT_RECORD

    /// <summary>
    /// Preview stays disabled until the selection listener sees at least one selected record.
    /// </summary>
    private void ShowSelectReportRecordPanel() {
        previewButton.interactable = false;
        
        selectReportRecordPanel.SetActive(true);
        InitRadarReportRecordListView();
    }

    private void CloseSelectReportRecordPanel() {
        selectReportRecordPanel.SetActive(false);
    }

    /// <summary>
    /// MaxSelectCount is set after Init and before SetValue; the selected listener recomputes the
    /// preview button from SelectedRecordList.Count on each change.
    /// </summary>
    private void InitRadarReportRecordListView() {
        radarReportRecordListView.Init();
        radarReportRecordListView.MaxSelectCount     = MAX_RECORD_COUNT;
        radarReportRecordListView.SetValue( mainController.GetReportRecordListValue() );
        radarReportRecordListView.onItemSelectedListener = (() => {
            previewButton.interactable = radarReportRecordListView.SelectedRecordList.Count > 0;
        });
        // Fires when the list view refuses a selection; the message is formatted with
        // MAX_RECORD_COUNT, for example 5.
        radarReportRecordListView.onItemSelectedFailListener = () => {
            new AlertDialog.Builer()
                .SetTitle(R.r_string.error)
                .SetMessage( string.Format( R.r_string.error_select_report_record, MAX_RECORD_COUNT ) )
                .SetPositiveButton( R.r_string.ok , null)
                .Show();
        };
    }

    /// <summary>
    /// Blocks with a progress dialog while the controller receives the selected records, then
    /// either shows the preview or an error.
    /// </summary>
    private void PreviewReport() {
        pd?.Dismiss();
        pd = new ProgressDialog.Builder()
            .Show();
        
        mainController.SetSelectedReportRecord( radarReportRecordListView.SelectedRecordList ,
            (isSuccess) => {
                pd?.Dismiss();
                pd = null;
                if ( isSuccess ) {
                    ShowPreviewReport();
                } else {
                    new AlertDialog.Builer()
                        .SetTitle( R.r_string.error )
                        .SetMessage( R.r_string.error_download_fail)
                        .SetPositiveButton( R.r_string.ok , ()=>{
                            PreStep();
                        } )
                        .Show();
                }
            } );
    }
    
    #endregion

    #region CREATE_RADAR_REPORT_RECORD

    /// <summary>
    /// A fresh empty list is bound each time, and a delete click in the list view is routed to
    /// RemoveReportContent.
    /// </summary>
    private void ShowCreateReportRecordPanel() {
        createReportRecordPanel.SetActive(true);
        currentReportContent = new List<RadarReportContentData>();
        radarReportContentListView.SetValue(currentReportContent );
        radarReportContentListView.OnItemDeleteListener = (data) => {
            RemoveReportContent(data);
        };
    }

    /// <summary>
    /// Clears the same list instance the list view was given, so the view's data is emptied too.
    /// </summary>
    private void CloseCreateReportRecordPanel() {
        createReportRecordPanel.SetActive(false);
        currentReportContent.Clear();
    }

    private void ShowAddReportContentPanel() {
        addReportContentPanel.SetActive(true);

        // The report form sets how many content items a record needs. MelnoTix needs 1 and lets
        // the user pick behaviour or evaluation data; DALNETRO needs 3 and uses evaluation data
        // only. Any other form leaves the previous limit and opens no selector.
        switch ( mainController.KinmasReportForm ) {
            
            case KinmasReportForm.MelnoTix :
                ContentCountLimit = 1;
                // The two buttons pick the source of the single item: positive opens the behaviour
                // type/level selector, negative the class/exercise/record selector.
                new AlertDialog.Builer()
                    .SetTitle( R.r_string.message )
                    .SetMessage( R.r_string.choose_report_content_data_type )
                    .SetPositiveButton( R.r_string.human_behaviors_record , () => {
                        ShowHumanBehaviorsRecordSelector();
                    } )
                    .SetNegativeButton( R.r_string.evaluation_record , () => {
                        ShowEvaluationRecordSelector();
                    } )
                    .Show();
                break;
            
            case KinmasReportForm.DALNETRO:
                ContentCountLimit = 3;
                ShowEvaluationRecordSelector();
                break;
        }
    }

    /// <summary>
    /// Called from each sub-selector's close, so the add panel goes away on both finish and cancel.
    /// </summary>
    private void CloseAddReportContentPanel() {
        addReportContentPanel.SetActive(false);
    }

    /// <summary>
    /// The view is rebound after each change so it reflects the list's new contents.
    /// </summary>
    private void AddReportContent( RadarReportContentData data ) {
        currentReportContent.Add( data );
        radarReportContentListView.SetValue( currentReportContent );
    }

    /// <summary>
    /// List.Remove drops the first item equal to data and leaves the list unchanged if none
    /// matches; the view is rebound either way.
    /// </summary>
    private void RemoveReportContent( RadarReportContentData data ) {
        currentReportContent.Remove( data );
        radarReportContentListView.SetValue( currentReportContent );
    }

    private void CheckReportContent() {
        // The limit is a minimum, not a maximum: more items than the limit still pass. Example:
        // with DALNETRO and 2 items, 2 >= 3 fails and a warning with the limit 3 is shown.
        if ( currentReportContent.Count >= ContentCountLimit ) {
            ShowEnterReportRecordNamePanel();
        } else {
            new AlertDialog.Builer()
                .SetTitle( R.r_string.warnning)
                .SetMessage(string.Format(R.r_string.error_report_content_not_enough, ContentCountLimit) )
                .SetPositiveButton( R.r_string.ok , null)
                .Show();
        }
    }

    /// <summary>
    /// The name field is emptied each time so a previous name is not reused.
    /// </summary>
    private void ShowEnterReportRecordNamePanel() {
        enterReportRecordNamePanel.SetActive(true);
        reportNameInputField.text = "";
    }

    private void CloseEnterReportRecordNamePanel() {
        enterReportRecordNamePanel.SetActive(false);
    }

    /// <summary>
    /// SaveReportRecord gets the live draft list, which CloseCreateReportRecordPanel clears right
    /// after the call returns; the record list is then reloaded with the preview button disabled.
    /// </summary>
    private void CreateReportRecord() {
        mainController.SaveReportRecord( currentReportContent , reportNameInputField.text );
        CloseCreateReportRecordPanel();
        CloseEnterReportRecordNamePanel();
        ShowSelectReportRecordPanel();
    }
    
    #endregion

    #region BEHAVIORS_RECORD_SELECTOR

    /// <summary>
    /// Resetting to 0 before NextStep makes the selector always start at the type list, whatever
    /// step it was left on.
    /// </summary>
    private void ShowHumanBehaviorsRecordSelector() {
        humanBehaviorsPanel.SetActive(true);
        humanBehaviorsRecordSelectorStep = Human_Behaviors_Record_Selector_STEP_0_CLOSE;
        HumanBehaviorsRecordSelectorNextStep();
    }

    /// <summary>
    /// Shared by cancel (step 0) and finish (step 3); it hides the add panel and both sub-lists
    /// regardless of which is open.
    /// </summary>
    private void CloseHumanBehaviorsRecordSelector() {
        humanBehaviorsPanel.SetActive(false);
        CloseAddReportContentPanel();
        
        CloseSelectHumanBehaviorsType();
        CloseSelectHumanBehaviorsLevel();
    }

    private void HumanBehaviorsRecordSelectorNextStep() {
        humanBehaviorsRecordSelectorStep ++;
        HumanBehaviorsRecordSelectorStep();
    }

    private void HumanBehaviorsRecordSelectorPreStep() {
        humanBehaviorsRecordSelectorStep --;
        HumanBehaviorsRecordSelectorStep();
    }

    /// <summary>
    /// Back from the type list gives 0 and closes with nothing added; back from the level list
    /// gives 1, which shows types and hides levels; finishing closes first, then appends what
    /// CreateReportData returns.
    /// </summary>
    private void HumanBehaviorsRecordSelectorStep() {
        
        Debug.Log( "Human Behaviors Record Step : " + humanBehaviorsRecordSelectorStep );

        switch ( humanBehaviorsRecordSelectorStep ) {
            
            case Human_Behaviors_Record_Selector_STEP_0_CLOSE:
                CloseHumanBehaviorsRecordSelector();
                break;
            
            case Human_Behaviors_Record_Selector_STEP_1_SELECT_TYPE:
                ShowSelectHumanBehaviorsType();
                CloseSelectHumanBehaviorsLevel();
                break;

            case Human_Behaviors_Record_Selector_STEP_2_SELECT_LEVEL:
                ShowSelectHumanBehaviorsLevel();
                CloseSelectHumanBehaviorsType();
                break;
            
            case Human_Behaviors_Record_Selector_STEP_3_FINISH :
                CloseHumanBehaviorsRecordSelector();
                AddReportContent( mainController.CreateReportData(RadarReportType.HUMAN_BEHAVIORS_RECORD) );
                break;
        }
    }

    private void ShowSelectHumanBehaviorsType() {
        selectHumanBehaviorsTypePanel.SetActive(true);
        InitHumanBehaviorsTypeSelectorListView();
    }
    
    private void CloseSelectHumanBehaviorsType() {
        selectHumanBehaviorsTypePanel.SetActive(false);
    }
    
    /// <summary>
    /// A click stores the item via an as-cast to human_behaviors_type and advances from 1 to 2.
    /// </summary>
    private void InitHumanBehaviorsTypeSelectorListView() {
        humanBehaviorsTypeSelectorListView.SetValue( mainController.GetHumanBehaviorsTypeValue() );
        humanBehaviorsTypeSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedType = item as human_behaviors_type;
            HumanBehaviorsRecordSelectorNextStep();
        });
    }

    public void OnSearchHumanBehaviorsTypeTextChange( string s ) {
        humanBehaviorsTypeSelectorListView.SetValue( mainController.GetHumanBehaviorsTypeValue( s ) );
    }
    
    private void ShowSelectHumanBehaviorsLevel() {
        selectHumanBehaviorsLevelPanel.SetActive(true);
        InitHumanBehaviorsLevelSelectorListView();
    }
    
    private void CloseSelectHumanBehaviorsLevel() {
        selectHumanBehaviorsLevelPanel.SetActive(false);
    }
    
    /// <summary>
    /// A click stores the item via an as-cast to human_behaviors_level and advances from 2 to 3,
    /// which finishes the selector.
    /// </summary>
    private void InitHumanBehaviorsLevelSelectorListView() {
        humanBehaviorsLevelSelectorListView.SetValue( mainController.GetHumanBehaviorsLevelValue() );
        humanBehaviorsLevelSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedLevel = item as human_behaviors_level;
            HumanBehaviorsRecordSelectorNextStep();
        });
    }

    public void OnSearchHumanBehaviorsLevelTextChange( string s ) {
        humanBehaviorsLevelSelectorListView.SetValue( mainController.GetHumanBehaviorsLevelValue( s ) );
    }
    
    #endregion
    
    #region EVALUATION_RECORD_SELECTOR

    /// <summary>
    /// Same reset-then-advance as the behaviour selector, so it always opens on the class list.
    /// </summary>
    private void ShowEvaluationRecordSelector() {
        evaluationRecordPanel.SetActive(true);
        evaluationRecordSelectorStep = Evaluation_Record_Selector_STEP_0_CLOSE;
        EvaluationRecordSelectorNextStep();
    }

    /// <summary>
    /// Hides the add panel and all three sub-lists, so it serves both cancel (step 0) and finish
    /// (step 4).
    /// </summary>
    private void CloseEvaluationRecordSelector() {
        evaluationRecordPanel.SetActive(false);
        CloseAddReportContentPanel();
        
        CloseSelectClassPanel();
        CloseSelectExercisePanel();
        CloseSelectRecordPanel();
    }

    private void EvaluationRecordSelectorNextStep() {
        evaluationRecordSelectorStep ++;
        EvaluationRecordSelectorStep();
    }

    private void EvaluationRecordSelectorPreStep() {
        evaluationRecordSelectorStep --;
        EvaluationRecordSelectorStep();
    }
    
    /// <summary>
    /// Each step shows its list and hides its neighbours: step 1 hides exercises, step 2 hides
    /// classes and records, step 3 hides exercises. Back from records (3 → 2) reopens exercises;
    /// back from classes (1 → 0) closes with nothing added.
    /// </summary>
    private void EvaluationRecordSelectorStep() {
        
        Debug.Log( "Evaluation Record Step : " + evaluationRecordSelectorStep );
        
        reportPanel.SetActive(true);
        
        switch ( evaluationRecordSelectorStep ) {
            
            case Evaluation_Record_Selector_STEP_0_CLOSE:
                CloseEvaluationRecordSelector();
                break;
            
            case Evaluation_Record_Selector_STEP_1_SELECT_CLASS:
                ShowSelectClassPanel();
                CloseSelectExercisePanel();
                break;
            
            case Evaluation_Record_Selector_STEP_2_SELECT_EXERCISE:
                ShowSelectExercisePanel();
                CloseSelectClassPanel();
                CloseSelectRecordPanel();
                break;
            
            case Evaluation_Record_Selector_STEP_3_SELECT_RECORD:
                ShowSelectRecordPanel();
                CloseSelectExercisePanel();
                break;
            
            // Closes every panel before appending, so the new item appears in the draft list with
            // the selector gone.
            case Evaluation_Record_Selector_STEP_4_FINISH:
                CloseEvaluationRecordSelector();
                AddReportContent( mainController.CreateReportData(RadarReportType.EVALUATION_RECORD) );
                break;
        }
    }

    private void ShowSelectClassPanel() {
        selectClassPanel.SetActive(true);
        InitEvaluationSelectorListView();
    }
    
    private void CloseSelectClassPanel() {
        selectClassPanel.SetActive(false);
    }
    
    /// <summary>
    /// A click stores the item via an as-cast to site_class_info and advances from 1 to 2.
    /// </summary>
    private void InitEvaluationSelectorListView() {
        evaluationSelectorListView.SetValue( mainController.GetEvaluationValue() );
        evaluationSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedClass = item as site_class_info;
            EvaluationRecordSelectorNextStep();
        });
    }

    public void OnSearchClassTextChange( string s ) {
        evaluationSelectorListView.SetValue( mainController.GetEvaluationValue( s ) );
    }
    
    private void ShowSelectExercisePanel() {
        selectExercisePanel.SetActive(true);
        InitExerciseSelectorListView();
    }
    
    private void CloseSelectExercisePanel() {
        selectExercisePanel.SetActive(false);
    }
    
    /// <summary>
    /// A click stores the item via an as-cast to site_exercise_info and advances from 2 to 3.
    /// </summary>
    private void InitExerciseSelectorListView() {
        exerciseSelectorListView.SetValue( mainController.GetExerciseValue() );
        exerciseSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedExercise = item as site_exercise_info;
            EvaluationRecordSelectorNextStep();
        });
    }

    public void OnSearchExerciseTextChange( string s ) {
        exerciseSelectorListView.SetValue( mainController.GetExerciseValue( s ) );
    }
    
    private void ShowSelectRecordPanel() {
        selectRecordPanel.SetActive(true);
        InitEvaluationRecordSelectorListView();
    }
    
    private void CloseSelectRecordPanel() {
        selectRecordPanel.SetActive(false);
    }
    
    /// <summary>
    /// A click stores the item via an as-cast to member_evaluation_record and advances from 3 to 4,
    /// which finishes the selector.
    /// </summary>
    private void InitEvaluationRecordSelectorListView() {
        evaluationRecordSelectorListView.SetValue(mainController.GetEvaluationRecordValue());
        evaluationRecordSelectorListView.onItemClick = ((obj, index, item) => {
            mainController.SelectedRecord = item as member_evaluation_record;
            EvaluationRecordSelectorNextStep();
        });
    }

    /// <summary>
    /// Filtering only rebinds the data; the click handler set at init stays in place.
    /// </summary>
    public void OnSearchRecordTextChange( string s ) {
        evaluationRecordSelectorListView.SetValue( mainController.GetEvaluationRecordValue( s ) );
    }
    
    #endregion

    #region PREVIEW_REPORT

    public void ShowPreviewReport() {
        // The same MelnoTix prefab is loaded for every report form. A new instance is created on
        // each call and this class never destroys it.
        GameObject go = Instantiate( Resources.Load<GameObject>( "Prefab/RadarReportMelnoTix" ) );
        // The preview receives the controller's SelectedUser, which only the user list click sets,
        // and its SelectedReportRecord.
        RadarReportMelnoTixUI reportUi = go.GetComponent<RadarReportMelnoTixUI>();
        reportUi.PreviewReport( mainController.SelectedUser , mainController.SelectedReportRecord );
    }
    
    #endregion
}
