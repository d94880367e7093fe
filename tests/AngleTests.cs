using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KinmasMaster.Models;
using MoxiDevice;
using MoxiEnum;
using MoxiSdk;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Angles as the app reads them: the synced angle configurations (stubs/ApiServer seed) through
/// AngleConfigurationUtil, on the garment's live motion data and on a recorded motion file.
/// Record files in tests/data: pose_* holds the right arm raised forward 90 degrees with the
/// forearm pointing up and the right knee bent 90 degrees, the rest neutral; elbowbend_Upper bends
/// the right elbow forward 10 degrees every 20 ms up to 90, then holds it.
/// </summary>
[Collection("Wi-Fi hub")]
public class AngleTests
{
    [Fact]
    public void LiveAngleReadOut()
    {
        TestApp.SignIn("DemoTeam", "member@kinmas.test", "member123");
        AngleConfigurationUtil.Init();
        JToken[] seeded = JObject.Parse(File.ReadAllText(TestApp.Data("../../stubs/ApiServer/seed/seed.json")))["tables"]["angle_configuration"].ToArray();
        Assert.Equal(seeded.Select(c => (string)c["angle_group_name"]).Distinct().OrderBy(n => n), AngleConfigurationUtil.GetAngleGroupNames().OrderBy(n => n));
        Assert.Equal(seeded.Where(c => (string)c["angle_group_name"] == "Upper Body").Select(c => (string)c["angle_name"]).OrderBy(n => n),
            AngleConfigurationUtil.GetAngleNames("Upper Body").OrderBy(n => n));

        KinMASDeviceConnectionController device = KinMASDeviceConnectionController.Instance;
        device.ConnectWifiDevice();
        WifiGarment garment = new WifiGarment(new[] { TestApp.Data("pose_Upper.txt"), TestApp.Data("pose_Lower.txt") }, "B14");
        garment.Connect();
        Dictionary<string, float> upper, lower;
        try
        {
            Assert.True(TestApp.RunUntil(() => device.DeviceLinkStatus == DeviceLinkStatus.All));
            device.StartMotionCapture();
            Assert.True(TestApp.RunUntil(() => device.MotionData[MoxiPosition.RightForearm].w < 0.5f && device.MotionData[MoxiPosition.RightCalf].w < 0.9f));

            // As AngleViewer reads them, with the avatar in the N pose.
            var motionData = MotionDataConverter.ChangeInitialPose(device.MotionData, InitialPose.N_Pose, true);
            upper = Read("Upper Body", motionData);
            lower = Read("Lower Body", motionData);
        }
        finally
        {
            if (device.IsDeviceRunning)
            {
                MoxiManager.Instance.StopMotionCapture();
            }
            garment.Close();
            TestApp.RunUntil(() => !device.IsDeviceConnected);
            MoxiManager.Instance.Disconnect();
        }

        Assert.Equal(90, upper["Right Shoulder"], 0.01f);
        Assert.Equal(90, upper["Right Elbow"], 0.01f);
        Assert.Equal(90, lower["Right Knee"], 0.01f);
        foreach (float neutral in new[] { upper["Trunk"], upper["Left Shoulder"], upper["Left Elbow"], lower["Left Knee"], lower["Left Hip"], lower["Right Hip"] })
        {
            Assert.Equal(0, neutral, 0.01f);
        }
    }

    [Fact]
    public void AnglesOverARecording()
    {
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        AngleConfigurationUtil.Init();

        // As ReportController.GetReportData and ComparisonAngleController.GetAngle: every 10 ms.
        List<float> angles = new List<float>();
        MotionDataConverter.FromFile(new[] { TestApp.Data("elbowbend_Upper.txt") }, 10).ForEach(md =>
        {
            angles.Add(AngleConfigurationUtil.GetAngle("Upper Body", "Right Elbow", MotionDataConverter.ChangeInitialPose(md, InitialPose.N_Pose, true)).angle);
        });
        Assert.Equal(21, angles.Count);
        for (int i = 0; i < angles.Count; i++)
        {
            Assert.Equal(Math.Min(5 * i, 90), angles[i], 0.01f);
        }
    }

    [Fact]
    public void DirectionTwoFlipsTheSignBeforeRangeThree()
    {
        // The seed's configurations all read direction 1, range 1: a site's own one with direction 2
        // and range 3 reads the right elbow bent 90 degrees as -(360 - 90).
        TestApp.SignIn("DemoSite", "site@kinmas.test", "site123");
        var reversed = new angle_configuration
        {
            site_id = TestApp.Site, angle_configuration_id = "elbow-2-3", angle_group_name = "Elbow 2 3", angle_name = "Right Elbow",
            angle_type_id = (short)AngleType.Vector2Vector, vector_id_1 = 3, quaternion_position_id_1 = (short)MoxiPosition.RightArm,
            vector_id_2 = 3, quaternion_position_id_2 = (short)MoxiPosition.RightForearm, direction_id = 2, angle_range = 3,
        };
        DBHelper.Instance.angleConfigurationDao.InsertOrUpdate(reversed);
        AngleConfigurationUtil.Init();
        var bent = new Dictionary<MoxiPosition, UnityEngine.Quaternion>
        {
            { MoxiPosition.RightArm, new UnityEngine.Quaternion(0, 0, 0, 1) },
            { MoxiPosition.RightForearm, new UnityEngine.Quaternion(0, 0.70710678f, 0, 0.70710678f) },
        };
        try
        {
            Assert.Equal(-270, AngleConfigurationUtil.GetAngle("Elbow 2 3", "Right Elbow", bent).angle, 0.01f);
        }
        finally
        {
            DBHelper.Instance.angleConfigurationDao.Delete(reversed);
        }
    }

    /// <summary>
    /// A group's angles by name, from GetAngles in the order of GetAngleNames.
    /// </summary>
    static Dictionary<string, float> Read(string group, Dictionary<MoxiPosition, UnityEngine.Quaternion> motionData)
    {
        return AngleConfigurationUtil.GetAngleNames(group).Zip(AngleConfigurationUtil.GetAngles(group, motionData), (name, angle) => (name, angle.angle))
            .ToDictionary(p => p.name, p => p.Item2);
    }
}
