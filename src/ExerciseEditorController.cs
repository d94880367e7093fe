/*
 * Loads a recorded exercise for editing, trims its recorded data and pushes pending changes to the
 * server. EditExercise makes sure the exercise file is present, then converts it into per-frame
 * joint rotations that GetAngle and the chart bound read. SaveExercise trims the files in place,
 * while SaveAsNewExercise writes the trimmed lines into new files under a new exercise id. Both
 * flag database rows as added or edited and start an upload chain: pending headers first, then
 * pending details with their files, reporting through the callbacks stored by the last save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;

public class ExerciseEditorController : MonoBehaviour
{
    public const int MAX_LENGTH = 50000;
        
    public delegate void OnLoadFileComplete(bool isSuccess);

    public OnLoadFileComplete onLoadFileComplete;

    public int DataLength{get{return motionDataList.Count;}}

    /// <summary>
    /// Ten times the frame count: 300 loaded frames give 3000.
    /// </summary>
    public int ChartUpperBound { get { return DataLength * 10; } }

    /// <summary>
    /// Each entry is one frame mapping body positions to rotations; EditExercise replaces the whole
    /// list.
    /// </summary>
    public List<Dictionary<MoxiPosition, Quaternion>> motionDataList = new List<Dictionary<MoxiPosition, Quaternion>>();

    /// <summary>
    /// Set only when a file check succeeds; GetAngle and both save methods read it, so they need a
    /// successful EditExercise first.
    /// </summary>
    public site_exercise_info SelectedExerciseInfo { get; private set; }

    #region Function

    /// <summary>
    /// SelectedExerciseInfo and the motion data change only when the file check succeeds; listeners
    /// hear the result either way.
    /// </summary>
    public void EditExercise(site_exercise_info info)
    {
        CheckFile(info, (isSuccess) =>
        {
            if (isSuccess)
            {
                this.SelectedExerciseInfo = info;
                motionDataList = MotionDataConverter.FromFile(FileUtil.GetFilePath(info), 10);
            }

            if (onLoadFileComplete != null)
            {
                onLoadFileComplete(isSuccess);
            }
        });
    }


    /// <summary>
    /// A true return from CheckFileAndDownload reports success at once; the lambda passes on
    /// whatever result CheckFileAndDownload reports through its callback.
    /// </summary>
    private void CheckFile(site_exercise_info info, Action<bool> onCheckFileComplete)
    {
        if (FileUtil.CheckFileAndDownload(info, isSuccess =>
            {
                onCheckFileComplete(isSuccess);
            }))
        {
            onCheckFileComplete(true);
        }
    }

    /// <summary>
    /// Produces one angle per loaded frame: each frame is first converted through ChangeInitialPose
    /// with the exercise's stored initial pose, then the angle named by config is taken from it.
    /// </summary>
    public float[] GetAngle(int index, AngleConfig config)
    {
        List<float> angleList = new List<float>();

        foreach (Dictionary<MoxiPosition, Quaternion> d in motionDataList)
        {
            angleList.Add(AngleConfigurationUtil.GetAngle(config.groupName, config.angleName, MotionDataConverter.ChangeInitialPose(d, (InitialPose) SelectedExerciseInfo.initial_pose_id,true)).angle);
        }

        return angleList.ToArray();
    }

    /// <summary>
    /// Callbacks for the asynchronous upload chain; each save overwrites them, so only the latest
    /// caller learns the outcome.
    /// </summary>
    Action onSuccess;
    Action<ApiErrorCode> onFail;

    /// <summary>
    /// startPoint is the fraction of lines cut from the top and endPoint the fraction cut from the
    /// bottom, applied to every file of the selected exercise.
    /// </summary>
    public void SaveExercise(float startPoint, float endPoint, Action onSuccess, Action<ApiErrorCode> onFail)
    {
            this.onSuccess = onSuccess;
            this.onFail = onFail;

            int totalTime = 0;
            foreach (string fileName in FileUtil.GetFilePath(SelectedExerciseInfo))
            {
                string[] allLines = File.ReadAllLines(fileName);

                int skipTop = (int) (startPoint * allLines.Length);
                int skipDown = (int) ((1 - endPoint) * allLines.Length) - skipTop;
                string[] trimmedLines = allLines.ToList().GetRange(skipTop, skipDown).ToArray();
                // The longest trimmed span among the files becomes the exercise time.
                totalTime = Mathf.Max(totalTime, GetExerciseTime(trimmedLines));
                File.WriteAllLines(fileName, trimmedLines);
            }
            
            SelectedExerciseInfo.exercise_time = totalTime;
            // A row still flagged as added has not been uploaded yet, so it keeps that flag and is
            // sent as an addition rather than an update.
            if (SelectedExerciseInfo.action_flag != FlagConf.ACTION_FLAG_ADD)
            {
                SelectedExerciseInfo.action_flag = FlagConf.ACTION_FLAG_EDIT;
            }
            DBHelper.Instance.siteExerciseInfoDao.Update(SelectedExerciseInfo);
            // Details follow the same rule, so the upload chain sends their trimmed files again.
            DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(SelectedExerciseInfo.site_id,SelectedExerciseInfo.site_exercise_id).ForEach(seid =>
            {
                if (seid.action_flag != FlagConf.ACTION_FLAG_ADD)
                {
                    seid.action_flag = FlagConf.ACTION_FLAG_EDIT;
                    DBHelper.Instance.siteExerciseInfoDetailDao.Update(seid);
                }
            });
            UploadExercise();
    }

    public void SaveAsNewExercise(string newExerciseName, float startPoint, float endPoint , Action onSuccess, Action<ApiErrorCode> onFail)
    {
            this.onSuccess = onSuccess;
            this.onFail = onFail;

            int totalTime = 0;
            // The copy keeps the source's site and initial pose but gets a new id, timestamp and
            // name, and is flagged as an addition.
            site_exercise_info newInfo = SelectedExerciseInfo.Clone();
            newInfo.site_exercise_id = KinmasUtil.CreateGUID();
            newInfo.create_datetime = KinmasUtil.GetNowDatetimeUTC();
            newInfo.exercise_name = newExerciseName;
            newInfo.action_flag = FlagConf.ACTION_FLAG_ADD;
            // Inserted before its details; its exercise_time is still the source's until the
            // update after the loop.
            DBHelper.Instance.siteExerciseInfoDao.Insert(newInfo);

            List<site_exercise_info_detail> detailList = DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(SelectedExerciseInfo.site_id, SelectedExerciseInfo.site_exercise_id);
            for (int i = 0; i < detailList.Count; i++)
            {
                site_exercise_info_detail newDetail = detailList[i].Clone();
                newDetail.site_exercise_id = newInfo.site_exercise_id;
                newDetail.action_flag = FlagConf.ACTION_FLAG_ADD;
                string[] allLines = File.ReadAllLines(FileUtil.GetFilePath(detailList[i]));
                // The stream is disposed at once, so the file is closed before File.WriteAllLines
                // reopens it by its full path.
                FileStream fileStream = FileUtil.Factory.CreateExerciseFile((MoxiDeviceType) newDetail.clothing_type, newExerciseName);
                fileStream.Dispose();
                string fileName = fileStream.Name;
                // Only the file's name, without its folder, is stored as the file name.
                newDetail.file_name = Path.GetFileName(fileName);
                // The same trimming as SaveExercise, read from the source file and written to the
                // new file; the source file stays unchanged.
                int skipTop = (int) (startPoint * allLines.Length);
                int skipDown = (int) ((1 - endPoint) * allLines.Length) - skipTop;
                string[] trimmedLines = allLines.ToList().GetRange(skipTop, skipDown).ToArray();
                totalTime = Mathf.Max(totalTime, GetExerciseTime(trimmedLines));
                File.WriteAllLines(fileName, trimmedLines);
                DBHelper.Instance.siteExerciseInfoDetailDao.Insert(newDetail);
            }
            newInfo.exercise_time = totalTime;
            DBHelper.Instance.siteExerciseInfoDao.Update(newInfo);
            UploadExercise();
    }

    private void UploadExercise()
    {
        CreateOrUpdateExerciseInfo();
    }

    private void CreateOrUpdateExerciseInfo()
    {
        // Takes the first header of the whole site flagged added or edited, not only the one just
        // saved, so rows left from earlier failed uploads go out too.
        site_exercise_info exerciseInfo = DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id).Where(e => e.action_flag == FlagConf.ACTION_FLAG_ADD || e.action_flag == FlagConf.ACTION_FLAG_EDIT).FirstOrDefault();
        // With no pending header left, the chain moves on to the details.
        if (exerciseInfo == null)
        {
            CreateOrUpdateExerciseInfoDetail();
            return;
        }

        if (KinmasUtil.CheckNetwork())
        {
            // The request runs inside CheckTokenExpireTime's callback and reads the access token
            // there.
            ApiManager.CheckTokenExpireTime(()=>
            {
            // After an addition or an update succeeds it recurses for more exercises.
            if (exerciseInfo.action_flag == FlagConf.ACTION_FLAG_ADD)
            {
                ApiManager.Instance.GetApiService<ISiteExerciseApiService>().
                    Add(KinmasPrefs.GetToken().access_token, exerciseInfo).Subscribe(_ =>
                    {
                        //Add Success
                        Debug.Log(exerciseInfo.exercise_name + " : " + exerciseInfo.site_exercise_id + " upload success");
                        // Clearing the flag before recursing is what ends the loop; a failure
                        // leaves the flag set, so the row is tried again on the next save.
                        exerciseInfo.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                        DBHelper.Instance.siteExerciseInfoDao.InsertOrUpdate(exerciseInfo);
                        CreateOrUpdateExerciseInfo();
                    },
                    error =>{ //Add ExerciseInfo Fail
                        Debug.Log("Upload ExerciseInfo Fail : " + error);
                        // A failure stops the chain, and no details are uploaded in this pass.
                        if (onFail != null)
                            onFail(ApiErrorCode.ApiFail);
                    });
            }
            else
            {
                ApiManager.Instance.GetApiService<ISiteExerciseApiService>().
                    Update(KinmasPrefs.GetToken().access_token, exerciseInfo).Subscribe(_ =>
                    {
                        //Update Success
                        exerciseInfo.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                        DBHelper.Instance.siteExerciseInfoDao.InsertOrUpdate(exerciseInfo);
                        CreateOrUpdateExerciseInfo();
                    },
                    error =>{ //Update ExerciseInfo Fail
                        Debug.Log("Update ExerciseInfo Fail : " + error);
                        if (onFail != null)
                            onFail(ApiErrorCode.ApiFail);
                    });
            }
            });
        }
        else //Upload failed by No Network
        {
            // Without a network nothing is sent, and every row keeps its flag.
            if (onFail != null)
                onFail(ApiErrorCode.NoNetwork);
        }
    }

    private void CreateOrUpdateExerciseInfoDetail()
    {
        // Details are taken from the selected exercise's site, one pending row per pass, and each
        // is sent with its file as a multipart body.
        site_exercise_info_detail exerciseDetail = DBHelper.Instance.siteExerciseInfoDetailDao.GetAll(SelectedExerciseInfo.site_id).Where(ed => ed.action_flag == FlagConf.ACTION_FLAG_ADD || ed.action_flag == FlagConf.ACTION_FLAG_EDIT).FirstOrDefault();
        if (exerciseDetail == null)
        {
            // Success is reported only after no pending header and no pending detail remain.
            if(onSuccess != null)
                onSuccess();
            return;
        }


        if (KinmasUtil.CheckNetwork())
        {
            ApiManager.CheckTokenExpireTime(()=>
            {
            if (exerciseDetail.action_flag == FlagConf.ACTION_FLAG_ADD)
            {
                ApiManager.Instance.GetApiService<ISiteExerciseDetailApiService>().Add(KinmasPrefs.GetToken().access_token,
                        exerciseDetail, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(exerciseDetail))).
                    Subscribe(result =>
                    {
                        //Add Success
                        Debug.Log(exerciseDetail.file_name + " : " + exerciseDetail.site_exercise_id + " upload success");
                        // For an addition, the row returned by the server is stored with its flag
                        // cleared, in place of the local one.
                        result.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                        DBHelper.Instance.siteExerciseInfoDetailDao.InsertOrUpdate(result);
                        CreateOrUpdateExerciseInfoDetail();
                    },
                    error =>
                    { //Add ExerciseInfoDetail Fail
                        Debug.Log("Upload ExerciseInfoDetail Fail : " + error);
                        if(onFail != null)
                            onFail(ApiErrorCode.ApiFail);
                    });
            }
            else
            {
                ApiManager.Instance.GetApiService<ISiteExerciseDetailApiService>().Update(KinmasPrefs.GetToken().access_token,
                        exerciseDetail, ApiManager.CreateMultipartBody(FileUtil.GetFilePath(exerciseDetail))).
                    Subscribe(_ =>
                    {
                        // For an update, the local row is stored with its flag cleared.
                        exerciseDetail.action_flag = FlagConf.ACTION_FLAG_NOTHING;
                        DBHelper.Instance.siteExerciseInfoDetailDao.InsertOrUpdate(exerciseDetail);
                        CreateOrUpdateExerciseInfoDetail();
                    },
                    error => { //Update ExerciseInfoDetail Fail
                        Debug.Log("Upload ExerciseInfoDetail Fail : " + error);
                        if(onFail != null)
                            onFail(ApiErrorCode.ApiFail);
                    });
            }
            });
        }
        else //Upload failed by No Network
        {
            if (onFail != null)
                onFail(ApiErrorCode.NoNetwork);
        }
    }

    /// <summary>
    /// The timestamp field (the third in USB lines, FE ... EF; the first in Wi-Fi lines), read here
    /// as milliseconds; 1200 to 4500 gives 3.3 s, rounded up to 4.
    /// </summary>
    private int GetExerciseTime(string[] data)
    {
        // The format is judged from the first line only; an empty array makes data[0] throw, and a
        // non-numeric time field makes int.Parse throw.
        int timeIndex = data[0].Contains("FE") && data[0].Contains("EF") ? 2 : 0;
        Debug.Log(int.Parse(data.Last().Split(',')[timeIndex]).ToString() + "\n" +
                  int.Parse(data[0].Split(',')[timeIndex]).ToString() + "\n" +
                  Mathf.CeilToInt((int.Parse(data.Last().Split(',')[timeIndex]) - int.Parse(data[0].Split(',')[timeIndex])) / 1000f).ToString());
        return Mathf.CeilToInt((int.Parse(data.Last().Split(',')[timeIndex]) - int.Parse(data[0].Split(',')[timeIndex])) / 1000f);
    }
    
    #endregion Function
    
}
