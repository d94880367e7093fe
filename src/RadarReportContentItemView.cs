/*
 * Renders one radar report entry as a two-part label built from DBHelper DAO lookups. An
 * evaluation record shows its class and exercise names, and a human behaviors record shows its
 * behavior type and level names. Any other data type leaves the label empty. The delete button
 * runs the optional listener and then destroys this row's object.
 */
using UnityEngine;
using UnityEngine.UI;
using KinmasMaster.Models;
using System;

public class RadarReportContentItemView : MonoBehaviour
{
    public Text text;

    public Action onItemDeleteListener;

    public void Init(RadarReportContentData reportData)
    {
        string msg = "";

        switch (reportData.dataType)
        {
            case RadarReportType.EVALUATION_RECORD:
                member_evaluation_record record = reportData.evaluationRecord;

                // Looked up by the record's site id together with its class id; the exercise
                // lookup below pairs the same site id with the exercise id.
                string className= DBHelper.Instance.siteClassInfoDao.Get(record.site_id, record.site_class_id).class_name;

                string exerciseName= DBHelper.Instance.siteExerciseInfoDao.Get(record.site_id, record.site_exercise_id).exercise_name;
                msg = String.Format("{0}-{1}", className, exerciseName);
                break;
            case RadarReportType.HUMAN_BEHAVIORS_RECORD:

                human_behaviors_record humanBehaviorsRecord = reportData.humanBehaviorsRecord;

                string typeText = DBHelper.Instance.humanBehaviorsTypeDao.Get(humanBehaviorsRecord.human_behaviors_type_id).human_behaviors_type_name;

                string levelText = DBHelper.Instance.humanBehaviorsLevelDao.Get(humanBehaviorsRecord.human_behaviors_level_id).human_behaviors_level_name;

                msg = String.Format("{0}-{1}", typeText, levelText);

                break;
        }

        text.text = msg;
    }
    public void OnClickDeleteButton()
    {
        onItemDeleteListener?.Invoke();
        Destroy(gameObject);
    }
}
