/*
 * Tests the valve response meter, the noise meter and the TIC panel's leak-file packing. The two
 * serial tests start a REPiTEXNetStandIn on the device end of a PtyPair, connect a driver to the
 * program end with PtyPair.Connected, and run a background thread that keeps changing one device
 * value while the meter works. The meters run on after start returns, so each test only watches
 * them through getState and StepLog with WaitFor. The thread flag is cleared and the driver
 * disconnected in finally, so a failed assert still ends the thread. The TIC panel test needs no
 * port.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Devices;
using DorsaTra.AutoTunning;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    /// <summary>Auto-tuning: TIC panel, noise meter and valve response meter (ptys 70-79).</summary>
    public class AutoTuningTests
    {
        [Fact]
        public void ValveResponseMeterFindsTheSmallestFeedAndBleedPulsesAndCanBeStopped()
        {
            using (var pty = new PtyPair(70))
            using (var device = new REPiTEXNetStandIn())
            {
                // Curve info for sensor 1, the same 38-byte layout the bench tests read, with byte
                // 0 set to 1 and the float 10000 in bytes 1 to 4.
                var curve = new byte[38];
                curve[0] = 1;
                BitConverter.GetBytes(10000f).CopyTo(curve, 1);
                device.CurveInfo[1] = curve;
                device.Start(pty.DevicePort);
                var driver = Connected(pty);
                // The valve moves the pressure only with feed pulses of 1310 us or more.
                bool valve = true;
                new Thread(() => { while (valve) { var fb = new cREPiTEXNetFeedBleed(); fb.FromBytes(device.FeedBleed); device.TimeConstant = fb.minPulseWidth >= 1310 ? 0.2f : 1e6f; Thread.Sleep(5); } }).Start();
                try
                {
                    var meter = new cVQResponseMeter();
                    Assert.True(meter.start(driver, false));
                    // A second start while a run is active is refused.
                    Assert.False(meter.start(driver, false));
                    // The failure message carries the state and the whole step log, because the
                    // meter reports its progress only there.
                    Assert.True(WaitFor(() => meter.getState() == cVQResponseMeter.eVQResponseState.eDONE, 60000), meter.getState() + ": " + string.Join(" | ", meter.StepLog.Select(l => l.Value)));
                    Assert.Equal((ushort)1310, meter.minVQPulseMeasured);
                    Assert.Equal((ushort)1300, meter.minVQPulseMeasuredBleed);
                    // The log text is compared word for word, so any change to the meter's wording
                    // breaks this check.
                    Assert.True(WaitFor(() => meter.StepLog.Last().Value == "Concluido. Tempo mínimo de válvula de bleed: 1300us"));

                    // Stopped while the regulator runs toward full scale: the run ends with it stopped.
                    Assert.True(meter.start(driver, false));
                    // Waiting for both the checking state and a running device makes sure stop
                    // lands in a live run, not before it starts.
                    Assert.True(WaitFor(() => meter.getState() == cVQResponseMeter.eVQResponseState.eCHECKING_RESPONSE && device.State == REPiTEXNetStandIn.eState.Running));
                    Assert.True(meter.stop());
                    Assert.True(WaitFor(() => meter.getState() == cVQResponseMeter.eVQResponseState.eIDLE && meter.StepLog.Last().Value == "Análise interrompida"));
                    Assert.Equal(REPiTEXNetStandIn.eState.Stopped, device.State);
                }
                finally { valve = false; driver.Disconnect(); }
            }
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
                // The offset is a random 0 to 20, changed every 15 ms; the fixed seed 1 makes runs
                // repeat. That is why the peak noise must fall between 1 and 20.
                new Thread(() => { while (noisy) { device.SensorOffset = random.Next(21); Thread.Sleep(15); } }).Start();
                try
                {
                    var meter = new cNoiseMeter();
                    Assert.True(meter.start(driver));
                    Assert.False(meter.start(driver));
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eDONE));
                    Assert.InRange(meter.NoiseMeter, 1, 20);
                    // Five little-endian Int32 values at bytes 11, 15, 19, 23 and 27 of the
                    // device's auto-tuning block, written by the meter, together with the flag
                    // byte 9.
                    Assert.Equal(new[] { 100, 10, 0, 100, 10 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt32(device.Autotuning, 11 + 4 * i)));
                    Assert.Equal(1, device.Autotuning[9]);

                    Assert.True(meter.start(driver));
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eCHECKING_NOISE && device.State == REPiTEXNetStandIn.eState.Running));
                    Assert.True(meter.stop());
                    Assert.True(WaitFor(() => meter.getState() == eNoiseMeterState.eIDLE));
                    Assert.Equal(REPiTEXNetStandIn.eState.Stopped, device.State);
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
            // Refused before any leak file is loaded.
            Assert.False(panel.performAutotuneLeak());
            Assert.True(panel.LoadLeakFile(1500, 1700, new double[] { 100, 200, 300 }, new double[] { 2.5, 3, 4 }));
            // Each point packs pressure in the high 16 bits and flow times 10 in the low 16 bits,
            // so 2.5 becomes 25. A point 5 below the first (95) and 5 above the last (305) repeats
            // the edge flows.
            Assert.Equal(new uint[] { (95u << 16) | 25, (100u << 16) | 25, (200u << 16) | 30, (300u << 16) | 40, (305u << 16) | 40 },
                panel.REPi.LocalParamsFile);
            Assert.Equal(new float[] { 0, 10 }, panel.REPi.LocalParamLimits);
            // The first LoadLeakFile argument becomes the minimum open speed. The second (1700) is
            // not checked here.
            Assert.Equal(1500u, panel.REPi.LocalMinOpenSpeed);

            panel.REPi.Model.GLOBAL_ATTENUATION = 0.5f;
            panel.REPi.Model.CONT_TRAN_DELAY = 20;
            panel.REPi.Model.CONT_TRAN_RATE = 3;
            panel.REPi.SensorModel = 3;
            // Autotuning copies the model's attenuation and container transition values and marks
            // all three as manual.
            Assert.True(panel.performAutotuneLeak());
            Assert.Equal(0.5f, panel.autoTunning.containerGlobalAttenuation);
            Assert.Equal(20f, panel.autoTunning.containerTransitionDelay);
            Assert.Equal(3f, panel.autoTunning.containerTransitionRate);
            Assert.True(panel.autoTunning.contDelayManual && panel.autoTunning.contTransRateManual && panel.autoTunning.globalAttenuationManual);
        }
    }
}
