/*
 * Plots angle series for ten body segments on one GraphChart, with one category per segment named
 * from Lines and the chart index, such as "Chest 1". Init must come first, since it loads the
 * colours and adds the categories, and Start must have run before any label call. SetLinePoints
 * stores one series and opens a batch; Update then adds its points over the next frames, ends the
 * batch and calls onDrawComplete. DrawLineWithVideo instead adds the part of the current series
 * that a 0 to 1 progress value has reached.
 */
using ChartAndGraph;
using UnityEngine;
using UnityEngine.UI;

public class ChartController : MonoBehaviour
{
    private int index;
    private GraphChart chart;
    public Material[] lineColors;
    private string[] Lines = new string[] { "Chest", "LeftArm","LeftForearm", "RightArm","RightForearm" ,"Hip", "LeftThigh","LeftCalf", "RightThigh","RightCalf"};
    private bool drawLine;
    private int currentPosition;
    private float[] currentAngle;
    private int drawnCount;
    private int dataLength;
    public Slider progressBar;
    private System.Action onDrawComplete;
    private ChartLabelController labelController;

    public void Init(int index, GraphChart chart, System.Action onDrawComplete)
    {
        this.index = index;
        this.chart = chart;
        // One material per entry of Lines is read by index below, so the folder for this index
        // needs at least ten materials.
        lineColors = Resources.LoadAll<Material>("Material/AngleColor" + index);
        for (int i = 0; i < Lines.Length; i++)
        {
            chart.DataSource.AddCategory(GetCategoryName(i), lineColors[i]);
        }
        this.onDrawComplete = onDrawComplete;
    }
    public void InitChartLabel(ChartLabel[] chartLabels)
    {
        labelController.SetChartLabels(index, chartLabels);
    }
    // Start is called before the first frame update
    void Start()
    {
        labelController = GetComponent<ChartLabelController>();
    }

    // Update is called once per frame
    void Update()
    {
        if (drawLine)
        {
            if (drawnCount < currentAngle.Length)
            {
                // Each frame adds up to half the samples, rounded up so a single sample is drawn
                // too, so a line is done within about two frames.
                for (int j = 0; j < (currentAngle.Length + 1) / 2; j++)
                {
                    if (drawnCount < currentAngle.Length)
                    {
                        // The x value is the sample number times READ_SAMPLE_RATE; with a rate of
                        // 10, sample 3 is plotted at x 30.
                        chart.DataSource.AddPointToCategory(GetCategoryName(currentPosition), drawnCount * ComparisonAngleController.READ_SAMPLE_RATE, currentAngle[drawnCount]);
                        drawnCount++;
                    }
                }
            }
            else
            {
                drawLine = false;
                chart.DataSource.EndBatch();
                onDrawComplete?.Invoke();
            }
        }
    }
    public void SetDataLength(int length)
    {
        dataLength = length;
    }
    public void SetLinePoints(int position, float[] angles)
    {
        currentPosition = position;
        currentAngle = angles;
        drawLine = true;
        drawnCount = 0;
        chart.DataSource.StartBatch();
        // The chart's vertical view size, cut to an int, is passed as the largest angle the label
        // scales its position against.
        labelController.ShowLabel(index, position, angles, dataLength, (int)chart.DataSource.VerticalViewSize, progressBar, lineColors[position]);
    }
    public void ClearLinePoints(int position)
    {
        labelController.HideLabel(index, position);
        chart.DataSource.ClearCategory(GetCategoryName(position));
        onDrawComplete?.Invoke();
    }
    public void ClearAll()
    {
        labelController.ClearAllLabel();
        for (int i = 0; i < Lines.Length; i++)
        {
            chart.DataSource.ClearCategory(GetCategoryName(i));
        }
    }
    public void ShowLine(int position, bool isShown)
    {
        chart.DataSource.SetCategoryEnabled(GetCategoryName(position), isShown);
    }
    private string GetCategoryName(int position)
    {
        return string.Format("{0} {1}", Lines[position], index);
    }
    private int drawIndex = 0;
    public void DrawLineWithVideo(float progress)
    {
        if(progress == 0)
        {
            // Progress 0 starts over: the category is emptied, its label hidden and drawIndex
            // reset.
            ClearLinePoints(currentPosition);
            drawIndex = 0;
        }
        if (currentAngle != null)
        {
            chart.DataSource.StartBatch();
            // Adds samples from drawIndex up to below Length times progress, with the raw index as
            // x: 100 samples at 0.25 add samples 0 to 24, and drawIndex becomes 25.
            for (int i = drawIndex; i < currentAngle.Length * progress; i++)
            {
                chart.DataSource.AddPointToCategory(GetCategoryName(currentPosition), i, currentAngle[i]);
            }
            chart.DataSource.EndBatch();
            // Max keeps drawIndex from moving back when progress drops, so points already drawn
            // are not added again.
            drawIndex = Mathf.Max(drawIndex, Mathf.CeilToInt(currentAngle.Length * progress));
        }
    }
}
