// Starts one device stand-in: Devices.exe <stand-in class> <device end of the pty> [baud]
using System;
using System.Threading;

namespace Devices
{
    static class Program
    {
        static int Main(string[] args)
        {
            Type type = args.Length >= 2 ? Type.GetType("Devices." + args[0]) : null;
            if (type == null || !typeof(DeviceStandIn).IsAssignableFrom(type))
            {
                Console.Error.WriteLine("usage: Devices.exe <stand-in class> <port> [baud]");
                return 1;
            }
            var device = (DeviceStandIn)Activator.CreateInstance(type);
            device.Start(args[1], args.Length > 2 ? int.Parse(args[2]) : 115200);
            Console.WriteLine(args[0] + " serving " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
