/*
 * Fills each team member row by writing the member's name into the row's child Text object named
 * "NameText".
 */
using KinmasMaster.Models;
using UnityEngine;
using UnityEngine.UI;

public class UserSelectorListView : ListView<team_member_info>
{
    public override void OnRefreshItemView(GameObject itemView, team_member_info item)
    {
        itemView.transform.Find("NameText").GetComponent<Text>().text = item.name;
    }


}
