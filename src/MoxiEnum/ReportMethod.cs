namespace MoxiEnum {
    /// <summary>
    /// How an angle is graded against its standard (evaluation_method_id, which defaults to 0).
    /// </summary>
    public enum ReportMethod {
        PreferredBiggerAngle = 0,
        PreferredSmallerAngle = 1,
        SpecificTarget = 2
    }
}
