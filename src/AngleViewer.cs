/*
 * Shows live joint angles for one angle group and offers a second panel for choosing which angles
 * to show. Init fills the list with up to five angles of the group and finds the Avatar. From then
 * on, Update passes each frame's device motion data, rebased on the avatar's current pose, to the
 * list. OnClickSelectButton switches between the two panels and copies the chosen angles back when
 * select mode ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using MoxiEnum;

public class AngleViewer : MonoBehaviour
{
    public Text title;
    public GameObject contentPanel;
    public AngleViewerContentListView contentListView;

    public GameObject selectContentPanel;
    public SelectAngleListView lvSelectAngle;

    string angleGroupName;

    bool initialization;
    bool selectMode;
    /// <summary>
    /// Replaced in Init by an array sized to the group, so its length can be below MaxSelectCount.
    /// </summary>
    AngleConfig[] selectedAngleConfig = new AngleConfig[MaxSelectCount];
    const int MaxSelectCount = 5;

    Avatar avatar;
    public void Init(string groupName)
    {
        angleGroupName = groupName;
        title.text = angleGroupName;
        contentPanel.SetActive(true);
        selectContentPanel.SetActive(false);

        int index = 0;
        var angleNames = AngleConfigurationUtil.GetAngleNames(title.text);
        // Caps the list at five. A group with three names gives a three-slot array with no empty
        // slots.
        int selectCount = Mathf.Min(MaxSelectCount, angleNames.Length);
        selectedAngleConfig = new AngleConfig[selectCount];
        foreach (var name in angleNames)
        {
            selectedAngleConfig[index++] = new AngleConfig(angleGroupName, name);
            if (index >= selectCount)
                break;
        }
        contentListView.SetValue(selectedAngleConfig.ToList());
        initialization = true;

        // Requires a scene object named Avatar that carries an Avatar component.
        avatar = GameObject.Find("Avatar").GetComponent<Avatar>();
    }

    private void Update()
    {
        // Skipped while selecting and until Init has run, since avatar and the list contents are
        // set in Init.
        if (!selectMode && initialization)
            contentListView.SetMotionData(MotionDataConverter.ChangeInitialPose(KinMASDeviceConnectionController.Instance.MotionData, avatar.CurrentPose, true));
    }

    public void OnClickSelectButton()
    {
        selectMode = !selectMode;

        if (selectMode)
        {
            lvSelectAngle.SetValue(AngleConfigurationUtil.GetAngleConfigs(angleGroupName).ToList(), selectedAngleConfig.ToList());
            lvSelectAngle.SetMaxSelectCount(MaxSelectCount); 
        }
        else
        {
            // Leaving select mode makes the user's choice the new list, so its size depends on the
            // selector and not on the group.
            selectedAngleConfig = lvSelectAngle.GetSelectedItem().ToArray();
            contentListView.SetValue(selectedAngleConfig.ToList());
        }

        contentPanel.SetActive(!selectMode);
        selectContentPanel.SetActive(selectMode);
    }


    public void OnClickCloseButton()
    {
        Destroy(this.gameObject);
    }
}
