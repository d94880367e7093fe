/*
 * Shows each angle group name in the Text under the item's Name child.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectAngleGroupListView : ListView<string> {

    public override void OnRefreshItemView(GameObject itemView, string item)
    {
        itemView.transform.Find("Name").GetComponentInChildren<Text>().text = item;
    }
}
