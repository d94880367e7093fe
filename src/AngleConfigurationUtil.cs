/*
 * Computes joint angles from per-position motion quaternions, using angle definitions loaded from
 * the local database. Init fills the static cfg map, keyed by angle group and then angle name, and
 * must run before any lookup. GetAngles and GetAngle read a definition, pick vectors, quaternions
 * or a plane from it, and hand them to routines in the DALNETRO-A native library. Each native
 * result is copied into a six-float AngleData, whose angle is then optionally negated and folded
 * by the configured range. Thin wrappers also expose the native angular velocity and smoothing
 * routines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using KinmasMaster.Models;
using MoxiEnum;

using Debug = UnityEngine.Debug;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

public class AngleConfigurationUtil
{
    /// <summary>
    /// Axis constants passed to the native routines, with x as forward, y as right and z as down;
    /// GetV selects among them by vector id.
    /// </summary>
    public class Vector
    {
        public static Vector3 Forward = new Vector3(1, 0, 0);
        public static Vector3 Right = new Vector3(0, 1, 0);
        public static Vector3 Down = new Vector3(0, 0, 1);
    }
    
    /// <summary>
    /// Cast directly from plane_id_1, so ids 0, 1 and 2 map in declaration order, and passed to the
    /// native plane routines as that same int.
    /// </summary>
    private enum PlaneType
    {
        FRONTAL_PLANE,
        SAGITTAL_PLANE,
        TRANSVERSE_PLANE
    }    
    
    /// <summary>
    /// Angle definitions keyed by angle_group_name, then angle_name; filled only by
    /// LoadAngleConfiguration and read by every lookup.
    /// </summary>
    private static Dictionary<string, Dictionary<string, angle_configuration>> cfg = new Dictionary<string, Dictionary<string, angle_configuration>>();

    #region Native C/C++ Function
    /// <summary>
    /// Each angle entry point returns a pointer to native floats that Ptr2Array copies; vectors and
    /// quaternions go in as four-float arrays built by VtoF and QtoF.
    /// </summary>
    [DllImport("DALNETRO-A", EntryPoint = "getAngleV")]
    private static extern IntPtr getAngleV(float[] v1, float[] q1, float[] v2, float[] q2);
    
    [DllImport("DALNETRO-A", EntryPoint = "getAngleP")]
    private static extern IntPtr getAngleP(int pType, float[] q1, float[] v2, float[] q2);
    
    [DllImport("DALNETRO-A", EntryPoint = "getAngleP2")]
    private static extern IntPtr getAngleP2(int pType, float[] q1, float[] v2, float[] q2);

    [DllImport("DALNETRO-A", EntryPoint = "getAngularVelocity")]
    private static extern float getAngularVelocity(float cur_angle, float prev_angle, float dt);
    [DllImport("DALNETRO-A", EntryPoint = "doWeightingAverage")]
    private static extern void doWeightingAverage(float[] data, float[] result, int length, float scale);
    
    [DllImport("DALNETRO-A", EntryPoint = "doMovingAverage")]
    private static extern void doMovingAverage(float[] data, float[] result, int length, int size);
    #endregion    

    public static void Init()
    {
        LoadAngleConfiguration();
    }

    private static void LoadAngleConfiguration()
    {
        // Cleared first so a repeated Init holds no groups from an earlier account; with no
        // account the map simply stays empty.
        cfg.Clear();
        
        AccountInfo account = KinmasPrefs.GetAccountInfo();
        if (account == null)
        {
            return;
        }
        
        List<angle_configuration> configs = new List<angle_configuration>();
       
        MemberIdentity identity = (MemberIdentity)account.member_identity;
        // DALNETRO and SiteManager accounts load every definition of their site, User and
        // TeamManager only those of their team; any other identity loads nothing.
        switch (identity)
        {
            case MemberIdentity.DALNETRO:
            case MemberIdentity.SiteManager:
                configs.AddRange(DBHelper.Instance.angleConfigurationDao.GetBySiteId(account.site_id));
                break;
            case MemberIdentity.User:
            case MemberIdentity.TeamManager:
                configs.AddRange(DBHelper.Instance.angleConfigurationDao.GetByTeamId(account.team_id));
                break;
            default:
                break;
        }
        
        // Entries are inserted in angle_name order; a duplicate group and name pair is added once
        // and then overwritten by the assignment below, so the last such entry in that order wins.
        configs.OrderBy(ac => ac.angle_name).ToList().ForEach(ac =>
        {
            if (!cfg.ContainsKey(ac.angle_group_name))
                cfg.Add(ac.angle_group_name, new Dictionary<string, angle_configuration>());
            if (!cfg[ac.angle_group_name].ContainsKey(ac.angle_name))
                cfg[ac.angle_group_name].Add(ac.angle_name, ac);
            cfg[ac.angle_group_name][ac.angle_name] = ac;
        });
    }

    // Except for no configuration DB
    public static string[] GetAngleGroupNames()
    {
        return cfg.Keys.ToArray();
    }
    
    // Except for no configuration DB
    public static string[] GetAngleNames(string groupName)
    {
        // A group that was not loaded throws KeyNotFoundException.
        return cfg[groupName].Keys.ToArray();
    }
    
    // Except for no configuration DB
    public static AngleConfig[] GetAngleConfigs(string groupName)
    {
        List<AngleConfig> acs = new List<AngleConfig>();
        
        foreach (string key in cfg[groupName].Keys)
        {
            acs.Add(new AngleConfig(groupName, key));
        }
        
        return acs.ToArray();
    }
    
    /// <summary>
    /// Computes every angle of a group in the map's key order; motionData must hold a quaternion
    /// for each position the group's definitions reference, or GetQ throws.
    /// </summary>
    public static AngleData[] GetAngles(string groupName, Dictionary<MoxiPosition, Quaternion> motionData)
    {
        List<AngleData> angles = new List<AngleData>();;
        foreach (var angle in cfg[groupName])
        {
            angles.Add(GetAngle(groupName, angle.Key, motionData));
        }
        return angles.ToArray();
    }
    
    // Except for no configuration DB
    public static AngleData GetAngle(string groupName, string name, Dictionary<MoxiPosition, Quaternion> motionData)
    {
        // An unknown group or name leaves null here, so callers must pass names returned by
        // GetAngleGroupNames and GetAngleNames.
        cfg.TryGetValue(groupName, out var angleConfigurations);
        angleConfigurations.TryGetValue(name, out var angleConfiguration);

        AngleData angle;
        switch (angleConfiguration.angle_type_id)
        {
            // Vector2Vector uses both vector ids; the two plane types replace the first vector
            // with plane_id_1 and differ only in which native routine they call.
            case (int) AngleType.Vector2Vector:
                var v1 = GetV(angleConfiguration.vector_id_1);
                var q1 = GetQ(angleConfiguration.quaternion_position_id_1, motionData);
                var v2 = GetV(angleConfiguration.vector_id_2);
                var q2 = GetQ(angleConfiguration.quaternion_position_id_2, motionData);
                angle = GetAngle(v1, q1, v2, q2);
                break;
            case (int) AngleType.PlaneFirstStage:
                PlaneType pType = GetPType(angleConfiguration.plane_id_1);
                q1 = GetQ(angleConfiguration.quaternion_position_id_1, motionData);
                v2 = GetV(angleConfiguration.vector_id_2);
                q2 = GetQ(angleConfiguration.quaternion_position_id_2, motionData);
                angle = GetAngle(pType, q1, v2, q2);
                break;
            case (int) AngleType.PlaneSecondStage:
                pType = GetPType(angleConfiguration.plane_id_1);
                q1 = GetQ(angleConfiguration.quaternion_position_id_1, motionData);
                v2 = GetV(angleConfiguration.vector_id_2);
                q2 = GetQ(angleConfiguration.quaternion_position_id_2, motionData);
                angle = GetAngle2(pType, q1, v2, q2);
                break;
            default:
                // An unknown angle type yields null, and no direction or range is applied.
                return null;
        }

        // Sign inversion runs before range folding, and CompAngle keeps the sign it receives: a
        // raw 30 with direction_id 2 and angle_range 2 becomes -30, then -150.
        angle = SignInverse(angle, angleConfiguration.direction_id);
        angle = CompAngle(angle, angleConfiguration.angle_range);
        return angle;
    }

    /// <summary>
    /// Position ids are cast straight to MoxiPosition; a position absent from motionData throws
    /// KeyNotFoundException.
    /// </summary>
    private static Quaternion GetQ(int p, Dictionary<MoxiPosition, Quaternion> motionData)
    {
        return motionData[(MoxiPosition)p];
    }
    private static PlaneType GetPType(int p)
    {
        return (PlaneType)p;
    }
    /// <summary>
    /// Ids 1 to 3 select forward, right and down; any other id falls back to down.
    /// </summary>
    private static Vector3 GetV(int v)
    {
        switch(v)
        {
            case 1:
                return Vector.Forward;
            case 2:
                return Vector.Right;
            case 3:
                return Vector.Down;
            default: return Vector.Down;
        }            
    }
    
    /// <summary>
    /// Returns 1 only for 1; every other value, including 0 and 2, gives -1.
    /// </summary>
    private static int GetDirection(int d)
    {
        return d == 1 ? 1 : -1;
    }
    
    /// <summary>
    /// Any direction other than 1 drops the sign first; angles of 180 or more then fold back, so
    /// 200 becomes 160 and 180 stays 180.
    /// </summary>
    private static AngleData MakeNoDirection(AngleData data, int direction)
    {
        if (direction != 1)
            data.angle = Math.Abs(data.angle);
        
        data.angle = data.angle >= 180 ? 360-data.angle : data.angle;
        
        return data;
    }
    
    /// <summary>
    /// Only direction 2 negates; every other value leaves the angle unchanged.
    /// </summary>
    private static AngleData SignInverse(AngleData data, short direction)
    {
        if (direction == 2)
            data.angle *= -1;
        
        return data;
    }
    
    /// <summary>
    /// Range 1 and unknown values return the angle unchanged. Range 2 replaces the magnitude with
    /// 180 minus it and range 3 with 360 minus it, keeping the sign, so 30 gives 150 or 330 and -30
    /// gives -150 or -330. Zero counts as positive and gives 180 or 360.
    /// </summary>
    private static AngleData CompAngle(AngleData data, byte comp)
    {
        switch (comp)
        {
            case 1:
                return data;
            case 2:
                int sign = data.angle >= 0 ? 1 : -1;
                data.angle = (180-Math.Abs(data.angle)) * (sign);
                return data;
            case 3:
                sign = data.angle >= 0 ? 1 : -1;
                data.angle = (360-Math.Abs(data.angle)) * (sign);
                return data;
        }

        return data;
    }
    
    // Direction을 적용하여도 Angle이 -180 +180으로 출력
    private static AngleData GetAngle(Vector3 v1, Quaternion q1, Vector3 v2, Quaternion q2)
    {
        // The native floats are copied into a managed array before AngleData is built from them.
        return new AngleData(Ptr2Array(getAngleV(VtoF(v1), QtoF(q1), VtoF(v2), QtoF(q2))));
    }
    
    private static AngleData GetAngle(PlaneType type, Quaternion q1, Vector3 v2, Quaternion q2)
    {
        return new AngleData(Ptr2Array(getAngleP((int)type, QtoF(q1), VtoF(v2), QtoF(q2))));
    }
    
    private static AngleData GetAngle2(PlaneType type, Quaternion q1, Vector3 v2, Quaternion q2)
    {
        return new AngleData(Ptr2Array(getAngleP2((int)type, QtoF(q1), VtoF(v2), QtoF(q2))));
    }

    public static float GetAngularVelocity(float cur_angle, float prev_angle, float dt)
    {
        return getAngularVelocity(cur_angle, prev_angle, dt);
    }

    /// <summary>
    /// The result has the input's length and is filled by the native routine with a fixed scale of
    /// 0.95.
    /// </summary>
    public static float[] DoWeightingAverage(float[] data)
    {
        float[] res = new float[data.Length];
        doWeightingAverage(data, res, data.Length, 0.95f);
        return res;
    }

    /// <summary>
    /// Uses a fixed window size of 10; the result buffer is allocated here at the input's length.
    /// </summary>
    public static float[] DoMovingAverage(float[] data)
    {
        float[] res = new float[data.Length];
        doMovingAverage(data, res, data.Length, 10);
        return res;
    }

    /// <summary>
    /// Orders components w, x, y, z, the layout the native routines receive.
    /// </summary>
    private static float[] QtoF(Quaternion q)
    {
        return new[] { q.w, q.x, q.y, q.z };
    }
    
    /// <summary>
    /// Prepends a 0 so a vector has the same four-float w, x, y, z layout as a quaternion.
    /// </summary>
    private static float[] VtoF(Vector3 v)
    {
        return new[] {0f, v.x, v.y, v.z};
    }

    /// <summary>
    /// Copies size floats, six by default, from the native pointer, which must address at least
    /// that many.
    /// </summary>
    private static float[] Ptr2Array(IntPtr ptr, int size = 6)
    {
        float[] arr = new float[size];
        Marshal.Copy(ptr, arr, 0, size);
        return arr;
    }
}
