namespace MoxiEnum {
    /// <summary>
    /// recode file type
    /// </summary>
    public enum RecordFileDataType {
        /// <summary>
        /// motion data.
        /// </summary>
        MotionData = 0,
        /// <summary>
        /// raw data from sensor no caliblated.
        /// </summary>
        RawData = 1,
        /// <summary>
        /// all sensor status.
        /// </summary>
        SensorData = 2,
        /// <summary>
        /// video data.
        /// </summary>
        Video = 3,
        /// <summary>
        /// raw motion data.
        /// </summary>
        RawMotionData = 4
    }
}
