using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Devices;
using DorsaTra.AutoTunning;
using Xunit;

namespace DorsaTra.Tests
{
    /// <summary>Auto-tuning: TIC panel, noise meter and valve response meter (ptys 70-79).</summary>
    public class AutoTuningTests
    {
        static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        static cREPiTEXNet Connected(PtyPair pty)
        {
            var driver = new cREPiTEXNet();
            driver.SerialPort = pty.ProgramPort;
            driver.Connect();
            Assert.True(WaitFor(() => driver.ConnectionStatus == eConnectionStatus.eCONNECTED));
            return driver;
        }

        [Fact]
        public void NoiseMeterTakesThePeakNoiseAndStartsAgainAfterAStop()
        {
            using (var pty = new PtyPair(71))
            using (var device = new REPiTEXNetStandIn())
            {
                device.Start(pty.DevicePort);
                var driver = Connected(pty);
                bool noisy = true;
                var random = new Random(1);
                new Thread(() => { while (noisy) { device.SensorOffset = random.Next(21); Thread.Sleep(15); } }).Start();
                try
                {
                    var meter = new cNoiseMeter();
                    Assert.True(meter.start(driver));
                    Assert.False(meter.start(driver));
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eDONE));
                    Assert.InRange(meter.NoiseMeter, 1, 20);
                    Assert.Equal(new[] { 100, 10, 0, 100, 10 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt32(device.Autotuning, 11 + 4 * i)));
                    Assert.Equal(1, device.Autotuning[9]);

                    Assert.True(meter.start(driver));
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eCHECKING_NOISE));
                    Assert.True(meter.stop());
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eIDLE));
                    Assert.True(meter.start(driver));
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eDONE));
                }
                finally { noisy = false; driver.Disconnect(); }
            }
        }

        [Fact]
        public void TICPanelPacksTheLeakCurveAndPreparesTheAutoTuner()
        {
            var panel = new cTICPanel();
            Assert.False(panel.performAutotuneLeak());
            Assert.True(panel.LoadLeakFile(1500, 1700, new double[] { 100, 200, 300 }, new double[] { 2.5, 3, 4 }));
            Assert.Equal(new uint[] { (95u << 16) | 25, (100u << 16) | 25, (200u << 16) | 30, (300u << 16) | 40, (305u << 16) | 40 },
                panel.REPi.LocalParamsFile);
            Assert.Equal(new float[] { 0, 10 }, panel.REPi.LocalParamLimits);
            Assert.Equal(1500u, panel.REPi.LocalMinOpenSpeed);

            panel.REPi.Model.GLOBAL_ATTENUATION = 0.5f;
            panel.REPi.Model.CONT_TRAN_DELAY = 20;
            panel.REPi.Model.CONT_TRAN_RATE = 3;
            panel.REPi.SensorModel = 3;
            Assert.True(panel.performAutotuneLeak());
            Assert.Equal(0.5f, panel.autoTunning.containerGlobalAttenuation);
            Assert.Equal(20f, panel.autoTunning.containerTransitionDelay);
            Assert.Equal(3f, panel.autoTunning.containerTransitionRate);
            Assert.True(panel.autoTunning.contDelayManual && panel.autoTunning.contTransRateManual && panel.autoTunning.globalAttenuationManual);
        }
    }
}
