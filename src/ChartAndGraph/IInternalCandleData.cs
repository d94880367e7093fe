/*
 * Internal candle data contract: min and max per axis, with a dataValue flag, and the category
 * count and list. It also has serialization hooks and two change events, the real-time one
 * carrying an int and a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
    internal interface IInternalCandleData
    {
        event EventHandler InternalDataChanged;
        event Action<int, string> InternalRealTimeDataChanged;

        double GetMinValue(int axis, bool dataValue);

        double GetMaxValue(int axis, bool dataValue);

        int TotalCategories
        {
            get;
        }

        IEnumerable<CandleChartData.CategoryData> Categories
        {
            get;
        }
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
