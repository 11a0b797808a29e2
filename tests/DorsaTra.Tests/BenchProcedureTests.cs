/*
 * Drives the pressure adjust and calibration procedures end to end. A REPiStandIn served through
 * cREPi acts as the bench regulator. BenchUnit devices, answered by cREPiTEXNet drivers, take
 * their pressure from the bench pressure times 1000. Run plays the caller: it feeds the reference
 * sensor from the bench and polls the procedure until it stops. The valves go through cUSBRelay,
 * whose relay states are read back from RelaysEnumerator.Board, so each run also checks that all
 * channels end off. Two more tests cover refitting stored points offline and the standard's
 * certificate-error interpolation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Devices;
using UsbRelayNet.RelayLib;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    /// <summary>
    /// Bench adjust and calibration procedures (issue 7) against the stand-ins on ptys 80-89: a REPi
    /// stand-in is the bench regulator, REPiTEXNet stand-ins are the units, whose pressure follows
    /// the bench; the caller feeds the reference sensor with the bench pressure.
    /// </summary>
    public class BenchProcedureTests
    {
        /// <summary>Unit on the bench: reads the bench pressure, can refuse one opcode.</summary>
        class BenchUnit : REPiTEXNetStandIn
        {
            /// <summary>
            /// Reads 0 until a test wires it to the bench.
            /// </summary>
            public Func<float> BenchPressure = () => 0;
            public BenchUnit(char refused = '\0')
            {
                // A handler that answers the opcode with null is how this unit refuses that one
                // command. The character '\0' leaves all commands answered.
                if (refused != '\0') On(refused, p => null);
            }
            /// <summary>
            /// Runs on each device tick, so the unit's pressure tracks the bench with no further
            /// wiring.
            /// </summary>
            protected override void OnTick() { Pressure = BenchPressure(); }
        }

        static cREPiTEXNet Connect(PtyPair pty, BenchUnit device)
        {
            device.Start(pty.DevicePort);
            var unit = new cREPiTEXNet { SerialPort = pty.ProgramPort };
            unit.Connect();
            // Fails the test if the driver does not reach eCONNECTED within WaitFor's default
            // time.
            Assert.True(WaitFor(() => unit.ConnectionStatus == eConnectionStatus.eCONNECTED));
            return unit;
        }

        /// <summary>Regulator on pty 80 with a short stability time, as the caller configures it.</summary>
        static cREPi Regulator(PtyPair pty, REPiStandIn device)
        {
            // The regulator talks at 9600 baud; the BenchUnits keep the default rate.
            device.Start(pty.DevicePort, 9600);
            var repi = new cREPi();
            repi.PressureSensor.SignalStatistics.TimeToConsiderStable = 100;
            repi.setSerialPort(pty.ProgramPort);
            repi.Init();
            repi.Connect();
            Assert.True(WaitFor(() => repi.ConnectionStatus == eConnectionStatus.eCONNECTED));
            return repi;
        }

        /// <summary>The caller's loop: feeds the reference and polls until the run ends.</summary>
        static void Run(Func<bool> running, Action poll, cPressureSensor reference, REPiStandIn bench, int ms = 60000)
        {
            var clock = Stopwatch.StartNew();
            // Stops when the procedure ends or the time limit passes. A timeout is not asserted
            // here; it only shows up in the result asserts that follow.
            while (running() && clock.ElapsedMilliseconds < ms)
            {
                // The bench pressure is multiplied by 1000 before it reaches the reference sensor,
                // the same scale the BenchUnits use, so the reference and the units agree.
                reference.ProcessPressure((float)(bench.Pressure * 1000));
                poll();
                Thread.Sleep(20);
            }
        }

        static float CurveFloat(BenchUnit device, int sensor, int curve, int field)
        {
            // Field n is the float at byte 4n of one curve part. The refit test shows field 0 is
            // the squared term, field 1 the linear term and field 2 the constant, and bytes 12 to
            // 15 hold the part's start as an Int32.
            return BitConverter.ToSingle(device.Curves[(byte)sensor][curve], 4 * field);
        }

        [Fact]
        public void AdjustFitsAndWritesEachUnitAndReportsAFailedWrite()
        {
            using (var ptyBench = new PtyPair(80))
            using (var ptyA = new PtyPair(81))
            using (var ptyB = new PtyPair(82))
            using (var bench = new REPiStandIn())
            using (var deviceA = new BenchUnit())
            using (var deviceB = new BenchUnit('E') { SerialNumber = "TX000000002" })
            {
                // Both units follow the same bench, so they see identical pressures during the
                // run.
                deviceA.BenchPressure = deviceB.BenchPressure = () => (float)(bench.Pressure * 1000);
                var repi = Regulator(ptyBench, bench);
                var unitA = Connect(ptyA, deviceA);
                var unitB = Connect(ptyB, deviceB);
                try
                {
                    var valves = new cUSBRelay();
                    valves.Init();
                    var seen = new HashSet<int>();
                    valves.PropertyChanged += (s, e) => seen.Add(valves.Output);
                    var proc = new cPressureAdjustProcedure
                    {
                        DigitalOutput = valves,
                        PressureRegulator = repi,
                        ReferenceSensor = new cPressureSensor(),
                        Configuration = new cREPiTEXNetProperties { Model = "REPi-605-20/0000-3" },
                    };
                    // Ranges are in Pa: +600 kPa and -60 kPa.
                    proc.Configuration.LocalSensorProperties.PositiveRange = 600000;
                    proc.Configuration.LocalSensorProperties.NegativeRange = -60000;
                    proc.Add(unitA);
                    proc.Add(unitB);
                    int finished = 0;
                    proc.OnFinish += (s, e) => finished++;

                    proc.Start(ePressureAdjustDirection.eBIDIRECTIONAL, cREPiTEXNetConstants.LocalSensorID);
                    Run(proc.IsRunning, proc.Poll, proc.ReferenceSensor, bench);

                    Assert.Equal(1, finished);
                    Assert.Equal(ePressureAdjustStep.eDONE, proc.AdjustStep);
                    var adjA = proc.REPiTEXNetToAdjust[0];
                    Assert.Equal(ePressureAdjustStatus.eDONE, adjA.AdjustStatus);
                    // The adjusted reference points run from 0 to 500 kPa in 100 kPa steps. These
                    // are the points the procedure chose, not points set by the test.
                    Assert.Equal(new float[] { 0, 100000, 200000, 300000, 400000, 500000 },
                        adjA.LocalSensorAdjustedPoints.Select(p => p.ReferencePressure).ToArray());
                    // Adjust sets the adjust flags but does not approve; in the calibration test,
                    // approval comes from calibration.
                    Assert.True(unitA.PositiveAdjustOK && unitA.NegativeAdjustOK && !unitA.Approved);
                    // Written to the unit: 4 quadratic parts of raw (10 counts/Pa above the zero raw)
                    // to Pa, the curve info with the configured (negative) negative range, then saved.
                    Assert.Equal(4, deviceA.Curves[1].Count);
                    for (int i = 0; i < 4; i++)
                        Assert.Equal(0.1f, CurveFloat(deviceA, 1, i, 1), 4);
                    Assert.Equal(-60000f, BitConverter.ToSingle(deviceA.CurveInfo[1], 5));
                    // Zero raw is read as an Int32 at byte 21 of the curve info, and the part
                    // count as byte 37.
                    Assert.Equal(100125, BitConverter.ToInt32(deviceA.CurveInfo[1], 21));
                    Assert.Equal(4, deviceA.CurveInfo[1][37]);
                    Assert.True(deviceA.Saves >= 1);
                    Assert.Equal("REPi-605-20/0000-3", deviceA.Model);
                    // Unit B refused the curve info: reported as an error, its adjust flags false.
                    Assert.Equal(ePressureAdjustStatus.eERROR, proc.REPiTEXNetToAdjust[1].AdjustStatus);
                    Assert.False(unitB.PositiveAdjustOK || unitB.NegativeAdjustOK);
                    // Valves: positive valve (bit 7) with exhaust (bit 5) shut, then venting.
                    Assert.Contains(128, seen);
                    Assert.Contains(128 | 32, seen);
                    // Every relay is off once the run ends.
                    Assert.DoesNotContain(true, RelaysEnumerator.Board.Channels);
                }
                finally { unitA.Disconnect(); unitB.Disconnect(); repi.Disconnect(); }
            }
        }

        [Fact]
        public void StoredPointsAreRefittedAndResent()
        {
            using (var pty = new PtyPair(83))
            using (var device = new BenchUnit())
            {
                var unit = Connect(pty, device);
                try
                {
                    // Raw 1000 at zero; above it the reference is 0.5 x + 0.0001 x² of the raw counts x.
                    var adjust = new cREPiTEXNetToAdjust(unit);
                    // Check of the stated curve with x = raw - 1000: x = 1000 gives 500 + 100 =
                    // 600, x = 2000 gives 1000 + 400 = 1400, and x = 3000 gives 1500 + 900 = 2400.
                    // The fit therefore works on counts above the zero-reference raw.
                    float[] raw = { 1000, 2000, 3000, 4000 }, reference = { 0, 600, 1400, 2400 };
                    for (int i = 0; i < 4; i++)
                        adjust.LocalSensorAdjustedPoints.Add(new cPressureAdjustedPoint(i * 1000, reference[i], reference[i], raw[i], 20 + i, i));

                    Assert.True(adjust.CalcCoeficients(cREPiTEXNetConstants.LocalSensorID));
                    Assert.True(adjust.SendCoefs());

                    // The data are exactly quadratic, so both parts get the same coefficients and
                    // differ only in their start raw, 0 and 1000.
                    Assert.Equal(2, device.Curves[1].Count);
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(0.0001f, CurveFloat(device, 1, i, 0), 7);
                        Assert.Equal(0.5f, CurveFloat(device, 1, i, 1), 5);
                        Assert.Equal(0f, CurveFloat(device, 1, i, 2), 2);
                        Assert.Equal(i * 1000, BitConverter.ToInt32(device.Curves[1][i], 12));
                    }
                    // The mean of the fifth constructor argument, (20 + 21 + 22 + 23) / 4 = 21.5,
                    // is stored as a float at byte 13.
                    Assert.Equal(21.5f, BitConverter.ToSingle(device.CurveInfo[1], 13));
                    Assert.Equal(1000, BitConverter.ToInt32(device.CurveInfo[1], 21));
                    Assert.Equal(2, device.CurveInfo[1][37]);
                    // One send saves exactly once.
                    Assert.Equal(1, device.Saves);
                }
                finally { unit.Disconnect(); }
            }
        }
    

        [Fact]
        public void CalibrationJudgesEachPointAndApprovesBothDirectionsOfANegativeModel()
        {
            const string negativeModel = "REPi-605-20/0000-3";   // remote sensor and vacuum regulation
            using (var ptyBench = new PtyPair(84))
            using (var ptyA = new PtyPair(85))
            using (var ptyB = new PtyPair(86))
            using (var bench = new REPiStandIn())
            using (var deviceA = new BenchUnit { Model = negativeModel })
            using (var deviceB = new BenchUnit { Model = negativeModel, SerialNumber = "TX000000002", SensorOffset = 1000 })
            {
                deviceA.BenchPressure = deviceB.BenchPressure = () => (float)(bench.Pressure * 1000);
                var repi = Regulator(ptyBench, bench);
                var unitA = Connect(ptyA, deviceA);
                var unitB = Connect(ptyB, deviceB);
                try
                {
                    var valves = new cUSBRelay();
                    valves.Init();
                    var proc = new cPressureCalibrationProcedure
                    {
                        DigitalOutput = valves,
                        PressureRegulator = repi,
                        ReferenceSensor = new cPressureSensor(),
                    };
                    proc.Add(unitA);
                    proc.Add(unitB);
                    var calA = proc.REPiTEXNetToCalibrate[0];
                    var calB = proc.REPiTEXNetToCalibrate[1];

                    // Positive run over the default points (tolerance 0.25 %): A reads 12.5 Pa high and
                    // passes; B reads 1000 Pa high, 1 % at 100 kPa, and fails.
                    proc.Start(ePressureCalibrationDirection.ePOSITIVE, cREPiTEXNetConstants.LocalSensorID);
                    Run(proc.IsRunning, proc.Poll, proc.ReferenceSensor, bench);
                    // The run's overall result fails when any one unit fails, even though A
                    // passed.
                    Assert.Equal(ePressureCalibrationStep.eDONE_FAIL, proc.CalibrationStep);
                    Assert.Equal(6, calA.LocalSensorCalibratedPoints.Count);
                    foreach (var p in calA.LocalSensorCalibratedPoints)
                        Assert.InRange(p.Error, (p.PressureSetpoint == 0 ? 0 : 12.5 / p.PressureSetpoint) - 1e-5, (p.PressureSetpoint == 0 ? 0 : 12.5 / p.PressureSetpoint) + 1e-5);
                    // Point 1 of B: 1000 / 100000 = 0.01.
                    Assert.InRange(calB.LocalSensorCalibratedPoints[1].Error, 0.0099, 0.0101);
                    Assert.Equal(ePressureCalibrationStatus.eDONE_SUCCESS, calA.CalibrationStatus);
                    Assert.Equal(ePressureCalibrationStatus.eDONE_FAIL, calB.CalibrationStatus);
                    // A model with negative regulation is not approved on the positive side alone.
                    Assert.True(unitA.PositiveCalibrationOK && !unitA.Approved);
                    Assert.False(unitB.PositiveCalibrationOK);

                    // Negative run, both sensors: the zero point is local only, -50 kPa takes both.
                    proc.CalibrationPoints.Add(new cCalibrationPressurePoint(-50000, true, true, 0, 200, 100, 100, 200, 0.0025f));
                    proc.Start(ePressureCalibrationDirection.eNEGATIVE, cREPiTEXNetConstants.LocalSensorID | cREPiTEXNetConstants.RemoteSensorID);
                    Run(proc.IsRunning, proc.Poll, proc.ReferenceSensor, bench);
                    // Points accumulate across runs: 6 from the positive run plus the zero and -50
                    // kPa points from this run make 8.
                    Assert.Equal(8, calA.LocalSensorCalibratedPoints.Count);
                    Assert.Equal(-50000f, calA.RemoteSensorCalibratedPoints.Single().PressureSetpoint);
                    // With both directions passed, A is now approved.
                    Assert.True(unitA.NegativeCalibrationOK && unitA.Approved);
                    Assert.False(unitB.NegativeCalibrationOK || unitB.Approved);
                    Assert.DoesNotContain(true, RelaysEnumerator.Board.Channels);
                }
                finally { unitA.Disconnect(); unitB.Disconnect(); repi.Disconnect(); }
            }
        }

        [Fact]
        public void StandardErrorIsInterpolatedBetweenCertificatePoints()
        {
            var standard = new cStandardCal();
            standard.CalPoints.Add(new cCalPoint { Value = 0, Error = 0.1 });
            standard.CalPoints.Add(new cCalPoint { Value = 100, Error = 0.3 });
            standard.CalPoints.Add(new cCalPoint { Value = 200, Error = -0.1 });
            // Linear between certificate points. At 50: halfway from 0.1 to 0.3 gives 0.2. At 150:
            // halfway from 0.3 to -0.1 gives 0.1.
            Assert.Equal(0.2, standard.getError(50), 9);
            Assert.Equal(0.1, standard.getError(150), 9);
            standard.CalPoints[2].Error = 0.5;   // an edited certificate point reshapes the curve
            // After the edit, 150 lies halfway from 0.3 to 0.5, giving 0.4.
            Assert.Equal(0.4, standard.getError(150), 9);

            // A standard saved and read back keeps its curve and follows new points.
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, standard);
            stream.Position = 0;
            var restored = (cStandardCal)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(0.4, restored.getError(150), 9);
            restored.CalPoints.Add(new cCalPoint { Value = 300, Error = 1.5 });
            // A point added after deserialising is used: 250 lies halfway from 0.5 to 1.5, giving
            // 1.0.
            Assert.Equal(1.0, restored.getError(250), 9);
        }
    }
}
