namespace MoxiEnum {
    /// <summary>
    /// action_flag of a row that matches the server, set after an upload (Database.ActionFlag.NONE).
    /// </summary>
    public enum ActionEnum {
        Origin = 0
    }
}
