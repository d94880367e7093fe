/*
 * Selects whether a chart is laid out horizontally or vertically.
 */
namespace ChartAndGraph
{
    public enum ChartOrientation
    {
        Horizontal,
        Vertical
    }
}
