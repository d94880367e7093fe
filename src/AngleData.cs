/*
 * Unpacks one sample of angle readings from a flat float array into named fields.
 */
using UnityEngine;

public class AngleData
{
    public float angle;
    public float x;
    public float y;
    public float z;
    public float vx;
    public float vy;
    public float vz;

    /// <summary>
    /// Expects at least six values, read in order angle, x, y, z, vx, vy; a shorter array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public AngleData(float[] data)
    {
        int i = 0;
        angle = data[i++];
        x = data[i++];
        y = data[i++];
        z = data[i++];
        vx = data[i++];
        vy = data[i++];

        // A NaN angle becomes 0 so later arithmetic gets a number; the other fields keep NaN.
        if (float.IsNaN(angle))
            angle = 0;
    }

    public override string ToString()
    {
        return string.Format("Angle Data\nangle : {0}\nx : {1}\ny : {2}\nz : {3}\nvx : {4}\nvy : {5}", angle, x, y, z, vx, vy);
    }
}
