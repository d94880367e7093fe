using System.Collections.Generic;
using MoxiSdk.Model;

namespace MoxiSdk.Avatar
{
    /// <summary>
    /// The bones of one pose, looked up by joint id.
    /// </summary>
    class MoxiSkeleton
    {
        public List<MoxiBone> Bones = new List<MoxiBone>();

        public void InitialSkeleton(MoxiBone[] bones)
        {
            this.Bones = new List<MoxiBone>(bones);
        }

        /// <summary>
        /// Returns null when the skeleton has no bone with this id.
        /// </summary>
        public MoxiBone GetBone(MoxiEnum.MoxiPosition id)
        {
            return this.Bones.Find(b => b.Id == id);
        }

        public MxVector3 GetBonePosition(MoxiEnum.MoxiPosition id)
        {
            MoxiBone bone = this.GetBone(id);
            return new MxVector3(bone.PositionX, bone.PositionY, bone.PositionZ);
        }

        public MxMotionData GetBoneRotation(MoxiEnum.MoxiPosition id)
        {
            MoxiBone bone = this.GetBone(id);
            return new MxMotionData(bone.RotationW, bone.RotationX, bone.RotationY, bone.RotationZ);
        }
    }
}
