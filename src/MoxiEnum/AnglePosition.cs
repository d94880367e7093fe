namespace MoxiEnum {
    /// <summary>
    /// The body places of a DALNETRO or MelnoTix report. Angle names are parsed into these with their
    /// spaces removed, so the names must match.
    /// </summary>
    public enum AnglePosition {
        UpperTrunk,
        LowerTrunk,
        Neck,
        Lateralbending,
        LeftShoulder,
        RightShoulder,
        LeftElbow,
        RightElbow,
        LeftHip,
        RightHip,
        LeftKnee,
        RightKnee,
        LeftAnkle,
        RightAnkle
    }
}
