namespace MoxiSdk.Model
{
    /// <summary>
    /// A position or distance; a new value is zero.
    /// </summary>
    public struct MxVector3
    {
        public float x;
        public float y;
        public float z;

        public MxVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static MxVector3 operator +(MxVector3 a, MxVector3 b)
        {
            return new MxVector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
    }
}
