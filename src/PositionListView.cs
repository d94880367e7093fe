/*
 * Lists AngleConfig entries as PositionItemView rows. Each row gets the colors stored at its
 * item's index in the two color arrays, and its toggle changes are relayed with that index and
 * item. The list also reads back the checked items, collects a chosen chart label from every row,
 * and clears all toggles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PositionListView : ListView<AngleConfig>
{
    private Material defaultColor;
    private Material[] angleColor1;
    private Material[] angleColor2;

    private UnityAction<int, bool, AngleConfig> onValueChanged;

    /// <summary>
    /// SetColors must run before rows refresh, with arrays at least as long as the list, because
    /// the item's list index picks both colors. IndexOf finds the first equal entry, so duplicate
    /// items share the first one's index and colors.
    /// </summary>
    public override void OnRefreshItemView(GameObject itemView, AngleConfig item)
    {
        int index = itemList.IndexOf(item);
        PositionItemView itemScript = itemView.GetComponent<PositionItemView>();
        itemScript.SetDefaultColor(defaultColor);
        itemScript.SetColor(angleColor1[index], angleColor2[index]);
        itemScript.SetLabel(item.groupName + "\n" + item.angleName);
        itemScript.SetOnValueChanged(isOn =>
        {
            if(onValueChanged != null)
            {
                onValueChanged(index, isOn, item);
            }
        });
    }

    /// <summary>
    /// Maps each checked row back to the item at the same position, which relies on itemViewList
    /// and itemList being in the same order.
    /// </summary>
    public List<AngleConfig> GetSelectedItem()
    {
        List<AngleConfig> list = new List<AngleConfig>();
        itemViewList.ForEach(view =>
        {
            Toggle toggle = view.GetComponentInChildren<Toggle>();
            if (toggle != null && toggle.isOn)
            {
                list.Add(itemList[itemViewList.IndexOf(view)]);
            }
        });
        return list;
    }

    /// <summary>
    /// Index 1 picks each row's first chart label, and any other value picks the second, which may
    /// be null for rows without one; the array keeps row order.
    /// </summary>
    public ChartLabel[] GetAngleLabel(int index)
    {
        List<ChartLabel> list = new List<ChartLabel>();
        itemViewList.ForEach(view =>
        {
            ChartLabel label;
            if (index == 1)
            {
                label = view.GetComponent<PositionItemView>().angleLabel1;
            }
            else
            {
                label = view.GetComponent<PositionItemView>().angleLabel2;
            }
            list.Add(label);
        });

        return list.ToArray();
    }

    public void SetOnValueChanged(UnityAction<int, bool, AngleConfig> onValueChanged)
    {
        this.onValueChanged = onValueChanged;
    }

    public void SetColors(Material[] color1, Material[] color2)
    {
        angleColor1 = color1;
        angleColor2 = color2;
    }

    public void SetDefaultColor(Material color)
    {
        defaultColor = color;
    }

    /// <summary>
    /// Setting isOn raises each toggle's change event, so every row that was on restyles its label
    /// and runs the change callback.
    /// </summary>
    public void ClearSelected()
    {
        itemViewList.ForEach(view =>
        {
            view.GetComponentInChildren<Toggle>().isOn = false;
        });
    }
}
