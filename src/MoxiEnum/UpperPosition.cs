namespace MoxiEnum {
    /// <summary>
    /// upper body joint node.
    /// </summary>
    internal enum UpperPosition : int {
        /// <summary>
        /// chest
        /// </summary>
        Chest = 0x01,
        /// <summary>
        /// left forearm
        /// </summary>
        LeftForearm = 0x02,
        /// <summary>
        /// left arm
        /// </summary>
        LeftArm = 0x03,
        /// <summary>
        /// right forearm
        /// </summary>
        RightForearm = 0x04,
        /// <summary>
        /// right arm
        /// </summary>
        RightArm = 0x05,
        /// <summary>
        /// lower back
        /// </summary>
        LowerBack = 0x06,
        /// <summary>
        /// left shoulder
        /// </summary>
        LeftShoulder = 0x07,
        /// <summary>
        /// right shoulder
        /// </summary>
        RightShoulder = 0x08,
    }
}
