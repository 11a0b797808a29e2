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

        /// <summary>Polls the condition every 20 ms; false when it is still unmet after ms.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>WaitFor that also runs the message loop (form timers, marshalled events).</summary>
        public static bool Pump(Func<bool> condition, int ms = 10000) =>
            WaitFor(() => { System.Windows.Forms.Application.DoEvents(); return condition(); }, ms);

        /// <summary>A cREPiTEXNet driver connected to the stand-in on this pair.</summary>
        public static cREPiTEXNet Connected(PtyPair pty)
        {
            var driver = new cREPiTEXNet();
            driver.SerialPort = pty.ProgramPort;
            driver.Connect();
            Xunit.Assert.True(WaitFor(() => driver.ConnectionStatus == eConnectionStatus.eCONNECTED));
            return driver;
        }

        public void Dispose()
        {
            try { socat.Kill(); socat.WaitForExit(2000); } catch (Exception) { }
            try { File.Delete(ProgramPort); File.Delete(DevicePort); } catch (Exception) { }
        }
    }
}
