/*
 * Lists site exercises by name. SelectItem marks one row as chosen by making every row's button
 * interactable again and then disabling only the picked row's button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KinmasMaster.Models;

public class ExerciseSelectorListView : ListView<site_exercise_info>
{
    public override void OnRefreshItemView(GameObject itemView, site_exercise_info item)
    {
        itemView.transform.Find("NameText").GetComponent<Text>().text = item.exercise_name;
    }

    public void SelectItem(GameObject itemView)
    {
        itemViewList.ForEach(delegate (GameObject item)
        {
            item.GetComponent<Button>().interactable = true;
        });
        itemView.GetComponent<Button>().interactable = false;
    }
}
