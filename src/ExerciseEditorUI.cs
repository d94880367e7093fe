/*
 * Drives the exercise editor screen. It waits for the sibling ExerciseEditorController to report a
 * finished load, then builds the chart, resets the position selector and starts the showcase
 * playback for the selected exercise. Toggling a position draws or removes that position's angle
 * line, and a progress dialog stays up until the chart controller calls back. While the showcase
 * plays, Update keeps the chart's horizontal scroll window following playback, and the control-bar
 * handlers turn progress, start and end values into slider positions relative to the visible
 * window. Both save paths upload through the controller and show an alert on an API failure.
 */
using System;
using ChartAndGraph;
using KinmasMaster.Models;
using static R;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MoxiEnum;

public class ExerciseEditorUI : MonoBehaviour {

    public Text exerciseEditorTitleText;

    public Text startLineText;
    public Text endLineText;

    public TMP_Text saveButtonText;
    public TMP_Text saveAsButtonText;

    public ShowcaseUI showcase;
    public PositionUI positionUI;

    /// <summary>
    /// Number of positions currently toggled on. It is clamped at zero on decrement and reset
    /// whenever the selection is cleared.
    /// </summary>
    int selectPositionCount;

    public GraphChart chart;
    private ChartController chartController;

    /// <summary>
    /// Dialog shown while a line is being drawn. DrawChart replaces it and OnDrawComplete dismisses
    /// it and nulls it.
    /// </summary>
    ProgressDialog pd;

    /// <summary>
    /// Chart-space window in data-point units, tracked by ScrollChart and ScrollChartToProgress.
    /// Both bounds start at 0.
    /// </summary>
    private int currentUpperBound = 0, currentLowerBound = 0;

    public Slider progressSlider;
    public Slider startClipSlider;
    public Slider endClipSlider;

    private bool flag;

    ExerciseEditorController mainController;

    private void Start() {
        // GetComponent needs ExerciseEditorController on the same GameObject.
        mainController = this.GetComponent<ExerciseEditorController>();
        mainController.onLoadFileComplete += OnLoadFileComplete;

        InitPositionUI();
        InitUIText();
    }

    private void Update() {
        if (showcase.isPlaying) {
            ScrollChart();
        }
    }

    /// <summary>
    /// A failed load leaves the screen unchanged. InitChart runs before InitPositionUI so that
    /// chartController exists when the position handlers clear or draw lines.
    /// </summary>
    public void OnLoadFileComplete(bool isSuccess) {
        if (isSuccess) {
            InitChart();
            InitPositionUI();
            InitShowcase(mainController.SelectedExerciseInfo);
        }
    }

    void InitUIText() {
        exerciseEditorTitleText.text = r_string.exercise_editor;

        startLineText.text = r_string.start;
        endLineText.text = r_string.end;

        saveButtonText.text = r_string.save;
        saveAsButtonText.text = r_string.save_new;
    }

    /* On Click Event */
    public void OnClickShowcaseOption(int mode) {
        ChangeShowcaseMode((ShowcaseUI.Mode)mode);
    }

    public void OnClickPlayButton() {
        if (showcase.isPlaying) {
            ScrollChartToProgress(showcase.Progress);
        }
    }

    public void OnClickSaveButotn() {
        // The save overwrites the current exercise only after confirmation. Success and failure
        // both reload the selected exercise through EditExercise, and only ApiFail produces an
        // error alert; any other code just closes the dialog.
        new AlertDialog.Builer().SetTitle(r_string.warnning).SetMessage(r_string.warnning_replace_exercise).SetPositiveButton(r_string.ok, () => {
            ProgressDialog pd= new ProgressDialog.Builder().SetMessage(r_string.uploading).Show();
            mainController.SaveExercise(showcase.startPoint.value, showcase.endPoint.value, () => {
                // RELOAD Exercise data
                mainController.EditExercise(mainController.SelectedExerciseInfo);

                Debug.Log("Upload success");
                pd.Dismiss();
            }, errorCode => {
                // RELOAD Exercise data
                mainController.EditExercise(mainController.SelectedExerciseInfo);

                pd.Dismiss();
                switch (errorCode) {
                    case ApiErrorCode.ApiFail:
                        new AlertDialog.Builer().SetTitle(r_string.error).SetMessage(r_string.error_unknow).SetPositiveButton(r_string.ok, null).Show();
                        break;
                }
            });
        }).SetNegativeButton(r_string.cancel, null).Show();
    }

