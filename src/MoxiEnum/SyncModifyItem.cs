namespace MoxiEnum {
    /// <summary>
    /// The steps of the sync's modify phase, in the order they run.
    /// </summary>
    public enum SyncModifyItem {
        SiteMemberInfo,
        SiteExerciseInfo,
        SiteExerciseInfoDetail,
        TeamMemberInfo,
        DeviceInfo
    }
}
