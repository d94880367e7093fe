/*
 * Finds serial port names for USB devices with a fixed vendor and product ID. GetIxrobexComPort
 * asks ComPortNames for the port names recorded in the Windows registry's device enumeration tree
 * and keeps only those that SerialPort also reports, without duplicates. GetUsbDeviceInfoString
 * instead runs a bundled shell script with the same IDs and returns its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO.Ports;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MoxiSdk.Connector
{
    class UsbHelper
    {
        const string VID = "0483";
        const string PID = "5740";

        public static List<string> GetIxrobexComPort()
        {

            string[] portNames = SerialPort.GetPortNames();
            List<string> ixrobexPorts = new List<string>();

            foreach (string myPort in ComPortNames(VID, PID))
            {

                if (portNames.Contains(myPort) && !ixrobexPorts.Contains(myPort))
                {
                    ixrobexPorts.Add(myPort);
                }
                // Stops early once every present port has been matched, since no further name
                // could be added.
                if (portNames.Length == ixrobexPorts.Count)
                {
                    break;
                }
            }
            return ixrobexPorts;
        }

        private static List<string> ComPortNames(String VID, String PID)
        {
            // The unescaped dot matches any single character between the two parts, e.g. the & in
            // VID_0483&PID_5740.
            var _regex = new Regex(string.Format("^VID_{0}.PID_{1}", VID, PID), RegexOptions.IgnoreCase);
            var comports = new List<string>();

            using var rk = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
            // Walks Enum\<bus>\<device id>\<instance>, tests the device-id level against the regex
            // and reads PortName from each instance's Device Parameters key; a missing PortName
            // adds null, which the Contains check in GetIxrobexComPort drops.
            foreach (var sk1 in rk.GetSubKeyNames())
            {
                using var rk2 = rk.OpenSubKey(sk1);
                foreach (var sk2 in rk2.GetSubKeyNames())
                {
                    var match = _regex.Match(sk2);
                    if (match.Success)
                    {
                        using var rk3 = rk2.OpenSubKey(sk2);
                        foreach (var sk3 in rk3.GetSubKeyNames())
                        {
                            using var ds = rk3.OpenSubKey(sk3);
                            using var rk4 = ds.OpenSubKey("Device Parameters");
                            if (rk4 != null)
                            {
                                comports.Add((string)rk4.GetValue("PortName"));
                            }
                        }
                    }
                }
            }

            return comports;
        }

        static string GetUsbDeviceInfoString()
        {
            var shPath = "./IxroBex-Maestro_Data/StreamingAssets/MacOS/lsusb.sh";
            var process = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = "/bin/bash",
                    Arguments = $" -c \"sh '{shPath}' -d {VID}:{PID} \""
                }
            };
            process.Start();
            // Reading all output before WaitForExit keeps the child from blocking on a full
            // redirected pipe.
            var result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return result;
        }
    };
}
