/*
 * Provides connection error codes, an administrator check and a reader that merges recorded
 * sessions from three sources into per-frame rotation maps. ReadFile picks one file per source by
 * name suffix; LoadFile parses the upper and lower files and resamples them onto a fixed time step
 * by slerp, and LoadWearableFile parses the wearable file without resampling. A loop then steps a
 * shared time t, and the Mapping methods pick each source's sample at or just after t, keeping
 * each index between frames so the search resumes where it stopped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using MoxiSdk.Model;
using System.Security.Principal;
using System.Linq;

namespace MoxiSdk
{
    public class MoxiUtil
    {
        public const int ErrorCodeDeviceConnectFail_DeviceBroken = -1;
        public const int ErrorCodeDeviceConnectFail_NoDevice = 0;
        public const int ErrorCodeDeviceConnectFail_DeviceUnregistered = 1;
        public const int ErrorCodeDeviceConnectFail_DeviceSensorCheckFail = 2;
        public const int ErrorCodeDeviceConnectFail_DeviceVersionIsOld = 3;

        /// <summary>
        /// Uses Windows identity APIs to check whether the current process identity is in the
        /// built-in Administrators role.
        /// </summary>
        internal static bool IsAdministrator()
        {
            return (new WindowsPrincipal(WindowsIdentity.GetCurrent()))
                    .IsInRole(WindowsBuiltInRole.Administrator);
        }

        public class FileReader
        {
            /// <summary>
            /// Runs the synchronous ReadFile on the thread pool, so parse errors surface when the
            /// task is awaited.
            /// </summary>
            public async static Task<List<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>>> ReadFileAsync(string[] paths, int readSampleRate = 10)
            {
                return await Task.Run(() =>
                {
                    return ReadFile(paths, readSampleRate);
                });
            }

            /// Read from files, get the bound data between 3 devices.
            /// Example:
            /// ```
            /// List<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>> motionDatas = 
            ///     MoxiUtil.FileReader.ReadFileAsync(new string[]{
            ///         "Download/Session_Clothes.txt",
            ///         "Download/Session_Pants.txt",
            ///         "Download/Session_Wearable.txt"
            ///     }).GetAwaiter().GetResult();
            /// ```
            public static List<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>> ReadFile(string[] filePaths, int readSampleRate = 10)
            {
                // Only the first path with each suffix is used; a source with no matching or
                // existing file reads as no lines, so its body positions stay identity.
                string[] upperDatas = ReadFile(filePaths.Where(path => path.Contains("_Clothes.txt") || path.Contains("_Upper.txt")).FirstOrDefault());
                string[] lowerDatas = ReadFile(filePaths.Where(path => path.Contains("_Pants.txt") || path.Contains("_Lower.txt")).FirstOrDefault());
                string[] wearableDatas = ReadFile(filePaths.Where(path => path.Contains("_Wearable.txt")).FirstOrDefault());

                List<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>> motionDatas = new List<Dictionary<MoxiEnum.MoxiPosition, MxMotionData>>();

                Dictionary<int, MxMotionData[]> upperMotionData = LoadFile(upperDatas, readSampleRate);
                Dictionary<int, MxMotionData[]> lowerMotionData = LoadFile(lowerDatas, readSampleRate);
                Dictionary<int, Dictionary<int, MxMotionData>> wearableMotionData = LoadWearableFile(wearableDatas);

                int upperIndex = 0;
                int lowerIndex = 0;
                int wearableIndex = 0;
                int t = 0;

                // Runs until every source's index has passed its last sample, so three empty
                // sources produce no frame. E.g. upper keys 0,10,20 with rate 10: t=0,10,20 take
                // those samples, then t=30 moves the index past the end and reuses the sample at
                // 20, and the loop stops if the other sources are also done.
                while (upperIndex != upperMotionData.Count || lowerIndex != lowerMotionData.Count || wearableIndex != wearableMotionData.Count)
                {
                    Dictionary<MoxiEnum.MoxiPosition, MxMotionData> motionData = new Dictionary<MoxiEnum.MoxiPosition, MxMotionData>();
                    MxMotionData[] upperMData = MappingMotionData(upperMotionData, ref upperIndex, t);
                    MxMotionData[] lowerMData = MappingMotionData(lowerMotionData, ref lowerIndex, t);
                    Dictionary<int, MxMotionData> wearableMData = MappingWearableMotionData(wearableMotionData, ref wearableIndex, t);

                    // Every position starts as identity, so a position that no source supplies
                    // still has a rotation.
                    foreach (MoxiEnum.MoxiPosition position in Enum.GetValues(typeof(MoxiEnum.MoxiPosition)))
                    {
                        motionData[position] = MxMotionData.identity;
                    }

                    // Array slot n holds the group whose file position id was n+1, so this mapping
                    // to body parts depends on that numbering.
                    motionData[MoxiEnum.MoxiPosition.Chest] = upperMData[0];
                    motionData[MoxiEnum.MoxiPosition.LeftForearm] = upperMData[1];
                    motionData[MoxiEnum.MoxiPosition.LeftArm] = upperMData[2];
                    motionData[MoxiEnum.MoxiPosition.RightForearm] = upperMData[3];
                    motionData[MoxiEnum.MoxiPosition.RightArm] = upperMData[4];

                    motionData[MoxiEnum.MoxiPosition.Hip] = lowerMData[0];
                    motionData[MoxiEnum.MoxiPosition.LeftCalf] = lowerMData[1];
                    motionData[MoxiEnum.MoxiPosition.LeftThigh] = lowerMData[2];
                    motionData[MoxiEnum.MoxiPosition.RightCalf] = lowerMData[3];
                    motionData[MoxiEnum.MoxiPosition.RightThigh] = lowerMData[4];

                    // Wearable entries are applied last, so a wearable id equal to an upper or
                    // lower position overrides it; ids are cast straight to MoxiPosition.
                    foreach (KeyValuePair<int, MxMotionData> data in wearableMData)
                    {
                        motionData[(MoxiEnum.MoxiPosition)data.Key] = data.Value;
                    }

                    motionDatas.Add(motionData);
                    // t advances in the files' time units by the same step LoadFile resampled to,
                    // so each frame lines up with one resampled key.
                    t += readSampleRate;
                }
                return motionDatas;
            }

            private static string[] ReadFile(string path)
            {
                if (path != null && path != "" && File.Exists(path))
                {
                    return File.ReadAllLines(path);
                }
                return new string[0];
            }

            private static Dictionary<int, MxMotionData[]> LoadFile(string[] datas, int readSampleRate)
            {
                Dictionary<int, MxMotionData[]> samples = new Dictionary<int, MxMotionData[]>();
                // start is the first line's time and every key is stored relative to it, so the
                // first sample sits at 0 and a repeated time overwrites the earlier line.
                int start = -1;
                foreach (string data in datas)
                {
                    // Lines containing both FE and EF carry the time in field 2 and groups from
                    // field 4; all others carry the time in field 0, a flag in field 1 and groups
                    // from field 2. Each of the five groups is five fields: a position id, then x,
                    // y, z and w.
                    if (data.Contains("FE") && data.Contains("EF"))
                    {
                        string[] elements = data.Split(',');

                        int time = int.Parse(elements[2]);
                        if (start == -1)
                        {
                            start = time;
                        }
                        MxMotionData[] motionData = new MxMotionData[5];
                        for (int i = 0; i < 5; i++)
                        {
                            int position = int.Parse(elements[4 + i * 5]);
                            MxMotionData rotation = new MxMotionData(
                                float.Parse(elements[5 + i * 5], CultureInfo.InvariantCulture), // qx
                                float.Parse(elements[6 + i * 5], CultureInfo.InvariantCulture), // qy
                                float.Parse(elements[7 + i * 5], CultureInfo.InvariantCulture), // qz
                                float.Parse(elements[8 + i * 5], CultureInfo.InvariantCulture)  // qw
                            );
                            // Position ids must be 1 to 5, since any other id throws
                            // IndexOutOfRangeException; a repeated id overwrites its slot and
                            // leaves another slot at its default.
                            motionData[position - 1] = rotation;
                        }
                        samples[time - start] = motionData;
                    }
                    else
                    {
                        string[] elements = data.Split(',');

                        int time = int.Parse(elements[0]);
                        if (start == -1)
                        {
                            start = time;
                        }
                        bool isStreaming = (elements[1] == "1");
                        MxMotionData[] motionData = new MxMotionData[5];
                        for (int i = 0; i < 5; i++)
                        {
                            int position = int.Parse(elements[2 + i * 5]);
                            MxMotionData rotation = new MxMotionData(
                                float.Parse(elements[3 + i * 5], CultureInfo.InvariantCulture), // qx
                                float.Parse(elements[4 + i * 5], CultureInfo.InvariantCulture), // qy
                                float.Parse(elements[5 + i * 5], CultureInfo.InvariantCulture), // qz
                                float.Parse(elements[6 + i * 5], CultureInfo.InvariantCulture)  // qw
                            );
                            motionData[position - 1] = rotation;
                        }
                        samples[time - start] = motionData;
                    }
                }

                // Resampling walks consecutive key pairs and treats the keys as ascending times;
                // fewer than two samples give an empty result.
                Dictionary<int, MxMotionData[]> result = new Dictionary<int, MxMotionData[]>();
                int count = 0;
                int[] keys = samples.Keys.ToArray();
                for (int i = 0; i < keys.Length - 1; i++)
                {
                    int startKey = keys[i];
                    int endKey = keys[i + 1];
                    // Emits one slerped frame for each multiple of readSampleRate in [startKey,
                    // endKey). E.g. keys 0 and 25 with rate 10: lerp values 0, 0.4 and 0.8 give
                    // frames at 0, 10 and 20, then count 30 moves on to the next pair.
                    if (startKey <= count && endKey > count)
                    {
                        float lerp = (count - startKey) / (float)(endKey - startKey);

                        MxMotionData[] startData = samples[startKey];
                        MxMotionData[] endData = samples[endKey];

                        MxMotionData[] interpolateData = new MxMotionData[startData.Length];
                        for (int j = 0; j < startData.Length; j++)
                        {
                            interpolateData[j] = MxMotionData.Slerp(startData[j], endData[j], lerp);
                        }
                        result[count] = interpolateData;
                        count += readSampleRate;
                    }
                    // Stepping i back re-tests the same pair while count still falls inside it, so
                    // one pair can yield several frames.
                    if (count < endKey)
                    {
                        i--;
                        continue;
                    }
                }
                return result;
            }

            private static Dictionary<int, Dictionary<int, MxMotionData>> LoadWearableFile(string[] datas)
            {
                Dictionary<int, Dictionary<int, MxMotionData>> motionDatas = new Dictionary<int, Dictionary<int, MxMotionData>>();
                int startTime = -1;
                foreach (string data in datas)
                {
                    string[] elements = data.Split(',');

                    // The time field is parsed as long and reduced modulo int.MaxValue to fit an
                    // int before it is made relative to the first line.
                    int t = (int)(long.Parse(elements[0]) % int.MaxValue);
                    if (startTime == -1)
                    {
                        startTime = t;
                    }

                    Dictionary<int, MxMotionData> motionData = new Dictionary<int, MxMotionData>();
                    // After the time, the line is read in groups of five fields, a position id
                    // then x, y, z and w, so the remaining field count must be a multiple of five.
                    // E.g. 1000,3,0,0,0,1 yields one entry keyed 3 with w=1.
                    for (int i = 1; i < elements.Length; i += 5)
                    {
                        int position = int.Parse(elements[i]);
                        MxMotionData rotation = new MxMotionData(
                            float.Parse(elements[i + 1], CultureInfo.InvariantCulture), // qx
                            float.Parse(elements[i + 2], CultureInfo.InvariantCulture), // qy
                            float.Parse(elements[i + 3], CultureInfo.InvariantCulture), // qz
                            float.Parse(elements[i + 4], CultureInfo.InvariantCulture)  // qw
                        );
                        motionData[position] = rotation;
                    }
                    motionDatas[t - startTime] = motionData;
                }
                return motionDatas;
            }

            /// <summary>
            /// Advances i to the first key not below t and returns that sample, which is the sample
            /// at or after t rather than the nearest one. Past the last key it repeats the final
            /// sample, and for an empty source it returns five identity rotations.
            /// </summary>
            private static MxMotionData[] MappingMotionData(Dictionary<int, MxMotionData[]> motionData, ref int i, int t)
            {
                int[] keys = motionData.Keys.ToArray();
                while (i < keys.Length && keys[i] < t)
                {
                    i++;
                }
                return i < keys.Length ? motionData[keys[i]] : (i == 0 ? new MxMotionData[]{
                    MxMotionData.identity,
                    MxMotionData.identity,
                    MxMotionData.identity,
                    MxMotionData.identity,
                    MxMotionData.identity
                } : motionData[keys[i - 1]]);
            }

            /// <summary>
            /// Uses the same search as MappingMotionData; an empty wearable source yields an empty
            /// map, so nothing is overridden.
            /// </summary>
            private static Dictionary<int, MxMotionData> MappingWearableMotionData(Dictionary<int, Dictionary<int, MxMotionData>> motionData, ref int i, int t)
            {
                int[] keys = motionData.Keys.ToArray();
                while (i < keys.Length && keys[i] < t)
                {
                    i++;
                }
                return i < keys.Length ? motionData[keys[i]] : (i == 0 ? new Dictionary<int, MxMotionData>(){
                } : motionData[keys[i - 1]]);
            }
        }
    }
}
