/*
 * Builds Unity-side motion values from the input's w, negated y, z and negated x, in that
 * constructor order, for one value or for each dictionary entry.
 */
using System.Collections.Generic;
using System.Linq;
using MoxiSdk.Model;

internal class MoxiMotionDataConverter
{
    public static MxMotionData MappingToUnity(MxMotionData value)
    {
        return new MxMotionData(value.w, -value.y, value.z, -value.x);
    }

    public static Dictionary<MoxiEnum.MoxiPosition, MxMotionData> MappingToUnity(Dictionary<MoxiEnum.MoxiPosition, MxMotionData> motionData)
    {
        Dictionary<MoxiEnum.MoxiPosition, MxMotionData> result = new Dictionary<MoxiEnum.MoxiPosition, MxMotionData>();
        // Keys are copied to an array first; the returned dictionary is new and the input
        // dictionary is not modified.
        MoxiEnum.MoxiPosition[] positions = motionData.Keys.ToArray();
        for (int i = 0; i < motionData.Count; i++)
        {
            MxMotionData mxMotionData = motionData[positions[i]];
            result[positions[i]] = new MxMotionData(mxMotionData.w, -mxMotionData.y, mxMotionData.z, -mxMotionData.x);
        }
        return result;
    }
}
