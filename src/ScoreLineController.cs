/*
 * Overlays best, average and poor score lines as sliders on a GraphChart. Init must supply the
 * chart before EnableScoreLine is called. Its coroutine toggles the chart's automatic vertical
 * view across a short wait, then sets each slider's range to the chart's visible vertical span.
 * SetScores moves the three lines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ChartAndGraph;

public class ScoreLineController : MonoBehaviour
{
    public GameObject scoreLineArea;

    public Slider bestLine;
    public Slider averageLine;
    public Slider poorLine;
    GraphChart chart;

    public void Init(GraphChart chart)
    {
        this.chart = chart;
    }

    public void EnableScoreLine()
    {
        StartCoroutine(ShowScoreLine());   
    }

    IEnumerator ShowScoreLine()
    {
        // The origin and size read below are taken after this off, wait and on sequence, not
        // before it.
        chart.DataSource.AutomaticVerticallView = false;
        yield return new WaitForSeconds(0.01f);
        chart.DataSource.AutomaticVerticallView = true;
        scoreLineArea.SetActive(true);


        float min;
        float max;
        // A negative origin of -20 with size 100 gives sliders from -20 to 80.
        if(chart.DataSource.VerticalViewOrigin < 0)
        {
            min = (float)chart.DataSource.VerticalViewOrigin;
            max = (float)(chart.DataSource.VerticalViewOrigin + chart.DataSource.VerticalViewSize);
        }
        else
        {
            min = (float)chart.DataSource.VerticalViewOrigin;
            // For an origin of zero or more the top is origin plus size too, e.g. 30 and 100 give
            // 30 to 130.
            max = (float)(chart.DataSource.VerticalViewOrigin + chart.DataSource.VerticalViewSize);
        }

        // All three sliders share one range, so each line sits at the same chart height for the
        // same score.
        bestLine.minValue = min;
        bestLine.maxValue = max;
        averageLine.minValue = min;
        averageLine.maxValue = max;
        poorLine.minValue = min;
        poorLine.maxValue = max;
    }

    public void DisableScoreLine()
    {
        scoreLineArea.SetActive(false);
    }

    public void SetScores(int best, int average, int poor)
    {
        // Slider clamps values to the range set in ShowScoreLine, so a score outside the visible
        // span sits at one end.
        bestLine.value = best;
        averageLine.value = average;
        poorLine.value = poor;
    }
}
