namespace MoxiEnum {
    /// <summary>
    /// action_flag and active_flag values that the exercise editor writes (the Database.ActionFlag values).
    /// </summary>
    public static class FlagConf {
        public const short ACTION_FLAG_NOTHING = 0;
        public const short ACTION_FLAG_ADD = 1;
        public const short ACTION_FLAG_EDIT = 2;
        public const short ACTIVE_FLAG_USE = 1;
    }
}
