namespace MoxiEnum {
    /// <summary>
    /// report_order of the rows of one radar report, counted from 1.
    /// </summary>
    public enum ReportOrder {
        First = 1
    }
}
