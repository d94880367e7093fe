// Stands in for the KinMAS Wi-Fi garment as a program: connects to the app's hub on 127.0.0.1:6000
// and plays the given record files until the hub drops the link.
using System;
using System.Linq;
using System.Threading;

namespace MoxiDevice
{
    static class Program
    {
        /// <summary>
        /// Arguments: record files (*_Upper.txt and/or *_Lower.txt) and optionally
        /// --version &lt;firmware version&gt; (default B14, the newest the app knows).
        /// </summary>
        static void Main(string[] args)
        {
            int option = Array.IndexOf(args, "--version");
            string version = option >= 0 ? args[option + 1] : "B14";
            string[] files = args.Where((arg, i) => i != option && (option < 0 || i != option + 1)).ToArray();

            WifiGarment garment = new WifiGarment(files, version);
            Console.WriteLine("Waiting for the hub on 127.0.0.1:6000");
            garment.Connect();
            Console.WriteLine("Connected");
            garment.WaitClosed(Timeout.InfiniteTimeSpan);
            Console.WriteLine("The hub closed the link");
        }
    }
}
