/*
 * Keeps a chart's horizontal scroll window in step with a ShowcaseUI's playback progress and its
 * start and end sliders, then passes the resulting fractions within the window to the
 * ChartProgressLine on the same GameObject. currentLowerBound and currentUpperBound track the
 * window in the same units as dataLength. ScrollChart pushes the window along during playback, and
 * ScrollChartToProgress jumps it on seeks and slider moves. SetDataLength and SetChartUpperBound
 * must be called first, because every position is progress × dataLength.
 */
using UnityEngine;
using ChartAndGraph;
public class ChartScrollController : MonoBehaviour
{
    public GraphChart chart;
    ShowcaseUI showcase;
    ChartProgressLine line;
    int dataLength;
    int currentUpperBound;
    int currentLowerBound;
    int chartUpperBound;

    /// <summary>
    /// The right edge is the scroll offset plus MAX_LENGTH, capped at the chart's full length: with
    /// chartUpperBound 120000 and scrolling 80000 it is min(120000, 130000) = 120000.
    /// </summary>
    private int ChartUpperBound
    {
        get { return Mathf.Min(chartUpperBound, (int)chart.HorizontalScrolling + ComparisonAngleController.MAX_LENGTH); }
    }
    private int ChartLowerBound
    {
        get { return (int)chart.HorizontalScrolling; }
    }

    void Start()
    {
        showcase = GetComponent<ShowcaseUI>();
        line = GetComponent<ChartProgressLine>();
        showcase.startPoint.onValueChanged.AddListener(OnStartPointChange);
        showcase.endPoint.onValueChanged.AddListener(OnEndPointChange);
    }
    /// <summary>
    /// The chart scrolls by itself only while playing, but the markers are placed again every frame
    /// so they follow any scroll.
    /// </summary>
    void Update()
    {
        if (showcase.isPlaying)
        {
            ScrollChart();
        }
        ScrollLine();
    }
    public void SetDataLength(int length)
    {
        dataLength = length;
    }
    public void SetChartUpperBound(int upperBound)
    {
        chartUpperBound = upperBound;
    }
    void ScrollChart()
    {
        // For example, Progress 0.5 with dataLength 20000 gives 10000.
        int position = (int)(showcase.Progress * dataLength);
        if (position > currentUpperBound)
        {
            // The window slides right by the overshoot and keeps its width; HorizontalScrolling is
            // only raised here.
            currentLowerBound += position - currentUpperBound;
            currentUpperBound = position;
            if (currentLowerBound > chart.HorizontalScrolling)
            {
                chart.HorizontalScrolling = currentLowerBound;
            }
        }
        else if (position < currentLowerBound)
        {
            // If the playhead is behind the left edge, the chart scrolls back by the gap and the
            // window is set to start at the playhead.
            chart.HorizontalScrolling += position - currentLowerBound;
            currentUpperBound = ChartUpperBound;
            currentLowerBound = position;
        }
    }
    void ScrollLine()
    {
        line.ScrollLine(GetScrollLineScale(showcase.Progress));
        line.OnStartPointChange(GetScrollLineScale(showcase.startPoint.value));
        line.OnEndPointChange(GetScrollLineScale(showcase.endPoint.value));
    }
    /// <summary>
    /// Inside the window only the bounds are synced. Past the right edge the chart scrolls so that
    /// the position becomes the right edge, so 70000 gives a lower bound of 20000. At or before the
    /// left edge it scrolls so that the position becomes the left edge.
    /// </summary>
    void ScrollChartToProgress(float progress)
    {
        float position = progress * dataLength;
        if (position > ChartLowerBound && position <= ChartUpperBound)
        {
            currentUpperBound = ChartUpperBound;
            currentLowerBound = ChartLowerBound;
        }
        else if (position > ChartUpperBound)
        {
            currentUpperBound = (int)position;
            currentLowerBound = (int)position - ComparisonAngleController.MAX_LENGTH;
            chart.HorizontalScrolling = currentLowerBound;
        }
        else if (position <= ChartLowerBound)
        {
            currentUpperBound = (int)position + ComparisonAngleController.MAX_LENGTH;
            currentLowerBound = (int)position;
            chart.HorizontalScrolling = currentLowerBound;
        }
    }
    public void OnClickPlayButton()
    {
        if (showcase.isPlaying)
        {
            ScrollChartToProgress(showcase.Progress);
        }
    }
    public void OnProgressBarValueChange()
    {
        ScrollChartToProgress(showcase.Progress);
        ScrollLine();
    }
    /// <summary>
    /// Moving a slider can scroll the chart, which changes all three fractions, so every marker is
    /// placed again and not just this one.
    /// </summary>
    public void OnStartPointChange(float v)
    {
        ScrollChartToProgress(v);
        line.OnStartPointChange(GetScrollLineScale(v));
        line.OnEndPointChange(GetScrollLineScale(showcase.endPoint.value));
        line.ScrollLine(GetScrollLineScale(showcase.Progress));
    }
    public void OnEndPointChange(float v)
    {
        ScrollChartToProgress(v);
        line.OnEndPointChange(GetScrollLineScale(v));
        line.OnStartPointChange(GetScrollLineScale(showcase.startPoint.value));
        line.ScrollLine(GetScrollLineScale(showcase.Progress));
    }
    /// <summary>
    /// Maps a 0–1 value to its fraction across the visible window; values above 1 count as 1.
    /// Example: dataLength 100000, chartUpperBound 100000, scroll 20000 and v 0.45 give position
    /// 45000, and (45000 − 20000) / 50000 = 0.5. Positions beyond the window give 1, and positions
    /// at or before its left edge give 0.
    /// </summary>
    float GetScrollLineScale(float v)
    {
        if (v > 1)
        {
            v = 1;
        }
        float position = v * dataLength;
        float lineScale = 0;
        if (position > ChartLowerBound && position <= ChartUpperBound)
        {
            lineScale = (position - ChartLowerBound) / Mathf.Min(chartUpperBound, ComparisonAngleController.MAX_LENGTH);
        }
        else if (position > ChartUpperBound)
        {
            lineScale = 1;
        }
        else if (position < ChartLowerBound)
        {
            lineScale = 0;
        }
        return lineScale;
    }
}
