/*
 * Manages the set of selected angle configurations shown in lvPosition and lets the user edit it.
 * At Start it loads materials and the default configuration from KinmasPrefs; when none is stored,
 * it builds one from the first angles of the groups and saves it. OnClickSelectButton toggles a
 * selector. Entering creates one PositionSelectorContent per group. Leaving collects their
 * selections, rebuilds the list, saves it as Default and fires onPositionChanged. selectCount
 * tracks toggles against MaxSelectCount and shows an alert when the limit is passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using MoxiEnum;
using UnityEngine.UI;
using System.Linq;
using System;
using UniRx;

public class PositionUI : MonoBehaviour
{
    public PositionListView lvPosition;
    /// <summary>
    /// Current selection. GetPositions returns this same array, and it is replaced whole on load or
    /// when select mode ends.
    /// </summary>
    AngleConfig[] selectedAngleConfig;
    List<PositionSelectorContent> contents = new List<PositionSelectorContent>();
    /// <summary>
    /// Caps both the first-run default list and the toggles in the selector; SetMaxSelectCount
    /// changes it for later calls.
    /// </summary>
    int MaxSelectCount = 10;
    public GameObject contentPrefab;
    public GameObject positionSelectorPanel;
    public GameObject positionSelectorContentPanel;
    public GameObject positionSelectorItemCollection;

    bool isSelectMode;
    int selectCount;

    private void Start()
    {
        LoadColors();
        LoadDefaultAngleConfig();
    }

    public void LoadDefaultAngleConfig(string configName = null)
    {
        AngleConfigurationUtil.Init();
        var cfgs = new List<AngleConfig>();
        var defaultConfig = KinmasPrefs.GetDefaultAngleConfig();

        if (defaultConfig == null)
        {
            // cnt runs across all groups, so the first ten angles in group order are kept. Groups
            // of 6 and 8 angles give all 6 of the first and the first 4 of the second.
            int cnt = 0;
            AngleConfigurationUtil.GetAngleGroupNames().ToList().ForEach(gName =>
            {
                AngleConfigurationUtil.GetAngleNames(gName).ToList().ForEach(name =>
                {
                    if (cnt ++ < MaxSelectCount)
                        cfgs.Add(new AngleConfig(gName, name));
                });
            });

            DefaultAngleConfig defaultAngleConfig = new DefaultAngleConfig("Default", cfgs.ToArray());

            // Stored as a one-entry array named Default, the name SaveDefaultAngleConfig looks for
            // by default.
            KinmasPrefs.SetDefaultAngleConfig(new DefaultAngleConfig[]{ defaultAngleConfig });
        }
        else
        {
            if (configName == null)
            {
                // With no name given, the first stored configuration is used.
                cfgs.AddRange(defaultConfig[0].config);

            }
            else
            {
                // Each entry with a matching name is appended; no match leaves the list empty.
                foreach (var config in defaultConfig)
                {
                    if (config.name == configName)
                    {
                        cfgs.AddRange(config.config); 
                    }
                }
            }
        }

        selectedAngleConfig = cfgs.ToArray();
        // Seeds the toggle counter with the loaded count, so the selector counts further toggles
        // on top of it.
        selectCount = selectedAngleConfig.Length;
        lvPosition.SetValue(cfgs);
    }


    void LoadColors()
    {
        Material defaultMaterial = Resources.Load<Material>("Material/PositionDefaultColor");
        Material[] anchorMaterials = Resources.LoadAll<Material>("Material/AngleColor1");
        Material[] rotationMaterials = Resources.LoadAll<Material>("Material/AngleColor2");
        lvPosition.SetDefaultColor(defaultMaterial);
        lvPosition.SetColors(anchorMaterials, rotationMaterials);
    }


    public AngleConfig[] GetPositions()
    {
        return selectedAngleConfig;
    }

    public AngleConfig GetPosition(int index)
    {
        // Throws for an index outside the current selection.
        return selectedAngleConfig[index];
    }

    public ChartLabel[] GetAngleLabels(int index)
    {
        return lvPosition.GetAngleLabel(index);
    }

    public void SetOnValueChanged(UnityAction<int, bool, AngleConfig> onValueChanged)
    {
        lvPosition.SetOnValueChanged(onValueChanged);
    }

    void SaveDefaultAngleConfig(string cfgName = "Default")
    {

        var defaultConfig = KinmasPrefs.GetDefaultAngleConfig();
        // Only the first entry named cfgName is overwritten. If none matches, the stored list is
        // written back unchanged.
        foreach (var config in defaultConfig)
        {
            if (config.name == cfgName)
            {
                config.config = selectedAngleConfig;
                break;
            }
        }
 
        KinmasPrefs.SetDefaultAngleConfig(defaultConfig);
    }

    public void ClearPositionSelected()
    {
        lvPosition.ClearSelected();
    }

    public List<AngleConfig> GetSelectedPositions()
    {
        return lvPosition.GetSelectedItem();
    }

    public void SetMaxSelectCount(int count)
    {
        MaxSelectCount = count;
    }

    public UnityAction onPositionChanged { get; set; } 

    public void OnClickSelectButton()
    {
        isSelectMode = !isSelectMode;


        if (isSelectMode)
        {
            // Creates one selector block per group, each given the current selection so its
            // toggles start from it.
            AngleConfigurationUtil.GetAngleGroupNames().ToList().ForEach(name =>
            {
                PositionSelectorContent psc = Instantiate(contentPrefab, positionSelectorItemCollection.transform).GetComponent<PositionSelectorContent>();
                psc.Init(name, selectedAngleConfig);
                psc.SetOnItemSelected(OnItemSelected);
                contents.Add(psc);
            });
        }
        else
        {
            List<AngleConfig> cfgs = new List<AngleConfig>();
            // The new list follows the groups' order, not the order of the earlier list.
            contents.ForEach(c => cfgs.AddRange(c.GetSelected()));
            selectedAngleConfig = cfgs.ToArray();
            contents.ForEach(c => Destroy(c.gameObject));
            contents.Clear();
            lvPosition.SetValue(cfgs);
            // Each closed selection becomes the stored Default that the next Start loads.
            SaveDefaultAngleConfig();
            onPositionChanged?.Invoke();
        }

        positionSelectorContentPanel.SetActive(isSelectMode);

        // manual update content size fitter
        positionSelectorPanel.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        positionSelectorItemCollection.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        // Both fitters were set to Unconstrained above. Putting them back to PreferredSize one
        // Update frame later makes them resize to the new children.
        Observable.NextFrame(FrameCountType.Update).Subscribe(_ =>
        {
            positionSelectorItemCollection.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            positionSelectorPanel.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        });
    }


    public void OnItemSelected(Toggle toggle)
    {
        if (toggle.isOn)
        {
            selectCount ++;
        }
        else
        {
            selectCount --;
        }

        // Checked after counting, so with a limit of 10 the eleventh toggle switched on is turned
        // back off and an alert shows the limit.
        if (selectCount > MaxSelectCount)
        {
            toggle.isOn = false;
            
            new AlertDialog.Builer()
                           .SetTitle(R.r_string.message)
                           .SetMessage(string.Format(R.r_string.msg_select_max_angle, MaxSelectCount))
                           .SetPositiveButton(R.r_string.ok, null)
                           .Show();
        }
    }
}
