/*
 * Binds each behaviour type record to its list row's label.
 */
using KinmasMaster.Models;
using UnityEngine;
using UnityEngine.UI;

public class HumanBehaviorsTypeSelectorListView: ListView<human_behaviors_type>
{
    /// <summary>
    /// Throws if a row lacks a NameText child with a Text component.
    /// </summary>
    public override void OnRefreshItemView(GameObject itemView, human_behaviors_type data)
    {
        // Each row shows the type name.
        itemView.transform.Find("NameText").GetComponent<Text>().text = data.human_behaviors_type_name;
    }
}
