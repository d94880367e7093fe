/*
 * Internal bar data view: a sparse data source, its min and max values, an update step and
 * serialization hooks.
 */
using UnityEngine;

namespace ChartAndGraph
{
    internal interface IInternalBarData
    {

        ChartSparseDataSource InternalDataSource { get; }
        void Update();

        double GetMinValue();

        double GetMaxValue();
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
