namespace MoxiEnum {
    /// <summary>
    /// What one entry of a radar report is built from.
    /// </summary>
    public enum ReportDataType {
        EvaluationRecord = 1,
        HumanBehaviorsRecord = 2
    }
}
