/*
 * Renders each row of an angle list as the angle name plus its current value, computed from the
 * latest motion data given to SetMotionData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoxiEnum;

public class AngleViewerContentListView : ListView<AngleConfig>
{
    Dictionary<MoxiPosition, Quaternion> motionData;

    public override void OnRefreshItemView(GameObject itemView, AngleConfig item)
    {
        var txt_name = itemView.transform.Find("Name").GetComponent<Text>();
        var txt_angle = itemView.transform.Find("Angle").GetComponent<Text>();

        txt_name.text = item.angleName;

        if (motionData != null)
        {
            // The angle is measured from the stored pose and shown with two decimals, so 12.3456
            // becomes 12.35. With no data the row shows 0.00.
            txt_angle.text = AngleConfigurationUtil.GetAngle(item.groupName, item.angleName, motionData).angle.ToString("F2");
        }
        else
            txt_angle.text = "0.00";
    }

    public void SetMotionData(Dictionary<MoxiPosition, Quaternion> motionData)
    {
        this.motionData = motionData;
        NotifyDataSetChange();
    }
}
