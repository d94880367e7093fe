/*
 * Names three integer starting values for a CRC calculation.
 */
namespace Mitalia {
    enum InitialCrcValue : int {
        Zeros     = 0,
        NonZero1  = 0xffff,
        NonZero2  = 0x1d0f,
    }
}
