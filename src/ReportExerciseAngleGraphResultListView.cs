/*
 * Binds each ReportData item to its row by passing it to the row's
 * ReportExerciseAngleGraphResultItemView.Init.
 */
using KinmasMaster.Models;
using UnityEngine;
using UnityEngine.UI;

public class ReportExerciseAngleGraphResultListView : ListView<ReportData> {

    public override void OnRefreshItemView(GameObject itemView, ReportData item) {
        itemView.GetComponent<ReportExerciseAngleGraphResultItemView>().Init(item);
    }
}
