/*
 * Binds each evaluation record to its row by calling the row's ReportExerciseItemView.Init.
 */
using KinmasMaster.Models;
using UnityEngine;

public class ReportExerciseListView : ListView<member_evaluation_record> {

    public override void OnRefreshItemView(GameObject itemView, member_evaluation_record item) {
        itemView.GetComponent<ReportExerciseItemView>().Init(item);
    }
}
