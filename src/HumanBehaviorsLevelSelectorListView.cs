/*
 * Binds each behaviour level record to its list row's NameText label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KinmasMaster.Models;

public class HumanBehaviorsLevelSelectorListView : ListView<human_behaviors_level>
{
    /// <summary>
    /// Throws if a row lacks a NameText child with a Text component.
    /// </summary>
    public override void OnRefreshItemView(GameObject itemView, human_behaviors_level data)
    {
        // Each row shows the level name.
        itemView.transform.Find("NameText").GetComponent<Text>().text = data.human_behaviors_level_name;
    }
}
