/*
 * Binds each entry to its row's RadarReportContentItemView and wires that row's delete click to
 * call OnItemDeleteListener with the entry's data.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadarReportContentListView : ListView<RadarReportContentData>
{
    public override void OnRefreshItemView(GameObject itemView, RadarReportContentData data)
    {
        RadarReportContentItemView view = itemView.GetComponent<RadarReportContentItemView>();
        view.Init(data);

        view.onItemDeleteListener = delegate ()
        {
            OnItemDeleteListener?.Invoke(data);
        };
    }

    public System.Action<RadarReportContentData> OnItemDeleteListener { get; set; }
}
