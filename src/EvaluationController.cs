/*
 * Runs an evaluation session for one user across the exercises of a selected class. Setting
 * SelectedClass loads that class's exercises and resets the session. StartRecord starts device
 * recording and builds a record file, one detail row per returned file, and an evaluation record
 * in memory. StopRecord stamps the end time, and NextExercise saves all three to the local
 * database and advances. UploadRecord later collects every stored evaluation record sharing the
 * session's evaluation datetime, with its record file and details, and sends them one at a time
 * through chained callbacks. Device errors and command successes are relayed through two public
 * actions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UnityEngine;
using KinmasMaster.Models;
using MoxiEnum;

public class EvaluationController : MonoBehaviour
{
    /// <summary>
    /// Passed to MotionDataConverter.FromFile for both practice and recorded data, so both
    /// sequences are built with the same value.
    /// </summary>
    const int motionPerSec = 10;

    /// <summary>
    /// Empty means nothing has been recorded since the class was selected. StartRecord sets it
    /// once, so every exercise in a session shares one eval_datetime, which UploadRecord later uses
    /// as its lookup key.
    /// </summary>
    string evaluationDatetime = "";

    site_class_info selectedClass;
    public site_class_info SelectedClass
    {
        get { return selectedClass; }
        set
        {
            selectedClass = value;
            // The new value must be non-null because its site and class ids are read at once to
            // load the exercise list.
            selectedClassExercise = DBHelper.Instance.siteExerciseInfoDao.GetByClassId(selectedClass.site_id, selectedClass.site_class_id).ToArray();
            // Resetting the index and the datetime starts a new session, so the next StartRecord
            // stamps a new evaluation datetime.
            currentIndex = 0;
            evaluationDatetime = "";
        }
    }
    public team_member_info SelectedUser { get; set; }
    site_exercise_info[] selectedClassExercise;

    /// <summary>
    /// Throws if no class has been selected, or once currentIndex has reached the array length
    /// after the last NextExercise.
    /// </summary>
    public site_exercise_info CurrentClassExercise { get { return selectedClassExercise[currentIndex]; } }
    /// <summary>
    /// True only after NextExercise has moved past the final exercise. For example, with 3
    /// exercises it becomes true after the third call, when currentIndex is 3. It is false while no
    /// class is selected.
    /// </summary>
    public bool IsLastExercise { get { return selectedClassExercise == null ? false : currentIndex == selectedClassExercise.Length; } }

    /// <summary>
    /// Filled by NextExercise and cleared on a session's first exercise, so it holds only the
    /// current session's saved records.
    /// </summary>
    public List<member_evaluation_record> CurrentEvaluationRecordList = new List<member_evaluation_record>();

    /// <summary>
    /// Index into selectedClassExercise. The three fields below are rebuilt by StartRecord and
    /// written to the database by NextExercise.
    /// </summary>
    int currentIndex;
    member_evaluation_record currentEvaluationRecord;
    member_record_file currentRecordFile;
    List<member_record_file_detail> detailList;
    public KinmasReportForm KinmasReportForm { get; private set; }

    #region Callback
    public Action<string> onDeviceError;
    public Action onCommandSuccess;
    #endregion

    #region Upload
    /// <summary>
    /// Filled by UploadRecord and drained in this order: record files, then details, then
    /// evaluation records.
    /// </summary>
    private Queue<member_evaluation_record> erQ;
    private Queue<member_record_file> rfQ;
    private Queue<member_record_file_detail> rfdQ;
    #endregion

    #region Unity event
    private void Awake()
    {
        // Looks up the logged-in account's site in the local database and keeps its report form,
        // cast to KinmasReportForm.
        var siteId = KinmasPrefs.GetAccountInfo().site_id;
        var result = DBHelper.Instance.siteInfoDao.Get(siteId);
        KinmasReportForm = (KinmasReportForm)result.site_report_form;
    }

    private void Start()
    {
        InitCallback();
        // Sends device log text to the Unity console. The assignment replaces any handler set
        // earlier.
        MoxiManager.Instance.onReceiveLog = (log) => { Debug.Log(log); };
    }

    private void OnDestroy()
    {
        ClearCallback();
    }
    #endregion

    #region Device connection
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
    #endregion

    #region Record
    /// <summary>
    /// Requires SelectedUser and SelectedClass to be set and currentIndex to still be in range. The
    /// scene must also contain a GameObject named "Avatar" with an Avatar component.
    /// </summary>
    public void StartRecord()
    {
        if (evaluationDatetime == "")
        {
            evaluationDatetime = KinmasUtil.GetNowDatetimeUTC();
        }

        //檔名格式{中文名}_{班級名稱}_{動作名稱}
        var recordName = string.Format("{0}_{1}_{2}", SelectedUser.name, SelectedClass.class_name, CurrentClassExercise.exercise_name);
        // Returns a map from clothing-type key to file name. Each entry becomes one detail row
        // below, with its key stored as clothing_type.
        var files = KinMASDeviceConnectionController.Instance.StartRecordEvaluationData(recordName, SelectedUser.member_id);

        //紀錄INIT Pose ID
        var avatar = GameObject.Find("Avatar").GetComponent<Avatar>();

        // A new GUID for record_file_id links this file row, its detail rows and the evaluation
        // record. initial_pose_id captures the avatar's pose when recording starts.
        currentRecordFile = new member_record_file
        {
            team_id = SelectedUser.team_id,
            member_id = SelectedUser.member_id,
            record_file_id = KinmasUtil.CreateGUID(),
            record_name = recordName,
            initial_pose_id = (short)avatar.CurrentPose,
            start_datetime = KinmasUtil.GetNowDatetimeUTC(),
            time_offset = KinmasUtil.GetTimeOffset(),
            action_flag = FlagConf.ACTION_FLAG_ADD,
            active_flag = FlagConf.ACTIVE_FLAG_USE
        };
        detailList = new List<member_record_file_detail>();
        files.Keys.ToList().ForEach(k =>
        {
            var filename = files[k];

            // file_path and file_size start empty and zero. Sizes are read from disk later, in
            // NextExercise.
            detailList.Add(new member_record_file_detail
            {
                team_id = SelectedUser.team_id,
                member_id = SelectedUser.member_id,
                record_file_id = currentRecordFile.record_file_id,
                data_type = (short)KinMASDeviceConnectionController.Instance.CurrentDataType,
                clothing_type = (short)k,
                file_name = filename,
                file_path = "",
                file_size = 0,
                active_flag = FlagConf.ACTIVE_FLAG_USE,
                action_flag = FlagConf.ACTION_FLAG_ADD
            });
        });

        // eval_datetime is the shared session value. tester_member_id is the logged-in member read
        // from prefs, and assist is fixed at 0.
        currentEvaluationRecord = new member_evaluation_record
        {
            team_id = SelectedUser.team_id,
            member_id = SelectedUser.member_id,
            record_file_id = currentRecordFile.record_file_id,
            site_id = SelectedClass.site_id,
            site_class_id = SelectedClass.site_class_id,
            site_exercise_id = CurrentClassExercise.site_exercise_id,
            eval_datetime = evaluationDatetime,
            active_flag = FlagConf.ACTIVE_FLAG_USE,
            action_flag = FlagConf.ACTION_FLAG_ADD,
            assist = 0,
            tester_member_id = KinmasPrefs.GetMemberID()
        };
    }

    /// <summary>
    /// Requires an earlier StartRecord, because it writes end_datetime onto currentRecordFile.
    /// </summary>
    public void StopRecord()
    {
        KinMASDeviceConnectionController.Instance.StopRecordData();

        //記錄結束的時間
        currentRecordFile.end_datetime = KinmasUtil.GetNowDatetimeUTC();
    }

    /// <summary>
    /// Each recorded file must exist on disk, since FileInfo.Length throws otherwise. Nothing from
    /// the discarded attempt is in the database yet, because only NextExercise inserts. StartRecord
    /// then creates a new record file id, new details and a new evaluation record.
    /// </summary>
    public void ReRecord()
    {
        //先刪除舊的再繼續錄製新的
        detailList.ForEach(d =>
        {
            var fileInfo = new FileInfo(FileUtil.GetFilePath(d));

            d.file_size = fileInfo.Length;
            File.Delete(fileInfo.FullName);
        });

        detailList.Clear();

        StartRecord();
    }

    public void NextExercise()
    {
        // On a session's first exercise, the list is cleared so it ends up holding only this
        // session's records.
        if (currentIndex == 0)
        {
            CurrentEvaluationRecordList.Clear();
        }

        // Inserts the record file first, then each detail with its file size read from disk, then
        // the evaluation record, and finally advances currentIndex.
        DBHelper.Instance.memberRecordFileDao.Insert(currentRecordFile);
        detailList.ForEach(d =>
        {
            var fileInfo = new FileInfo(FileUtil.GetFilePath(d));

            d.file_size = fileInfo.Length;
            DBHelper.Instance.memberRecordFileDetailDao.Insert(d);
        });

        DBHelper.Instance.memberEvaluationRecordDao.Insert(currentEvaluationRecord);
        CurrentEvaluationRecordList.Add(currentEvaluationRecord);
        currentIndex++;
    }
    #endregion

    #region Practice motion data
    public bool CheckPracticeMotionDataExist(Action<bool> onComplete)
    {
        return FileUtil.CheckFileAndDownload(CurrentClassExercise, onComplete);
    }

    public List<Dictionary<MoxiPosition, Quaternion>> GetPracticeMotionData()
    {
        // Reads the current exercise's reference motion file from its local path.
        return MotionDataConverter.FromFile(FileUtil.GetFilePath(CurrentClassExercise), motionPerSec);
    }
    #endregion

    #region Record motion data
    public List<Dictionary<MoxiPosition, Quaternion>> GetRecordMotionData()
    {
        List<string> fileList = new List<string>();
        // Joins every file from the latest attempt, one per clothing type, into one motion
        // sequence, because ReRecord replaces detailList.
        detailList.ForEach(d => { fileList.Add(FileUtil.GetFilePath(d)); });
        return MotionDataConverter.FromFile(fileList.ToArray(), motionPerSec);
    }
    #endregion

    #region Description
    public void GetDescriptionMedia(Action<bool, string> onComplete)
    {
        FileUtil.CheckDescriptionMediaAndDownload(CurrentClassExercise, onComplete);
    }
    #endregion

    #region Upload data
    /// <summary>
    /// For each evaluation record, enqueues its record file and all that file's details. For
    /// example, 2 exercises with 2 files each give queues of 2, 2 and 4 items.
    /// </summary>
    public void UploadRecord(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        erQ = new Queue<member_evaluation_record>();
        rfQ = new Queue<member_record_file>();
        rfdQ = new Queue<member_record_file_detail>();

        var erList = DBHelper.Instance.memberEvaluationRecordDao.GetByEvalDatetime(evaluationDatetime);
        erList.ForEach(er =>
        {
            erQ.Enqueue(er);

            var rf = DBHelper.Instance.memberRecordFileDao.GetById(er.member_id, er.record_file_id);
            rfQ.Enqueue(rf);

            var rfdList = DBHelper.Instance.memberRecordFileDetailDao.GetByRecordId(rf.member_id, rf.record_file_id);
            rfdList.ForEach(rfd =>
            {
                rfdQ.Enqueue(rfd);
            });
        });

        UploadRecordFile(onSuccess, onFail);
    }

    /// <summary>
    /// Drains rfQ recursively. Each success flags the row ACTION_FLAG_NOTHING in the local database
    /// and calls itself again, and an empty queue moves on to the details. An API error or a lack
    /// of network stops the chain with a single onFail, and onSuccess is never called.
    /// </summary>
    void UploadRecordFile(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        if (rfQ.Count == 0)
        {
            UploadRecordFileDetail(onSuccess, onFail);
        }
        else
        {
            var rf = rfQ.Dequeue();

            if (KinmasUtil.CheckNetwork())
            {
                // The upload runs inside CheckTokenExpireTime's callback, and the access token is
                // read from prefs only at that point.
                ApiManager.CheckTokenExpireTime(() =>
                {
                    //正式上傳
                    ApiManager.Instance.GetApiService<IMemberRecordFileApiService>()
                            .Add(KinmasPrefs.GetToken().access_token, rf)
                            .Subscribe(result =>
                            {
                                rf.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                                DBHelper.Instance.memberRecordFileDao.InsertOrUpdate(rf);

                                UploadRecordFile(onSuccess, onFail);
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
    }

    /// <summary>
    /// Each detail is sent with a multipart body built from its local file. On success, the object
    /// returned by the server, not the local one, is flagged and saved.
    /// </summary>
    void UploadRecordFileDetail(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        if (rfdQ.Count == 0)
        {
            UploadEvaluationRecord(onSuccess, onFail);
        }
        else
        {
            // Unlike the other two steps, the network is checked here before the item is dequeued.
            if (KinmasUtil.CheckNetwork())
            {
                var rfd = rfdQ.Dequeue();
                ApiManager.CheckTokenExpireTime(() =>
                {
                    //正式上傳
                    ApiManager.Instance.GetApiService<IMemberRecordFileDetailApiService>()
                            .Add(KinmasPrefs.GetToken().access_token, rfd, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(rfd)))
                            .Subscribe(result =>
                            {
                                result.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                                DBHelper.Instance.memberRecordFileDetailDao.InsertOrUpdate(result);

                                UploadRecordFileDetail(onSuccess, onFail);
                            }, error =>
                            {
                                Debug.Log("Upload MemberRecordFileDetail Fail : " + error);
                                onFail?.Invoke(ApiErrorCode.ApiFail);
                            });
                });
            }
            else
            {
                onFail?.Invoke(ApiErrorCode.NoNetwork);
            }
        }
    }

    void UploadEvaluationRecord(Action onSuccess, Action<ApiErrorCode> onFail)
    {
        // onSuccess is invoked without a null check, so callers must pass one.
        if (erQ.Count == 0)
        {
            onSuccess.Invoke();
        }
        else
        {
            var er = erQ.Dequeue();

            if (KinmasUtil.CheckNetwork())
            {
                ApiManager.CheckTokenExpireTime(() =>
                {
                    //正式上傳
                    ApiManager.Instance.GetApiService<IMemberRecordEvaluationApiService>()
                            .Add(KinmasPrefs.GetToken().access_token, er)
                            .Subscribe(result =>
                            {
                                er.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                                DBHelper.Instance.memberEvaluationRecordDao.InsertOrUpdate(er);

                                // Control returns to UploadRecordFile, which finds the file and
                                // detail queues empty and passes straight back here, so the loop
                                // runs until erQ is empty.
                                UploadRecordFile(onSuccess, onFail);
                            }, error =>
                            {
                                Debug.Log("Upload MemberEvaluationRecord Fail : " + error);
                                onFail?.Invoke(ApiErrorCode.ApiFail);
                            });
                });
            }
            else
            {
                onFail?.Invoke(ApiErrorCode.NoNetwork);
            }
        }
    }
    #endregion

    #region callback
    void InitCallback()
    {
        // Subscribed in Start and removed in OnDestroy, so the singleton controller stops calling
        // into this component once it is destroyed.
        KinMASDeviceConnectionController.Instance.onDeviceError += OnDeviceError;
        KinMASDeviceConnectionController.Instance.onCommandSuccess += OnCommandSuccess;
    }

    void ClearCallback()
    {
        KinMASDeviceConnectionController.Instance.onDeviceError -= OnDeviceError;
        KinMASDeviceConnectionController.Instance.onCommandSuccess -= OnCommandSuccess;
    }

    void OnDeviceError(string msg)
    {
        // Null-conditional, so a device error with no listener is simply dropped.
        onDeviceError?.Invoke(msg);
    }

    void OnCommandSuccess()
    {
        onCommandSuccess?.Invoke();
    }
    #endregion
}
