/*
 * Holds the state of a practice session (the chosen exercise or history record, the site's report
 * form and the timer settings) and routes motion file checks and loads to the record that matches
 * the practice mode. Device calls are passed straight to the shared connection controller.
 */
using System;
using System.Collections.Generic;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;

public class PracticeController : MonoBehaviour
{
    public enum PracticeModel
    {
        Standard,
        History
    }
    public PracticeModel model;
    public site_exercise_info SelectedExercise { get; set;}
    public member_record_file SelectedHistoryRecord;
    public KinmasReportForm KinmasReportForm{get;private set;}
    
    public int Frequncy { get; private set; }
    public int PracticeTime { get; private set; }
    public int RestTime { get; private set; }


    void Awake(){
        // Needs a saved account with a site_id and a local site row for it, so this component must
        // wake after login; the stored short is cast straight to the report form enum.
        short form = DBHelper.Instance.siteInfoDao.Get(KinmasPrefs.GetAccountInfo().site_id).site_report_form;
        KinmasReportForm = (KinmasReportForm)form;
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

    public bool CheckPracticeMotionDataExist(Action<bool> onComplete)
    {
        // Standard mode uses SelectedExercise, History uses SelectedHistoryRecord; the same split
        // holds in GetPracticeMotionData.
        if(model== PracticeModel.Standard)
        {
            return FileUtil.CheckFileAndDownload(SelectedExercise, onComplete);
        }
        else
        {
            return FileUtil.CheckFileAndDownload(SelectedHistoryRecord, onComplete);
        }
    }

    public List<Dictionary<MoxiPosition, Quaternion>> GetPracticeMotionData()
    {
        if(model== PracticeModel.Standard)
        {
            return MotionDataConverter.FromFile(FileUtil.GetFilePath(SelectedExercise), 10);
        }
        else
        {
            return MotionDataConverter.FromFile(FileUtil.GetFilePath(SelectedHistoryRecord), 10);
        }
    }

    public void GetDescriptionMedia(Action<bool, string> onComplete ){
        // Always uses SelectedExercise, whatever the mode.
        FileUtil.CheckDescriptionMediaAndDownload(SelectedExercise, onComplete);
    }

    /// <summary>
    /// Only stores the three values; nothing here checks them.
    /// </summary>
    public void SetTimer(int frequncy, int practiceTime, int restTime)
    {
        this.Frequncy = frequncy;
        this.PracticeTime = practiceTime;
        this.RestTime = restTime;
    }

}
