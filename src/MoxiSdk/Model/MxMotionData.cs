using System;

namespace MoxiSdk.Model
{
    /// <summary>
    /// A rotation as a quaternion, stored in the device's wire order: w, x, y, z.
    /// </summary>
    public struct MxMotionData
    {
        public float w;
        public float x;
        public float y;
        public float z;

        public MxMotionData(float w, float x, float y, float z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A new value is the identity rotation, which the readers treat as "no data".
        /// </summary>
        public MxMotionData() : this(1f, 0f, 0f, 0f)
        {
        }

        public static MxMotionData identity => new MxMotionData(1f, 0f, 0f, 0f);

        /// <summary>
        /// Spherical interpolation along the shorter arc: t = 0 gives a, t = 1 gives b.
        /// </summary>
        public static MxMotionData Slerp(MxMotionData a, MxMotionData b, float t)
        {
            float dot = a.w * b.w + a.x * b.x + a.y * b.y + a.z * b.z;
            // q and -q are the same rotation; flipping b keeps the path under 180 degrees.
            if (dot < 0f)
            {
                b = new MxMotionData(-b.w, -b.x, -b.y, -b.z);
                dot = -dot;
            }
            float wa = 1f - t;
            float wb = t;
            // Nearly equal rotations fall back to a linear blend, where sin(angle) would be ~0.
            if (dot < 0.9995f)
            {
                float angle = (float)Math.Acos(dot);
                float sin = (float)Math.Sin(angle);
                wa = (float)Math.Sin((1f - t) * angle) / sin;
                wb = (float)Math.Sin(t * angle) / sin;
            }
            MxMotionData r = new MxMotionData(wa * a.w + wb * b.w, wa * a.x + wb * b.x, wa * a.y + wb * b.y, wa * a.z + wb * b.z);
            float n = (float)Math.Sqrt(r.w * r.w + r.x * r.x + r.y * r.y + r.z * r.z);
            return new MxMotionData(r.w / n, r.x / n, r.y / n, r.z / n);
        }

        /// <summary>
        /// Hamilton product: the rotation b followed by the rotation a.
        /// </summary>
        public static MxMotionData operator *(MxMotionData a, MxMotionData b)
        {
            return new MxMotionData(
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w);
        }

        public override bool Equals(object obj)
        {
            return obj is MxMotionData q && w == q.w && x == q.x && y == q.y && z == q.z;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(w, x, y, z);
        }
    }
}
