namespace MoxiEnum {
    /// <summary>
    /// The steps of the sync's upload phase, in the order they run.
    /// </summary>
    public enum SyncNewItem {
        SiteExerciseInfo,
        SiteExerciseInfoDetail,
        RecordFile,
        RecordFileDetail,
        RecordEvaluation,
        DeviceInfo,
        HumanBehaviorsRecord,
        ReportRecord
    }
}
