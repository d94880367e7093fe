/*
 * Plain mutable record of one bone: its name, its own and parent MoxiPosition, a position, and a
 * W, X, Y, Z rotation.
 */
using MoxiSdk.Model;

namespace MoxiSdk.Avatar {
    public sealed class MoxiBone {
        public string BoneName;
        public MoxiEnum.MoxiPosition Id;
        public MoxiEnum.MoxiPosition ParentId;
        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float RotationW;
        public float RotationX;
        public float RotationY;
        public float RotationZ;
    }
}
