/*
 * Fills each row's NameText with eval_datetime, parsed, converted from UTC to the local zone and
 * formatted as year-month-day hour:minute:second.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KinmasMaster.Models;
using System;

public class EvaluationRecordListView : ListView<member_evaluation_record>
{
    public override void OnRefreshItemView(GameObject itemView, member_evaluation_record item)
    {
        itemView.transform.Find("NameText").GetComponent<Text>().text = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(item.eval_datetime), TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss");
    }
}
