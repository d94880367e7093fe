using System;
using System.Collections.Generic;
using System.IO;
using KinmasMaster.Models;
using MoxiEnum;
using UnityEngine;
using Xunit;

/// <summary>
/// Angles through AngleConfigurationUtil and the DALNETRO-A stand-in, for poses worked out by hand.
/// The upper arm hangs straight down (identity); the forearm hangs straight, is bent forward 90
/// degrees (a turn about Right: Down to Forward) or held out to the right (a turn of -90 degrees
/// about Forward: Down to Right). Vectors: 1 Forward, 2 Right, 3 Down; planes: 0 frontal,
/// 1 sagittal.
/// </summary>
public class NativeAngleTests
{
    const string Site = "native-angle-tests";

    static readonly Dictionary<string, Quaternion> Forearm = new Dictionary<string, Quaternion>
    {
        { "straight", new Quaternion(0, 0, 0, 1) },
        { "bent", new Quaternion(0, 0.70710678f, 0, 0.70710678f) },
        { "out", new Quaternion(-0.70710678f, 0, 0, 0.70710678f) },
    };

    [Theory]
    // Upper arm Down to forearm Down: a right angle reads 90; a straight arm reads 180 with range 2;
    // range 3 gives 360 - 90; direction 2 flips the sign.
    [InlineData(AngleType.Vector2Vector, 1, 1, "bent", 90)]
    [InlineData(AngleType.Vector2Vector, 1, 2, "straight", 180)]
    [InlineData(AngleType.Vector2Vector, 1, 3, "bent", 270)]
    [InlineData(AngleType.Vector2Vector, 2, 1, "bent", -90)]
    // The forearm in the upper arm's sagittal plane: bent forward it lies at 90 from Down; held out
    // to the right it leaves that plane by 90.
    [InlineData(AngleType.PlaneFirstStage, 1, 1, "bent", 90)]
    [InlineData(AngleType.PlaneSecondStage, 1, 1, "out", 90)]
    public void ElbowAngleReadsTheHandWorkedValue(AngleType type, short direction, byte range, string pose, float expected)
    {
        // DBHelper.Instance keeps the folder of its first use; another test class may have set one.
        if (Environment.GetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH") == null)
            Environment.SetEnvironmentVariable("KINMAS_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
        CyptoUtil.Init();
        KinmasPrefs.SetAccountInfo(new AccountInfo { site_id = Site, member_identity = (short)MemberIdentity.SiteManager });
        string name = $"{type} {direction} {range}";
        DBHelper.Instance.angleConfigurationDao.InsertOrUpdate(new angle_configuration
        {
            site_id = Site, angle_configuration_id = name, angle_group_name = "Elbow", angle_name = name,
            angle_type_id = (short)type, vector_id_1 = 3, plane_id_1 = 1, quaternion_position_id_1 = (short)MoxiPosition.RightArm,
            vector_id_2 = 3, quaternion_position_id_2 = (short)MoxiPosition.RightForearm, direction_id = direction, angle_range = range,
        });
        AngleConfigurationUtil.Init();

        var motionData = new Dictionary<MoxiPosition, Quaternion>
        {
            { MoxiPosition.RightArm, new Quaternion(0, 0, 0, 1) },
            { MoxiPosition.RightForearm, Forearm[pose] },
        };
        Assert.Equal(expected, AngleConfigurationUtil.GetAngle("Elbow", name, motionData).angle, 0.01f);
    }
}
