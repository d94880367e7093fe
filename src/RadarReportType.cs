using MoxiEnum;

/// <summary>
/// The kinds of radar report entry as int case labels; the values are those of ReportDataType. Global,
/// because its caller does not import MoxiEnum.
/// </summary>
public static class RadarReportType {
    public const int EVALUATION_RECORD = (int)ReportDataType.EvaluationRecord;
    public const int HUMAN_BEHAVIORS_RECORD = (int)ReportDataType.HumanBehaviorsRecord;
}
