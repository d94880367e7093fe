/*
 * Serial port set up for the device at 230400 baud, 8 data bits, no parity, one stop bit, RTS on
 * and a 100 ms read timeout; UpdateFW passes the port and callbacks to a Ymodem upload and returns
 * its result.
 */
using System;
using System.IO.Ports;
using MoxiSdk.Model;

namespace MoxiSdk.Connector
{
    class UsbDevice : SerialPort
    {
        public UsbDevice(string comPort) : base(comPort, 230400)
        {
            base.Parity = Parity.None;
            base.DataBits = 8;
            base.StopBits = StopBits.One;
            base.RtsEnable = true;
            base.ReadTimeout = 100;
        }

        public bool UpdateFW(string updateFilePath, Action<string> onDeviceUpdateError, Action<float> onDeviceUpdateProgress)
        {
            return new Ymodem(this, onDeviceUpdateError, onDeviceUpdateProgress).YmodemUploadFile(updateFilePath);
        }
    }
}
