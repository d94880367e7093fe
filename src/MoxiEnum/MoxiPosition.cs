/*
 * Public body-node identifiers, with None as 0x00 and each named node after it numbered
 * consecutively.
 */
namespace MoxiEnum {
    public enum MoxiPosition {
        None = 0x00,
        Chest = 0x01,
        LeftForearm = 0x02,
        LeftArm = 0x03,
        RightForearm = 0x04,
        RightArm = 0x05,
        /// <summary>
        /// The five lower-body values here equal LowerPosition values plus five, so LeftCalf 0x02
        /// becomes 0x07.
        /// </summary>
        Hip = 0x06,
        LeftCalf = 0x07,
        LeftThigh = 0x08,
        RightCalf = 0x09,
        RightThigh = 0x0A,
        Head = 0x0B,
        LeftWrist = 0x0C,
        RightWrist = 0x0D,
        LeftShoulder = 0x0E,
        RightShoulder = 0x0F,
        LeftFoot = 0x10,
        RightFoot = 0x11,
        LeftToe = 0x12,
        RightToe = 0x13
    }
}
