/*
 * Two ways a bar's material can fit it: stretch or trim.
 */
namespace ChartAndGraph
{
    public enum BarMaterialFit
    {
        Stretch,
        Trim
    }
}
