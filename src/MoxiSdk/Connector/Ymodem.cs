using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using Mitalia;

namespace MoxiSdk.Connector
{
    /// <summary>
    /// YMODEM sender for the firmware file: the unit's bootloader is the receiver and asks with 'C'
    /// for blocks checked by CRC-16 (XMODEM polynomial, zero start).
    /// </summary>
    class Ymodem
    {
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte C = 0x43;
        private const int HeaderBlockSize = 128;
        private const int DataBlockSize = 1024;
        private const byte Padding = 0x1A;
        private const int MaxRetry = 10;
        private const int ReplyTimeout = 10000;

        private SerialPort port;
        private Action<string> onError;
        private Action<float> onProgress;
        private Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);

        public Ymodem(SerialPort port, Action<string> onError, Action<float> onProgress)
        {
            this.port = port;
            this.onError = onError;
            this.onProgress = onProgress;
        }

        /// <summary>
        /// Sends the file as block 0 (name and size), 1024-byte data blocks, EOT and an empty block 0.
        /// Returns false after reporting the reason through onError.
        /// </summary>
        public bool YmodemUploadFile(string path)
        {
            try
            {
                byte[] file = File.ReadAllBytes(path);
                if (this.ReadReply() != C)
                {
                    this.onError?.Invoke("Ymodem: receiver not ready");
                    return false;
                }
                // The receiver repeats 'C' until it gets a block; the spare ones would read as replies.
                this.port.DiscardInBuffer();
                this.SendBlock(0, this.FileHeader(Path.GetFileName(path), file.Length));
                if (this.ReadReply() != C)
                {
                    this.onError?.Invoke("Ymodem: no request after the header");
                    return false;
                }
                for (int offset = 0; offset < file.Length; offset += DataBlockSize)
                {
                    byte[] data = new byte[DataBlockSize];
                    int count = Math.Min(DataBlockSize, file.Length - offset);
                    Array.Copy(file, offset, data, 0, count);
                    for (int i = count; i < DataBlockSize; i++)
                    {
                        data[i] = Padding;
                    }
                    this.SendBlock((byte)(offset / DataBlockSize + 1), data);
                    this.onProgress?.Invoke((offset + count) / (float)file.Length);
                }
                // The receiver answers the first EOT with NAK and the second with ACK, then asks for
                // the next file; an empty block 0 says there is none.
                this.port.Write(new byte[] { EOT }, 0, 1);
                if (this.ReadReply() != NAK)
                {
                    this.onError?.Invoke("Ymodem: end of file not answered");
                    return false;
                }
                this.port.Write(new byte[] { EOT }, 0, 1);
                if (this.ReadReply() != ACK || this.ReadReply() != C)
                {
                    this.onError?.Invoke("Ymodem: end of file not acknowledged");
                    return false;
                }
                this.SendBlock(0, new byte[HeaderBlockSize]);
                return true;
            }
            catch (Exception ex)
            {
                this.onError?.Invoke("Ymodem: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// "name\0size\0", padded with zeros to 128 bytes.
        /// </summary>
        private byte[] FileHeader(string name, int size)
        {
            byte[] header = new byte[HeaderBlockSize];
            byte[] text = Encoding.ASCII.GetBytes(name + "\0" + size + "\0");
            Array.Copy(text, header, text.Length);
            return header;
        }

        /// <summary>
        /// SOH (128 bytes) or STX (1024 bytes), the block number and its complement, the data and
        /// the CRC high byte first.
        /// </summary>
        internal byte[] Block(byte number, byte[] data)
        {
            byte[] block = new byte[3 + data.Length + 2];
            block[0] = data.Length == HeaderBlockSize ? SOH : STX;
            block[1] = number;
            block[2] = (byte)~number;
            Array.Copy(data, 0, block, 3, data.Length);
            Array.Copy(this.crc.ComputeChecksumBytes(data), 0, block, 3 + data.Length, 2);
            return block;
        }

        /// <summary>
        /// Sends the block until it is acknowledged; a NAK (or anything else) sends it again, CAN
        /// or silence ends the transfer.
        /// </summary>
        private void SendBlock(byte number, byte[] data)
        {
            byte[] block = this.Block(number, data);
            for (int retry = 0; retry < MaxRetry; retry++)
            {
                this.port.Write(block, 0, block.Length);
                int reply = this.ReadReply();
                if (reply == ACK)
                {
                    return;
                }
                if (reply == CAN || reply == -1)
                {
                    throw new IOException("block " + number + " cancelled");
                }
            }
            throw new IOException("block " + number + " not acknowledged");
        }

        /// <summary>
        /// The next byte from the receiver, or -1 when none comes in time. The port's own read
        /// timeout is short, so reads are repeated until the deadline.
        /// </summary>
        private int ReadReply()
        {
            DateTime deadline = DateTime.Now.AddMilliseconds(ReplyTimeout);
            while (DateTime.Now < deadline)
            {
                try
                {
                    return this.port.ReadByte();
                }
                catch (TimeoutException)
                {
                }
            }
            return -1;
        }
    }
}
