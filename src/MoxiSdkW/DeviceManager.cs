/*
 * Listens for TCP connections on port 6000 at each local IPv4 address, and each listener announces
 * itself by UDP broadcast until a device connects. Every accepted socket gets its own thread,
 * which cuts the byte stream into packets by their leading header byte, checks the footer and
 * raises one event per packet. Commands go out through Send to every socket in connections, the
 * one list shared between threads and guarded by locking it. InitServer has to run before commands
 * reach any device; CloseServer stops the announcers, closes every socket and empties both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mitalia;

namespace MoxiSdkW
{
    /// <summary>
    /// Process-wide hub: it owns the listening servers and the accepted device sockets, and raises
    /// one event per parsed packet.
    /// </summary>
    internal class DeviceManager
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that, so every caller shares the
        /// same servers, connections and event subscribers.
        /// </summary>
        static DeviceManager instance = null;
        public static DeviceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DeviceManager();
                }
                return instance;
            }
        }

        #region Commands
        /// <summary>
        /// Outgoing frames start with 0xFE and end with 0xEF; the zero bytes in Cmd_Init_Pos,
        /// Cmd_Sensor_Disable and Cmd_Reverse_Flag are overwritten by the methods that send them.
        /// </summary>
        private readonly byte[] Cmd_Start = { 0xFE, 0x01, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Stop = { 0xFE, 0x02, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_LinkState = { 0xFE, 0x03, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Fast_Off = { 0xFE, 0x04, 0x01, 0xEF }; // header, cmd, off/on, footer
        private readonly byte[] Cmd_Fast_On = { 0xFE, 0x04, 0x02, 0xEF }; // header, cmd, off/on, footer
        private readonly byte[] Cmd_Init_Pos = { 0xFE, 0x05, 0, 0xEF }; // header, cmd, pos, footer
        private readonly byte[] Cmd_Sensor_Disable = { 0xFE, 0x06, 0, 0, 0xEF }; // header, cmd, type, data, footer
        private readonly byte[] Cmd_Raw_Start = { 0xFE, 0x07, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Raw_Stop = { 0xFE, 0x08, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Sensor_Start = { 0xFE, 0x09, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Sensor_Stop = { 0xFE, 0x0A, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_Mag_Check = { 0xFE, 0x0B, 0xEF }; // Mag Check, header, cmd, footer
        private readonly byte[] Cmd_Reverse_Flag = { 0xFE, 0x0C, 0, 0xEF }; // Kinemetic Reverse Flag, header, cmd, flag(1 : on, 0 : off), footer
        private readonly byte[] Cmd_Raw_Motion_Data_Start = { 0xFE, 0x0D, 0xEF }; // header, cmd, footer
        private readonly byte[] Cmd_CheckDeviceVersion = { 0xFE, 0x0E, 0xEF }; // header, cmd, body(string version), footer
        #endregion

        #region Constants
        // Data Constants 
        private const byte MotionDataHeader = 0xBE;
        private const byte MotionDataFooter = 0xEB;
        private const byte AngleDataHeader = 0xCE;
        private const byte AngleDataFooter = 0xEC;
        private const byte LinkStateHeader = 0x4C;
        private const byte LinkStateFooter = 0xC4;
        private const byte SettingHeader = 0x53;
        private const byte SettingFooter = 0x35;
        /// <summary>
        /// The calibration reply uses the same 0xFE and 0xEF bytes as the outgoing command frames.
        /// </summary>
        private const byte CalDataHeader = 0xFE;
        private const byte CalDataFooter = 0xEF;
        private const byte ErrorHeader = 0x1E;
        private const byte ErrorFooter = 0xE1;
        private const byte RawDataHeader = 0xAB;
        private const byte RawDataFooter = 0xBA;
        private const byte SensorDataHeader = 0xAC;
        private const byte SensorDataFooter = 0xCA;
        private const byte RawMotionHeader = 0xAD;
        private const byte RawMotionFooter = 0xDA;
        private const byte MoxiConnectionHeader = 0xAE;
        private const byte MoxiConnectionFooter = 0xEA;

        /// <summary>
        /// Whole sizes of the fixed-length packets, header and footer included; motion, raw, sensor
        /// and raw-motion packets carry their size in bytes 1 and 2 instead, and the connection
        /// packet is always 4 bytes.
        /// </summary>
        private const int Cal_Data_Length = 9;
        private const int Link_Data_Length = 3;
        private const int Setting_Data_Length = 4;
        private const int Error_Data_Length = 5;
        #endregion

        #region Properties & Events
        /// <summary>
        /// Write-only: each assignment sends the fast-mode on or off frame to every connected
        /// device.
        /// </summary>
        public bool IsFastMode { set => SetFastMode(value); }

        public event ConnectionUpdateEventHandler OnConnectionUpdate;
        public event CalibrationStatusUpdateEventHandler OnCalibrationStatusUpdate;
        public event DataReceivedEventHandler OnDataReceived;
        public event LinkStateEventHandler OnLinkState;
        public event SettingTypeEventHandler OnSettingType;
        public event ErrorTypeEventHandler OnErrorType;
        public event MoxiConnectionUpdateEventHandler OnMoxiConnectionUpdate;
        #endregion

        #region Private member variables
        /// <summary>
        /// One listener per local IPv4 address; only InitServer and CloseServer read or change it,
        /// and they do so without a lock.
        /// </summary>
        private List<MoxiServer> serverList = new List<MoxiServer>();
        /// <summary>
        /// Holds the accepted sockets while their receive threads run; each receive thread adds and
        /// removes its own socket, and Send and CloseServer walk the list, all under
        /// lock(connections).
        /// </summary>
        private List<Socket> connections = new List<Socket>();
        #endregion

        #region public methods
        /// <summary>
        /// Returns one "address:6000" line for each listener opened, or an empty string when the
        /// host has no IPv4 address.
        /// </summary>
        public string InitServer()
        {
            int port = 6000;

            // Closing first frees port 6000 on each address, so the new sockets can bind it again.
            if (serverList.Count > 0)
                CloseServer();

            string openServer = "";
            List<IPAddress> ips = GetLocalIPAddress();
            foreach (IPAddress ip in ips)
            {
                IPEndPoint ipe = new IPEndPoint(ip, port);

                // The constructor binds, listens and starts the UDP announcer before the accept
                // thread below begins calling Accept.
                var server = new MoxiServer(ipe);
                // The server is passed as the thread's state object, so one WatchConnecting method
                // serves every listener.
                server.watchConnecting = new Thread(WatchConnecting);
                server.watchConnecting.Start(server);

                serverList.Add(server);

                MoxiManager.SendLog(String.Format("Server open. IP {0}", ipe), true);
                openServer += String.Format("{0}\n", ipe);
            }
            return openServer;
        }

        /// <summary>
        /// Announcers are stopped first, and each StopBroadcast waits for its thread to end.
        /// Closing the client sockets makes their blocked Receive calls fail, so their threads
        /// leave; closing each listener makes Accept throw, which ends WatchConnecting.
        /// </summary>
        public void CloseServer()
        {
            if (serverList.Count > 0)
            {
                foreach (MoxiServer server in serverList)
                {
                    server.StopBroadcast();
                }
                lock (connections)
                {
                    foreach (Socket connection in connections.ToArray())
                    {
                        connection?.Close();
                    }
                    foreach (MoxiServer server in serverList)
                    {
                        server.Close();
                    }
                    // Receive threads that finish after this find their socket already gone, and
                    // List.Remove then just returns false.
                    connections.Clear();
                    serverList.Clear();
                }
            }
        }

        /// <summary>
        /// Each start, stop or query method below sends one frame to all connected devices and
        /// returns without waiting for an answer.
        /// </summary>
        public void StartMotion()
        {
            Send(Cmd_Start);
        }

        public void StopMotion()
        {
            Send(Cmd_Stop);
        }

        public void StartRawData()
        {
            Send(Cmd_Raw_Start);
        }

        public void StopRawData()
        {
            Send(Cmd_Raw_Stop);
        }

        public void StartSensorData()
        {
            Send(Cmd_Sensor_Start);
        }

        public void StopSensorData()
        {
            Send(Cmd_Sensor_Stop);
        }

        public void StartMagCheck()
        {
            Send(Cmd_Mag_Check);
        }

        public void StartRawMotionData()
        {
            Send(Cmd_Raw_Motion_Data_Start);
        }

        public void LinkState()
        {
            Send(Cmd_LinkState);
        }

        public void InitialPose(byte pos)
        {
            // buf is the field's own array, not a copy, so the position byte stays in Cmd_Init_Pos
            // after the call until the next call overwrites it.
            var buf = Cmd_Init_Pos;
            buf[2] = pos;
            Send(buf);
        }

        public void DisableSensor(byte type, byte data)
        {
            // Writes type and data into the shared Cmd_Sensor_Disable array itself, as InitialPose
            // does with its frame.
            var buf = Cmd_Sensor_Disable;
            buf[2] = type;
            buf[3] = data;
            Send(buf);
        }

        public void SetReverseFlag(byte flag)
        {
            var buf = Cmd_Reverse_Flag;
            buf[2] = flag;
            Send(buf);
        }

        /// <summary>
        /// The frame is 0xFE, 0x0E, the UTF-8 bytes of version, then 0xEF, so its length is 3 plus
        /// the byte count: "1.2" gives 6 bytes, FE 0E 31 2E 32 EF, and an empty string gives FE 0E
        /// EF.
        /// </summary>
        public void CheckDeviceVersion(String version)
        {
            byte[] versionArr = Encoding.UTF8.GetBytes(version);
            byte[] cmd = new byte[Cmd_CheckDeviceVersion.Length + versionArr.Length];
            cmd[0] = Cmd_CheckDeviceVersion[0];
            cmd[1] = Cmd_CheckDeviceVersion[1];
            Array.Copy(versionArr, 0, cmd, 2, versionArr.Length);
            cmd[cmd.Length - 1] = Cmd_CheckDeviceVersion[2];
            Send(cmd);
        }
        #endregion

        /// <summary>
        /// Keeps only the IPv4 addresses of the local host name, matching the InterNetwork sockets
        /// MoxiServer creates; if there are none, InitServer opens no listener.
        /// </summary>
        private List<IPAddress> GetLocalIPAddress()
        {
            List<IPAddress> ips = new List<IPAddress>();
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ips.Add(ip);
                }
            }
            return ips;
        }

        /// <summary>
        /// Runs on one thread per listener. Each accepted client stops that listener's announcer
        /// and gets its own ReceiveMessage thread, and mserver.receiveMessage then points to the
        /// newest one. Any exception, such as Accept failing after CloseServer closes the socket,
        /// ends the loop and the thread.
        /// </summary>
        void WatchConnecting(object server)
        {
            while (true)
            {
                try
                {
                    MoxiServer mserver = (MoxiServer)server;
                    Socket serverSocket = mserver.server;
                    Socket clientSocket = serverSocket.Accept();
                    MoxiManager.SendLog("client connect, " + clientSocket.RemoteEndPoint.ToString(), true);
                    OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(clientSocket.RemoteEndPoint.ToString(), ConnectionStatus.Connected));
                    // StartBroadcast runs only from the MoxiServer constructor, so announcing does
                    // not resume when this client leaves.
                    mserver.StopBroadcast();
                    mserver.receiveMessage = new Thread(ReceiveMessage);
                    mserver.receiveMessage.Start(clientSocket);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Owns one client socket for its whole lifetime: it registers the socket in connections,
        /// reads into a buffer kept for this connection, and parses every complete packet after
        /// each read. It ends on a closed or failed read or on any exception, raising Disconnected,
        /// and then unregisters and closes the socket.
        /// </summary>
        void ReceiveMessage(object clientSocket)
        {
            Socket mClientSocket = (Socket)clientSocket;
            // NoDelay sends small command frames at once instead of batching them; SendTimeout
            // limits each Send to 5000 ms.
            mClientSocket.NoDelay = true;
            mClientSocket.SendTimeout = 5000;
            // 1 MiB, the same size as each read array below.
            mClientSocket.ReceiveBufferSize = 0x100000;
            string clientInfo = mClientSocket.RemoteEndPoint.ToString();
            lock (connections)
                connections.Add(mClientSocket);
            // Each connection has its own parse buffer, so packets of several devices do not mix.
            List<byte> dataBuffer = new List<byte>();
            while (true)
            {
                try
                {
                    // The time spent in Receive is measured in milliseconds and logged together
                    // with the error code and byte count.
                    long startMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    byte[] result = new byte[0x100000];
                    SocketError err;
                    int length = mClientSocket.Receive(result, 0, result.Length, SocketFlags.None, out err);
                    long endMs = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    MoxiManager.SendLog(String.Format("=={0}=={1}=={2}", err, length, endMs - startMs), true);
                    // A zero-length read with Success means the peer closed the connection. A
                    // time-out counts as an empty read and the loop goes on; any other error ends
                    // it.
                    if (length == 0 || err != SocketError.Success)
                    {
                        if (err == SocketError.TimedOut)
                        {
                            length = 0;
                        }
                        else
                        {
                            MoxiManager.SendLog(String.Format("{0} disconnect, Error : {1}", mClientSocket.RemoteEndPoint.ToString(), err), true);
                            OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(mClientSocket.RemoteEndPoint.ToString(), ConnectionStatus.Disconnected));
                            break;
                        }
                    }

                    // Only the bytes actually read are appended, and unparsed bytes from earlier
                    // reads stay in front of them.
                    dataBuffer.AddRange(result.Take(length));

                    // Each pass does one of three things: it consumes a complete packet and
                    // continues, breaks to wait for more bytes, or falls through to the resync
                    // step at the end, which drops bytes. The branches are tried in order, so a
                    // header byte is handled only by the first branch that matches it.
                    while (dataBuffer.Count > 0)
                    {
                        // Calibation data
                        if (dataBuffer[0] == CalDataHeader
                            && dataBuffer.Count >= Cal_Data_Length
                            && dataBuffer[8] == CalDataFooter)
                        {
                            // Calibration packet, 9 bytes: byte 2 is cast to MoxiType, byte 3 is
                            // passed as is, bytes 4 to 7 are copied as step data, and byte 1 is
                            // not read.
                            var buf = dataBuffer.GetRange(0, Cal_Data_Length).ToArray();

                            byte[] stepData = new byte[4];
                            Array.Copy(buf, 4, stepData, 0, stepData.Length);

                            OnCalibrationStatusUpdate?.Invoke(this, new CalibrationStatusUpdateEventArgs((MoxiType)buf[2], buf[3] , stepData));
                            dataBuffer.RemoveRange(0, Cal_Data_Length);
                            continue;
                        }
                        else if (dataBuffer[0] == CalDataHeader
                            && dataBuffer.Count < Cal_Data_Length)
                        {
                            // Waits for the rest; with 9 or more bytes but no footer at index 8,
                            // no branch matches and the resync step drops the 0xFE.
                            MoxiManager.SendLog(String.Format("!!Breake1 {0}", dataBuffer.Count), true);
                            break;
                        }
                        // Motion data
                        else if (dataBuffer[0] == MotionDataHeader
                            && dataBuffer.Count > 2)
                        {
                            // The length field, little-endian in bytes 1 and 2, counts the whole
                            // packet including header and footer: BE 10 00 ... gives 16, so the
                            // footer must be at index 15.
                            int size = dataBuffer[2] << 8 | dataBuffer[1];
                            if (size > 2 && dataBuffer.Count >= size && dataBuffer[size - 1] == MotionDataFooter)
                            {
                                var buf = dataBuffer.GetRange(0, size).ToArray();
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(buf));
                                dataBuffer.RemoveRange(0, size);
                                continue;
                            }
                            else if (size <= 495 && dataBuffer.Count < size)
                            {
                                // Waits only when the declared size is at most 495. A larger size,
                                // a size of 2 or less, or a full packet whose last byte is not the
                                // footer reaches the resync step, which drops the header byte.
                                MoxiManager.SendLog(String.Format("!!Breake2 {0}", dataBuffer.Count), true);
                                break;
                            }
                        }
                        // Link state
                        else if (dataBuffer[0] == LinkStateHeader
                            && dataBuffer.Count >= Link_Data_Length
                            && dataBuffer[2] == LinkStateFooter)
                        {
                            // The link-state packet is 3 bytes, and the single byte between header
                            // and footer becomes State.
                            OnLinkState?.Invoke(this, new LinkStateEventArgs(dataBuffer[1]));
                            dataBuffer.RemoveRange(0, Link_Data_Length);
                            continue;
                        }
                        else if (dataBuffer[0] == LinkStateHeader
                            && dataBuffer.Count < Link_Data_Length)
                        {
                            break;
                        }
                        // Setting data
                        else if (dataBuffer[0] == SettingHeader
                            && dataBuffer.Count >= Setting_Data_Length
                            && dataBuffer[3] == SettingFooter)
                        {
                            // Byte 1 is the type; IsSuccess is true only when byte 2 is exactly 1.
                            OnSettingType?.Invoke(this, new SettingTypeEventArgs((MoxiType)dataBuffer[1], dataBuffer[2] == 0x1 ? true : false));
                            dataBuffer.RemoveRange(0, Setting_Data_Length);
                            continue;
                        }
                        else if (dataBuffer[0] == SettingHeader
                            && dataBuffer.Count < Setting_Data_Length)
                        {
                            MoxiManager.SendLog(String.Format("!!Breake3 {0}", dataBuffer.Count), true);
                            break;
                        }
                        // Error data
                        else if (dataBuffer[0] == ErrorHeader
                            && dataBuffer.Count >= Error_Data_Length
                            && dataBuffer[4] == ErrorFooter)
                        {
                            // Error packet, 5 bytes: type, error code and one data byte between
                            // header and footer.
                            OnErrorType?.Invoke(this, new ErrorTypeEventArgs((MoxiType)dataBuffer[1], (MoxiError)dataBuffer[2], dataBuffer[3]));
                            dataBuffer.RemoveRange(0, Error_Data_Length);
                            continue;
                        }
                        else if (dataBuffer[0] == ErrorHeader
                            && dataBuffer.Count < Error_Data_Length)
                        {
                            MoxiManager.SendLog(String.Format("!!Breake4 {0}", dataBuffer.Count), true);
                            break;
                        }
                        // Raw data
                        else if (dataBuffer[0] == RawDataHeader
                            && dataBuffer.Count > 2)
                        {
                            // Uses the same length-prefixed layout and waiting rule as motion
                            // packets. Raw, sensor and raw-motion packets all raise OnDataReceived
                            // with the whole packet, so subscribers tell them apart by byte 0.
                            int size = dataBuffer[2] << 8 | dataBuffer[1];
                            if (size > 2 && dataBuffer.Count >= size && dataBuffer[size - 1] == RawDataFooter)
                            {
                                var buf = dataBuffer.GetRange(0, size).ToArray();
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(buf));
                                dataBuffer.RemoveRange(0, size);
                                continue;
                            }
                            else if (size <= 495 && dataBuffer.Count < size)
                            {
                                MoxiManager.SendLog(String.Format("!!Breake5 {0}", dataBuffer.Count), true);
                                break;
                            }
                        }
                        // Sensor data
                        else if (dataBuffer[0] == SensorDataHeader
                            && dataBuffer.Count > 2)
                        {
                            int size = dataBuffer[2] << 8 | dataBuffer[1];
                            if (size > 2 && dataBuffer.Count >= size && dataBuffer[size - 1] == SensorDataFooter)
                            {
                                var buf = dataBuffer.GetRange(0, size).ToArray();
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(buf));
                                dataBuffer.RemoveRange(0, size);
                                continue;
                            }
                            else if (size <= 495 && dataBuffer.Count < size)
                            {
                                MoxiManager.SendLog(String.Format("!!Breake6 {0}", dataBuffer.Count), true);
                                break;
                            }
                        }
                        // Raw motion data
                        else if (dataBuffer[0] == RawMotionHeader
                            && dataBuffer.Count > 2)
                        {
                            int size = dataBuffer[2] << 8 | dataBuffer[1];
                            if (size > 2 && dataBuffer.Count >= size && dataBuffer[size - 1] == RawMotionFooter)
                            {
                                var buf = dataBuffer.GetRange(0, size).ToArray();
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(buf));
                                dataBuffer.RemoveRange(0, size);
                                continue;
                            }
                            else if (size <= 495 && dataBuffer.Count < size)
                            {
                                MoxiManager.SendLog(String.Format("!!Breake7 {0}", dataBuffer.Count), true);
                                break;
                            }
                        }
                        // MoxiConnection data
                        else if (dataBuffer[0] == MoxiConnectionHeader
                            && dataBuffer.Count > 2)
                        {
                            // Fixed size, with no length field; this branch is entered only with 3
                            // or more bytes, so a 3-byte buffer waits below.
                            int size = 4;   // header(1) footer(1) code(1) readiness(1)
                            if (dataBuffer.Count >= size && dataBuffer[size - 1] == MoxiConnectionFooter)
                            {
                                var code = dataBuffer[1];
                                var readiness = dataBuffer[2];
                                MoxiManager.SendLog("OnMoxiConnectionUpdate " + code.ToString() + " " + readiness.ToString(), true);
                                MoxiManager.SendLog("OnMoxiConnectionUpdate 2" + ((MoxiEnum.MoxiConnectionCode)code).ToString() + " " + readiness.ToString(), true);
                                OnMoxiConnectionUpdate?.Invoke(this, new MoxiConnectionUpdateEventArgs((MoxiEnum.MoxiConnectionCode)code,readiness));
                                dataBuffer.RemoveRange(0, size);
                                continue;
                            }
                            else if (dataBuffer.Count < size)
                            {
                                MoxiManager.SendLog(String.Format("!!Breake8 {0}", dataBuffer.Count), true);
                                break;
                            }
                        }
                        // Too few bytes yet for a packet's length field, or for a whole connection packet
                        else if (dataBuffer.Count <= 2
                            && (dataBuffer[0] == MotionDataHeader
                            || dataBuffer[0] == RawDataHeader
                            || dataBuffer[0] == SensorDataHeader
                            || dataBuffer[0] == RawMotionHeader
                            || dataBuffer[0] == MoxiConnectionHeader))
                        {
                            // These headers need more than 2 bytes before their branches above can
                            // read a length or test the footer, so 1 or 2 buffered bytes wait here
                            // instead of being dropped.
                            break;
                        }

                        // Check wrong data
                        if (dataBuffer.Count > 0)
                        {

                            MoxiManager.SendLog(String.Format("!!Wrong data {0}", dataBuffer.Count), true);
                            // Resync: finds the first byte that is any known header. Example: 00
                            // 01 4C 05 C4 gives index 2, so the two leading bytes are removed and
                            // the next pass parses a link-state packet.
                            int idx = dataBuffer.FindIndex((byte d) =>
                            {
                                return d == CalDataHeader
                                    || d == SettingHeader
                                    || d == MoxiConnectionHeader
                                    || d == LinkStateHeader
                                    || d == MotionDataHeader
                                    || d == RawDataHeader
                                    || d == RawMotionHeader
                                    || d == SensorDataHeader
                                    || d == ErrorHeader;
                            });

                            // Index 0 means the leading header did not form a valid packet, so
                            // only that byte is dropped and the search resumes from the next one.
                            if (idx == 0)
                            {
                                MoxiManager.SendLog("!!Remove 0 data : " + Convert.ToString(dataBuffer[0], 16) + " , Count : " + dataBuffer.Count, true);
                                dataBuffer.RemoveAt(0);
                            }
                            else if (idx != -1)
                            {
                                MoxiManager.SendLog("!!Remove data index " + idx + " , Count : " + dataBuffer.Count, true);
                                dataBuffer.RemoveRange(0, idx);
                                MoxiManager.SendLog("!!Remove data , First : " + Convert.ToString(dataBuffer[0], 16), true);
                            }
                            else
                            {
                                // No header anywhere, so the whole buffer is discarded.
                                MoxiManager.SendLog(String.Format("!!No data {0}", dataBuffer.Count), true);
                                dataBuffer.Clear();
                            }
                        }
                    }
                    MoxiManager.SendLog(String.Format("!!End data handler {0}", dataBuffer.Count), true);
                }
                catch (Exception ex)
                {
                    // Any exception from reading, from parsing or from a subscriber's event
                    // handler lands here and ends the connection.
                    MoxiManager.SendLog(ex.ToString(), true);
                    MoxiManager.SendLog(clientInfo + " disconnect", true);
                    OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(clientInfo, ConnectionStatus.Disconnected));
                    break;
                }
            }
            // The socket leaves connections before it is closed, so Send does not write to it
            // afterwards.
            lock (connections)
                connections.Remove(mClientSocket);
            mClientSocket?.Close();
        }

        private void SetFastMode(bool mode)
        {
            Send(mode ? Cmd_Fast_On : Cmd_Fast_Off);
        }

        /// <summary>
        /// Writes the frame to each connection in list order while holding the lock, so no receive
        /// thread can add or remove a socket during the loop. The first failed send logs, raises
        /// Disconnected and returns: later sockets miss this frame, and the failed one stays listed
        /// until its receive thread removes it.
        /// </summary>
        private void Send(byte[] cmd)
        {
            lock (connections)
            {
                foreach (Socket connection in connections)
                {
                    SocketError err;
                    connection.Send(cmd, 0, cmd.Length, SocketFlags.DontRoute, out err);
                    if (err != SocketError.Success)
                    {
                        MoxiManager.SendLog(String.Format("{0} disconnect, Error : {1}", connection.RemoteEndPoint.ToString(), err), true);
                        OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(connection.RemoteEndPoint.ToString(), ConnectionStatus.Disconnected));
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Data is a fresh array holding one whole packet from header to footer, including the length
    /// bytes where the packet has them.
    /// </summary>
    internal class DataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; }
        public DataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }

    internal class ErrorTypeEventArgs : EventArgs
    {
        public MoxiType Type { get; }
        public MoxiError Error { get; }
        public byte Data { get; }
        public ErrorTypeEventArgs(MoxiType type, MoxiError error, byte data)
        {
            Type = type;
            Error = error;
            Data = data;
        }
    }

    /// <summary>
    /// As ReceiveMessage builds it, State holds one byte from a link-state packet, so it ranges
    /// from 0 to 255.
    /// </summary>
    internal class LinkStateEventArgs : EventArgs
    {
        public int State { get; }

        public LinkStateEventArgs(int data)
        {
            State = data;
        }
    }

    internal class SettingTypeEventArgs : EventArgs
    {
        public MoxiType Type { get; }
        public bool IsSuccess { get; }

        public SettingTypeEventArgs(MoxiType type, bool stat)
        {
            Type = type;
            IsSuccess = stat;
        }
    }

    /// <summary>
    /// Pairs a listening TCP socket with a UDP announcer thread; DeviceManager sets watchConnecting
    /// and receiveMessage, running its accept and receive loops on them.
    /// </summary>
    internal class MoxiServer
    {
        public Socket server { get; private set; }

        private Thread broadcastHostThread = null;
        public Thread watchConnecting = null;
        public Thread receiveMessage = null;

        /// <summary>
        /// The announcer loop checks this each round; StopBroadcast clears it and also interrupts
        /// the thread, since the loop may be asleep.
        /// </summary>
        private bool broadcastFlag = true;

        public MoxiServer(IPEndPoint ipe)
        {
            InitServer(ipe);
            StartBroadcast();
        }

        public void Close()
        {
            StopBroadcast();
            CloseServer();
        }

        void InitServer(IPEndPoint ipe)
        {
            server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            server.Bind(ipe);
            server.Listen(1);
        }

        private void CloseServer()
        {
            server?.Close();
        }

        void StartBroadcast()
        {
            broadcastFlag = true;

            broadcastHostThread = new Thread(() =>
            {
                try
                {
                    using (Socket broadcastSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        var serverName = "KinMAS-Maestro";
                        // The UDP socket takes the listener's own address and port, so each
                        // announcement comes from that address on port 6000.
                        broadcastSocket.Bind(server.LocalEndPoint);
                        broadcastSocket.EnableBroadcast = true;
                        broadcastSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

                        // The name is sent to the limited broadcast address, or KINMAS_BROADCAST_ADDRESS,
                        // on port 6000 every 500 ms until broadcastFlag is cleared.
                        IPEndPoint sender = new IPEndPoint(Environment.GetEnvironmentVariable("KINMAS_BROADCAST_ADDRESS") is string address ? IPAddress.Parse(address) : IPAddress.Broadcast, 6000);

                        while (broadcastFlag)
                        {
                            // Sleeping first delays the first announcement by 500 ms. Interrupt
                            // during the sleep throws ThreadInterruptedException, which is caught
                            // below after the using block has closed the socket.
                            Thread.Sleep(500);
                            broadcastSocket.SendTo(Encoding.ASCII.GetBytes(serverName), sender);
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            });
            broadcastHostThread.Start();
        }

        /// <summary>
        /// Safe to call more than once. After the first call the thread field is null and later
        /// calls do nothing. It returns once the announcer has closed its UDP socket, so a listener
        /// opened next on the same address can bind it again.
        /// </summary>
        public void StopBroadcast()
        {
            if (broadcastHostThread != null)
            {
                broadcastFlag = false;
                // The cleared flag ends a thread that is between sleeps, and Interrupt ends one
                // that is asleep.
                broadcastHostThread.Interrupt();
                broadcastHostThread.Join();
                broadcastHostThread = null;
            }
        }

    }

}
