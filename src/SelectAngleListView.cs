/*
 * Shows angle configs as a checklist that starts from a caller-supplied selection and caps how
 * many can be checked. SetValue stores the selection, fills the rows, then wires each toggle to
 * OnItemSelected, which recounts the checked rows, notifies the external callback, and unchecks
 * the row with an alert once the cap is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectAngleListView : ListView<AngleConfig>
{
    /// <summary>
    /// Checked state comes from the stored selection, so that list must be set before rows refresh.
    /// </summary>
    public override void OnRefreshItemView(GameObject itemView, AngleConfig item)
    {
        itemView.transform.Find("Name").GetComponentInChildren<Text>().text = item.angleName;
        itemView.GetComponentInChildren<Toggle>().isOn = selected.Contains(item);
    }


    private int MaxSelectCount;
    int selectCount;
    List<AngleConfig> selected;
    public void SetValue(List<AngleConfig> list, List<AngleConfig> selected)
    {
        this.selected = selected;
        SetValue(list);
        SetOnSelectListener(OnItemSelected);
    }

    void SetOnSelectListener(UnityAction<Toggle> listener)
    {
        itemViewList.ForEach((view) =>
        {
            Toggle toggle = view.GetComponentInChildren<Toggle>();
            // A fresh event drops earlier listeners, so repeated SetValue calls don't stack
            // handlers.
            toggle.onValueChanged = new Toggle.ToggleEvent();
            toggle.onValueChanged.AddListener((_) => listener(toggle));
        });
    }
    public List<AngleConfig> GetSelectedItem()
    {
        List<AngleConfig> list = new List<AngleConfig>();
        itemViewList.ForEach((view) =>
        {
            Toggle toggle = view.GetComponentInChildren<Toggle>();
            if (toggle != null && toggle.isOn)
            {
                list.Add(itemList[itemViewList.IndexOf(view)]);
            }
        });

        return list;
    }

    public void SetMaxSelectCount(int max)
    {
        MaxSelectCount = max;
    }
    UnityAction<Toggle> onItemSelected;
    public void SetOnItemSelected(UnityAction<Toggle> action)
    {
        onItemSelected = action;
    }
    public void OnItemSelected(Toggle t)
    {
        selectCount = GetSelectedItem().Count;
        if (onItemSelected != null)
        {
            onItemSelected(t);
        }
        // With a cap of 3, a fourth check gives 4 > 3. Clearing isOn fires the event again and
        // reruns this method with a count of 3. The cap is zero until SetMaxSelectCount runs.
        if (selectCount > MaxSelectCount)
        {
            t.isOn = false;
            new AlertDialog.Builer().SetTitle(R.r_string.message).SetMessage(string.Format(R.r_string.msg_select_max_angle, MaxSelectCount)).SetPositiveButton(R.r_string.ok, null).Show();

        }
    }
}