    public void OnClickSaveAsNewButton() {
        // The name is trimmed before the check and before upload, and FileNameValidation is
        // attached to the input dialog.
        new EditorTextDialog.Builer().SetTitle(r_string.new_exercise_name).SetPlaceholder(r_string.exercise_name).AddComponent(typeof(FileNameValidation)).SetPositiveButton(r_string.save, (string text) => {
            // Empty names, and names of only spaces, are rejected here.
            if (text.Trim() != "") {
                ProgressDialog pd = new ProgressDialog.Builder().SetMessage(r_string.uploading).Show();
                mainController.SaveAsNewExercise(text.Trim(), showcase.startPoint.value, showcase.endPoint.value, () => {
                    Debug.Log("Upload success");
                    pd.Dismiss();
                }, errorCode => {
                    pd.Dismiss();
                    switch (errorCode) {
                        case ApiErrorCode.ApiFail:
                            new AlertDialog.Builer().SetTitle(r_string.error).SetMessage(r_string.error_unknow).SetPositiveButton(r_string.ok, null).Show();
                            break;
                    }
                });
            } else {
                new AlertDialog.Builer().SetTitle(r_string.error).SetMessage(r_string.error_exercise_name_empty).SetPositiveButton(r_string.ok, null).Show();
            }
        }).SetNegativeButton(r_string.cancel, null).Show();
    }

    public void OnClickHomeButton() {
        GameManager.Instance.LoadHomeScene();
    }

    public void OnClickIconButton() {
        GetComponent<ExerciseEditorSelectorUI>().ShowExerciseEditorSelector();
    }

    public void OnClickCloseButton() {
        GameManager.Instance.LoadPreScene();
    }


    /* Init ShowcaseUI */
    void InitShowcase(site_exercise_info info) {
        showcase.Init(info, mainController.motionDataList);
    }

    /* Init Show case*/
    void ChangeShowcaseMode(ShowcaseUI.Mode mode) {
        showcase.ChangeMode(mode);
    }

    /* Init Position UI */
    void InitPositionUI() {
        // This runs at Start and after each successful load, so the count and all selections are
        // reset together. At most five positions can be selected at once.
        selectPositionCount = 0;

        positionUI.SetMaxSelectCount(5);

        positionUI.ClearPositionSelected();
        // Each toggle-on adds that position's line at its index and each toggle-off removes it.
        positionUI.SetOnValueChanged((index, isOn, config) => {
            if (isOn) {
                selectPositionCount++;
                DrawChart(index, config);
            } else {
                selectPositionCount--;
                if (selectPositionCount < 0) {
                    selectPositionCount = 0;
                }
                ClearChart(index);
            }
        });

        // Changing the position set drops every selection and every line, then rebuilds the chart
        // labels from GetAngleLabels(1).
        positionUI.onPositionChanged = () => {
            selectPositionCount = 0;
            positionUI.ClearPositionSelected();
            chartController.ClearAll();
            chartController.InitChartLabel(positionUI.GetAngleLabels(1));
        };
    }

    void InitChart() {
        chart.DataSource.Clear();
        chartController = this.GetComponent<ChartController>();

        // The view width is ten units per data item, capped at MAX_LENGTH. For example, a
        // DataLength of 30 gives 300 unless MAX_LENGTH is smaller.
        chart.DataSource.HorizontalViewSize = Mathf.Min(mainController.DataLength * 10, ExerciseEditorController.MAX_LENGTH);

        InitChartController(OnDrawComplete);
    }

    /* Init all compeonent of chart */
    void InitChartController(Action OnDrawComplete) {
        // The chart controller calls the passed OnDrawComplete when drawing finishes, which is
        // what closes the dialog DrawChart opened.
        chartController.Init(1, chart, OnDrawComplete);
        chartController.InitChartLabel(positionUI.GetAngleLabels(1));
        chartController.SetDataLength(mainController.DataLength);
    }

    /* Check if the chart is init */
    bool CheckChart() {
        return chartController != null;
    }

    void DrawChart(int position, AngleConfig config) {
        // A dialog still open from an earlier draw is dismissed first, so only one is ever
        // referenced.
        if (pd != null) {
            pd.Dismiss();
            pd = null;
        }

        pd = new ProgressDialog.Builder().Show();
        // Angle data is read with GetAngle(0, config) and placed on the line slot matching the
        // position index.
        chartController.SetLinePoints(position, mainController.GetAngle(0, config));
    }

    void ClearChart(int position) {
        chartController.ClearLinePoints(position);
    }

    void OnDrawComplete() {
        if (pd != null) {
            pd.Dismiss();
            pd = null;
        }
    }

