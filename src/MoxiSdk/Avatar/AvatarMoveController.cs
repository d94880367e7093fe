using System.Collections.Generic;
using MoxiSdk.Model;

namespace MoxiSdk.Avatar
{
    /// <summary>
    /// Moves the avatar's root so that the pivot foot stays where it was on the previous frame.
    /// </summary>
    class AvatarMoveController
    {
        /// <summary>
        /// The pivot foot's position relative to the root is found by forward kinematics along its
        /// parent chain in the initial skeleton, once with the previous and once with the current
        /// rotations; the root moves by the difference, so the foot does not.
        /// </summary>
        public MxVector3 GetMoveDistance(MoxiEnum.MoxiPosition pivotFoot, MoxiSkeleton initialSkeleton, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> current, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> pre)
        {
            MxVector3 before = this.GetPositionFromRoot(pivotFoot, initialSkeleton, pre);
            MxVector3 after = this.GetPositionFromRoot(pivotFoot, initialSkeleton, current);
            return new MxVector3(before.x - after.x, before.y - after.y, before.z - after.z);
        }

        /// <summary>
        /// Sums, from the bone up to the root (the first bone whose parent is not in the skeleton),
        /// each bone's rest offset from its parent turned by the parent's rotation.
        /// </summary>
        private MxVector3 GetPositionFromRoot(MoxiEnum.MoxiPosition id, MoxiSkeleton skeleton, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> motionData)
        {
            MxVector3 result = new MxVector3();
            MoxiBone bone = skeleton.GetBone(id);
            MoxiBone parent = skeleton.GetBone(bone.ParentId);
            while (parent != null)
            {
                MxVector3 offset = new MxVector3(bone.PositionX - parent.PositionX, bone.PositionY - parent.PositionY, bone.PositionZ - parent.PositionZ);
                result = result + Rotate(this.GetRotation(parent, skeleton, motionData), offset);
                bone = parent;
                parent = skeleton.GetBone(bone.ParentId);
            }
            return result;
        }

        /// <summary>
        /// A bone without a sensor (identity or no entry) turns with its nearest parent that has one.
        /// </summary>
        private MxMotionData GetRotation(MoxiBone bone, MoxiSkeleton skeleton, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> motionData)
        {
            while (bone != null)
            {
                if (motionData.TryGetValue(bone.Id, out MxMotionData q) && !MxMotionData.identity.Equals(q))
                {
                    return q;
                }
                bone = skeleton.GetBone(bone.ParentId);
            }
            return MxMotionData.identity;
        }

        /// <summary>
        /// q v q*, written out for a unit quaternion.
        /// </summary>
        private static MxVector3 Rotate(MxMotionData q, MxVector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new MxVector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }
    }
}
