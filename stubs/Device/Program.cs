// Stands in for a NordBord or ForceFrame on a USB serial port: opens a pseudo-terminal, prints its path
// (the port for the DevicePorts setting) and answers there until Ctrl+C.
//   dotnet run --project stubs/Device -- nordbord|forceframe [serial number] [attachment type]
using System;
using System.Linq;
using System.Threading;

namespace Prirarel.RalriVex.DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool forceFrame = string.Equals(args.ElementAtOrDefault(0), "forceframe", StringComparison.OrdinalIgnoreCase);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };

            using (var device = new StandInDevice(forceFrame, args.ElementAtOrDefault(1) ?? "1234", int.Parse(args.ElementAtOrDefault(2) ?? "1")))
            {
                Console.WriteLine(device.PortName);
                stop.Wait();
            }
        }
    }
}