    /// <summary>
    /// Right edge of the visible window: the scroll offset plus MAX_LENGTH, but never past the
    /// controller's own upper bound.
    /// </summary>
    int ChartUpperBound {
        get {
            return Mathf.Min(mainController.ChartUpperBound, (int)chart.HorizontalScrolling + ExerciseEditorController.MAX_LENGTH);
        }
    }

    int ChartLowerBound {
        get {
            return (int)chart.HorizontalScrolling;
        }
    }

    /// <summary>
    /// Converts playback progress to a chart point sp. When sp passes the upper bound, both bounds
    /// slide forward by the overshoot and the chart scrolls only forward. For example, with bounds
    /// 0..500 and sp 520, the bounds become 20..520 and the scroll moves to 20 if it was below
    /// that. When sp falls before the lower bound, the chart scrolls back by the gap and the window
    /// restarts at sp.
    /// </summary>
    void ScrollChart() {
        int sp = (int)(showcase.Progress * mainController.ChartUpperBound);
        if (sp > currentUpperBound) {
            currentLowerBound += (sp - currentUpperBound);
            currentUpperBound = sp;
            if (currentLowerBound > chart.HorizontalScrolling) {
                chart.HorizontalScrolling = currentLowerBound;
            }
        } else if (sp < currentLowerBound) {
            chart.HorizontalScrolling += (sp - currentLowerBound);
            currentUpperBound = ChartUpperBound;
            currentLowerBound = sp;
        }
    }

    /// <summary>
    /// There are three cases. A point inside the window only resyncs the bounds without scrolling.
    /// A point past the right edge becomes the new right edge. A point at or before the left edge
    /// becomes the new left edge, so sp equal to ChartLowerBound scrolls.
    /// </summary>
    void ScrollChartToProgress(float p) {
        float sp = p * mainController.ChartUpperBound;
        if (sp > ChartLowerBound && sp <= ChartUpperBound) {
            currentUpperBound = ChartUpperBound;
            currentLowerBound = ChartLowerBound;
        } else if (sp > ChartUpperBound) {
            currentUpperBound = (int)sp;
            currentLowerBound = (int)sp - ExerciseEditorController.MAX_LENGTH;
            chart.HorizontalScrolling = currentLowerBound;
        } else if (sp <= ChartLowerBound) {
            currentUpperBound = (int)sp + ExerciseEditorController.MAX_LENGTH;
            currentLowerBound = (int)sp;
            chart.HorizontalScrolling = currentLowerBound;
        }
    }

    /// <summary>
    /// Maps a 0..1 value to its fraction across the visible window; only the top is clamped. For
    /// example, with the window starting at 200, a width of min(total, MAX_LENGTH) of 500 and sp
    /// 450, the result is (450-200)/500 = 0.5. Points past the window give 1, and points before or
    /// exactly at its left edge give 0.
    /// </summary>
    float GetScrollLineScale(float v) {
        if (v > 1f) {
            v = 1f;
        }

        float sp = v * mainController.ChartUpperBound;

        float r = 0;
        if (sp > ChartLowerBound && sp <= ChartUpperBound) {
            r = (sp - ChartLowerBound) / Mathf.Min(mainController.ChartUpperBound, ExerciseEditorController.MAX_LENGTH);
        } else if (sp > ChartUpperBound) {
            r = 1f;
        } else if (sp < ChartLowerBound) {
            r = 0f;
        }

        return r;
    }

    public void OnControlBarProgressValueChange(float f) {
        ScrollChartToProgress(f);
        progressSlider.value = GetScrollLineScale(f);
        startClipSlider.value = GetScrollLineScale(showcase.startPoint.value);
        // The end slider is measured from the right, so the end value is mirrored before scaling
        // and mirrored back after.
        endClipSlider.value = 1f - GetScrollLineScale(1f - showcase.endPoint.value);
    }

    public void OnControlBarStartPointValueChange(float f) {
        ScrollChartToProgress(f);
        startClipSlider.value = GetScrollLineScale(f);
        progressSlider.value = GetScrollLineScale(showcase.Progress);
        endClipSlider.value = 1f - GetScrollLineScale(1f - showcase.endPoint.value);
    }

    public void OnControlBarEndPointValueChange(float f) {
        // The end slider's value counts from the right end. It is flipped into a forward progress
        // position before scrolling and scaling.
        f = 1f - f;
        ScrollChartToProgress(f);
        endClipSlider.value = 1f - GetScrollLineScale(f);
        progressSlider.value = GetScrollLineScale(showcase.Progress);
        startClipSlider.value = GetScrollLineScale(showcase.startPoint.value);
    }
}
