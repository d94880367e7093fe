/*
 * Keeps the labels of two charts: fixed labels handed in by SetChartLabels and, when showOnLine is
 * set, labels cloned from labelPrefab under line1 or line2 and kept in 14-slot arrays. A
 * chartIndex of 1 picks the first chart's set and any other value the second. ShowLabel and
 * HideLabel act on the fixed label and, with showOnLine, also on the cloned one for the same
 * labelIndex.
 */
using UnityEngine;
using ChartAndGraph;
using MoxiEnum;
using UnityEngine.UI;

public class ChartLabelController : MonoBehaviour
{
    public ChartLabel[] chart1Labels;
    public ChartLabel[] chart2Labels;
    private ChartLabel[] chart1LineLabels = new ChartLabel[14];
    private ChartLabel[] chart2LineLabels = new ChartLabel[14];
    public Transform line1;
    public Transform line2;
    public GameObject labelPrefab;
    private int dataLength;
    public bool showOnLine;

    public void ShowLabel(int chartIndex, int labelIndex, float[] data, int dataLength, int maxAngle, Slider progressBar, Material material)
    {
        if (showOnLine)
        {
            ChartLabel lineLabel;
            if (chartIndex == 1)
            {
                // A new clone is made on each call and stored in the labelIndex slot so HideLabel
                // can find it later.
                lineLabel = Instantiate(labelPrefab, line1).GetComponent<ChartLabel>();
                chart1LineLabels[labelIndex] = lineLabel;
            }
            else
            {
                lineLabel = Instantiate(labelPrefab, line2).GetComponent<ChartLabel>();
                chart2LineLabels[labelIndex] = lineLabel;
            }
            ShowLabel(lineLabel, data, dataLength, maxAngle, progressBar, material, true);
        }

        ChartLabel[] chartLabels;
        if (chartIndex == 1)
        {
            chartLabels = chart1Labels;
        }
        else
        {
            chartLabels = chart2Labels;
        }
        // The fixed label is shown with isOnLine false, so its Hide only disables the text and
        // keeps the object.
        ShowLabel(chartLabels[labelIndex], data, dataLength, maxAngle, progressBar, material);
        
        
    }

    private void ShowLabel(ChartLabel label, float[] data, int dataLength, int maxAngle, Slider progressBar, Material material, bool isOnLine = false)
    {
        label.Init(data, dataLength, maxAngle, progressBar, material, isOnLine);
        label.Show();
    }
    public void HideLabel(int chartIndex, int labelIndex)
    {
        if (showOnLine)
        {
            ChartLabel[] labels;
            if (chartIndex == 1)
            {
                labels = chart1LineLabels;
            }
            else
            {
                labels = chart2LineLabels;
            }
            // Hide destroys a line label, so its slot is emptied; an empty slot has nothing to hide.
            if (labels[labelIndex] != null)
            {
                HideLabel(labels[labelIndex]);
                labels[labelIndex] = null;
            }
        }
        ChartLabel[] chartLabels;
        if (chartIndex == 1)
        {
            chartLabels = chart1Labels;
        }
        else
        {
            chartLabels = chart2Labels;
        }
        HideLabel(chartLabels[labelIndex]);
    }
    private void HideLabel(ChartLabel label)
    {
        label.Hide();
    }

    public void ClearAllLabel()
    {
        foreach (ChartLabel label in chart1LineLabels)
        {
            // Destroyed labels stay in the slots, but Unity's null test treats destroyed objects
            // as null, so later null checks skip them.
            if(label != null)
                Destroy(label.gameObject);
        }
        foreach (ChartLabel label in chart2LineLabels)
        {
            if (label != null)
                Destroy(label.gameObject);
        }
        // With both fixed arrays dropped, SetChartLabels must supply them again before the next
        // ShowLabel or HideLabel.
        chart1Labels = null;
        chart2Labels = null;
    }

    public void SetChartLabels(int index, ChartLabel[] chartLabels)
    {
        if (index == 1)
        {
            chart1Labels = chartLabels;
        }
        else
        {
            chart2Labels = chartLabels;
        }
    }
}
