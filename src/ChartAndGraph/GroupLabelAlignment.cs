/*
 * Seven positions a group label can take relative to its group or bars.
 */
namespace ChartAndGraph
{
    public enum GroupLabelAlignment
    {
        Center,
        EndOfGroup,
        BeginingOfGroup,
        AlternateSides,
        BarTop,
        BarBottom,
        FirstBar
    }
}
