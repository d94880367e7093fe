/*
 * Shows each CombineRecord as one row whose NameText child displays the record name.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombineRecordListView : ListView<CombineRecord>
{
    public override void OnRefreshItemView(GameObject itemView, CombineRecord item)
    {
        var txt_name = itemView.transform.Find("NameText").GetComponent<Text>();
        txt_name.text = item.RecordName;
    }
}
