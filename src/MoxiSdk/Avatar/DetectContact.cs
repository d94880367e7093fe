/*
 * Picks the bone most likely to be in ground contact in each frame. Initial stores a reference
 * skeleton and the foot bones measured against it, and must run before Run, which scores every
 * bone with CalProb and keeps the best non-toe bone. CalProb feeds the height above the reference
 * into a falling tanh curve from Sig, and prePivotFoot carries the last pick across frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoxiSdk.Model;

namespace MoxiSdk.Avatar
{
    class DetectContact
    {
        /// <summary>
        /// Offset, steepness and scale for HeightProb's curve.
        /// </summary>
        const float height_o = 0.02f;
        const float height_s = 150f;
        const float height_m = 1f;

        const float velocity_o = 0.3f;
        const float velocity_s = 14.4f;
        const float velocity_m = 1f;

        const float velocity_p_o = 0.5f;
        const float velocity_p_s = 14.4f;
        const float velocity_p_m = 1f;
        MoxiSkeleton initialSkeleton;

        public float PositionYOffset;

        /// <summary>
        /// Toes are tracked only when the reference skeleton has those bones.
        /// </summary>
        public void Initial(MoxiSkeleton skeleton)
        {
            initialSkeleton = skeleton;
            footPosition.Add(MoxiEnum.MoxiPosition.LeftFoot);
            footPosition.Add(MoxiEnum.MoxiPosition.RightFoot);
            if ((initialSkeleton.GetBone(MoxiEnum.MoxiPosition.LeftToe) != null))
            {
                footPosition.Add(MoxiEnum.MoxiPosition.LeftToe);
            }
            if ((initialSkeleton.GetBone(MoxiEnum.MoxiPosition.RightToe) != null))
            {
                footPosition.Add(MoxiEnum.MoxiPosition.RightToe);
            }
        }

        /// <summary>
        /// Returns 2·acos(w), a unit quaternion's rotation angle, in radians as Math.Acos returns.
        /// </summary>
        public float QtoDeg(MxMotionData q)
        {
            return (float)Math.Acos(q.w) * 2f;
        }

        public float Sig(float x, float o, float s, float m)
        {
            return (0.5f + 0.5f * m * (float)(Math.Tanh(s * (x - o))));
        }

        /// <summary>
        /// Height 0 gives 1-(0.5+0.5·tanh(-3))≈0.9975, height 0.02 gives 0.5, and larger heights
        /// fall toward 0.
        /// </summary>
        public float HeightProb(float height)
        {
            return 1 - Sig(height, height_o, height_s, height_m);
        }

        public float VelocityProb(float velocity, bool isPivot = false)
        {
            return 1 - Sig(velocity, velocity_o, velocity_s, velocity_m);
        }

        List<MoxiEnum.MoxiPosition> footPosition = new List<MoxiEnum.MoxiPosition>();
        MoxiEnum.MoxiPosition prePivotFoot = MoxiEnum.MoxiPosition.LeftToe;

        /// <summary>
        /// A bone must score above zero to win, and ties keep the earlier bone because the
        /// comparison is strict. Toes never win, and with no winner the previous pick is returned,
        /// which is LeftToe at first.
        /// </summary>
        public MoxiEnum.MoxiPosition Run(MoxiSkeleton skeleton, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> current, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> pre, float updateTime)
        {
            List<MoxiBone> bones = skeleton.Bones;

            MoxiBone result = null;
            float bestScore = 0;

            for (int i = 0; i < bones.Count; i++)
            {
                float score = CalProb(skeleton, bones[i], current, pre, updateTime);
                if (score > bestScore && bones[i].Id != MoxiEnum.MoxiPosition.LeftToe && bones[i].Id != MoxiEnum.MoxiPosition.RightToe)
                {
                    bestScore = score;
                    result = bones[i];
                }
            }

            if (result != null)
            {
                prePivotFoot = result.Id;
            }

            return result == null ? prePivotFoot : result.Id;
        }

        /// <summary>
        /// Climbs to the parent through the reference skeleton while the bone's current rotation is
        /// identity and its parent is not Hip, then returns the parent's angle change divided by
        /// updateTime.
        /// </summary>
        public float GetVelocity(MoxiBone bone, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> current, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> pre, float updateTime)
        {
            if (MxMotionData.identity.Equals(current[bone.Id]) && bone.ParentId != MoxiEnum.MoxiPosition.Hip)
            {
                return GetVelocity(initialSkeleton.GetBone(bone.ParentId), current, pre, updateTime);
            }
            else
            {
                return Math.Abs(QtoDeg(current[bone.ParentId]) - QtoDeg(pre[bone.ParentId])) / updateTime;
            }
        }

        public float CalProb(MoxiSkeleton skeleton, MoxiBone bone, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> current, Dictionary<MoxiEnum.MoxiPosition, MxMotionData> pre, float updateTime)
        {
            List<float> velocityProbs = new List<float>();

		    float vp = 1f;
            float height = bone.PositionY - GetInitialHeight(bone.Id);

            return HeightProb(height) * vp;
        }

        /// <summary>
        /// Bones that are not feet get 0, so their raw PositionY is used as their height.
        /// </summary>
        public float GetInitialHeight(MoxiEnum.MoxiPosition position)
        {
            float initialHeight = 0f;
            if(footPosition.Contains(position))
            {
                initialHeight = initialSkeleton.GetBonePosition(position).y;
            }
            return initialHeight;
        }
    }
}
