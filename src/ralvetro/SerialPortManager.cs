/*
 * Wraps one serial port that every instance shares through a static field, for opening it, writing
 * commands and reading the bytes waiting. Received bytes go into the public Buffer, either through
 * Read when polled or through the port's DataReceived handler, which refills Buffer and then
 * raises this class's own event. GetString and HexToString turn bytes or hex text into ASCII
 * strings.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace ralvetro
{
    class SerialPortManager
    {
        private static SerialPort port = new SerialPort();
        public byte[] Buffer;
        public bool DataReceivedEnable = true;

        public event SerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// Closes any earlier session first, so calling again reopens the same port object with the
        /// new settings. Returns false on any exception, such as a port that is missing or busy.
        /// </summary>
        public bool Init(string comPort, int baudRate = 115200, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            try
            {
                port.Close();
                port.PortName = comPort;
                port.BaudRate = baudRate;
                port.Parity = parity;
                port.DataBits = dataBits;
                port.StopBits = stopBits;
                port.Open();
                port.DtrEnable = true;
                // Removed first, so repeated calls deliver each event once.
                port.DataReceived -= OnDataReceived;
                port.DataReceived += OnDataReceived;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True only when the port is open and its DSR line is high.
        /// </summary>
        public bool DsrHight()
        {
            return port.IsOpen && port.DsrHolding;
        }

        public bool CmdWrite(byte[] cmd)
        {
            if (port.IsOpen)
            {
                port.Write(cmd, 0, cmd.Length);
                return true;
            }
            return false;
        }

        public bool CmdWrite(string cmd)
        {
            if (port.IsOpen)
            {
                port.Write(cmd);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Buffer is replaced with exactly the bytes waiting. It stays unchanged when the port is
        /// closed or empty.
        /// </summary>
        public bool Read()
        {
            if (!port.IsOpen)
            {
                return false;
            }

            int bytes = port.BytesToRead;
            if (bytes <= 0)
            {
                return false;
            }

            Buffer = new byte[bytes];
            port.Read(Buffer, 0, bytes);
            return true;
        }

        public void Close()
        {
            try
            {
                port.Close();
            }
            catch (Exception)
            {

            }
        }

        public string GetString()
        {
            // Strips NULs and only the platform's full newline sequence.
            return Encoding.ASCII.GetString(Buffer).Replace("\0", "").Replace(Environment.NewLine, "");
        }

        public string HexToString(string hex, bool reverse = false)
        {
            // Reads two hex digits at a time: "4142" gives "AB", or "BA" with reverse. An odd
            // length throws on the last Substring.
            var data = Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
            if (reverse)
                data = data.Reverse().ToArray();
            return Encoding.ASCII.GetString(data);
        }

        void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // While disabled, incoming bytes stay in the port for a later Read.
            if (!DataReceivedEnable)
                return;

            int bytes = port.BytesToRead;
            if (bytes <= 0)
            {
                return;
            }

            Buffer = new byte[bytes];
            port.Read(Buffer, 0, bytes);

            DataReceived.Invoke(this, e);
        }
    }
}
