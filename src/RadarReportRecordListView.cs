/*
 * A multi-select list of report records capped at MaxSelectCount. Init must run before rows are
 * drawn, because refreshing a row reads SelectedRecordList. Selected rows get green text. Each row
 * refresh installs the shared click handler, which changes the selection, rebuilds the rows so
 * their colors update and fires onItemSelectedListener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KinmasMaster.Models;
using System;

public class RadarReportRecordListView : ListView<report_record>
{
    public Action onItemSelectedListener;
    public Action onItemSelectedFailListener;
    public List<report_record> SelectedRecordList { get; private set; }

    public int MaxSelectCount { set; get; }

    public void Init()
    {
        if (SelectedRecordList == null)
        {
            SelectedRecordList = new List<report_record>();
        }
        else
        {
            SelectedRecordList.Clear();
        }
    }

    public override void OnRefreshItemView(GameObject itemView, report_record record)
    {
        Text text = itemView.transform.Find("NameText").GetComponent<Text>();
        if (string.IsNullOrEmpty(record.report_name))
        {
            // Unnamed records fall back to their report time in the current time zone.
            text.text = KinmasUtil.GetCurrentTimeZoneDatetime(record.report_datetime);
        }
        else
        {
            text.text = record.report_name;
        }

        if (SelectedRecordList.Contains(record))
        {
            text.color = new Color(32.0f / 255.0f, 205.0f / 255.0f, 132.0f / 255.0f);
        }
        else
        {
            text.color = Color.white;
        }

        this.onItemClick = delegate (GameObject view, int position, report_record item)
        {
            // Below the cap a click toggles the item. At or above the cap only deselecting works,
            // and picking a new item fires onItemSelectedFailListener. For example, with
            // MaxSelectCount 2 and two items selected, clicking a third fails, while clicking a
            // selected one removes it.
            if (SelectedRecordList.Count < MaxSelectCount)
            {
                if (SelectedRecordList.Contains(item))
                {
                    SelectedRecordList.Remove(item);
                }
                else
                {
                    SelectedRecordList.Add(item);
                }
                NotifyDataSetChange();
                onItemSelectedListener?.Invoke();
            }
            else
            {
                if (SelectedRecordList.Contains(item))
                {
                    SelectedRecordList.Remove(item);
                    NotifyDataSetChange();
                    onItemSelectedListener?.Invoke();
                }
                else
                {
                    onItemSelectedFailListener?.Invoke();
                }
            }
        };
    }
}
