namespace MoxiEnum {
    /// <summary>
    /// The report layout of a site (site_info.site_report_form, which defaults to 0).
    /// </summary>
    public enum KinmasReportForm {
        General = 0,
        MM = 1,
        MelnoTix = 2,
        DALNETRO = 3
    }
}
