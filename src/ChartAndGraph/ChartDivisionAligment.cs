/*
 * Values start at 1, so the default zero matches neither named alignment.
 */
namespace ChartAndGraph
{
    public enum ChartDivisionAligment
    {
        Standard = 1,
        Opposite = 2
    }
}
