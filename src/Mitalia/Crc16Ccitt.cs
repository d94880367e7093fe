/*
 * Computes a 16-bit CRC, most significant bit first, with polynomial 4129 (0x1021). The
 * constructor fills a 256-entry table once, and ComputeChecksum then folds each input byte through
 * that table, starting from the chosen initial value.
 */
namespace Mitalia
{
    class Crc16Ccitt
    {
        const ushort poly = 4129;
        ushort initialValue;
        ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The high byte of crc XORed with the input byte picks the table entry; the shift
                // drops that byte and the cast keeps only 16 bits.
                crc = (ushort)((crc << 8) ^ table[(((crc >> 8) ^ (0xff & bytes[i])))]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            return new byte[] { (byte)(crc >> 8), (byte)(crc & 0xff) };
        }

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;

            ushort remainder, value;
            for (int i = 0; i < table.Length; ++i)
            {
                remainder = 0;
                value = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((remainder ^ value) & 0x8000) != 0)
                    {
                        remainder = (ushort)((remainder << 1) ^ poly);
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                    value <<= 1;
                }
                // Entry i is the CRC of byte i after eight shift-and-XOR steps starting from zero.
                table[i] = remainder;
            }
        }
    }
}
