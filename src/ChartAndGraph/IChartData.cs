/*
 * Chart data contract with an update step plus before-serialize and after-deserialize hooks.
 */
using UnityEngine;

namespace ChartAndGraph
{
    public interface IChartData
    {
        void Update();
        void OnAfterDeserialize();
        void OnBeforeSerialize();
    }
}
