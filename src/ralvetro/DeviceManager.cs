/*
 * Runs a TCP server for hubs, sends fixed-format command frames to every connected hub, and turns
 * the bytes each hub sends back into typed events. InitServer binds the listening socket and
 * starts an accept thread. Each accepted socket gets its own receive thread, which adds the socket
 * to the shared connections list, parses frames from a buffer of its own and removes the socket
 * when the loop ends. Command methods and the fast-mode setter send to whatever is in that list
 * while holding its lock. Every event is raised on the accept thread or a receive thread, never on
 * the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ralvetro
{
    public enum ConnectionStatus { Connected, Disconnected }
    /// <summary>
    /// Values are cast straight from received bytes, so 0 is Clothes and 1 is Pants; a cast never
    /// checks the range, so any other byte gives an unnamed value.
    /// </summary>
    public enum KinMASType { Clothes, Pants }
    /// <summary>
    /// Also cast from a received byte, 0 to 5 in declaration order, with no range check.
    /// </summary>
    public enum KinMASError
    {
        NoErrorAndCmdComplete,
        CmdFail,
        I2CError,
        SensorDisconnect,
        FlashWriteFail,
        HubNoDefaultCalValue,
    }

    /// <summary>
    /// Raised with Connected when a hub is accepted and with Disconnected when its receive loop
    /// ends; the endpoint is the remote address as text.
    /// </summary>
    public class ConnectionUpdateEventArgs : EventArgs
    {
        public string RemoteEndPoint { get; }
        public ConnectionStatus Status { get; }

        public ConnectionUpdateEventArgs(string endpoint, ConnectionStatus status)
        {
            RemoteEndPoint = endpoint;
            Status = status;
        }
    }
    /// <summary>
    /// Built from one nine-byte calibration frame: Type from byte 2, Step from byte 3, and Data
    /// holding bytes 4 to 7.
    /// </summary>
    public class CalibrationStatusUpdateEventArgs : EventArgs
    {
        public KinMASType Type { get; }
        public int Step { get; }
        public byte[] Data { get; }

        public CalibrationStatusUpdateEventArgs(KinMASType type, int step, byte[] data)
        {
            Type = type;
            Step = step;
            Data = data;
        }
    }
    /// <summary>
    /// Data is the whole motion frame, with header, both length bytes and footer included.
    /// </summary>
    public class DataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; }

        public DataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
    public class LinkStateEventArgs : EventArgs
    {
        public int State { get; }

        public LinkStateEventArgs(int state)
        {
            State = state;
        }
    }
    public class SettingTypeEventArgs : EventArgs
    {
        public KinMASType Type { get; }
        public bool IsSuccess { get; }
        public SettingTypeEventArgs(KinMASType type, bool isSuccess)
        {
            Type = type;
            IsSuccess = isSuccess;
        }
    }
    public class ErrorTypeEventArgs : EventArgs
    {
        public KinMASType Type { get; }
        public KinMASError Error { get; }
        public byte Data { get; }

        public ErrorTypeEventArgs(KinMASType type, KinMASError error, byte data)
        {
            Type = type;
            Error = error;
            Data = data;
        }
    }
    public delegate void ConnectionUpdateEventHandler(object sender, ConnectionUpdateEventArgs e);
    public delegate void CalibrationStatusUpdateEventHandler(object sender, CalibrationStatusUpdateEventArgs e);
    public delegate void DataReceivedEventHandler(object sender, DataReceivedEventArgs e);
    public delegate void LinkStateEventHandler(object sender, LinkStateEventArgs e);
    public delegate void SettingTypeEventHandler(object sender, SettingTypeEventArgs e);
    public delegate void ErrorTypeEventHandler(object sender, ErrorTypeEventArgs e);

    public class DeviceManager
    {
        /// <summary>
        /// Stays null until InitServer runs, which is what CloseServer checks.
        /// </summary>
        private Socket serverSocket;

        /// <summary>
        /// Each incoming frame kind is recognised by its first byte and confirmed by its last. The
        /// fixed-length kinds use the lengths below, while motion frames carry their own length.
        /// </summary>
        private const byte MotionDataHeader = 0xBE;
        private const byte MotionDataFooter = 0xEB;
        private const byte AngleDataHeader = 0xCE;
        private const byte AngleDataFooter = 0xEC;
        private const byte LinkStateHeader = 0x4C;
        private const byte LinkStateFooter = 0xC4;
        private const byte SettingHeader = 0x53;
        private const byte SettingFooter = 0x35;
        private const byte CalDataHeader = 0xFE;
        private const byte CalDataFooter = 0xEF;
        private const byte ErrorHeader = 0x1E;
        private const byte ErrorFooter = 0xE1;

        /// <summary>
        /// Whole frame sizes, with header and footer counted.
        /// </summary>
        private const int Cal_Data_Length = 9;
        private const int Link_Data_Length = 3;
        private const int Setting_Data_Length = 4;
        private const int Error_Data_Length = 5;

        public event ConnectionUpdateEventHandler OnConnectionUpdate;
        /// <summary>
        /// Write-only: each assignment at once sends the fast-on or fast-off command to every
        /// connected hub.
        /// </summary>
        public bool IsFastMode { set { SetFastMode(value); } }

        /// <summary>
        /// Outgoing commands start with 0xFE and end with 0xEF. The second byte selects the
        /// command, and any bytes in between are arguments.
        /// </summary>
        private readonly byte[] Cmd_Start = { 0xFE, 0x01, 0xEF };
        private readonly byte[] Cmd_Stop = { 0xFE, 0x02, 0xEF };
        private readonly byte[] Cmd_LinkState = { 0xFE, 0x03, 0xEF };
        private readonly byte[] Cmd_Fast_Off = { 0xFE, 0x04, 0x01, 0xEF };
        private readonly byte[] Cmd_Fast_On = { 0xFE, 0x04, 0x02, 0xEF };
        private readonly byte[] Cmd_Init_Pos = { 0xFE, 0x05, 0x00, 0xEF };
        private readonly byte[] Cmd_Sensor_Disable = { 0xFE, 0x06, 0x00, 0x00, 0xEF };

        /// <summary>
        /// Sockets whose receive threads are running. Every access locks the list itself, because
        /// receive threads add and remove entries while callers send.
        /// </summary>
        private List<Socket> connections = new List<Socket>();

        public event CalibrationStatusUpdateEventHandler OnCalibrationStatusUpdate;
        public event DataReceivedEventHandler OnDataReceived;
        public event LinkStateEventHandler OnLinkState;
        public event SettingTypeEventHandler OnSettingType;
        public event ErrorTypeEventHandler OnErrorType;

        private static DeviceManager instance = null;
        /// <summary>
        /// Created on the first read and returned on every later read.
        /// </summary>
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

        /// <summary>
        /// Binds port 6000 on the first IPv4 address of this host with a backlog of five, starts
        /// the accept loop on a new thread, and returns the bound endpoint as address:port text. It
        /// throws if no IPv4 address is found or binding fails.
        /// </summary>
        public string InitServer()
        {
            int port = 6000;
            IPEndPoint ip = new IPEndPoint(GetLocalIPAddress(), port);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(ip);
            serverSocket.Listen(5);

            var connectThread = new Thread(WatchConnecting);
            connectThread.Start();

            return serverSocket.LocalEndPoint.ToString();
        }

        /// <summary>
        /// Each client socket is closed from a copy of the list, so its receive thread leaves its
        /// loop and removes itself once this lock is released. Closing the listening socket makes
        /// the blocked Accept throw, which ends the accept loop.
        /// </summary>
        public void CloseServer()
        {
            if (serverSocket != null)
            {
                lock (connections)
                    foreach (var socket in connections.ToList())
                        socket?.Close();
                serverSocket.Close();
            }
        }

        /// <summary>
        /// A Send that throws leaves the loop, so hubs later in the list are not sent the command.
        /// </summary>
        public void StartMotion()
        {
            lock (connections)
                foreach (var socket in connections)
                    socket.Send(Cmd_Start);
        }

        public void StopMotion()
        {
            lock (connections)
                foreach (var socket in connections)
                    socket.Send(Cmd_Stop);
        }

        public void LinkState()
        {
            lock (connections)
                foreach (var socket in connections)
                    socket.Send(Cmd_LinkState);
        }

        public void InitialPose(byte pos)
        {
            // cmd is the same array as Cmd_Init_Pos, not a copy, so pos is written into that field
            // and stays there. Example: InitialPose(3) sends FE 05 03 EF.
            var cmd = Cmd_Init_Pos;
            cmd[2] = pos;
            lock (connections)
                foreach (var socket in connections)
                    socket.Send(cmd);
        }

        public void DisableSensor(byte type, byte data)
        {
            // Same pattern with two argument bytes: DisableSensor(1, 2) sends FE 06 01 02 EF, and
            // both bytes stay stored in Cmd_Sensor_Disable.
            var cmd = Cmd_Sensor_Disable;
            cmd[2] = type;
            cmd[3] = data;
            lock (connections)
                foreach (var socket in connections)
                    socket.Send(cmd);
        }
        
        /// <summary>
        /// Looks up this machine's own host name and returns the first IPv4 entry in the order DNS
        /// lists them.
        /// </summary>
        private IPAddress GetLocalIPAddress()
        {
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip;
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// Connected is raised before the receive thread starts, so the socket is not yet in
        /// connections while handlers run. Any exception, including the one Accept throws after
        /// CloseServer, ends the loop for good.
        /// </summary>
        private void WatchConnecting()
        {
            while (true)
            {
                try
                {
                    Socket clientSocket = serverSocket.Accept();
                    OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(clientSocket.RemoteEndPoint.ToString(), ConnectionStatus.Connected));

                    var receiveThread = new Thread(ReceiveMessage);
                    receiveThread.Start(clientSocket);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs once per hub on its own thread; Thread.Start passes the socket in as an object.
        /// </summary>
        private void ReceiveMessage(object clientSocket)
        {
            Socket socket = (Socket)clientSocket;
            socket.NoDelay = true;
            socket.ReceiveBufferSize = 1024 * 1024;
            // Captured here, so the disconnect event in the catch block does not need the socket
            // again.
            var remoteEndPoint = socket.RemoteEndPoint.ToString();
            lock (connections)
                connections.Add(socket);
            // Each hub's frames are parsed in a buffer of its own.
            List<byte> dataBuffer = new List<byte>();

            while (true)
            {
                try
                {
                    // Receive returns as soon as some bytes arrive, so one read may hold part of a
                    // frame or several frames. The buffer joins them.
                    Byte[] receiveBytes = new Byte[1024 * 1024];
                    int length = socket.Receive(receiveBytes);

                    // A read of zero bytes means the hub closed the connection in an orderly way.
                    if (length == 0)
                    {
                        OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(socket.RemoteEndPoint.ToString(), ConnectionStatus.Disconnected));
                        break;
                    }

                    dataBuffer.AddRange(receiveBytes.Take(length));

                    // Each pass either consumes one frame or one byte from the front, or breaks to
                    // wait for more data. Frames therefore come out in arrival order.
                    while (dataBuffer.Count > 0)
                    {
                        // Byte 1 of a calibration frame is not read; bytes 2 and 3 give type and
                        // step.
                        if (dataBuffer[0] == CalDataHeader && dataBuffer.Count >= Cal_Data_Length && dataBuffer[Cal_Data_Length - 1] == CalDataFooter)
                        {
                            var data = dataBuffer.GetRange(0, Cal_Data_Length).ToArray();
                            byte[] resp = new byte[Cal_Data_Length - 5];
                            Array.Copy(data, 4, resp, 0, resp.Length);
                            OnCalibrationStatusUpdate?.Invoke(this, new CalibrationStatusUpdateEventArgs((KinMASType)data[2], data[3], resp));

                            dataBuffer.RemoveRange(0, Cal_Data_Length);
                        }
                        else if (dataBuffer[0] == MotionDataHeader && dataBuffer.Count > 2)
                        {
                            // Little-endian length in bytes 1 and 2 counts the whole frame.
                            // Example: BE 0A 00 needs ten bytes in total, with 0xEB at index 9.
                            int frameLength = (dataBuffer[2] << 8) | dataBuffer[1];
                            // No valid frame is this short, so the header byte is treated as
                            // stray.
                            if (frameLength < 4)
                            {
                                dataBuffer.RemoveAt(0);
                            }
                            else if (dataBuffer.Count >= frameLength && dataBuffer[frameLength - 1] == MotionDataFooter)
                            {
                                var data = dataBuffer.GetRange(0, frameLength).ToArray();
                                OnDataReceived?.Invoke(this, new DataReceivedEventArgs(data));
                                dataBuffer.RemoveRange(0, frameLength);
                            }
                            else if (dataBuffer.Count < frameLength)
                                break;
                            else
                                dataBuffer.RemoveAt(0);
                        }
                        else if (dataBuffer[0] == LinkStateHeader && dataBuffer.Count >= Link_Data_Length && dataBuffer[2] == LinkStateFooter)
                        {
                            // Frame layout: 4C, state, C4.
                            OnLinkState?.Invoke(this, new LinkStateEventArgs(dataBuffer[1]));
                            dataBuffer.RemoveRange(0, Link_Data_Length);
                        }
                        else if(dataBuffer[0] == SettingHeader && dataBuffer.Count >= Setting_Data_Length && dataBuffer[3] == SettingFooter)
                        {
                            // Frame layout: 53, type, result, 35.
                            OnSettingType?.Invoke(this, new SettingTypeEventArgs((KinMASType)dataBuffer[1], dataBuffer[2]==1));
                            dataBuffer.RemoveRange(0, Setting_Data_Length);
                        }
                        else if (dataBuffer[0] == ErrorHeader && dataBuffer.Count >= Error_Data_Length && dataBuffer[4] == ErrorFooter)
                        {
                            // Frame layout: 1E, type, error, data, E1.
                            OnErrorType?.Invoke(this, new ErrorTypeEventArgs((KinMASType)dataBuffer[1], (KinMASError)dataBuffer[2], dataBuffer[3]));
                            dataBuffer.RemoveRange(0, Error_Data_Length);
                        }
                        // A frame still short of its length waits for more bytes. A byte that starts
                        // no frame, or a whole frame with a wrong footer, is dropped, and parsing
                        // resumes at the next byte.
                        else if ((dataBuffer[0] == CalDataHeader && dataBuffer.Count < Cal_Data_Length)
                            || (dataBuffer[0] == MotionDataHeader && dataBuffer.Count <= 2)
                            || (dataBuffer[0] == LinkStateHeader && dataBuffer.Count < Link_Data_Length)
                            || (dataBuffer[0] == SettingHeader && dataBuffer.Count < Setting_Data_Length)
                            || (dataBuffer[0] == ErrorHeader && dataBuffer.Count < Error_Data_Length))
                            break;
                        else
                            dataBuffer.RemoveAt(0);
                    }
                }
                catch (Exception)
                {
                    // Handlers run inside the try block, so an exception thrown by a handler is
                    // also reported as a disconnect.
                    OnConnectionUpdate?.Invoke(this, new ConnectionUpdateEventArgs(remoteEndPoint, ConnectionStatus.Disconnected));
                    break;
                }

            }
            // Reached from both exits, so the socket leaves the list before it is closed.
            lock (connections)
                connections.Remove(socket);
            socket?.Close();
        }

        /// <summary>
        /// Sends FE 04 02 EF for true and FE 04 01 EF for false.
        /// </summary>
        private void SetFastMode(bool mode)
        {
            lock (connections)
                foreach(var socket in connections)
                    socket.Send(mode ? Cmd_Fast_On : Cmd_Fast_Off);
        }
    }
}
