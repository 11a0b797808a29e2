/*
 * Drives cREPiTEXNet against a REPiTEXNetStandIn that answers on the device end of a PtyPair,
 * while the driver opens the program end. Each test starts the device on pty.DevicePort before the
 * driver connects, so every request has something to answer it. The tests cover connecting on a
 * named port and with SerialPort set to null, reading the identity and ranges, live pressure and
 * temperature polling, and the setpoint and run, pause, stop and zero commands. Calls that might
 * block are run through OwnThread and bounded with Wait, so the tests fail instead of hanging.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    /// <summary>cREPiTEXNet against the REPiTEXNet stand-in on ptys 0-9.</summary>
    public class REPiTEXNetTests
    {
        [Fact]
        public void ConnectsOnNamedPortAndOnAutoThenDisconnects()
        {
            // Each test in this class opens a different pair number, so no two tests share a
            // device port.
            using (var pty = new PtyPair(0))
            using (var device = new REPiTEXNetStandIn())
            {
                device.Start(pty.DevicePort);
                var named = Connected(pty);
                named.Disconnect();
                Assert.Equal(eConnectionStatus.eDISCONNECTED, named.ConnectionStatus);

                // With SerialPort set to null the driver has to find the device itself; the test
                // expects it to settle on pty.ProgramPort and gives it a longer wait than the
                // named-port connect.
                var auto = new cREPiTEXNet();
                auto.SerialPort = null;
                auto.Connect();
                Assert.True(WaitFor(() => auto.ConnectionStatus == eConnectionStatus.eCONNECTED, 30000));
                Assert.Equal(pty.ProgramPort, auto.CurrentSerialPort);
                auto.Disconnect();
                Assert.True(WaitFor(() => auto.ConnectionStatus == eConnectionStatus.eDISCONNECTED));
            }
        }

        [Fact]
        public void IdentifiesTheDeviceAndTakesTheRangeFromTheModel()
        {
            using (var pty = new PtyPair(1))
            using (var device = new REPiTEXNetStandIn { SerialNumber = "SN123456789", Version = "1.0.0.7", Model = "REPi-104-20/0000-1" })
            {
                device.Start(pty.DevicePort);
                var driver = Connected(pty);
                Assert.Equal("SN123456789", driver.SerialNumber);
                Assert.Equal("1.0.0.7", driver.Version);
                Assert.True(driver.getVersion(out string version));
                Assert.Equal("1.0.0.7", version);
                Assert.Equal("REPi-104-20/0000-1", driver.Model);
                Assert.Equal(10000f, driver.Sensor.Range);
                Assert.Equal(10000f, driver.SensorRemote.Range);
                driver.Disconnect();
            }
        }

        [Fact]
        public void ReadsPressuresAndTemperatureWhileConnected()
        {
            using (var pty = new PtyPair(2))
            using (var device = new REPiTEXNetStandIn { SensorOffset = 7f, Temperature = 31.25f })
            {
                device.Start(pty.DevicePort);
                var driver = new cREPiTEXNet { SerialPort = pty.ProgramPort };
                REPiTEXNetEventArgs connected = null;
                // The handler is attached before Connect so that a connect event raised during
                // connecting is not missed.
                driver.OnConnect += (s, e) => connected = e;
                driver.Connect();
                Assert.True(WaitFor(() => connected != null));
                Assert.True(WaitFor(() => driver.Sensor.UnfilteredPressure == 7f && driver.SensorRemote.UnfilteredPressure == 7f
                    && driver.TemperatureSensor.Temperature == 31.25f));
                // Changing the offset after connecting must reach Sensor, which shows the pressure
                // is polled repeatedly and not read once at connect.
                device.SensorOffset = 9f;
                Assert.True(WaitFor(() => driver.Sensor.UnfilteredPressure == 9f));
                driver.Disconnect();
            }
        }

        /// <summary>A blocking driver call on a thread of its own: the drivers' loops of earlier tests hold pool threads.</summary>
        static Task<bool> OwnThread(Func<bool> call) => Task.Factory.StartNew(call, TaskCreationOptions.LongRunning);

        [Fact]
        public void ShortReadingRepliesAreSkippedAndPollingGoesOn()
        {
            using (var pty = new PtyPair(4))
            using (var device = new REPiTEXNetStandIn { SensorOffset = 7f, ReadingLength = 8 })
            {
                device.Start(pty.DevicePort);
                var driver = Connected(pty);
                // A request is served only after a pressure and a raw reply were handled.
                var set = OwnThread(() => driver.setSetpoint(1000f));
                Assert.True(set.Wait(10000) && set.Result);
                Assert.Equal(1000f, device.Setpoint);
                // Once ReadingLength is int.MaxValue, the pressure must read 7 again, which shows
                // polling carried on past the short replies.
                device.ReadingLength = int.MaxValue;
                Assert.True(WaitFor(() => driver.Sensor.UnfilteredPressure == 7f));
                driver.Disconnect();
            }
        }

        [Fact]
        public void RequestsFailWhenNoDeviceCanAnswer()
        {
            var idle = new cREPiTEXNet();                   // never connected
            // A driver that was never connected must return false within the wait, not block.
            var write = OwnThread(() => idle.SetFeedBleedConfig());
            Assert.True(write.Wait(10000));
            Assert.False(write.Result);

            var absent = new cREPiTEXNet { SerialPort = "/dev/ttyUSB5" };   // no such port
            absent.Connect();
            var read = OwnThread(() => absent.getSetpoint(out float _));
            Assert.True(read.Wait(10000));
            Assert.False(read.Result);
            absent.Disconnect();
        }

        [Fact]
        public void SetpointAndRunPauseStopZeroReachTheRegulator()
        {
            using (var pty = new PtyPair(3))
            using (var device = new REPiTEXNetStandIn())
            {
                device.Start(pty.DevicePort);
                var driver = Connected(pty);
                Func<float> reading = () => driver.Sensor.UnfilteredPressure;

                Assert.True(driver.setSetpoint(1000f));
                Assert.Equal(1000f, device.Setpoint);
                // The setpoint is changed on the device side, so getSetpoint returning 800 shows
                // it reads the device and not the value last sent.
                device.Setpoint = 800f;
                Assert.True(driver.getSetpoint(out float setpoint));
                Assert.Equal(800f, setpoint);

                Assert.True(driver.regulatorRun());
                Assert.True(WaitFor(() => reading() > 400f));
                Assert.True(driver.regulatorPause());
                // The device's reading is taken right after the pause; the driver must catch up to
                // it and then stay there for 200 ms, which shows the pressure no longer moves.
                float held = device.Reading;
                Assert.True(WaitFor(() => reading() == held));
                Thread.Sleep(200);
                Assert.Equal(held, reading());
                Assert.True(driver.regulatorStop());
                // After stop the reading falls back to about the sensor offset; after zero it must
                // be within 0.5 of 0.
                Assert.True(WaitFor(() => Math.Abs(reading() - device.SensorOffset) < 1f));
                Assert.True(driver.regulatorZero());
                Assert.True(WaitFor(() => Math.Abs(reading()) < 0.5f));
                driver.Disconnect();
            }
        }
    }
}
