/*
 * Drives the two-slot record picker for angle comparison: each slot button opens a selector that
 * goes from user to exercise to record, and the chosen record is wrapped in a CombineRecord and
 * stored at that slot of selectedRfArray. The selector steps share selectorStep, selectedMemberId
 * and selectedExercise; ShowSelector resets them before step 0, and each step fills one before
 * NextStep redraws. For three recognized exercises, step 2 skips the list and fills a slot
 * directly from fixed record names. When both slots are filled, the comparison button shows a
 * progress dialog and, after a short delay, hands the pair to ComparisonAngleController, whose
 * load-complete callback closes the dialog and either hides the canvas or shows an error.
 */
using KinmasMaster.Models;
using MoxiEnum;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class ComparisonAngleRecordSelectorUIController : MonoBehaviour
{
    public GameObject recordSelectorCanvas;
    public GameObject mainPanel;
    public Button recordButton1;
    public Button recordButton2;
    public Button comparisonButton;
    public GameObject selectorUserPanel;
    public Text selectorUserTitleText;
    public UserSelectorListView userListView;
    public GameObject selectorExercisePanel;
    public Text selectorExerciseTitleText;
    public ExerciseSelectorListView exerciseListView;
    public GameObject selectorRecordPanel;
    public Text selectorRecordTitleText;
    public GameObject standardRecordPanel;
    public Button standardRecordButton;
    public RecordFileListView rfListView;

    /// <summary>
    /// Zero-based slot (0 or 1) that the open selector fills; selectorIndex below holds the same
    /// slot plus one and is used in titles.
    /// </summary>
    private int selectedIndex;
    /// <summary>
    /// Button of that slot; its child Text is relabeled with the chosen record's name, or reset
    /// when the slot is cleared.
    /// </summary>
    private Button selectedButton;
    /// <summary>
    /// The two chosen records. A null entry means the slot is empty, and both entries must be
    /// non-null before comparison is enabled.
    /// </summary>
    private CombineRecord[] selectedRfArray;
    private int comparePositionCount;
    private ComparisonAngleController mainController;
    /// <summary>
    /// Progress dialog shown by OnClickComparisonButton and dismissed by the load-complete
    /// callback; null when none is open.
    /// </summary>
    private ProgressDialog pd;

    //UI Text
    public Text selectRecordTitleText;
    public Text record1Text;
    public Text record2Text;
    public TMP_Text selectStandardTitleText;
    public TMP_Text selectHistoryTitleText;
    public Text comparisonButtonText;

    private void Start()
    {
        // Allocated here, so Update and the button handlers depend on Start having run first.
        selectedRfArray = new CombineRecord[2];
        mainController = GetComponent<ComparisonAngleController>();
        mainController.onLoadFileComplete += (isSuccess) =>
        {
            if (pd != null)
            {
                pd.Dismiss();
            }
            // Cleared so that a later completion with no new dialog does not dismiss the old one
            // again.
            pd = null;
            if (isSuccess)
            {
                recordSelectorCanvas.SetActive(false);
            }
            else
            {
                new AlertDialog.Builer()
                        .SetTitle(R.r_string.error)
                        .SetMessage(R.r_string.error_download_fail)
                        .SetPositiveButton(R.r_string.ok, null)
                        .Show();
            }
        };
        InitUIText();
    }

    private void Update()
    {
        // Polled every frame, so the comparison button follows slot changes made by any handler or
        // async callback without explicit refresh calls.
        if (selectedRfArray[0] != null && selectedRfArray[1] != null)
        {
            comparisonButton.interactable = true;
        }
        else
        {
            comparisonButton.interactable = false;
        }
    }

    IEnumerator Comparison()
    {
        // Waits half a second after the progress dialog is shown before starting the comparison.
        yield return new WaitForSeconds(0.5f);
        mainController.ComparisonAngle(selectedRfArray);
    }

    private void InitUIText()
    {
        selectRecordTitleText.text = R.r_string.select_record;
        record1Text.text = R.r_string.record_1;
        record2Text.text = R.r_string.record_2;
        comparisonButtonText.text = R.r_string.comparison;
        selectStandardTitleText.text = R.r_string.practice_standard;
        selectHistoryTitleText.text = R.r_string.practice_history;
    }

    #region Button Callback
    /// <summary>
    /// Toggles a slot: an empty slot opens the selector for it, and a filled slot is cleared and
    /// its label reset. For example, index 1 restores the text to the record string followed by "
    /// 2". Values other than 0 or 1 leave selectedButton unchanged.
    /// </summary>
    public void OnClickRecordButton(int index)
    {
        selectedIndex = index;
        switch (selectedIndex)
        {
            case 0:
                selectedButton = recordButton1;
                break;
            case 1:
                selectedButton = recordButton2;
                break;
        }
        if (selectedRfArray[selectedIndex] == null)
        {
            // The selector takes the one-based number, so slot 0 is titled as selector 1.
            ShowSelector(index + 1);
        }
        else
        {
            selectedRfArray[selectedIndex] = null;
            selectedButton.GetComponentInChildren<Text>().text = R.r_string.record + " " + (index + 1);
        }
    }

    public void OnClickComparisonButton()
    {
        pd = new ProgressDialog.Builder()
                               .SetMessage(R.r_string.loading)
                               .Show();
        StartCoroutine(Comparison());
    }

    public void OnClickCloseButtonMainPanel()
    {
        recordSelectorCanvas.SetActive(false);
    }

    public void OnClickCloseButtonSelector()
    {
        CloseSelector();
    }

    public void OnClickPreviousButtonSelector()
    {
        PreviousStep();
    }

    /// <summary>
    /// Uses the exercise picked in step 1 as a standard record for the current slot, relabels the
    /// button with the CombineRecord's RecordName and closes the panels.
    /// </summary>
    public void OnClickStandardModeButton()
    {
        CombineRecord cr = new CombineRecord(selectedExercise);
        selectedRfArray[selectedIndex] = cr;
        selectedButton.GetComponentInChildren<Text>().text = cr.RecordName;
        CloseSelector();
    }
    #endregion

    #region Record Selector
    /// <summary>
    /// Current selector page: 0 is user, 1 is exercise, 2 is record.
    /// </summary>
    private int selectorStep = 0;
    private int selectorIndex = 0;
    private string selectedMemberId;
    private site_exercise_info selectedExercise;

    /// <summary>
    /// Resets the per-session selections and starts at step 0; UpdateSelector may move on
    /// immediately for accounts that are not team managers.
    /// </summary>
    private void ShowSelector(int index)
    {
        selectorIndex = index;
        selectedMemberId = "";
        selectedExercise = null;
        selectorStep = 0;
        UpdateSelector();
    }

    private void NextStep()
    {
        selectorStep++;
        UpdateSelector();
    }

    /// <summary>
    /// Decrements the step, hides all selector panels, then redraws only the panel for the new
    /// step.
    /// </summary>
    private void PreviousStep()
    {
        selectorStep--;
        CloseSelector();
        UpdateSelector();
    }

    /// <summary>
    /// Draws the panel for selectorStep, filtered by searchText. Each list's item click stores the
    /// pick and calls NextStep, so one selection leads straight to the next page. Assigning
    /// onItemClick on every redraw replaces the earlier handler instead of adding another.
    /// </summary>
    private void UpdateSelector(string searchText = "")
    {
        switch (selectorStep)
        {
            case 0:
                // User select
                if (KinmasPrefs.GetAccountInfo().member_identity == (int)MemberIdentity.TeamManager)
                {
                    selectorUserPanel.SetActive(true);
                    selectorUserTitleText.text = $"{R.r_string.select_user} {selectorIndex}";
                    userListView.SetValue(GetUserValue(searchText));
                    userListView.onItemClick = (view, position, item) =>
                    {
                        selectedMemberId = item.member_id;
                        NextStep();
                    };
                }
                else
                {
                    selectedMemberId = KinmasPrefs.GetMemberID();
                    NextStep();
                }
                break;
            case 1:
                // Exercise Select
                selectorUserPanel.SetActive(false);
                selectorExercisePanel.SetActive(true);
                selectorExerciseTitleText.text = $"{R.r_string.select_exercise} {selectorIndex}";
                List<site_exercise_info> list = GetExerciseValue(searchText);
                // Adds a pseudo exercise named None whenever the search text is a substring of
                // "None", including the empty search. For example, searching "on" keeps it, while
                // "x" drops it.
                if ("None".Contains(searchText))
                {
                    list.Add(new site_exercise_info() { site_exercise_id = "None", exercise_name = "None" });
                }
                exerciseListView.SetValue(list);
                exerciseListView.onItemClick = (view, position, item) =>
                {
                    selectedExercise = item;
                    NextStep();
                };
                break;
            case 2:
                // Record Select

                string BlueRecordId = null;
                string NavyRecordID = null;

                if (selectedExercise.site_exercise_id != "None")
                {
                    // Each of the three matched exercises is recognized by either its id or its
                    // name and maps to a pair of record names, one per slot.
                    if (selectedExercise.site_exercise_id == "5ad67096-0618-474b-b22b-782b60990d90" ||
                            selectedExercise.exercise_name == "팔굽혀펴기")
                    {
                        BlueRecordId = "51098d68-5df6-4f8e-b34e-596e152b7f85";
                        NavyRecordID = "55096890-293f-4c8c-a31e-2a52a9fb5efd";
                    }
                    else if (selectedExercise.site_exercise_id == "9fb1eeb4-84b4-4b9f-b90b-d00538ca96e4" ||
                                selectedExercise.exercise_name == "스쿼트")
                    {
                        BlueRecordId = "077c976e-c2e6-487c-9c4a-767a7025bf7c";
                        NavyRecordID = "2cfee7a2-51b1-4f14-9df6-f62b3089dfec";
                    }
                    else if(selectedExercise.site_exercise_id == "b92efd72-a816-4a93-b758-baf47e77bed8" ||
                                selectedExercise.exercise_name == "덤벨들기")
                    {
                        BlueRecordId = "2fde1e3a-4ce9-4bc6-9c1f-515daf7e568e";
                        NavyRecordID = "781d42f6-8c1d-4da7-aaad-c81dbe64b9a3";
                    }
                }

                // Any other exercise, like "None", goes on to the record list below.
                if (BlueRecordId != null)
                {
                    // The first record name alone is used as the presence check for both records;
                    // if it is missing, DBHelper.datasetInsert is called before either record is
                    // read.
                    bool recordExists = DBHelper.Instance.memberRecordFileDao.GetByName(BlueRecordId) != null;

                    if (!recordExists)
                    {
                        DBHelper.Instance.datasetInsert();
                    }

                    // Slot 1 gets the first record and slot 2 the second, written to fixed array
                    // positions that match selectedIndex because selectorIndex is one more.
                    if (selectorIndex == 1)
                    {
                        selectedMemberId = "45bd3eaf-bfe5-44c8-bc7b-c829f20185c2";
                        CombineRecord combineRecord = new CombineRecord(DBHelper.Instance.memberRecordFileDao.GetByName(BlueRecordId));
                        selectedRfArray[0] = combineRecord;
                        selectedButton.GetComponentInChildren<Text>().text = combineRecord.RecordName;
                    }

                    if (selectorIndex == 2)
                    {
                        selectedMemberId = "1fc1b614-a98a-4686-8087-9632c1e57440";
                        CombineRecord combineRecord = new CombineRecord(DBHelper.Instance.memberRecordFileDao.GetByName(NavyRecordID));
                        selectedRfArray[1] = combineRecord;
                        selectedButton.GetComponentInChildren<Text>().text = combineRecord.RecordName;
                    }
                    // Breaking here leaves the switch, so the record panel is never shown for
                    // these exercises.
                    CloseSelector();
                    break;
                }

                
                selectorExercisePanel.SetActive(false);
                selectorRecordPanel.SetActive(true);
                selectorRecordTitleText.text = $"{R.r_string.select_record} {selectorIndex}";
                // The standard-record button is offered only for a real exercise and is labeled
                // with its name; OnClickStandardModeButton then uses that exercise.
                if (selectedExercise.site_exercise_id == "None")
                {
                    standardRecordPanel.SetActive(false);
                }
                else
                {
                    standardRecordPanel.SetActive(true);
                    standardRecordButton.GetComponentInChildren<Text>().text = selectedExercise.exercise_name;
                }
                rfListView.SetValue(GetItemList(searchText));
                rfListView.onItemClick = (view, position, item) =>
                {
                    // Writes the pick to the current slot and copies the row's visible NameText
                    // into the button label.
                    selectedRfArray[selectedIndex] = new CombineRecord(item);
                    selectedButton.GetComponentInChildren<Text>().text = view.transform.Find("NameText").GetComponent<Text>().text;
                    CloseSelector();
                };
                break;
        }
    }

    /// <summary>
    /// Hides only the three selector panels; the main panel and the canvas keep their state.
    /// </summary>
    private void CloseSelector()
    {
        selectorUserPanel.SetActive(false);
        selectorExercisePanel.SetActive(false);
        selectorRecordPanel.SetActive(false);
    }

    /// <summary>
    /// Lists members of the account's team whose name contains searchText, as a case-sensitive
    /// substring match; an empty search returns the DAO list unchanged.
    /// </summary>
    public List<team_member_info> GetUserValue(string searchText = "")
    {
        List<team_member_info> result = DBHelper.Instance.teamMemberInfoDao.GetAll(KinmasPrefs.GetAccountInfo().team_id);
        if (searchText == "")
        {
            return result;
        }
        else
        {
            List<team_member_info> list = new List<team_member_info>();
            result.ForEach(tmi =>
            {
                if (tmi.name.Contains(searchText))
                {
                    list.Add(tmi);
                }
            });
            return list;
        }
    }

    /// <summary>
    /// Same filtering as GetUserValue, applied to the exercises of the account's site by exercise
    /// name.
    /// </summary>
    private List<site_exercise_info> GetExerciseValue(string searchText = "")
    {
        List<site_exercise_info> result = DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id);
        if (searchText == "")
        {
            return result;
        }
        else
        {
            List<site_exercise_info> list = new List<site_exercise_info>();
            result.ForEach(sei =>
            {
                if (sei.exercise_name.Contains(searchText))
                {
                    list.Add(sei);
                }
            });
            return list;
        }
    }

    /// <summary>
    /// Builds step 2's list from the selected member's record files. For None, it keeps files with
    /// no evaluation record for that member in the team; otherwise, only files evaluated under the
    /// selected exercise. A kept file must also have local detail rows whose first row is motion
    /// data and whose file name, without any of the four suffixes, contains searchText.
    /// </summary>
    private List<member_record_file> GetItemList(string searchText = "")
    {
        List<member_record_file> list = new List<member_record_file>();
        List<member_record_file> recordFiles;
        if (selectedExercise.site_exercise_id == "None")
        {
            // The evaluation query runs again inside Where for every record file.
            recordFiles = DBHelper.Instance.memberRecordFileDao.GetAll(selectedMemberId)
            .Where(data => !DBHelper.Instance.memberEvaluationRecordDao.GetByMemberId(KinmasPrefs.GetAccountInfo().team_id, selectedMemberId).Select(evaluation => evaluation.record_file_id).Contains(data.record_file_id)).ToList();
        }
        else
        {
            recordFiles = DBHelper.Instance.memberRecordFileDao.GetAll(selectedMemberId)
                   .Where(data => DBHelper.Instance.memberEvaluationRecordDao.GetByExerciseId(KinmasPrefs.GetAccountInfo().team_id, selectedExercise.site_exercise_id, selectedMemberId).Select(evaluation => evaluation.record_file_id).Contains(data.record_file_id)).ToList();
        }

        recordFiles.ForEach(rf =>
        {
            List<member_record_file_detail> detailList = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(selectedMemberId, rf.record_file_id);
            if (detailList.Count > 0)
            {
                // Strips the part suffixes so the search matches the shared base name; for
                // example, Run01_Upper.txt becomes Run01.
                string fileName = detailList[0].file_name.Replace("_Clothes.txt", "")
                   .Replace("_Pants.txt", "")
                   .Replace("_Upper.txt", "")
                   .Replace("_Lower.txt", "");
                if (detailList[0].data_type == (int)RecordFileDataType.MotionData && fileName.Contains(searchText))
                {
                    list.Add(rf);
                }
            }
            else
            {
                // Records with no local details are fetched from the server; the callback adds to
                // list after this method may already have returned it, and redraws the list view.
                if (KinmasUtil.CheckNetwork())
                {
                    // One progress dialog is shown per record without local details, and each is
                    // dismissed in its own success or error callback.
                    ProgressDialog progress = new ProgressDialog.Builder()
                        .SetMessage(R.r_string.syncing)
                        .Show();

                    ApiManager.CheckTokenExpireTime(() =>
                    {
                        ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>()
                        .GetById(KinmasPrefs.GetToken().access_token, rf.record_file_id)
                        .Subscribe(result =>
                        {
                            if (result.Count > 0)
                            {
                                result.ForEach(rfd =>
                                {
                                    // Fetched details are stored locally, so the next GetItemList
                                    // call finds them without going to the network.
                                    DBHelper.Instance.memberRecordFileDetailDao.Insert(rfd);
                                });
                                string fileName = result[0].file_name.Replace("_Clothes.txt", "")
                                .Replace("_Pants.txt", "")
                                .Replace("_Upper.txt", "")
                                .Replace("_Lower.txt", "");
                                if (result != null && result.Count > 0 && result[0].data_type == (int)RecordFileDataType.MotionData && fileName.Contains(searchText))
                                {
                                    list.Add(rf);
                                    rfListView.NotifyDataSetChange();
                                }
                            }
                            progress.Dismiss();
                        }, e =>
                        {
                            progress.Dismiss();
                            Debug.Log("Record File : " + rf.record_file_id + " , No record file detail");
                        });
                    });
                }
            }
        });
        return list;
    }

    
    /// <summary>
    /// Redraws the current step's list with the new filter, replacing its item click handler.
    /// </summary>
    public void OnValueChangeSearchBar(string searchText)
    {
        UpdateSelector(searchText);
    }
    #endregion
}
