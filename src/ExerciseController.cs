/*
 * Records exercise data from the motion-capture device and saves it as rows in the local database.
 * Start subscribes to the shared device controller's success and error events and passes them on
 * through this component's own actions, and OnDestroy unsubscribes. StartRecord starts device
 * recording, which returns one file per device type, and builds one header record plus one detail
 * record per file in memory. StopRecord must follow it: it stops recording, fills in the duration
 * and file sizes, and inserts the rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using UniRx;

public class ExerciseController : MonoBehaviour
{
    private site_exercise_info currentInfo;
    private List<site_exercise_info_detail> detailList;

    public bool isDeviceConnected = false;

    public Action onCommandSuccess;
    public Action<string> onDeviceError;

    private long exerciseTime;

    #region Event

    private void Start()
    {
        InitCallback();
    }

    private void OnDestroy()
    {
        ClearCallback();
    }

    private void InitCallback()
    {
        KinMASDeviceConnectionController.Instance.onCommandSuccess += OnCommandSuccess;
        KinMASDeviceConnectionController.Instance.onDeviceError += OnDeviceError;
    }

    private void ClearCallback()
    {
        KinMASDeviceConnectionController.Instance.onCommandSuccess -= OnCommandSuccess;
        KinMASDeviceConnectionController.Instance.onDeviceError -= OnDeviceError;
    }

    private void OnCommandSuccess()
    {
        if (onCommandSuccess != null)
        {
            onCommandSuccess();
        }
    }

    private void OnDeviceError(string msg)
    {
        if (onDeviceError != null)
        {
            onDeviceError(msg);
        }
    }

    #endregion

    #region Operate MOXI Device

    public void DisconnectKinMAS()
    {
        KinMASDeviceConnectionController.Instance.Disconnect();
    }

    public bool CheckKinMASConnection()
    {
        return KinMASDeviceConnectionController.Instance.IsDeviceConnected;
    }

    public void StopMotionCapture()
    {
        KinMASDeviceConnectionController.Instance.StopMotionCapture();
    }

    public void StartRecord(string fileName, InitialPose initialPose)
    {
        // Start time in ticks; StopRecord turns the elapsed ticks into seconds, so this field
        // holds two different units during one recording.
        exerciseTime = DateTime.Now.Ticks;
        Dictionary<MoxiDeviceType, string> files = KinMASDeviceConnectionController.Instance.StartRecordExerciseData(fileName);
        currentInfo = new site_exercise_info
        {
            site_id = KinmasPrefs.GetAccountInfo().site_id,
            site_exercise_id = KinmasUtil.CreateGUID(),
            exercise_name = fileName,
            initial_pose_id = (short)initialPose,
            create_datetime = KinmasUtil.GetNowDatetimeUTC(),
            action_flag = FlagConf.ACTION_FLAG_ADD,
            active_flag = FlagConf.ACTIVE_FLAG_USE
        };

        detailList = new List<site_exercise_info_detail>();

        // Each entry of files maps a device type to its file name, and that type is stored as
        // clothing_type; file_size stays 0 until StopRecord reads it from disk.
        files.Keys.ToList().ForEach(k =>
        {
            string filePath = files[k];
            detailList.Add(new site_exercise_info_detail
            {
                site_id = currentInfo.site_id,
                site_exercise_id = currentInfo.site_exercise_id,
                data_type = (short) KinMASDeviceConnectionController.Instance.CurrentDataType,
                clothing_type = (short) k,
                file_name = filePath,
                file_path = "",
                file_size = 0,
                active_flag = FlagConf.ACTIVE_FLAG_USE,
                action_flag = FlagConf.ACTION_FLAG_ADD
            });
        });
    }

    public void StopRecord()
    {
        KinMASDeviceConnectionController.Instance.StopRecordData();
        // Ticks are 100 ns, so dividing by ten million gives seconds, rounded up: 25,000,000
        // elapsed ticks is 2.5 s, stored as 3.
        exerciseTime = Mathf.CeilToInt((DateTime.Now.Ticks - exerciseTime) / 10000000f);
        currentInfo.exercise_time = (int)exerciseTime;
        // The header row is inserted first; each detail's file_size is then read from its recorded
        // file, and FileInfo.Length throws if that file does not exist.
        DBHelper.Instance.siteExerciseInfoDao.Insert(currentInfo);
        detailList.ForEach(d =>
        {
            FileInfo fileInfo = new FileInfo(FileUtil.GetFilePath(d));
            d.file_size = fileInfo.Length;
            DBHelper.Instance.siteExerciseInfoDetailDao.Insert(d);
        });
    }

    #endregion
}
