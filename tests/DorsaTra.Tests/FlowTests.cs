using System;
using System.Diagnostics;
using System.Threading;
using Devices;
using Xunit;

namespace DorsaTra.Tests
{
    public class FlowTests
    {
        static bool WaitFor(Func<bool> condition, int ms = 3000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void AlicatReadsLiveValuesAndAcknowledgesCommands()
        {
            using (var pty = new PtyPair(30))
            using (var device = new AlicatStandIn())
            {
                device.Start(pty.DevicePort);
                var alicat = new cAlicatFlowControler();
                alicat.setSerialPort(pty.ProgramPort);
                alicat.init();
                Assert.True(WaitFor(() => !alicat.Error() && Math.Abs(alicat.getValue() - 480) < 0.5), "flow " + alicat.getValue());
                Assert.Equal(14.7, alicat.absolutePressure, 3);
                Assert.Equal(25.0, alicat.temperature, 3);
                Assert.Equal(480, alicat.volumetricFlow, 3);

                alicat.setFlow(250);
                alicat.go();
                Assert.True(alicat.checkSuccess());
                Assert.True(alicat.isRegulating());
                Assert.Equal(0.25, device.Setpoint, 6);
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue() - 250) < 0.5 && alicat.setpoint == 250), "flow " + alicat.getValue());

                alicat.pause();
                Assert.True(alicat.checkSuccess());
                Assert.False(alicat.isRegulating());
                alicat.go();
                alicat.stop();
                Assert.True(alicat.checkSuccess());
                Assert.False(alicat.isRegulating());
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue()) < 0.5));
                alicat.disconnect();
            }
        }

        [Fact]
        public void AlicatMovesToAnotherPortWhileConnected()
        {
            using (var first = new PtyPair(31))
            using (var second = new PtyPair(32))
            using (var device1 = new AlicatStandIn())
            using (var device2 = new AlicatStandIn { MassFlow = 0.9 })
            {
                device1.Start(first.DevicePort);
                device2.Start(second.DevicePort);
                var alicat = new cAlicatFlowControler();
                alicat.setSerialPort(first.ProgramPort);
                alicat.init();
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue() - 480) < 0.5));

                alicat.setSerialPort(second.ProgramPort);
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue() - 900) < 0.5), "flow " + alicat.getValue());
                alicat.disconnect();
            }
        }
    }
}
