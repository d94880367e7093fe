/*
 * Lists plain strings, writing each into its row's NameText label. The params overload lets
 * callers pass items inline.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StringListView : ListView<string>
{
    public override void OnRefreshItemView(GameObject itemView, string item)
    {
        itemView.transform.Find("NameText").GetComponent<Text>().text = item;
    }
    public void SetValue(params string[] items)
    {
        base.SetValue(items.ToList());
    }
}
