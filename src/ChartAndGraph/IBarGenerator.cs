/*
 * Internal contract for objects that generate a bar from a normalized size and scale, and clear it
 * again.
 */
using UnityEngine;



namespace ChartAndGraph
{
    internal interface IBarGenerator
    {

        void Generate(float normalizedSize, float scale);
        void Clear();
    }
}
