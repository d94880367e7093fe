/*
 * Drives sensor devices through a serial dongle: public methods write newline-terminated text
 * commands, and one handler on the dongle's data event parses every reply. Replies tagged "<info>"
 * become search results or device state changes, while untagged reads are cut into packets of
 * known byte lengths and raised as raw byte arrays. Open must run first to attach the handler and
 * open the port; until the port is open, every command method returns false. dongleMgr is static,
 * so all instances, including the lazily created Instance, share one port.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;

namespace ralvetro
{
    public class MOTiManager
    {
        /// <summary>
        /// The Cmd_D_ strings are commands for the dongle itself, each written with Enter appended.
        /// </summary>
        private const string Cmd_D_Search = "search for name ";
        private const string Cmd_D_Scan = "scan for address ";
        private const string Cmd_D_Stop = "scan stop";
        private const string Cmd_D_Interval = "set all interval ";
        private const string Cmd_D_Send = "send ";
        private const string Cmd_D_Disconnect = "disconnect all";
        private const string Enter = "\n";

        private const string Search_Name = "TORSABEX";
        /// <summary>
        /// The Cmd_M_ strings are hex text for the sensor, wrapped by Send with the "send " prefix
        /// and written as ASCII text, not as raw bytes.
        /// </summary>
        private const string Cmd_M_Stop = "04 FD 01 00 FE";
        private const string Cmd_M_Raw = "05 FD 02 01 01 FE";
        private const string Cmd_M_Cal_Raw = "05 FD 02 01 02 FE";
        private const string Cmd_M_Quat = "05 FD 02 01 03 FE";
        /// <summary>
        /// {0} is filled by SetInterval with two or more hex digits.
        /// </summary>
        private const string Cmd_M_Interval = "05 FD 03 01 {0} FE";

        /// <summary>
        /// These are byte lengths after the separator is removed; a piece of any other size is
        /// dropped without notice.
        /// </summary>
        private const int MOTi_SensorData_Length = 20;
        private const int MOTi_Cal_SensorData_Length = 38;
        private const int MOTi_MotionData_Length = 18;

        public event MOTiDeviceSearchedEventHandler OnDeviceSearched;
        public event MOTiDeviceStateChangedEventHandler OnDeviceStateChanged;
        public event DataReceivedEventHandler OnDataReceived;

        private static MOTiManager instance = null;
        /// <summary>
        /// Static, so the handler attached in Open and the open port are shared by every
        /// MOTiManager object.
        /// </summary>
        private static SerialPortManager dongleMgr = new SerialPortManager();

        public static MOTiManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MOTiManager();
                }
                return instance;
            }
        }

        private void DongleMgr_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Text lines from the dongle are tagged with "<info>"; a read without that tag is
            // treated as binary sensor data.
            string info = dongleMgr.GetString();

            if (info.Contains("<info>"))
            {
                // One read can hold several tagged lines; each piece between tags is handled on
                // its own.
                var infos = info.Split(new string[] { "<info>" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var item in infos)
                {
                    // Checks run in this order, so a piece that holds the search name is reported
                    // as a search result even if it also holds a state word.
                    if (item.Contains(Search_Name))
                    {
                        // The first two space-separated words are passed in order to the event
                        // arguments.
                        var fields = item.Split(' ');
                        OnDeviceSearched?.Invoke(this, new MOTiDeviceSearchedEventArgs(fields[0], fields[1]));
                    }
                    else if (item.Contains("Connected"))
                    {
                        // Only the first character is parsed, so device indices above 9 cannot be
                        // represented.
                        var index = int.Parse(item.Substring(0, 1));
                        OnDeviceStateChanged?.Invoke(this, new MOTiDeviceStateChangedEventArgs(index, MOTiDeviceState.Connected));
                    }
                    else if (item.Contains("Notifications enabled"))
                    {
                        var index = int.Parse(item.Substring(0, 1));
                        OnDeviceStateChanged?.Invoke(this, new MOTiDeviceStateChangedEventArgs(index, MOTiDeviceState.NotificationsEnabled));
                    }
                    else if (item.Contains("Disconnected"))
                    {
                        var index = int.Parse(item.Substring(0, 1));
                        OnDeviceStateChanged?.Invoke(this, new MOTiDeviceStateChangedEventArgs(index, MOTiDeviceState.Disconnected));
                    }
                    else if (item.Contains("DALNETRO EvvoNia Dongle")) { }
                }
            }
            else
            {
                // Binary reads are turned into hex text and split on the 0D 0A 00 byte sequence, the
                // dashes between bytes keeping the split on whole bytes; each piece is kept only if
                // its byte count matches a known packet length.
                var datas = BitConverter.ToString(dongleMgr.Buffer).Split(new string[] { "0D-0A-00" }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Replace("-", ""));

                foreach (var data in datas)
                {
                    // Hex text has two characters per byte, so a 40-character piece is a 20-byte
                    // sensor data packet.
                    switch (data.Length / 2)
                    {
                        // All three lengths are raised the same way; consumers tell the packet
                        // kind by its length.
                        case MOTi_SensorData_Length:
                        case MOTi_Cal_SensorData_Length:
                        case MOTi_MotionData_Length:
                            {
                                // Dashes were already removed, so data is plain hex such as
                                // "0A1F".
                                var packet = HexStrToBytes(data);
                                
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(packet));
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads two characters per byte, e.g. "0A1F" gives { 0x0A, 0x1F }; the callers pass only
        /// even-length text.
        /// </summary>
        private byte[] HexStrToBytes(string hex)
        {
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Writes min and max separated by a space, e.g. "10" and "20" give "set all interval 10
        /// 20" and a newline.
        /// </summary>
        private bool Interval(string min, string max)
        {
            return dongleMgr.CmdWrite(string.Format("{0}{1} {2}{3}", Cmd_D_Interval, min, max, Enter));
        }

        /// <summary>
        /// Prefixes the payload, e.g. Cmd_M_Stop goes out as "send 04 FD 01 00 FE" followed by a
        /// newline.
        /// </summary>
        private bool Send(string data)
        {
            return dongleMgr.CmdWrite(Cmd_D_Send + data + Enter);
        }

        /// <summary>
        /// Unsubscribing first keeps repeated Open calls from attaching the handler twice.
        /// </summary>
        public bool Open(string com)
        {
            dongleMgr.DataReceived -= DongleMgr_DataReceived;
            dongleMgr.DataReceived += DongleMgr_DataReceived;
            // Opens at 115200 baud, no parity, 8 data bits and one stop bit; false means the port
            // could not be opened.
            return dongleMgr.Init(com, 115200, Parity.None, 8, StopBits.One);
        }

        /// <summary>
        /// The event handler stays attached, and Open removes it before adding it again, so
        /// reopening still raises each reply once.
        /// </summary>
        public void Close()
        {
            dongleMgr.Close();
        }

        public bool Search()
        {
            return dongleMgr.CmdWrite(Cmd_D_Search + Search_Name + Enter);
        }

        /// <summary>
        /// mac is forwarded as given, without any format check.
        /// </summary>
        public bool Scan(string mac)
        {
            return dongleMgr.CmdWrite(Cmd_D_Scan + mac + Enter);
        }

        public bool StopScan()
        {
            return dongleMgr.CmdWrite(Cmd_D_Stop + Enter);
        }

        public bool Disconnect()
        {
            return dongleMgr.CmdWrite(Cmd_D_Disconnect + Enter);
        }

        /// <summary>
        /// The returned value only reports whether the port was open for the write, not whether the
        /// sensor accepted the command.
        /// </summary>
        public bool SendCommand(MOTiCmdType commandType)
        {
            // An unknown command type leaves cmd empty, so only "send " and a newline go to the
            // dongle.
            string cmd = "";
            switch (commandType)
            {
                case MOTiCmdType.OutputStop:
                    cmd = Cmd_M_Stop;
                    break;
                case MOTiCmdType.SensorData:
                    cmd = Cmd_M_Raw;
                    break;
                case MOTiCmdType.CalSensorData:
                    cmd = Cmd_M_Cal_Raw;
                    break;
                case MOTiCmdType.MotionData:
                    cmd = Cmd_M_Quat;
                    break;
                default:
                    break;
            }

            return Send(cmd);
        }

        public bool SetInterval(int unit)
        {
            // The interval unit is written as two uppercase hex digits, e.g. 10 becomes "0A";
            // values above 255 produce more digits.
            var cmd = string.Format(Cmd_M_Interval, string.Format("{0:X2}", unit));
            // For example, unit 10 sends "send 05 FD 03 01 0A FE"; a negative unit is formatted as
            // eight hex digits.
            return Send(cmd);
        }
    }
}
