/*
 * Runs each flow driver (Alicat, Sensirion, MTD, MF700, and a REPi under cFlowControl) against a
 * device object serving the device end of a PtyPair, while the driver opens the program end. Most
 * tests follow one order: start the device, give the driver the port, init, then poll with WaitFor
 * until the reader has delivered the expected value. Several tests then dispose the PtyPair to
 * unplug the cable, or switch ports while connected, and check that reading resumes. Pty numbers
 * repeat across tests; xUnit runs the tests of one class one after another, so a number is free
 * again once the earlier test has disposed its pair. Model-code decoding and unit conversion are
 * checked directly, without ports.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Devices;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    public class FlowTests
    {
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
                // The default device reports flow 480, absolute pressure 14.7 and temperature
                // 25.0, and the first good read must match all three.
                Assert.True(WaitFor(() => !alicat.Error() && Math.Abs(alicat.getValue() - 480) < 0.5), "flow " + alicat.getValue());
                Assert.Equal(14.7, alicat.absolutePressure, 3);
                Assert.Equal(25.0, alicat.temperature, 3);
                Assert.Equal(480, alicat.volumetricFlow, 3);

                // The device receives 250 as 0.25. This is the same factor of 1000 seen below,
                // where a MassFlow of 0.9 reads back as 900.
                alicat.setFlow(250);
                alicat.go();
                Assert.True(alicat.checkSuccess());
                Assert.True(alicat.isRegulating());
                Assert.Equal(0.25, device.Setpoint, 6);
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue() - 250) < 0.5 && alicat.setpoint == 250), "flow " + alicat.getValue());

                // pause and stop are each confirmed by checkSuccess, and each ends regulation;
                // only after stop is the flow expected to fall to zero.
                alicat.pause();
                Assert.True(alicat.checkSuccess());
                Assert.False(alicat.isRegulating());
                // go comes first so that stop is tested from a regulating state rather than from
                // the paused one.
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

                // No disconnect or init comes between the two ports: setSerialPort on a connected
                // controller must switch reading to the second device, which reads 900.
                alicat.setSerialPort(second.ProgramPort);
                Assert.True(WaitFor(() => Math.Abs(alicat.getValue() - 900) < 0.5), "flow " + alicat.getValue());
                alicat.disconnect();
            }
        }

        [Fact]
        public void AlicatReconnectsAfterItsAdapterIsUnplugged()
        {
            // Kept out of a using block so the test can dispose it mid-run; the finally disposes
            // it again in case an assertion fails before that point.
            var first = new PtyPair(31);
            using (var device1 = new AlicatStandIn())
            {
                device1.Start(first.DevicePort);
                var alicat = new cAlicatFlowControler();
                alicat.setSerialPort(first.ProgramPort);
                alicat.init();
                try
                {
                    Assert.True(WaitFor(() => !alicat.Error() && Math.Abs(alicat.getValue() - 480) < 0.5));
                    first.Dispose();   // the cable goes: reads fail
                    Assert.True(WaitFor(() => alicat.Error()));
                    // The new pair reuses number 31 and the controller is given no new port, so
                    // this checks that the controller reopens its port by itself.
                    using (var second = new PtyPair(31))
                    using (var device2 = new AlicatStandIn { MassFlow = 0.9 })
                    {
                        device2.Start(second.DevicePort);
                        Assert.True(WaitFor(() => !alicat.Error() && Math.Abs(alicat.getValue() - 900) < 0.5), "flow " + alicat.getValue());
                    }
                }
                finally { alicat.disconnect(); first.Dispose(); }
            }
        }

        [Fact]
        public void SensirionReadsLiveFlowFromItsStream()
        {
            using (var pty = new PtyPair(33))
            using (var device = new SensirionStandIn())
            {
                // The meter side runs at 19200 baud; with the default Raw the meter reads 2.0.
                device.Start(pty.DevicePort, 19200);
                var sensirion = new cSensirion();
                sensirion.setSerialPort(pty.ProgramPort);
                sensirion.init();
                try
                {
                    Assert.True(sensirion.isConnected());
                    Assert.True(WaitFor(() => Math.Abs(sensirion.getValue() - 2.0) < 1e-6), "flow " + sensirion.getValue());
                }
                finally { sensirion.disconnect(); }
            }
        }

        [Fact]
        public void SensirionReadsAgainAfterItsAdapterIsUnplugged()
        {
            var first = new PtyPair(33);
            using (var device1 = new SensirionStandIn())
            {
                device1.Start(first.DevicePort, 19200);
                var sensirion = new cSensirion();
                sensirion.setSerialPort(first.ProgramPort);
                sensirion.init();
                try
                {
                    Assert.True(WaitFor(() => Math.Abs(sensirion.getValue() - 2.0) < 1e-6));
                    first.Dispose();   // the cable goes: the reader, polling every 10 ms, meets failing reads
                    // The pause lets the reader meet the failing reads before the new pair
                    // appears.
                    Thread.Sleep(100);
                    using (var second = new PtyPair(33))
                    using (var device2 = new SensirionStandIn { Raw = 3 * 1232 })
                    {
                        device2.Start(second.DevicePort, 19200);
                        // Unlike the Alicat and MF700 tests, recovery here goes through an
                        // explicit connect call.
                        sensirion.connect();
                        // Raw counts are flow times 1232, so 3 * 1232 reads back as 3.0.
                        Assert.True(WaitFor(() => Math.Abs(sensirion.getValue() - 3.0) < 1e-6), "flow " + sensirion.getValue());
                    }
                }
                finally { sensirion.disconnect(); first.Dispose(); }
            }
        }

        [Fact]
        public void MTDModelCodesAreDecodedAndInvalidOnesRejected()
        {
            var model = new MTDModeling.cMTDModel();
            // Range "153" (positions 4-6) is 15 followed by 3 zeros; the separator is at position 7.
            Assert.True(model.setModel("FT0153/02101B23000"));
            // "153" gives 15 * 10^3 = 15000.
            Assert.Equal(15000.0, model.getRange(), 6);
            // The remaining fields decode to a standardisation temperature of 20 and the RS232
            // TEXNET interface.
            Assert.Equal(20.0, model.getTemperaturaDeStandarizacao());
            Assert.Equal(MTDModeling.cMTDModeling.eInterfaceComunicacao.eRS232_TEXNET, model.getInterfaceComunicacao());

            // With the separator moved to position 8 the code is invalid. The failed setModel must
            // leave the earlier model in place, so the range still reads 15000.
            Assert.False(model.setModel("FT00153/2101B23000"));
            // A '-' in place of '/' is rejected as well, here through the static check.
            Assert.False(MTDModeling.cMTDModel.isModelValid("FT0153-02101B23000"));
            Assert.Equal(15000.0, model.getRange(), 6);
        }

        [Fact]
        public void FlowUnitsConvertAndFormat()
        {
            // 2 L/min = 2000 cm³/min = 120000 cm³/h.
            Assert.Equal(120000.0, cFlow.Convert(2, eFlowUnit.eLPM, eFlowUnit.eCCH), 6);
            // 1 cm³/min = 60 cm³/h = 0.06 L/h.
            Assert.Equal(0.06, new cFlow { Flow = 1, Unit = eFlowUnit.eCCM }.Convert(eFlowUnit.eLPH), 9);
            Assert.Equal(1000f, cFlowUnit.Convert(1, eFlowUnits.eFUNIT_L_MIN, eFlowUnits.eFUNIT_ML_MIN), 3);
            Assert.Equal(60f, cFlowUnit.convertFlowUnit(1, eFlowUnits.eFUNIT_CM3_H), 4);
            // With the last argument true the string has a leading space, three decimals and the
            // unit name SL/min.
            Assert.Equal(" 12.500 SL/min", cFlowUnit.GetFlowString(12.5f, eFlowUnits.eFUNIT_L_MIN, 500, true));
        }

        // A REPi on one pty and a Sensirion meter reading 8 on another; range: 20 at 200 kPa, tolerance 0.2.
        static cFlowControl StartFlowControl(PtyPair repiPty, REPiStandIn repiDevice, PtyPair meterPty,
            SensirionStandIn meterDevice, out cREPi repi, out cSensirion meter)
        {
            // Starts both devices and connects both drivers, then waits for the REPi to report
            // eCONNECTED. It then builds a cFlowControl whose FlowRanges[0] maps flow 20 to 200000
            // Pa. repi and meter are passed out so each test can disconnect them in its finally.
            repiDevice.Start(repiPty.DevicePort, 9600);
            meterDevice.Start(meterPty.DevicePort, 19200);
            repi = new cREPi();
            repi.setSerialPort(repiPty.ProgramPort);
            repi.Init();
            repi.Connect();
            meter = new cSensirion();
            meter.setSerialPort(meterPty.ProgramPort);
            meter.init();
            // A lambda cannot capture an out parameter, so the wait reads a local copy of repi.
            var r = repi;
            Assert.True(WaitFor(() => r.ConnectionStatus == eConnectionStatus.eCONNECTED));
            var flowControl = new cFlowControl();
            flowControl.FlowRanges[0].Flow = 20;
            flowControl.FlowRanges[0].Pressure = 200000;
            flowControl.FlowRanges[0].Tolerance = 0.2;
            flowControl.init(repi, meter, new cDigitalIO());
            return flowControl;
        }

        [Fact]
        public void FlowControlHoldsTheFlowByMovingTheRegulatorSetpoint()
        {
            using (var repiPty = new PtyPair(34))
            using (var meterPty = new PtyPair(35))
            using (var repiDevice = new REPiStandIn())
            using (var meterDevice = new SensirionStandIn { Raw = 8 * 1232 })
            {
                var flowControl = StartFlowControl(repiPty, repiDevice, meterPty, meterDevice, out var repi, out var meter);
                try
                {
                    // setFlow only stores the target; the device setpoint stays 0 until go.
                    flowControl.setFlow(10);
                    Assert.Equal(0, repiDevice.Setpoint);
                    flowControl.go();
                    // With range 20 at 200 kPa, a target of 10 starts the regulator at 100 kPa,
                    // half the range pressure.
                    Assert.True(WaitFor(() => repiDevice.Setpoint == 100 && repiDevice.Running));
                    // Sending the first setpoint does not by itself make the loop stable.
                    Assert.False(flowControl.isStable());

                    // 8 measured for 10 wanted: 100 kPa * 10 / 8.
                    Assert.True(WaitFor(() => { flowControl.poll(); return repiDevice.Setpoint == 125; }));
                    // At 10 the reading is within tolerance 0.2 of the target, so the loop turns
                    // stable and the setpoint stays 125.
                    meterDevice.Raw = 10 * 1232;
                    // poll is called inside each wait because nothing else in this test drives the
                    // control loop.
                    Assert.True(WaitFor(() => { flowControl.poll(); return flowControl.isStable(); }));
                    Assert.Equal(125, repiDevice.Setpoint);

                    flowControl.pause();
                    Assert.True(WaitFor(() => repiDevice.Paused));
                    // Stopping ends the run, and isStable still reports true afterwards.
                    flowControl.stop();
                    Assert.True(WaitFor(() => !repiDevice.Running));
                    Assert.True(flowControl.isStable());
                }
                finally { repi.Disconnect(); meter.disconnect(); }
            }
        }

        [Fact]
        public void FlowControlSendsNoSetpointForAZeroReading()
        {
            using (var repiPty = new PtyPair(36))
            using (var meterPty = new PtyPair(37))
            using (var repiDevice = new REPiStandIn())
            using (var meterDevice = new SensirionStandIn { Raw = 8 * 1232 })
            {
                var flowControl = StartFlowControl(repiPty, repiDevice, meterPty, meterDevice, out var repi, out var meter);
                try
                {
                    flowControl.setFlow(10);
                    flowControl.go();
                    // Waits until both the REPi pressure and the meter reading are stable by their
                    // max-min rate, so the poll at 8 acts on settled values.
                    Assert.True(WaitFor(() => repiDevice.Setpoint == 100 && repi.PressureSensor.SignalStatistics.StableByMaxMinRate
                        && meter.SignalStatistics.StableByMaxMinRate));
                    flowControl.poll();   // out of tolerance at 8: a correction is due

                    // The sleep lets zero samples arrive, and Reset drops the earlier 8 readings
                    // from the statistics, so the next poll sees only zeros.
                    meterDevice.Raw = 0;
                    Thread.Sleep(100);
                    meter.SignalStatistics.Reset();
                    Assert.True(WaitFor(() => meter.getValue() == 0));
                    flowControl.poll();
                    // repi.Setpoint is in Pa where the device reports kPa (100000 against 100).
                    // Neither poll has moved it, and a zero reading must not scale it by 10 / 0.
                    Assert.Equal(100000f, repi.Setpoint);
                }
                finally { repi.Disconnect(); meter.disconnect(); }
            }
        }

        [Fact]
        public void FlowControlRunsThePausedRegulatorAgainOnGo()
        {
            using (var repiPty = new PtyPair(40))
            using (var meterPty = new PtyPair(41))
            using (var repiDevice = new REPiStandIn())
            using (var meterDevice = new SensirionStandIn { Raw = 10 * 1232 })
            {
                var flowControl = StartFlowControl(repiPty, repiDevice, meterPty, meterDevice, out var repi, out var meter);
                try
                {
                    flowControl.setFlow(10);
                    flowControl.go();
                    Assert.True(WaitFor(() => repiDevice.Setpoint == 100 && repiDevice.Running));
                    flowControl.pause();
                    Assert.True(WaitFor(() => repiDevice.Paused));
                    // go after pause must take the regulator out of pause and run it again,
                    // keeping the 100 kPa setpoint.
                    flowControl.go();
                    Assert.True(WaitFor(() => !repiDevice.Paused && repiDevice.Running), "the regulator stays paused");
                    Assert.Equal(100, repiDevice.Setpoint);
                }
                finally { repi.Disconnect(); meter.disconnect(); }
            }
        }

        [Fact]
        public void MTDConnectsReadsAndKeepsWhatIsWritten()
        {
            using (var pty = new PtyPair(38))
            using (var device = new MTDStandIn())
            {
                device.Start(pty.DevicePort);
                var mtd = new cMTD();
                mtd.setSerialPort(pty.ProgramPort);
                mtd.init();
                try
                {
                    // The default device reports flow 12.5, raw 34567 and temperature 23.5. Each
                    // set/get pair below writes through the driver and reads back from the device.
                    Assert.True(WaitFor(() => !mtd.Error() && mtd.getValue() == 12.5 && mtd.getRaw() == 34567), "flow " + mtd.getValue());
                    Assert.Equal(23.5f, mtd.temperature);
                    Assert.Equal(34567f, mtd.notFilteredRaw);

                    Assert.True(mtd.SetCoeficients(-20, 21.5f, new[] { 1.5f, -0.25f, 3e-4f }, false));
                    Assert.True(mtd.getCoeficients(out int zero, out float temperature, out float[] coefs, false));
                    Assert.Equal(new object[] { -20, 21.5f }, new object[] { zero, temperature });
                    Assert.Equal(new[] { 1.5f, -0.25f, 3e-4f }, coefs);

                    Assert.True(mtd.SetCurveConfig(100, -50, cMTD.eCurveType.eINTERPOLATION_QUADRATIC, 0.5f, 2, 1.1f, 0.9f, 7, 1.25f, 2));
                    Assert.True(mtd.getCurveConfig(out float pr, out float nr, out cMTD.eCurveType type, out float tc, out float z,
                        out float pf, out float nf, out uint flags, out float sf, out byte parts));
                    Assert.Equal(new object[] { 100f, -50f, cMTD.eCurveType.eINTERPOLATION_QUADRATIC, 0.5f, 2f, 1.1f, 0.9f, 7u, 1.25f, (byte)2 },
                        new object[] { pr, nr, type, tc, z, pf, nf, flags, sf, parts });

                    var linear = new LinearInterpolation.cLinearPart[25];
                    // Part k has A = k, B = 0.5 and Begin = 10k, so the last of the 25 parts reads
                    // back as 24, 0.5, 240.
                    for (int k = 0; k < linear.Length; k++) linear[k] = new LinearInterpolation.cLinearPart(k, 0.5, 10 * k);
                    Assert.True(mtd.setInterpolation(linear));
                    Assert.True(mtd.getInterpolation(out LinearInterpolation.cLinearPart[] linearBack));
                    Assert.Equal(25, linearBack.Length);
                    Assert.Equal(new[] { 24.0, 0.5, 240 }, new[] { linearBack[24].A, linearBack[24].B, linearBack[24].Begin });

                    // A quadratic part maps the constructor arguments 1, 2, 3, 4 to A, B, C and
                    // Begin.
                    Assert.True(mtd.setInterpolation(new[] { new QuadraticInterpolation.cQuadraticPart(1, 2, 3, 4) }));
                    Assert.True(mtd.getInterpolation(out QuadraticInterpolation.cQuadraticPart[] quadraticBack));
                    Assert.Equal(new[] { 1.0, 2, 3, 4 }, new[] { quadraticBack[0].A, quadraticBack[0].B, quadraticBack[0].C, quadraticBack[0].Begin });

                    Assert.True(mtd.getModel(out string model));
                    // Both this stored code and the one written next put the separator at position
                    // 8, which cMTDModel.setModel rejects above; mtd.setModel accepts it.
                    Assert.StartsWith("FT00153/2101B23000", model);
                    Assert.True(mtd.setModel("FT00203/1000500000"));
                    Assert.True(mtd.getModel(out model));
                    // The returned model keeps a NUL after the 18 characters, so it is compared by
                    // prefix.
                    Assert.StartsWith("FT00203/1000500000\0", model);
                    Assert.True(mtd.setSerialNumber("SN12345678"));
                    Assert.True(mtd.getSerialNumber(out string serial));
                    Assert.Equal("SN12345678", serial);
                    Assert.True(mtd.setProtocol(0, 1, 8, 4, 1, 0));
                    Assert.True(mtd.getProtocol(out int protocol, out int baud, out int resolution, out int factor, out int unit, out int mod));
                    Assert.Equal(new[] { 0, 1, 8, 4, 1, 0 }, new[] { protocol, baud, resolution, factor, unit, mod });
                    Assert.True(mtd.setI2CAddress(0x21));
                    Assert.True(mtd.getI2CAddress(out byte address));
                    Assert.Equal(0x21, address);
                    Assert.True(mtd.getVersion(out string version));
                    Assert.StartsWith("2.1.0", version);
                    Assert.True(mtd.getStatus(out uint fwChecksum, out uint fwCalculated));
                    Assert.Equal(0xC0FFEEu, fwChecksum);
                    Assert.False(device.Locked);
                    Assert.True(mtd.Save());
                    Assert.True(mtd.setLocked(true));
                    // Saves counts the device's saves: exactly the one Save call before locking.
                    Assert.True(device.Locked && device.Saves == 1);

                    // With no port set, connect has to find the device by itself, hence the longer
                    // 20000 ms wait.
                    mtd.disconnect();
                    mtd.setSerialPort(null);
                    mtd.connect();
                    Assert.True(WaitFor(() => !mtd.Error() && mtd.getValue() == 12.5, 20000));
                }
                finally { mtd.disconnect(); }
            }
        }

        [Fact]
        public void MF700ReadsEveryLineOfItsStreamAndReportsASilentDevice()
        {
            using (var pty = new PtyPair(39))
            using (var device = new MF700StandIn { Ripple = 5 })
            {
                device.Start(pty.DevicePort);
                var mf700 = new cMF700();
                mf700.setSerialPort(pty.ProgramPort);
                mf700.init();
                try
                {
                    // 17.345 and 7.345 alternate; a reader losing every second line sees only one of them.
                    Assert.True(WaitFor(() => !mf700.Error() && Math.Abs(mf700.getValue() - 12.345) < 0.1), "flow " + mf700.getValue());
                    // Silent stops the stream, and the driver must report Error once lines stop
                    // arriving.
                    device.Silent = true;
                    Assert.True(WaitFor(() => mf700.Error()));
                }
                finally { mf700.disconnect(); }
            }
        }

        [Fact]
        public void MF700ReadsAgainOnceItsDeviceIsPluggedBackIn()
        {
            // Created outside the using blocks so the driver outlives its first pty and device.
            var mf700 = new cMF700();
            using (var pty = new PtyPair(39))
            using (var device = new MF700StandIn())
            {
                device.Start(pty.DevicePort);
                mf700.setSerialPort(pty.ProgramPort);
                mf700.init();
                Assert.True(WaitFor(() => !mf700.Error() && Math.Abs(mf700.getValue() - 12.345) < 1e-3));
            }   // unplugged: the cable and the device go while the meter polls
            try
            {
                Assert.True(WaitFor(() => mf700.Error()));
                // The new pair reuses number 39 and no port or connect call is given, so reading
                // 2.5 shows the driver reopening by itself.
                using (var pty = new PtyPair(39))
                using (var device = new MF700StandIn { Flow = 2.5 })
                {
                    device.Start(pty.DevicePort);
                    Assert.True(WaitFor(() => !mf700.Error() && Math.Abs(mf700.getValue() - 2.5) < 1e-3), "flow " + mf700.getValue());
                }
            }
            finally { mf700.disconnect(); }
        }

        [Fact]
        public void MF700MovesToAnotherPortWhileConnected()
        {
            using (var first = new PtyPair(30))
            using (var second = new PtyPair(31))
            using (var device1 = new MF700StandIn())
            using (var device2 = new MF700StandIn { Flow = 2.5 })
            {
                device1.Start(first.DevicePort);
                device2.Start(second.DevicePort);
                var mf700 = new cMF700();
                mf700.setSerialPort(first.ProgramPort);
                mf700.init();
                try
                {
                    Assert.True(WaitFor(() => Math.Abs(mf700.getValue() - 12.345) < 1e-3));
                    // Switching ports while connected must move reading to the second device,
                    // which reads 2.5.
                    mf700.setSerialPort(second.ProgramPort);
                    Assert.True(WaitFor(() => Math.Abs(mf700.getValue() - 2.5) < 1e-3), "flow " + mf700.getValue());
                }
                finally { mf700.disconnect(); }
            }
        }
    }
}
