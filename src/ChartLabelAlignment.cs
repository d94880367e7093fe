/// <summary>
/// Two label placements a chart can use: top or base.
/// </summary>
public enum ChartLabelAlignment
{
    Top,
    Base
}
