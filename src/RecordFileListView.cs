/*
 * Sets each row's name label for a member record file. The name comes from the first detail file's
 * name with its known suffix removed, then normalised by KinmasUtil. When the record has no detail
 * files, the stored record_name is shown and the gap is logged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KinmasMaster.Models;

public class RecordFileListView : ListView<member_record_file> {
    public override void OnRefreshItemView(GameObject itemView, member_record_file item) {
        List<member_record_file_detail> rfdList = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(item.member_id, item.record_file_id);
        string recordName = "";

        Text nameView = itemView.transform.Find("NameText").GetComponent<Text>();
        if (rfdList.Count > 0) {
            member_record_file_detail rfd = rfdList[0];
            // Data type 2 only loses its .mp4 extension. For other types, clothing_type 0 strips
            // the clothes or upper suffix, and any other value strips the pants or lower suffix.
            if (rfd.data_type == 2) {
                recordName = rfd.file_name.Replace(".mp4", "");
            } else {
                if (rfd.clothing_type == 0) {
                    recordName = rfd.file_name.Replace("_Clothes.txt", "").Replace("_Upper.txt", "");
                } else {
                    recordName = rfd.file_name.Replace("_Pants.txt", "").Replace("_Lower.txt", "");
                }
            }
            nameView.text = KinmasUtil.NormalizeRecordName(recordName);
        } else {
            nameView.text = item.record_name;
            Debug.Log("Error no rfd : " + item.record_file_id);
        }
    }
}
