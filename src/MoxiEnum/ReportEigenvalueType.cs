namespace MoxiEnum {
    /// <summary>
    /// Which angle of a recording is graded (evaluation_eigenvalues_id, which defaults to 1).
    /// </summary>
    public enum ReportEigenvalueType {
        Maximum = 1,
        Minimum = 2
    }
}
