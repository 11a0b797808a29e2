using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

// Serial stand-ins share /dev/ttyUSBn names and AUTO scans them all, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorsaTra.Tests
{
    /// <summary>
    /// A cable stand-in: socat joins two pseudo-terminals; the program opens ProgramPort
    /// (/dev/ttyUSBn, so it shows in the port lists and in AUTO), the device stand-in DevicePort.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        public string ProgramPort { get; }
        public string DevicePort { get; }
        readonly Process socat;

        public PtyPair(int number)
        {
            ProgramPort = "/dev/ttyUSB" + number;
            DevicePort = "/tmp/dorsatra-dev" + number;
            File.Delete(ProgramPort); File.Delete(DevicePort);   // stale links of a killed socat
            socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={ProgramPort} pty,raw,echo=0,link={DevicePort}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(ProgramPort) && File.Exists(DevicePort)); i++)
                Thread.Sleep(20);
        }

        public void Dispose()
        {
            try { socat.Kill(); socat.WaitForExit(2000); } catch (Exception) { }
            try { File.Delete(ProgramPort); File.Delete(DevicePort); } catch (Exception) { }
        }
    }
}
