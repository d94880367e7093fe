/*
 * Turns sensor readings into Unity rotations keyed by body position and adjusts them for display.
 * FromFile and FromFileAsync read files through FileReader and convert each frame with
 * MappingToUnity. MappingToAvatar and ChangeInitialPose remap axes and pre-rotate segments for a
 * starting pose, and JointConstraints clamps calf and foot rotations against their parent segment.
 * The private parsers turn raw text lines into time-keyed samples, and the two lookup helpers walk
 * those samples with a cursor the caller holds.
 */
using MoxiEnum;
using MoxiSdk.Model;
using static MoxiSdk.MoxiUtil;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Unity.Jobs;
using System;
using System.Threading.Tasks;

public class MotionDataConverter : MonoBehaviour
{
    public static Dictionary<MoxiPosition, Quaternion> MappingToAvatar(Dictionary<MoxiPosition, Quaternion> motionData)
    {
        // Writing into a copy lets the loop enumerate motionData's keys without changing the
        // dictionary it enumerates, and it leaves the input unchanged.
        Dictionary<MoxiPosition, Quaternion> mappingData = new Dictionary<MoxiPosition, Quaternion>(motionData);
        foreach (MoxiPosition p in motionData.Keys)
        {
            Quaternion originQ = motionData[p];
            // Swaps x and y and negates z: (0.1, 0.2, 0.3, 0.9) becomes (0.2, 0.1, -0.3, 0.9).
            mappingData[p] = new Quaternion(originQ.y, originQ.x, -originQ.z, originQ.w);
        }
        return mappingData;
    }
    public static Dictionary<MoxiPosition, Quaternion> MappingToUnity(Dictionary<MoxiPosition, MxMotionData> motionData)
    {
        Dictionary<MoxiPosition, Quaternion> mappingData = new Dictionary<MoxiPosition, Quaternion>();
        MoxiPosition[] keys = motionData.Keys.ToArray();
        for (int i = 0; i < motionData.Count; i++)
        {
            MxMotionData q = motionData[keys[i]];
            // Components are carried over as they are; only the type changes from MxMotionData to
            // Quaternion.
            mappingData[keys[i]] = new Quaternion(q.x, q.y, q.z, q.w);
        }
        return mappingData;
    }
    public static Quaternion ToRelativeQ(Quaternion q1, Quaternion q2)
    {
        // Gives q2 as seen from q1's frame, so equal inputs yield identity; JointConstraints calls
        // it with the child first and the parent second.
        return Quaternion.Inverse(q1) * q2;
    }
    private static Quaternion PreRotate(Quaternion q)
    {
        // Both nonzero components are about the square root of one half, a quarter turn about Y.
        // It is applied before q, and the product then has x and z swapped with the new x negated.
        Quaternion offset = new Quaternion(0f, 0.7071f, 0f, 0.7071f);
        offset *= q;
        return new Quaternion(-offset.z, offset.y, offset.x, offset.w);
    }
    public static Dictionary<MoxiPosition, Quaternion> ChangeInitialPose(Dictionary<MoxiPosition, Quaternion> motionData, InitialPose initialPose, bool rotateAxial = true)
    {
        Dictionary<MoxiPosition, Quaternion> result = new Dictionary<MoxiPosition, Quaternion>(motionData);
        // Sit pre-rotates only the two thighs and Lie_down ten segments; the feet and any other
        // pose pass through as an unchanged copy. Each key used must be present, or the indexer
        // throws.
        switch (initialPose)
        {
            case InitialPose.Sit:
                result[MoxiPosition.LeftThigh] = PreRotate(motionData[MoxiPosition.LeftThigh]);
                result[MoxiPosition.RightThigh] = PreRotate(motionData[MoxiPosition.RightThigh]);
                break;
            case InitialPose.Lie_down:
                result[MoxiPosition.Chest] = PreRotate(motionData[MoxiPosition.Chest]);
                result[MoxiPosition.LeftArm] = PreRotate(motionData[MoxiPosition.LeftArm]);
                result[MoxiPosition.LeftForearm] = PreRotate(motionData[MoxiPosition.LeftForearm]);
                result[MoxiPosition.RightArm] = PreRotate(motionData[MoxiPosition.RightArm]);
                result[MoxiPosition.RightForearm] = PreRotate(motionData[MoxiPosition.RightForearm]);
                result[MoxiPosition.Hip] = PreRotate(motionData[MoxiPosition.Hip]);
                result[MoxiPosition.LeftCalf] = PreRotate(motionData[MoxiPosition.LeftCalf]);
                result[MoxiPosition.LeftThigh] = PreRotate(motionData[MoxiPosition.LeftThigh]);
                result[MoxiPosition.RightCalf] = PreRotate(motionData[MoxiPosition.RightCalf]);
                result[MoxiPosition.RightThigh] = PreRotate(motionData[MoxiPosition.RightThigh]);
                break;
            default:
                break;
        }
        return result;
    }
    public static async Task<List<Dictionary<MoxiPosition, Quaternion>>> FromFileAsync(string[] paths, int readSampleRate = 10)
    {
        // The read and the conversion both run on the thread pool, so the caller's thread is not
        // blocked; the list keeps FileReader's frame order.
        return await Task.Run(async () => 
        { 
            List<Dictionary<MoxiPosition, MxMotionData>> results = await FileReader.ReadFileAsync(paths, readSampleRate);
            List<Dictionary<MoxiPosition, Quaternion>> mu_poses = new List<Dictionary<MoxiPosition, Quaternion>>();
            foreach (Dictionary<MoxiPosition, MxMotionData> result in results)
            {
                mu_poses.Add(MappingToUnity(result));
            }
            return mu_poses;
        });
    }
    public static List<Dictionary<MoxiPosition, Quaternion>> FromFile(string[] paths, int readSampleRate = 10)
    {
        // Same as FromFileAsync, but on the calling thread.
        List<Dictionary<MoxiPosition, MxMotionData>> results = FileReader.ReadFile(paths, readSampleRate);
        List<Dictionary<MoxiPosition, Quaternion>> mu_poses = new List<Dictionary<MoxiPosition, Quaternion>>();
        foreach (Dictionary<MoxiPosition, MxMotionData> result in results)
        {
            mu_poses.Add(MappingToUnity(result));
        }
        return mu_poses;
    }
    private static string[] ReadFile(string path)
    {
        // A missing file gives an empty array, which LoadFile turns into an empty result.
        if(!FileUtil.CheckFileExist(path))
        {
            return new string[0];
        }
        return File.ReadAllLines(path);
    }
    private static Dictionary<int, Quaternion[]> LoadFile(string[] datas, int readSampleRate)
    {
        Dictionary<int, Quaternion[]> samples = new Dictionary<int, Quaternion[]>();
        int startTime = -1;
        foreach (string data in datas)
        {
            // Lines holding both "FE" and "EF" have the time in column 2 and five groups of five
            // from column 4 (element, w, x, y, z), so for the first group w is column 5 and x, y,
            // z are columns 6 to 8.
            if (data.Contains("FE") && data.Contains("EF"))
            {
                string[] moxiData = data.Split(',');
                int time = int.Parse(moxiData[2]);
                if (startTime == -1)
                {
                    startTime = time;
                }
                Quaternion[] qs = new Quaternion[5];
                for (int i = 0; i < 5; i++)
                {
                    int ele = int.Parse(moxiData[4 + i * 5]);
                    Quaternion q = new Quaternion(float.Parse(moxiData[6 + i * 5]), float.Parse(moxiData[7 + i * 5]), float.Parse(moxiData[8 + i * 5]), float.Parse(moxiData[5 + i * 5]));
                    qs[i] = q;
                }
                // Times are kept relative to the first line, so the first sample is at 0; a
                // repeated time overwrites the earlier sample.
                samples[time - startTime] = qs;
            }
            else
            {
                // Other lines have the time in column 0, a flag in column 1 and the same groups
                // from column 2, so the first group's w is column 3 and x, y, z are columns 4 to
                // 6.
                string[] moxiData = data.Split(',');
                int time = int.Parse(moxiData[0]);
                if (startTime == -1)
                {
                    startTime = time;
                }
                bool isQuaternion = moxiData[1] == "1" ? true : false;
                Quaternion[] q = new Quaternion[5];
                for (int i = 0; i < 5; i++)
                {
                    int ele = int.Parse(moxiData[2 + i * 5]);
                    Quaternion rotation = new Quaternion(float.Parse(moxiData[4 + i * 5]), float.Parse(moxiData[5 + i * 5]), float.Parse(moxiData[6 + i * 5]), float.Parse(moxiData[3 + i * 5]));
                        q[i] = rotation;
                }
                samples[time - startTime] = q;
            }
        }
        // Resamples to one frame every readSampleRate time units, slerping between the two read
        // samples around each step. This relies on the keys coming out in increasing time, in the
        // order the lines were read, and readSampleRate must be positive for time_idx to pass each
        // endKey.
        Dictionary<int, Quaternion[]> result = new Dictionary<int, Quaternion[]>();
        int time_idx = 0;
        int[] motionDatasKey = samples.Keys.ToArray();
        // Fewer than two samples give no pairs and so an empty result.
        for (int j = 0; j < motionDatasKey.Length - 1; j++)
        {
            int startKey = motionDatasKey[j];
            int endKey = motionDatasKey[j + 1];
            if (startKey <= time_idx && endKey > time_idx)
            {
                float percentage = (time_idx - startKey) / (float)(endKey - startKey);
                Quaternion[] startData = samples[startKey];
                Quaternion[] endData = samples[endKey];
                Quaternion[] eleQuaternions = new Quaternion[startData.Length];
                for (int k = 0; k < startData.Length; k++)
                {
                    eleQuaternions[k] = Quaternion.Slerp(startData[k], endData[k], percentage);
                }
                result[time_idx] = eleQuaternions;
                time_idx += readSampleRate;
            }
            if(time_idx < endKey)
            {
                // Stepping j back repeats the same pair while time_idx is still inside it. With
                // keys 0, 25 and 40 and a rate of 10, the pair 0–25 yields 0, 10 and 20 at
                // fractions 0, 0.4 and 0.8, and the pair 25–40 yields 30 at 1/3. Time 40 is never
                // reached, so the last read sample gets no frame of its own.
                j--;
            }
        }
        return result;
    }
    private static Dictionary<int, Dictionary<int, Quaternion>> LoadWearableFile(string[] datas)
    {
        Dictionary<int, Dictionary<int, Quaternion>> samples = new Dictionary<int, Dictionary<int, Quaternion>>();
        int startTime = -1;
        foreach (string data in datas)
        {
            string[] moxiData = data.Split(',');
            // The time column is read as a long and reduced modulo int.MaxValue to fit an int
            // before being made relative to the first line.
            int time = (int)(long.Parse(moxiData[0]) % int.MaxValue);
            if (startTime == -1)
            {
                startTime = time;
            }
            Dictionary<int, Quaternion> eleMotionData = new Dictionary<int, Quaternion>();
            // Groups of five (element, w, x, y, z) follow column 0 and are keyed by element
            // number, so a line may carry any count of elements; no resampling is done here.
            for (int i = 1; i < moxiData.Length; i += 5)
            {
                int ele = int.Parse(moxiData[i + 0]);
                Quaternion q = new Quaternion(float.Parse(moxiData[i + 2]), float.Parse(moxiData[i + 3]), float.Parse(moxiData[i + 4]), float.Parse(moxiData[i + 1]));
                eleMotionData[ele] = q;
            }
            samples[time - startTime] = eleMotionData;
        }
        return samples;
    }
    /// <summary>
    /// i is a cursor kept by the caller: it moves forward to the first key at or after t, and the
    /// sample there is returned, so t should not decrease between calls. With keys 0, 10 and 20, i
    /// at 0 and t at 15, i becomes 2 and the sample at 20 is returned. Past the end the last sample
    /// is returned, and with no samples five identity rotations.
    /// </summary>
    private static Quaternion[] MappingMotionData(Dictionary<int, Quaternion[]> motionData, ref int i, int t)
    {
        int[] keyArray = motionData.Keys.ToArray();
        while (i < keyArray.Length && keyArray[i] < t)
        {
            i++;
        }
        if (i >= keyArray.Length)
        {
            if (i == 0)
            {
                return new Quaternion[] { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
            }
            return motionData[keyArray[i - 1]];
        }
        return motionData[keyArray[i]];
    }
    /// <summary>
    /// Same cursor walk as MappingMotionData over per-element samples; with no samples an empty
    /// dictionary is returned.
    /// </summary>
    private static Dictionary<int, Quaternion> MappingWearableMotionData(Dictionary<int, Dictionary<int, Quaternion>> motionData, ref int i, int t)
    {
        int[] keyArray = motionData.Keys.ToArray();
        while (i < keyArray.Length && keyArray[i] < t)
        {
            i++;
        }
        if (i >= keyArray.Length)
        {
            if (i == 0)
            {
                return new Dictionary<int, Quaternion>();
            }
            return motionData[keyArray[i - 1]];
        }
        return motionData[keyArray[i]];
    }
    private static Quaternion Qmultiply(Quaternion q1, Quaternion q2)
    {
        // Hamilton product written out term by term; it equals Unity's q1 * q2, which applies q2
        // first.
        return new Quaternion(q2.w * q1.x + q2.x * q1.w - q2.y * q1.z + q2.z * q1.y,
                             q2.w * q1.y + q2.x * q1.z + q2.y * q1.w - q2.z * q1.x,
                             q2.w * q1.z - q2.x * q1.y + q2.y * q1.x + q2.z * q1.w,
                             q2.w * q1.w - q2.x * q1.x - q2.y * q1.y - q2.z * q1.z);
    }
    /// <summary>
    /// Returns whichever of d1 and d2 lies nearer deg, with ties going to d2. If deg or the
    /// candidate is negative after truncating to int, the gap is measured around the circle, as 360
    /// minus the difference when that exceeds 180; otherwise it is the plain difference. Truncation
    /// makes a value such as -0.5 count as non-negative.
    /// </summary>
    public static float DegCloser(float d1, float d2, float deg)
    {
        float d = float.MaxValue;
        float result = 0;
        float rd;
        List<float> candidates = new List<float> { d1, d2 };
        for (int i = 0; i < 2; i++)
        {
            if ((int)deg < 0 || (int)candidates[i] < 0)
            {
                // For limits 60 and -90 and a deg of -120, the gap to 60 is 180, which is not over
                // 180 and so stays 180, the gap to -90 is 30, and -90 is returned.
                if (Math.Abs(deg - candidates[i]) > 180)
                {
                    rd = 360 - Math.Abs(deg - candidates[i]);
                }
                else
                {
                    rd = Math.Abs(deg - candidates[i]);
                }
            }
            else
            {
                rd = Math.Abs(deg - candidates[i]);
            }
            if (rd <= d)
            {
                d = rd;
                result = candidates[i];
            }
        }
        return result;
    }
    /// <summary>
    /// Clamps each named joint's rotation relative to its parent, changing motionData in place and
    /// returning it. Calves are checked against the thighs and feet against the calves, so listing
    /// a calf before its foot limits the foot against the already clamped calf. Names other than
    /// the four handled are only logged.
    /// </summary>
    public static Dictionary<MoxiPosition, Quaternion> JointConstraints(Dictionary<MoxiPosition, Quaternion> motionData, List<string> loc, InitialPose initialPose)
    {
        foreach (string joint in loc)
        {
            float[] upper = new float[] { 180f, 180f, 180f };
            float[] lower = new float[] { -180f, -180f, -180f };
            if (joint == "LeftCalf")
            {
                // 獲取左大腿和左小腿的歐拉角
                Vector3 rotRela = ToRelativeQ(motionData[MoxiPosition.LeftCalf], motionData[MoxiPosition.LeftThigh]).eulerAngles;
                // A pose missing from this switch keeps plus or minus 180 on every axis, which
                // after the fold below clamps nothing.
                switch (initialPose)
                {
                    case InitialPose.Sit:
                        upper[0] = 180f;
                        upper[1] = 60;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = -90f;
                        lower[2] = 0f;
                        break;
                    case InitialPose.Lie_down:
                        upper[0] = 180f;
                        upper[1] = 150f;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = 0f;
                        lower[2] = 0f;
                        break;
                    case InitialPose.N_Pose:
                        upper[0] = 180f;
                        upper[1] = 150f;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = 0f;
                        lower[2] = 0f;
                        break;
                }

                for (int i = 0; i < 3; i++)
                {
                    // eulerAngles lie from 0 to 360, so this folds them into -180 to 180: 350
                    // becomes -10.
                    if (rotRela[i] > 180)
                    {
                        rotRela[i] -= 360;
                    }
                    else if (rotRela[i] < -180)
                    {
                        rotRela[i] += 360;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    // An axis out of its range is moved to the nearer limit: with Sit's y range of
                    // -90 to 60, 75 becomes 60. Where both limits are 0, that axis is held at 0.
                    if (rotRela[i] > upper[i] || rotRela[i] < lower[i])
                    {
                        rotRela[i] = DegCloser(upper[i], lower[i], rotRela[i]);
                    }
                }

                Quaternion result_rotRela = Quaternion.Euler(rotRela);
                // Since rotRela is Inverse(calf) * thigh, thigh * Inverse(rotRela) rebuilds the
                // calf from the clamped angles, so only axes that were clamped change it.
                motionData[MoxiPosition.LeftCalf] = (motionData[MoxiPosition.LeftThigh] * Quaternion.Inverse(result_rotRela));
            }
            else if (joint == "RightCalf")
            {
                // The right calf uses the same limits as the left for every pose.
                Vector3 rotRela = ToRelativeQ(motionData[MoxiPosition.RightCalf], motionData[MoxiPosition.RightThigh]).eulerAngles;
                switch (initialPose)
                {
                    case InitialPose.Sit:
                        upper[0] = 180f;
                        upper[1] = 60;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = -90f;
                        lower[2] = 0f;
                        break;
                    case InitialPose.Lie_down:
                        upper[0] = 180f;
                        upper[1] = 150f;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = 0f;
                        lower[2] = 0f;
                        break;
                    case InitialPose.N_Pose:
                        upper[0] = 180f;
                        upper[1] = 150f;
                        upper[2] = 0f;
                        lower[0] = -180f;
                        lower[1] = 0f;
                        lower[2] = 0f;
                        break;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > 180)
                    {
                        rotRela[i] -= 360;
                    }
                    else if (rotRela[i] < -180)
                    {
                        rotRela[i] += 360;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > upper[i] || rotRela[i] < lower[i])
                    {
                        rotRela[i] = DegCloser(upper[i], lower[i], rotRela[i]);
                    }
                }
                Quaternion result_rotRela = Quaternion.Euler(rotRela);
                motionData[MoxiPosition.RightCalf] = (motionData[MoxiPosition.RightThigh] * Quaternion.Inverse(result_rotRela));
            }
            else if (joint == "LeftFoot")
            {
                Vector3 rotRela = ToRelativeQ(motionData[MoxiPosition.LeftFoot], motionData[MoxiPosition.LeftCalf]).eulerAngles;
                // Sit and N_Pose share limits, and Lie_down moves the freedom from x to z. The
                // right foot mirrors these by swapping and negating its x limits for Sit and
                // N_Pose and its z limits for Lie_down.
                switch (initialPose)
                {
                    case InitialPose.Sit:
                    case InitialPose.N_Pose:
                        upper[0] = 50f;
                        upper[1] = 50f;
                        upper[2] = 0f;
                        lower[0] = -20f;
                        lower[1] = -25f;
                        lower[2] = 0;
                        break;
                    case InitialPose.Lie_down:
                        upper[0] = 0f;
                        upper[1] = 50f;
                        upper[2] = 20f;
                        lower[0] = 0f;
                        lower[1] = -25f;
                        lower[2] = -50f;
                        break;
                    default:
                        break;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > 180)
                    {
                        rotRela[i] -= 360;
                    }
                    else if (rotRela[i] < -180)
                    {
                        rotRela[i] += 360;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > upper[i] || rotRela[i] < lower[i])
                    {
                        rotRela[i] = DegCloser(upper[i], lower[i], rotRela[i]);
                    }
                }
                Quaternion result_rotRela = Quaternion.Euler(rotRela);
                motionData[MoxiPosition.LeftFoot] = (motionData[MoxiPosition.LeftCalf] * Quaternion.Inverse(result_rotRela));
            }
            else if (joint == "RightFoot")
            {
                Vector3 rotRela = ToRelativeQ(motionData[MoxiPosition.RightFoot], motionData[MoxiPosition.RightCalf]).eulerAngles;
                switch (initialPose)
                {
                    case InitialPose.Sit:
                    case InitialPose.N_Pose:
                        upper[0] = 20f;
                        upper[1] = 50f;
                        upper[2] = 0f;
                        lower[0] = -50f;
                        lower[1] = -25f;
                        lower[2] = 0;
                        break;
                    case InitialPose.Lie_down:
                        upper[0] = 0f;
                        upper[1] = 50f;
                        upper[2] = 50f;
                        lower[0] = 0f;
                        lower[1] = -25f;
                        lower[2] = -20f;
                        break;
                    default:
                        break;
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > 180)
                    {
                        rotRela[i] -= 360;
                    }
                    else if (rotRela[i] < -180)
                    {
                        rotRela[i] += 360;
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    if (rotRela[i] > upper[i] || rotRela[i] < lower[i])
                    {
                        rotRela[i] = DegCloser(upper[i], lower[i], rotRela[i]);
                    }
                }
                Quaternion result_rotRela = Quaternion.Euler(rotRela);
                motionData[MoxiPosition.RightFoot] = (motionData[MoxiPosition.RightCalf] * Quaternion.Inverse(result_rotRela));
            }
            else
            {
                Debug.Log(joint + "尚未設定關節限制");
            }
        }
        return motionData;
    }
}
