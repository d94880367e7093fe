namespace MoxiEnum {
    /// <summary>
    /// initial pose
    /// </summary>
    public enum InitialPose {
        /// <summary>
        /// N_Pose
        /// </summary>
        N_Pose = 1,
        /// <summary>
        /// sitting
        /// </summary>
        Sit = 2,
        /// <summary>
        /// Lying to supine position 
        /// </summary>
        Lie_down = 3
    }
}
