/*
 * Binds each site class record to its list row by writing the class name into the row's label.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using KinmasMaster.Models;

public class EvaluationSelectorListView : ListView<site_class_info>
{
    /// <summary>
    /// Throws if a row lacks a NameText child with a Text component.
    /// </summary>
    public override void OnRefreshItemView(GameObject itemView, site_class_info item)
    {
        // Each row shows only the class name.
        itemView.transform.Find("NameText").GetComponent<Text>().text = item.class_name;
    }
}
