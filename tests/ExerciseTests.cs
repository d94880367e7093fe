using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using KinmasMaster.Models;
using MoxiDevice;
using MoxiEnum;
using UnityEngine;
using Xunit;

/// <summary>
/// The Exercise, ExerciseEditor and Practice jobs through their controllers: a site manager records a
/// standard exercise from the garment stand-in, trims and uploads it; a team member practises it.
/// </summary>
[Collection("Wi-Fi hub")]
public class ExerciseTests
{
    [Fact]
    public void RecordStandardExercise()
    {
        TestApp.Boot();
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        site_exercise_info info = Record("Record" + Environment.ProcessId);

        Assert.Equal(FlagConf.ACTION_FLAG_ADD, info.action_flag);
        Assert.Equal((short)InitialPose.N_Pose, info.initial_pose_id);
        Assert.InRange(info.exercise_time, 2, 3);
        List<site_exercise_info_detail> details = DBHelper.Instance.siteExerciseInfoDetailDao.GetByExerciseId(info.site_id, info.site_exercise_id);
        Assert.Equal(new short[] { (short)MoxiDeviceType.Upper, (short)MoxiDeviceType.Lower }, details.Select(d => d.clothing_type).OrderBy(t => t));
        foreach (site_exercise_info_detail detail in details)
        {
            string path = FileUtil.GetFilePath(detail);
            Assert.Equal(Path.Combine(Application.dataPath, "DemoSite", "Exercise", info.exercise_name, "MotionData"), Path.GetDirectoryName(path));
            Assert.Equal(FlagConf.ACTION_FLAG_ADD, detail.action_flag);
            Assert.Equal(new FileInfo(path).Length, detail.file_size);
            Assert.True(File.ReadAllLines(path).Length > 20);
        }
    }

    /// <summary>
    /// Records an exercise of about 2.5 seconds through ExerciseController with the garment stand-in
    /// connected over Wi-Fi and streaming; leaves the garment disconnected.
    /// </summary>
    private static site_exercise_info Record(string name)
    {
        KinMASDeviceConnectionController device = KinMASDeviceConnectionController.Instance;
        device.ConnectWifiDevice();
        WifiGarment garment = new WifiGarment(new[] { Data("wifi_Upper.txt"), Data("wifi_Lower.txt") }, "B14");
        try
        {
            garment.Connect();
            Assert.True(TestApp.RunUntil(() => device.DeviceLinkStatus == DeviceLinkStatus.All));
            device.StartMotionCapture();
            Assert.True(TestApp.RunUntil(() => device.IsDeviceRunning));
            ExerciseController controller = new GameObject("ExerciseController").AddComponent<ExerciseController>();
            controller.StartRecord(name, InitialPose.N_Pose);
            TestApp.RunUntil(() => false, 2.5);
            controller.StopRecord();
            MoxiManager.Instance.StopMotionCapture();
        }
        finally
        {
            garment.Close();
            TestApp.RunUntil(() => !device.IsDeviceConnected, 5);
            MoxiManager.Instance.Disconnect();
        }
        return DBHelper.Instance.siteExerciseInfoDao.GetAll(KinmasPrefs.GetAccountInfo().site_id).Single(e => e.exercise_name == name);
    }

    static string Data(string name, [CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "data", name);
    }
}
