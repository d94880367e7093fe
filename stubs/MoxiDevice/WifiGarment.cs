// Stands in for the KinMAS Wi-Fi garment: the upper and/or lower garment behind one Wi-Fi link that
// connects to the app's hub (MoxiSdkW.DeviceManager, TCP port 6000), answers its FE..EF commands and
// streams motion played back from record files in MoxiManager's format.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MoxiDevice
{
    /// <summary>
    /// One garment link. Garment type 0 is the upper garment (A1 blocks), 1 the lower one (A2
    /// blocks); which of them are worn follows from the record files it is given.
    /// </summary>
    public class WifiGarment
    {
        /// <summary>
        /// The hub listens on this port of each local address (DeviceManager.cs InitServer).
        /// </summary>
        const int HubPort = 6000;

        /// <summary>
        /// Sensor ids 1..5 of a block map to these mask bits (FE 06 and calibration steps):
        /// 1 Chest/Hip 0x20, 2 LeftForearm/LeftCalf 0x02, 3 LeftArm/LeftThigh 0x01,
        /// 4 RightForearm/RightCalf 0x08, 5 RightArm/RightThigh 0x04.
        /// </summary>
        static readonly byte[] SensorBit = { 0, 0x20, 0x02, 0x01, 0x08, 0x04 };

        /// <summary>
        /// One line of a record file: time in ms, jumping flag, five sensor ids and their
        /// quaternions (w, x, y, z in the file's order).
        /// </summary>
        class Frame
        {
            public int Time;
            public byte Jump;
            public byte[] Ids = new byte[5];
            public float[] Quaternions = new float[20];
        }

        private readonly SortedDictionary<byte, Frame[]> garments = new SortedDictionary<byte, Frame[]>();
        private readonly Dictionary<byte, byte> enabledSensors = new Dictionary<byte, byte>();
        private readonly string firmwareVersion;
        private readonly object sendLock = new object();
        private readonly ManualResetEventSlim closed = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim stopStreaming = new ManualResetEventSlim(false);
        private Socket socket;
        private Thread streamThread;

        /// <summary>
        /// recordFiles: files named *_Upper.txt and/or *_Lower.txt; version: the firmware
        /// version the garment reports against the one the app asks about.
        /// </summary>
        public WifiGarment(IEnumerable<string> recordFiles, string version)
        {
            foreach (string path in recordFiles)
            {
                byte type = (byte)(path.Contains("_Upper") ? 0 : 1);
                garments[type] = File.ReadAllLines(path).Select(ParseLine).ToArray();
                // The default mask of MoxiManager.SetDeviceSensorDisable: every sensor enabled.
                enabledSensors[type] = 0x2F;
            }
            firmwareVersion = version;
        }

        /// <summary>
        /// Link state as the hub reads it: 1 upper only, 2 lower only, 3 both.
        /// </summary>
        byte LinkState => (byte)garments.Keys.Sum(type => type + 1);

        /// <summary>
        /// Connects to the hub's listener on 127.0.0.1, trying every 500 ms (the hub's announcing
        /// period) until it is up, then reports the link state and starts answering commands.
        /// </summary>
        public void Connect()
        {
            while (true)
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(IPAddress.Loopback, HubPort);
                    break;
                }
                catch (SocketException)
                {
                    socket.Close();
                    Thread.Sleep(500);
                }
            }
            socket.NoDelay = true;
            Send(new byte[] { 0x4C, LinkState, 0xC4 });
            new Thread(ReadCommands) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reports sensors of one garment as disconnected (1E type 03 mask E1); mask uses the
        /// bits of SensorBit.
        /// </summary>
        public void ReportSensorDisconnect(byte type, byte mask)
        {
            Send(new byte[] { 0x1E, type, 0x03, mask, 0xE1 });
        }

        /// <summary>
        /// Drops the link from the garment's side.
        /// </summary>
        public void Close()
        {
            socket.Close();
            closed.Wait();
        }

        /// <summary>
        /// True once the link is down (closed by either side) within the timeout.
        /// </summary>
        public bool WaitClosed(TimeSpan timeout)
        {
            return closed.Wait(timeout);
        }

        /// <summary>
        /// Splits the hub's byte stream into FE cmd args EF frames. No argument byte reaches 0xEF
        /// (pose 0-2, masks up to 0x2F, ASCII version), so the first EF ends a frame.
        /// </summary>
        void ReadCommands()
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[1024];
            int length;
            while ((length = Receive(buffer)) > 0)
            {
                pending.AddRange(buffer.Take(length));
                int end;
                while ((end = pending.IndexOf(0xEF)) >= 0)
                {
                    Answer(pending.GetRange(1, end - 1).ToArray());
                    pending.RemoveRange(0, end + 1);
                }
            }
            StopStreaming();
            socket.Close();
            closed.Set();
        }

        int Receive(byte[] buffer)
        {
            try
            {
                return socket.Receive(buffer);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Answers one command (its code and arguments, without FE and EF), as the hub's callers
        /// expect (gaps/devices.md 2.1).
        /// </summary>
        void Answer(byte[] command)
        {
            switch (command[0])
            {
                case 0x01:
                    // Start: heading of each garment (calibration step 3), then the motion stream.
                    StopStreaming();
                    stopStreaming.Reset();
                    streamThread = new Thread(Stream) { IsBackground = true };
                    streamThread.Start();
                    break;
                case 0x02:
                    // Stop: the stream ends before the acknowledgement.
                    StopStreaming();
                    Acknowledge(garments.Keys);
                    break;
                case 0x05:
                    // Initial pose: every garment takes it.
                    Acknowledge(garments.Keys);
                    break;
                case 0x06:
                    // Enabled-sensor mask for one garment; a garment not worn does not answer.
                    if (garments.ContainsKey(command[1]))
                    {
                        enabledSensors[command[1]] = command[2];
                        Acknowledge(new[] { command[1] });
                    }
                    break;
                case 0x0B:
                    // Calibration: step 1 reports the sensors present in the garment's data, step 2
                    // the same ones as done, disabled ones too (the wizard waits for every position).
                    foreach (byte type in garments.Keys)
                    {
                        byte present = (byte)garments[type][0].Ids.Aggregate(0, (mask, id) => mask | SensorBit[id]);
                        SendCalibration(type, 1, new byte[] { present, 0, 0, 0 });
                        SendCalibration(type, 2, new byte[] { present, 0, 0, 0 });
                    }
                    break;
                case 0x0E:
                    // Version check: code 3 (Error_DeviceVersionIsOld) when the own firmware sorts
                    // before the version asked about, else 0; readiness 1.
                    string asked = System.Text.Encoding.ASCII.GetString(command, 1, command.Length - 1);
                    byte code = (byte)(string.CompareOrdinal(firmwareVersion, asked) < 0 ? 3 : 0);
                    Send(new byte[] { 0xAE, code, 1, 0xEA });
                    break;
            }
        }

        void Acknowledge(IEnumerable<byte> types)
        {
            foreach (byte type in types)
            {
                Send(new byte[] { 0x1E, type, 0x00, 0x00, 0xE1 });
            }
        }

        void SendCalibration(byte type, byte step, byte[] data)
        {
            Send(new byte[] { 0xFE, 0x00, type, step, data[0], data[1], data[2], data[3], 0xEF });
        }

        void StopStreaming()
        {
            stopStreaming.Set();
            streamThread?.Join();
            streamThread = null;
        }

        /// <summary>
        /// Plays every garment's frames at the file's timing, looping at the end; frames due at
        /// the same time share one BE packet. Timestamps count ms from the start.
        /// </summary>
        void Stream()
        {
            foreach (byte type in garments.Keys)
            {
                SendCalibration(type, 3, BitConverter.GetBytes(Heading(garments[type][0])));
            }
            Dictionary<byte, long> played = garments.Keys.ToDictionary(type => type, type => 0L);
            Stopwatch clock = Stopwatch.StartNew();
            while (true)
            {
                long due = garments.Keys.Min(type => DueTime(type, played[type]));
                int wait = (int)Math.Max(0, due - clock.ElapsedMilliseconds);
                if (stopStreaming.Wait(wait))
                {
                    return;
                }
                List<byte> packet = new List<byte> { 0xBE, 0, 0 };
                packet.AddRange(BitConverter.GetBytes(due));
                foreach (byte type in garments.Keys.Where(type => DueTime(type, played[type]) == due))
                {
                    Frame[] frames = garments[type];
                    packet.Add((byte)(0xA1 + type));
                    packet.AddRange(Block(type, (int)due, frames[played[type] % frames.Length]));
                    played[type]++;
                }
                packet.Add(0xEB);
                packet[1] = (byte)packet.Count;
                packet[2] = (byte)(packet.Count >> 8);
                Send(packet.ToArray());
            }
        }

        /// <summary>
        /// Time of a garment's n-th played frame: its offset in the file plus one file length per
        /// earlier loop (a file length being its span plus its last interval).
        /// </summary>
        long DueTime(byte type, long n)
        {
            Frame[] frames = garments[type];
            int last = frames.Length - 1;
            long length = frames[last].Time - frames[0].Time + (frames[last].Time - frames[Math.Max(0, last - 1)].Time);
            return n / frames.Length * length + frames[n % frames.Length].Time - frames[0].Time;
        }

        /// <summary>
        /// The 95-byte garment block MoxiManager parses: header, data type 0 (motion), int32
        /// timestamp, jumping flag, remap flag, number of enabled sensors, five sensor entries
        /// (id and four floats), footer.
        /// </summary>
        byte[] Block(byte type, int time, Frame frame)
        {
            byte[] block = new byte[95];
            block[0] = 0xFE;
            BitConverter.GetBytes(time).CopyTo(block, 2);
            block[6] = frame.Jump;
            block[8] = (byte)Enumerable.Range(1, 5).Count(id => (enabledSensors[type] & SensorBit[id]) != 0);
            for (int i = 0; i < 5; i++)
            {
                block[9 + i * 17] = frame.Ids[i];
                for (int j = 0; j < 4; j++)
                {
                    BitConverter.GetBytes(frame.Quaternions[i * 4 + j]).CopyTo(block, 10 + i * 17 + j * 4);
                }
            }
            block[94] = 0xEF;
            return block;
        }

        /// <summary>
        /// Heading in degrees of the garment's sensor 1 (Chest or Hip): rotation about the
        /// vertical z axis of its quaternion (w, x, y, z).
        /// </summary>
        static float Heading(Frame frame)
        {
            int i = Array.IndexOf(frame.Ids, (byte)1) * 4;
            float w = frame.Quaternions[i], x = frame.Quaternions[i + 1], y = frame.Quaternions[i + 2], z = frame.Quaternions[i + 3];
            return (float)(Math.Atan2(2 * (w * z + x * y), 1 - 2 * (y * y + z * z)) * 180 / Math.PI);
        }

        /// <summary>
        /// Reads a motion record line: ts,jump,(pos,q1,q2,q3,q4)x5.
        /// </summary>
        static Frame ParseLine(string line)
        {
            string[] fields = line.Split(',');
            Frame frame = new Frame { Time = int.Parse(fields[0]), Jump = byte.Parse(fields[1]) };
            for (int i = 0; i < 5; i++)
            {
                frame.Ids[i] = byte.Parse(fields[2 + i * 5]);
                for (int j = 0; j < 4; j++)
                {
                    frame.Quaternions[i * 4 + j] = float.Parse(fields[3 + i * 5 + j]);
                }
            }
            return frame;
        }

        /// <summary>
        /// A send on a link the hub has closed is dropped; the reading thread sees the close and
        /// ends the stream.
        /// </summary>
        void Send(byte[] data)
        {
            lock (sendLock)
            {
                try
                {
                    socket.Send(data);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                }
            }
        }
    }
}
