/*
 * Retargets per-bone motion frames onto a skeleton and estimates how far the avatar moves.
 * InitialSkeleton must run first, because retargeting multiplies by the initial bone rotations and
 * contact detection is set up from that skeleton. Each RetargetMotion call keeps the last frame as
 * the previous one. UpdateSkeleton then feeds both frames to contact detection to pick a pivot
 * foot, and GetMoveDistance needs that foot.
 */
using MoxiCallback;
using MoxiEnum;
using MoxiSdk.Model;
using System.Collections.Generic;
using System.Linq;

namespace MoxiSdk.Avatar {
    public class MoxiAvatar {
        private MoxiSkeleton initialSkeleton;
        private MoxiSkeleton preSkeleton;
        private MoxiSkeleton currentSkeleton;

        private Dictionary<MoxiPosition, MxMotionData> currentMotionData = new Dictionary<MoxiPosition, MxMotionData>();
        /// <summary>
        /// Stays null until the first retarget, which seeds it with a copy of the first frame.
        /// </summary>
        private Dictionary<MoxiPosition, MxMotionData> preMotionData = null;

        private AvatarMoveController moveController = new AvatarMoveController();
        private DetectContact detectContact = new DetectContact();
        public MoxiPosition pivotFoot;

        internal MoxiAvatar() {
        }

        public void InitialSkeleton(MoxiBone[] bones) {
            this.initialSkeleton = new MoxiSkeleton();
            this.initialSkeleton.InitialSkeleton(bones);

            this.detectContact.Initial(this.initialSkeleton);
        }

        public void Reset() {
            // With both frames cleared, the next RetargetMotion seeds the previous frame from its
            // own input.
            this.currentMotionData.Clear();
            this.preMotionData?.Clear();
            this.preMotionData = null;
            this.pivotFoot = MoxiPosition.None;
            this.preSkeleton = this.initialSkeleton;
            this.currentSkeleton = this.initialSkeleton;
        }

        public void UpdateSkeleton(MoxiBone[] bones, float updateTime) {
            this.preSkeleton = this.currentSkeleton;

            this.currentSkeleton = new MoxiSkeleton();
            this.currentSkeleton.InitialSkeleton(bones);

            // Reads the frames stored by the latest RetargetMotion, so call that first to get a
            // current pivot foot.
            this.pivotFoot = this.detectContact.Run(this.currentSkeleton, currentMotionData, preMotionData, updateTime);
        }

        public Dictionary<MoxiPosition, MxMotionData> RetargetMotion(Dictionary<MoxiPosition, MxMotionData> motionData, float smooth = 0.0f) {
            motionData = MoxiMotionDataConverter.MappingToUnity(motionData);

            // From the second frame on, the old current frame becomes the previous one before it
            // is replaced.
            if (this.currentMotionData.Count>0) {
                this.preMotionData.Clear();
                this.preMotionData = null;
                this.preMotionData = new Dictionary<MoxiPosition, MxMotionData>(this.currentMotionData);
            }

            this.currentMotionData.Clear();
            this.currentMotionData = null;
            this.currentMotionData = new Dictionary<MoxiPosition, MxMotionData>(motionData);

            if (this.preMotionData == null) {
                this.preMotionData = new Dictionary<MoxiPosition, MxMotionData>(this.currentMotionData);
            }

            Dictionary<MoxiPosition, MxMotionData> returnData = new Dictionary<MoxiPosition, MxMotionData>();
            MoxiPosition[] bones = this.currentMotionData.Keys.ToArray();
            for (int i = 0; i < bones.Length; i++) {
                // Bones whose motion equals identity are left out of the result.
                if (!MxMotionData.identity.Equals(this.currentMotionData[bones[i]])) {
                    // The blend weight is 1 - smooth: smooth 0 returns the new frame and smooth
                    // 0.5 stops halfway from the previous one. On the first frame both ends are
                    // equal.
                    MxMotionData updateData = MxMotionData.Slerp(this.preMotionData[bones[i]], this.currentMotionData[bones[i]], 1 - smooth);
                    returnData.Add(bones[i], updateData * this.initialSkeleton.GetBoneRotation(bones[i]));
                }
            }

            return returnData;
        }

        public MxVector3 GetMoveDistance() {
            // Without a pivot foot or two frames there is nothing to measure, so a default vector
            // is returned.
            if (this.currentMotionData.Count > 0 && this.preMotionData!=null && this.pivotFoot != MoxiPosition.None) {
                return moveController.GetMoveDistance(this.pivotFoot, this.initialSkeleton, this.currentMotionData, this.preMotionData) + new MxVector3(0, this.detectContact.PositionYOffset, 0);
            }

            return new MxVector3();
        }
    }
}
