/*
 * Internal contract that generates candles for a CandleChart inside a view rect, from candle
 * values and settings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
    internal interface ICandleCreator
    {
        void Generate(CandleChart parent, Rect viewRect, IList<CandleChartData.CandleValue> value, CandleChartData.CandleSettings settings);

    }
}
