namespace MoxiEnum {
    /// <summary>
    /// Lower body joint node.
    /// </summary>
    internal enum LowerPosition : int {
        /// <summary>
        /// hip
        /// </summary>
        Hip = 0x01,
        /// <summary>
        /// left calf
        /// </summary>
        LeftCalf = 0x02,
        /// <summary>
        /// left thigh
        /// </summary>
        LeftThigh = 0x03,
        /// <summary>
        /// right calf
        /// </summary>
        RightCalf = 0x04,
        /// <summary>
        /// right thigh
        /// </summary>
        RightThigh = 0x05,
    }
}
