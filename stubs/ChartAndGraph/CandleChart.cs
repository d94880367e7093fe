// Stands in for the Graph and Chart asset's candle chart types (ChartAndGraph.CandleChart,
// CandleChartData with CandleValue, CandleSettings and CategoryData, ChartSparseDataSource): only
// the types, which the asset's interfaces in src/ChartAndGraph name.
using UnityEngine;

namespace ChartAndGraph
{
    public class CandleChart : MonoBehaviour
    {
    }

    public class CandleChartData
    {
        public class CandleValue
        {
        }

        public class CandleSettings
        {
        }

        public class CategoryData
        {
        }
    }

    public class ChartSparseDataSource
    {
    }
}
