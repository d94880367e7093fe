/*
 * Shows one angle group's name and fills its SelectAngleListView with that group's configs,
 * marking the given selected angles and capping the selection at ten; selection callbacks and
 * results pass straight through to the list view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PositionSelectorContent : MonoBehaviour
{
    private int MaxSelectCount = 10;
    public Text tvGroupName;
    public SelectAngleListView lv;

    /// <summary>
    /// Must run before GetSelected; selectedAngle must be non-null because ToList is called on it.
    /// </summary>
    public void Init(string groupName,AngleConfig[] selectedAngle)
    {
        tvGroupName.text = groupName;
        lv.SetValue(AngleConfigurationUtil.GetAngleConfigs(groupName).ToList(),selectedAngle.ToList());
        lv.SetMaxSelectCount(MaxSelectCount);
    }

    public void SetOnItemSelected(UnityAction<Toggle> action)
    {
        lv.SetOnItemSelected(action);
    }

    public List<AngleConfig> GetSelected()
    {
        return lv.GetSelectedItem();
    }
}
