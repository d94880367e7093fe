namespace MoxiEnum {
    /// <summary>
    /// The steps of the sync's delete phase, in the order they run.
    /// </summary>
    public enum SyncDeleteItem {
        RecordFile
    }
}
