namespace MoxiEnum {
    /// <summary>
    /// action_flag of a row created on this machine and not yet uploaded (Database.ActionFlag.ADD).
    /// </summary>
    public enum ActionFlag {
        Create = 1
    }
}
