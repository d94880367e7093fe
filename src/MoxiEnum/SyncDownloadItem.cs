namespace MoxiEnum {
    /// <summary>
    /// The steps of the sync's download phase, in the order they run (members and groups before the
    /// rows that refer to them).
    /// </summary>
    public enum SyncDownloadItem {
        MemberInfo,
        MySiteMemberInfo,
        SiteInfo,
        SiteMemberInfo,
        MyTeamMemberInfo,
        TeamInfo,
        TeamMemberInfo,
        InitialPose,
        AngleConfiguration,
        SiteExerciseInfo,
        SiteExerciseInfoDetail,
        SiteExerciseInfoEvaluationStandardLevel,
        SiteExerciseInfoEvaluationStandard,
        SiteExerciseInfoEvaluationComments,
        SiteClassInfo,
        SiteClassInfoExercise,
        RecordFile,
        RecordFileDetail,
        RecordEvaluation,
        DeviceVersion,
        DeviceInfo,
        HumanBehaviorsType,
        HumanBehaviorsLevel,
        HumanBehaviorsRecord,
        ReportRecord
    }
}
