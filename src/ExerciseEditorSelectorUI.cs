/*
 * Runs the panel where the user picks a recorded exercise to edit. The picker lists only exercises
 * of the current site that have at least one detail row. Clicking an item stores it, puts its name
 * on the select button and closes the list. The edit button then asks ExerciseEditorController to
 * load the exercise, and the whole canvas closes only when that load reports success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MoxiEnum;
using KinmasMaster.Models;

public class ExerciseEditorSelectorUI : MonoBehaviour {

    public GameObject ExerciseEditorSelectorCanvas;

    private ExerciseEditorController mainController;

    private site_exercise_info selectedExerciseInfo;

    public Button selectedButton;
    public Button editButton;
    
    public Text selectExerciseTitleText;
    public Text exerciseRecordText;
    public Text editButtonText;
    public Text exerciseListTitleText;
    
    #region Selector Item

    public GameObject selectorPanel;
    public ExerciseSelectorListView lvExerciseSelector;

    #endregion Selector Item

    #region Event

    private void Start()
    {
        mainController = GetComponent<ExerciseEditorController>();
        // After a failed load the canvas stays open, so another exercise can be chosen.
        mainController.onLoadFileComplete += (isSuccess) =>
        {
            if (isSuccess)
            {
                OnClickCloseButton();
            }
        };
        InitUIText();
    }

    private void Update()
    {
        // Checked every frame, so the edit button is usable exactly when an exercise has been
        // picked.
        editButton.interactable = selectedExerciseInfo != null;
    }

    public void ShowExerciseEditorSelector()
    {
        ExerciseEditorSelectorCanvas.SetActive(true);
    }

    private void InitUIText()
    {
        selectExerciseTitleText.text = R.r_string.select_exercise;
        exerciseRecordText.text = R.r_string.exercise;
        editButtonText.text = R.r_string.edit;
        exerciseListTitleText.text = R.r_string.exercise;
    }
    #endregion Event

    #region UI Event

    public void OnClickSelectButton()
    {
        ShowSelector();
    }

    public void OnClickEditButton()
    {
        mainController.EditExercise(selectedExerciseInfo);
    }

    public void OnClickCloseButton()
    {
        ExerciseEditorSelectorCanvas.SetActive(false);
    }

    public void OnClickCloseButtonSelector()
    {
        CloseSelector();
    }
    #endregion UI Event

    #region Function

    private void ShowSelector()
    {
        selectorPanel.SetActive(true);
        InitListView();
    }

    private void CloseSelector()
    {
        selectorPanel.SetActive(false);
    }

    private void InitListView()
    {
        // The list is rebuilt from the database each time the picker opens.
        lvExerciseSelector.SetValue(GetItemList());
        lvExerciseSelector.onItemClick = OnItemClick;
    }

    private List<site_exercise_info> GetItemList()
    {
        List<site_exercise_info> itemList = new List<site_exercise_info>();

        DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id).ForEach(sei =>
        {
            // Exercises with no detail rows have no data files to edit, so they are left out.
            if (DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(sei.site_id,sei.site_exercise_id).Count > 0)
            {
                itemList.Add(sei);
            }
        });

        return itemList;
    }

    public void OnItemClick(GameObject view, int position, site_exercise_info item)
    {
        selectedExerciseInfo = item;
        // The label is copied from the clicked view's child named NameText, so each list item
        // needs that child with a Text component.
        selectedButton.GetComponentInChildren<Text>().text = view.transform.Find("NameText").GetComponent<Text>().text;
        editButton.interactable = true;
        CloseSelector();
    }
    #endregion Function
}
