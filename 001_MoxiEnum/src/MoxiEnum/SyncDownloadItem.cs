namespace MoxiEnum {
    /// <summary>
    /// Item kinds exchanged in a sync download. The values run from 0x00 without gaps, so a new
    /// item takes the next code.
    /// </summary>
    internal enum SyncDownloadItem {
        /// <summary>
        /// member info
        /// </summary>
        MemberInfo = 0x00,
        /// <summary>
        /// kinmaspoint position info
        /// </summary>
        KinmasPosition = 0x01,
        /// <summary>
        /// initialpose
        /// </summary>
        InitialPose = 0x02,
        /// <summary>
        /// motionmaster
        /// </summary>
        MotionInfo = 0x03,
        /// <summary>
        /// recordfile
        /// </summary>
        RecordFile = 0x04,
        /// <summary>
        /// recordfile detail
        /// </summary>
        RecordFileDetail = 0x05,
        /// <summary>
        /// recordfile share
        /// </summary>
        RecordFileShare = 0x06,
        /// <summary>
        /// group
        /// </summary>
        GroupInfo = 0x07,
        /// <summary>
        /// mygroup
        /// </summary>
        MyGroup = 0x08,
        /// <summary>
        /// groupmember
        /// </summary>
        GroupMember = 0x09,
        /// <summary>
        /// auto scoring parameter set
        /// </summary>
        AutoScoringParameterSet = 0x0A,
        /// <summary>
        /// auto scoring parameter
        /// </summary>
        AutoScoringParameter = 0x0B,
        /// <summary>
        /// Comparison records
        /// </summary>
        ComparisonRecords = 0x0C,
        /// <summary>
        /// Comparison tester
        /// </summary>
        ComparisonTester = 0x0D,
        /// <summary>
        /// Comparison distance
        /// </summary>
        ComparisonDistance = 0x0E,
        /// <summary>
        /// comparison records share
        /// </summary>
        ComparisonRecordsShare = 0x0F,

        /// <summary>
        /// device registry
        /// </summary>
        DeviceRegistry = 0x10,

        /// <summary>
        /// device version
        /// </summary>
        DeviceVersion = 0x11,
    }
}
