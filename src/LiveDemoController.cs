/*
 * Connects the live demo screen to the device connection singleton and handles saving and
 * uploading of recordings. StartRecord starts device recording and builds an in-memory record
 * header plus one detail entry per device type returned. StopRecord must follow it: it fills in
 * the end time and file sizes, inserts the rows into the local database, then uploads the header
 * and each detail in turn. Upload results come back through onSuccess/onFail callbacks. Device
 * error and command-success events from the singleton are re-raised through the public actions,
 * subscribed in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinmasMaster;
using KinmasMaster.Models;
using UniRx;
using UnityEngine;
using MoxiEnum;

public class LiveDemoController : MonoBehaviour
{

    /// <summary>
    /// Header for the recording in progress. StartRecord sets it, and StopRecord and the upload
    /// chain read it.
    /// </summary>
    private member_record_file currentInfo;
    /// <summary>
    /// One entry per device-type file of the current recording. Entries are uploaded in list order.
    /// </summary>
    private List<member_record_file_detail> detailList;

    public Action<string> onDeviceError;

    public Action onCommandSuccess;

    void Start()
    {
        InitCallback();
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the singleton's events from calling into this destroyed component.
        ClearCallback();
    }


    private void InitCallback()
    {
        KinMASDeviceConnectionController.Instance.onDisconnected += OnDisconnect;
        KinMASDeviceConnectionController.Instance.onDeviceError += OnDeviceError;
        KinMASDeviceConnectionController.Instance.onCommandSuccess += OnCommandSuccess;
    }

    private void ClearCallback()
    {
        KinMASDeviceConnectionController.Instance.onDisconnected -= OnDisconnect;
        KinMASDeviceConnectionController.Instance.onDeviceError -= OnDeviceError;
        KinMASDeviceConnectionController.Instance.onCommandSuccess -= OnCommandSuccess;
    }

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
        // The returned map holds one file name per device type, and each entry becomes a detail
        // row below.
        Dictionary<MoxiDeviceType, string> files = KinMASDeviceConnectionController.Instance.StartRecordData(fileName);
        currentInfo = new member_record_file
        {
            team_id = KinmasPrefs.GetAccountInfo().team_id,
            member_id = KinmasPrefs.GetMemberID(),
            record_file_id = KinmasUtil.CreateGUID(),
            record_name = fileName,
            initial_pose_id = (short)initialPose,
            start_datetime = KinmasUtil.GetNowDatetimeUTC(),
            time_offset = KinmasUtil.GetTimeOffset(),
            action_flag = FlagConf.ACTION_FLAG_ADD,
            active_flag = FlagConf.ACTIVE_FLAG_USE,
        };

        // A new list is made for each recording, so details from an earlier recording are not
        // uploaded again.
        this.detailList = new List<member_record_file_detail>();
        files.Keys.ToList().ForEach(k =>
        {
            string filePath = files[k];
            detailList.Add(new member_record_file_detail
            {
                team_id = currentInfo.team_id,
                member_id = KinmasPrefs.GetMemberID(),
                record_file_id = currentInfo.record_file_id,
                data_type = (short)KinMASDeviceConnectionController.Instance.CurrentDataType,
                clothing_type = (short)k,
                file_name = filePath,
                file_path = "",
                file_size = 0,
                active_flag = FlagConf.ACTIVE_FLAG_USE,
                action_flag = FlagConf.ACTION_FLAG_ADD,
            });
        });

    }

    public void StopRecord(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        // Device recording is stopped before the file lengths are read below, so the sizes are
        // taken after recording has ended.
        KinMASDeviceConnectionController.Instance.StopRecordData();
        currentInfo.end_datetime = KinmasUtil.GetNowDatetimeUTC();
        // Rows are inserted locally with ACTION_FLAG_ADD before any upload, so a failed upload
        // leaves them in the database with that flag.
        DBHelper.Instance.memberRecordFileDao.Insert(currentInfo);
        detailList.ForEach(d =>
        {
            FileInfo fi = new FileInfo(FileUtil.GetFilePath(d));
            d.file_size = fi.Length;
            DBHelper.Instance.memberRecordFileDetailDao.Insert(d);
        });

        UploadRecordFile(onSuccess, onFail);
    }

    private void UploadRecordFile(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        // Without a network, NoNetwork is reported at once and the local rows keep their ADD flag.
        if (KinmasUtil.CheckNetwork())
        {
            ApiManager.CheckTokenExpireTime(() =>
            {
                ApiManager.Instance.GetApiService<IMemberRecordFileApiService>().Add(KinmasPrefs.GetToken().access_token, currentInfo).Subscribe(_ =>
                {
                    // Once the server accepts the header, its local row is saved again with
                    // ACTION_FLAG_NOTHING. Detail uploads then start at index 0.
                    currentInfo.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                    DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(currentInfo);
                    UploadRecordFileDetail(0, onSuccess, onFail);
                }, error =>
                {
                    Debug.Log("Upload MemberRecordFile Fail : " + error);
                    onFail?.Invoke(ApiErrorCode.ApiFail);
                });

            });
        }
        else
        {
            onFail?.Invoke(ApiErrorCode.NoNetwork);
        }
    }

    private void UploadRecordFileDetail(int index, Action onSuccess, Action<ApiErrorCode> onFail)
    {
        // This check ends the recursion. With two details, indices 0 and 1 upload, and index 2
        // equals Count and reports success. With no details, success follows the header upload
        // directly.
        if (detailList.Count == index)
        {
            onSuccess?.Invoke();
            return;
        }

        if (KinmasUtil.CheckNetwork())
        {
            ApiManager.CheckTokenExpireTime(() =>
            {
                ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>().Add(KinmasPrefs.GetToken().access_token, detailList[index], ApiManager.CreateMultipartBody(FileUtil.GetFilePath(detailList[index]))).Subscribe(result =>
                {
                    result.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                    // The row saved here is the detail returned by the server, not the local list
                    // entry.
                    DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(result);
                    UploadRecordFileDetail(++index, onSuccess, onFail);
                }, error =>
                {
                    Debug.Log("Upload MemberRecordFileDetail Fail : " + error);
                    // A failure stops the chain. Details already uploaded keep
                    // ACTION_FLAG_NOTHING, and the rest keep ACTION_FLAG_ADD.
                    onFail?.Invoke(ApiErrorCode.ApiFail);
                });

            });
        }
        else
        {
            onFail?.Invoke(ApiErrorCode.NoNetwork);
        }
    }

    private void OnDeviceConnected(MoxiConnectionCode code, string message)
    {
        Debug.Log(code.ToString() + "  " + message);
    }

    private void OnDisconnect()
    {
        Debug.Log("Disconnect");
    }


    private void OnDeviceError(string msg)
    {
        onDeviceError?.Invoke(msg);
    }

    private void OnCommandSuccess()
    {
        onCommandSuccess?.Invoke();
    }

}
