/*
 * Checks the cREPi and cAdditel pressure regulators against REPiStandIn and AdditelStandIn devices
 * on PtyPair links at 9600 baud. The device side reports pressures in kPa and the regulators
 * expose them in Pa, so a device pressure of 100 is expected as 100000f. The tests cover
 * connecting on a named port and with a null port, range checks at connect, setpoint and run,
 * pause and stop, moving to another port while connected, recovering after the port fails, and
 * polling through odd Additel answers. The last two tests put the regulator controls on a shown
 * Form and check that their bindings and labels follow the regulator. Every regulator is
 * disconnected in a finally block so a failed assertion does not leave its task running.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Devices;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    public class RegulatorTests
    {
        /// <summary>
        /// True only for eCONNECTED; any other status counts as not connected.
        /// </summary>
        static bool Connected(cPressureRegulator r) => r.ConnectionStatus == eConnectionStatus.eCONNECTED;

        /// <summary>From now on, whether the link status has changed (dropped or reconnecting).</summary>
        static Func<bool> StatusChanges(cPressureRegulator r)
        {
            // The flag lives in the closure and is only ever or-ed with true, so once any
            // ConnectionStatus change is seen the returned function keeps answering true.
            bool changed = false;
            r.PropertyChanged += (s, e) => changed |= e.PropertyName == "ConnectionStatus";
            return () => changed;
        }

        [Fact]
        public void REPiConnectsOnNamedPortAndAutoAndReadsPressure()
        {
            using (var pty = new PtyPair(20))
            using (var device = new REPiStandIn { Running = true, Setpoint = 100, Pressure = 100 })
            {
                device.Start(pty.DevicePort, 9600);
                var repi = new cREPi();
                // The order used throughout is setSerialPort, then Init, then Connect; Init comes
                // before Connect in every test here.
                repi.setSerialPort(pty.ProgramPort);
                repi.Init();
                repi.Connect();
                try
                {
                    Assert.True(WaitFor(() => Connected(repi) && repi.PressureSensor.UnfilteredPressure == 100000f));
                    repi.Disconnect();
                    // After disconnecting, a null port makes Connect look for the device itself,
                    // which is given a longer wait than the named-port connect.
                    repi.setSerialPort(null);
                    repi.Connect();
                    Assert.True(WaitFor(() => Connected(repi), 20000));
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void REPiConnectWithTargetRangeRejectsAnotherRange()
        {
            using (var pty = new PtyPair(21))
            using (var device = new REPiStandIn { Running = true, Setpoint = 100, Pressure = 100 })
            {
                device.Start(pty.DevicePort, 9600);
                var repi = new cREPi();
                repi.setSerialPort(pty.ProgramPort);
                repi.Init();
                // Connect is given a range of 500 that the device does not match, so after 1.5 s
                // no pressure may have been taken over (it stays 0) and Error must report the
                // rejection.
                repi.Connect(500);
                try
                {
                    Thread.Sleep(1500);
                    Assert.Equal(0f, repi.PressureSensor.UnfilteredPressure);
                    Assert.True(repi.Error());
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void REPiSetpointGoPauseStopAndReachSetpoint()
        {
            using (var pty = new PtyPair(22))
            using (var device = new REPiStandIn { Unanswered = "G" })   // the first run command is lost: sent again, the link kept
            {
                device.Start(pty.DevicePort, 9600);
                var repi = new cREPi();
                repi.setSerialPort(pty.ProgramPort);
                repi.Init();
                repi.Connect();
                try
                {
                    Assert.True(WaitFor(() => Connected(repi)));
                    // Watching starts only after the link is up, so the status changes of
                    // connecting itself are not counted.
                    var dropped = StatusChanges(repi);
                    // 300000 Pa here must arrive at the device as 300, the kPa value.
                    repi.Setpoint = 300000;
                    Assert.True(WaitFor(() => repi.isRegulating() && device.Setpoint == 300));
                    // The run command that the device leaves unanswered must be sent again without
                    // the link being dropped or reconnected.
                    Assert.False(dropped());
                    // ReachSetpoint is checked together with a reading within 8000 Pa of the
                    // 300000 Pa setpoint.
                    Assert.True(WaitFor(() => repi.ReachSetpoint && Math.Abs(repi.PressureSensor.Pressure - 300000) <= 8000));
                    repi.Pause();
                    Assert.True(WaitFor(() => !repi.isRegulating() && device.Paused));
                    repi.Stop();
                    // After stop the device is no longer running and the reading falls to 0, and
                    // ReachSetpoint must then be false.
                    Assert.True(WaitFor(() => !device.Running && repi.PressureSensor.UnfilteredPressure == 0));
                    Assert.False(repi.ReachSetpoint);
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void SetSerialPortWhileConnectedMovesToTheNewPort()
        {
            using (var pty1 = new PtyPair(23))
            using (var pty2 = new PtyPair(24))
            using (var repi1 = new REPiStandIn { Running = true, Setpoint = 100, Pressure = 100 })
            using (var repi2 = new REPiStandIn { Running = true, Setpoint = 200, Pressure = 200 })
            using (var adt1 = new AdditelStandIn { Pressure = 100 })
            using (var adt2 = new AdditelStandIn { Pressure = 200 })
            {
                // The same steps run once for a cREPi and once for a cAdditel, each with its own
                // pair of devices, one at 100 kPa and one at 200 kPa, so the pressure read tells
                // which port is in use.
                foreach (var pair in new[] { Tuple.Create((cPressureRegulator)new cREPi(), (DeviceStandIn)repi1, (DeviceStandIn)repi2),
                                             Tuple.Create((cPressureRegulator)new cAdditel(), (DeviceStandIn)adt1, (DeviceStandIn)adt2) })
                {
                    cPressureRegulator regulator = pair.Item1;
                    pair.Item2.Start(pty1.DevicePort, 9600);
                    pair.Item3.Start(pty2.DevicePort, 9600);
                    regulator.setSerialPort(pty1.ProgramPort);
                    regulator.Init();
                    regulator.Connect();
                    try
                    {
                        Assert.True(WaitFor(() => Connected(regulator) && regulator.PressureSensor.UnfilteredPressure == 100000f));
                        // Changing the port while connected must move the regulator to pty2
                        // without an explicit Disconnect and Connect; the 200000 Pa reading shows
                        // it reads from the second device.
                        regulator.setSerialPort(pty2.ProgramPort);
                        Assert.True(WaitFor(() => Connected(regulator) && regulator.PressureSensor.UnfilteredPressure == 200000f));
                    }
                    finally { regulator.Disconnect(); }
                    // Both devices of this pass are disposed before the next pass starts its own
                    // devices on the same two device ports.
                    pair.Item2.Dispose();
                    pair.Item3.Dispose();
                }
            }
        }

        [Fact]
        public void RegulatorsReconnectWhenTheCableIsPluggedBackIn()
        {
            foreach (var pair in new[] { Tuple.Create((cPressureRegulator)new cREPi(), (Func<double, DeviceStandIn>)(p => new REPiStandIn { Running = true, Setpoint = p, Pressure = p })),
                                         Tuple.Create((cPressureRegulator)new cAdditel(), (Func<double, DeviceStandIn>)(p => new AdditelStandIn { Pressure = p })) })
            {
                cPressureRegulator regulator = pair.Item1;
                // The pair is created inside the loop and not in a using block because it is
                // replaced mid-test; the finally block disposes whichever pair and device are
                // current.
                var pty = new PtyPair(29);
                var device = pair.Item2(100);
                device.Start(pty.DevicePort, 9600);
                regulator.setSerialPort(pty.ProgramPort);
                regulator.Init();
                regulator.Connect();
                try
                {
                    Assert.True(WaitFor(() => Connected(regulator) && regulator.PressureSensor.UnfilteredPressure == 100000f));
                    // Unplugged while polling (the port fails), then plugged into another unit.
                    pty.Dispose();
                    device.Dispose();
                    // A new pair with the same number and a device at 200 kPa: the regulator is
                    // not told of any new port, so reading 200000 Pa shows it reconnected on its
                    // own.
                    pty = new PtyPair(29);
                    device = pair.Item2(200);
                    device.Start(pty.DevicePort, 9600);
                    Assert.True(WaitFor(() => Connected(regulator) && regulator.PressureSensor.UnfilteredPressure == 200000f));
                }
                finally
                {
                    regulator.Disconnect();
                    device.Dispose();
                    pty.Dispose();
                }
            }
        }

        [Fact]
        public void AdditelConnectsOnNamedPortAndAutoAndReadsPressureInPa()
        {
            using (var pty = new PtyPair(25))
            using (var device = new AdditelStandIn { Pressure = 250 })
            {
                device.Start(pty.DevicePort, 9600);
                var additel = new cAdditel();
                additel.setSerialPort(pty.ProgramPort);
                additel.Init();
                additel.Connect();
                try
                {
                    Assert.True(WaitFor(() => Connected(additel) && additel.PressureSensor.UnfilteredPressure == 250000f));
                    // The regulator has set the device's unit to KPA while connecting.
                    Assert.Equal("KPA", device.Unit);
                    // Answers end with NUL and LF: none is lost, so no request times out.
                    Assert.False(WaitFor(() => additel.Error(), 2500));
                    additel.Disconnect();
                    additel.setSerialPort(null);
                    additel.Connect();
                    // After a reconnect with a null port the link must come up with no error
                    // raised.
                    Assert.True(WaitFor(() => Connected(additel) && !additel.Error(), 20000));
                }
                finally { additel.Disconnect(); }
            }
        }

        /// <summary>A cAdditel on this pair, its task started, not yet connected.</summary>
        static cAdditel Additel(PtyPair pty, AdditelStandIn device)
        {
            // The device is started first so the regulator finds it answering; Connect is left to
            // the caller so a test can set the setpoint or a range before connecting.
            device.Start(pty.DevicePort, 9600);
            var additel = new cAdditel();
            additel.setSerialPort(pty.ProgramPort);
            additel.Init();
            return additel;
        }

        [Fact]
        public void AdditelKeepsPollingThroughAnswersWithEmptyOrMissingFields()
        {
            using (var pty = new PtyPair(29))
            using (var device = new AdditelStandIn { SerialNumber = "", Pressure = 250 })
            {
                var additel = Additel(pty, device);
                additel.Connect();
                try
                {
                    Assert.True(WaitFor(() => Connected(additel) && additel.PressureSensor.UnfilteredPressure == 250000f));
                    var dropped = StatusChanges(additel);
                    // A reading without its unit; an empty reading before the unit.
                    foreach (var reading in new[] { "300.000", ":KPA" })
                    {
                        // The device sends this answer once in place of a normal reading and then
                        // clears NextReading, which is awaited before the pressure is changed.
                        device.NextReading = reading;
                        Assert.True(WaitFor(() => device.NextReading == null));
                        device.Pressure += 50;
                        // The next normal reading, 50 kPa higher each time, must come through
                        // scaled by 1000, which shows polling went on after the odd answer.
                        Assert.True(WaitFor(() => additel.PressureSensor.UnfilteredPressure == device.Pressure * 1000));
                    }
                    // Neither odd answer may have caused a drop or a reconnect.
                    Assert.False(dropped());
                }
                finally { additel.Disconnect(); }
            }
        }

        [Fact]
        public void AdditelConnectWithTargetRangeSetsTheRegulationBand()
        {
            using (var pty = new PtyPair(29))
            using (var device = new AdditelStandIn { Unit = "KPA", Pressure = 250 })
            {
                var additel = Additel(pty, device);
                additel.Setpoint = 245000;
                // Worked example: 1 % of 300 kPa is 3 kPa, or 3000 Pa; the reading of 250000 Pa is
                // 5000 Pa from the 245000 Pa setpoint, outside the band, so ReachSetpoint must
                // stay false.
                additel.Connect(300);   // kPa: the band is 1 % of 300 kPa
                try
                {
                    Assert.True(WaitFor(() => Connected(additel) && Math.Abs(additel.PressureSensor.Pressure - 250000) < 10));
                    Assert.False(additel.ReachSetpoint);
                }
                finally { additel.Disconnect(); }
            }
        }

        [Fact]
        public void AdditelStableFlagFollowsThePressure()
        {
            using (var pty = new PtyPair(26))
            using (var device = new AdditelStandIn { Unit = "KPA", Pressure = 250 })
            {
                device.Start(pty.DevicePort, 9600);
                var additel = new cAdditel();
                additel.setSerialPort(pty.ProgramPort);
                additel.Init();
                additel.Connect();
                try
                {
                    // With a constant pressure the sensor must report Stable within 5 s; a jump
                    // from 250 to 300 kPa must clear it within 1 s.
                    Assert.True(WaitFor(() => additel.PressureSensor.Stable, 5000));
                    device.Pressure = 300;
                    Assert.True(WaitFor(() => !additel.PressureSensor.Stable, 1000));
                }
                finally { additel.Disconnect(); }
            }
        }

        /// <summary>
        /// Searches all nested controls by name and takes the first match; it throws if none is
        /// found.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];

        [Fact]
        public void PressureRegulatorControlConnectsFromThePortListAndShowsTheChosenUnit()
        {
            using (var pty = new PtyPair(27))
            using (var device = new REPiStandIn { Running = true, Setpoint = 100, Pressure = 100 })
            using (var form = new Form())
            {
                device.Start(pty.DevicePort, 9600);
                var ctrl = new ctrlPressureRegulator { Dock = DockStyle.Fill };
                ctrl.DorsaTraParameters = new cDorsaTraParameters { PressureUnit = ePressureUnits.ePUNIT_KPA };
                ctrl.PressureRegulator = new cREPi();
                form.Controls.Add(ctrl);
                form.Show();
                var combo = Find<ComboBox>(ctrl, "comboSerial");
                var button = Find<Button>(ctrl, "btnConnect");
                // The non-public drop-down handler is invoked directly because it is what fills
                // the port list; the list must then start with AUTO, and the program port is
                // chosen from it.
                typeof(ctrlPressureRegulator).GetMethod("ComboSerial_DropDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(ctrl, new object[] { combo, EventArgs.Empty });
                Assert.Equal("AUTO", combo.Items[0]);
                combo.SelectedItem = pty.ProgramPort;
                // The button's ImageIndex is expected at 1 right after the click, at 2 once
                // connected and refreshed, and back at 0 after the second click disconnects.
                button.PerformClick();
                try
                {
                    Assert.Equal(1, button.ImageIndex);
                    Assert.True(WaitFor(() => Connected(ctrl.PressureRegulator) && ctrl.PressureRegulator.PressureSensor.UnfilteredPressure == 100000f));
                    ctrl.PressureRegulator.Setpoint = 150000;
                    // A setpoint of 150000 Pa reaches the device as 150 kPa.
                    Assert.True(WaitFor(() => device.Setpoint == 150));
                    // Labels and the checkbox are only checked after an explicit RefreshControls.
                    ctrl.RefreshControls();
                    Assert.Equal(2, button.ImageIndex);
                    Assert.True(Find<CheckBox>(ctrl, "chkConnected").Checked);
                    Assert.EndsWith(" kPa", Find<Label>(ctrl, "lblPressure").Text);
                    // The setpoint label is shown in kPa, the unit of the control's parameters, so
                    // 150000 Pa shows as 150 to within three decimal places.
                    Assert.Equal(150.0, double.Parse(Find<Label>(ctrl, "lblSetpoint").Text.Replace(" kPa", "")), 3);
                }
                finally { button.PerformClick(); }
                Assert.Equal(0, button.ImageIndex);
            }
        }

        [Fact]
        public void SetupControlsEditTheRegulatorAndShowLiveReadings()
        {
            using (var pty = new PtyPair(28))
            using (var device = new REPiStandIn { Running = true, Setpoint = 100, Pressure = 100 })
            using (var form = new Form())
            {
                device.Start(pty.DevicePort, 9600);
                var repi = new cREPi();
                // Both setup controls edit the same cREPi, so a value written through one must
                // show in the other.
                var setup = new ctrlPressureRegulatorSetup { PressureRegulator = repi, Dock = DockStyle.Left };
                var repiSetup = new ctrlREPIiSetup { REPi = repi, Dock = DockStyle.Right };
                repiSetup.DorsaTraParameters.PressureUnit = ePressureUnits.ePUNIT_KPA;
                form.Controls.Add(setup);
                form.Controls.Add(repiSetup);
                form.Show();
                repi.setSerialPort(pty.ProgramPort);
                repi.Init();
                repi.Connect();
                try
                {
                    var tolerance = Find<TextBox>(setup, "edtTolerance");
                    tolerance.Text = (0.05).ToString();
                    // WriteValue pushes the text box into the bound property as leaving the box
                    // would, so the regulator must hold the typed values right after.
                    tolerance.DataBindings["Text"].WriteValue();
                    var window = Find<TextBox>(repiSetup, "edtWindow");
                    window.Text = "20";
                    window.DataBindings["Text"].WriteValue();
                    Assert.Equal(0.05f, repi.Tolerance);
                    Assert.Equal(20u, repi.PressureSensor.SignalStatistics.Window);
                    // Each control shows what the other, or code, wrote; leaving a box keeps it.
                    Assert.Equal(0.05f.ToString(), Find<TextBox>(repiSetup, "edtTolerance").Text);
                    Assert.Equal("20", Find<TextBox>(setup, "edtWindow").Text);
                    // Alpha is set in code; both boxes must show it, and writing them back must
                    // leave it unchanged at 0.25.
                    repi.PressureSensor.SignalStatistics.Alpha = 0.25;
                    foreach (var alpha in new[] { Find<TextBox>(setup, "edtAlpha"), Find<TextBox>(repiSetup, "edtAlpha") })
                    {
                        Assert.Equal(0.25.ToString(), alpha.Text);
                        alpha.DataBindings["Text"].WriteValue();
                    }
                    Assert.Equal(0.25, repi.PressureSensor.SignalStatistics.Alpha);
                    Assert.True(WaitFor(() => repi.PressureSensor.Stable, 5000));
                    setup.RefreshControls();
                    repiSetup.RefreshControls();
                    // The general setup shows the pressure in Pa, while the REPi setup uses its
                    // parameters' kPa, so the same 100 kPa reading shows as "100000 Pa" and "100.0
                    // kPa".
                    Assert.Equal("100000 Pa", Find<Label>(setup, "lblPressure").Text.Trim());
                    Assert.Equal("100.0 kPa", Find<Label>(repiSetup, "lblPressureRegulatorPressure").Text.Trim());
                    Assert.True(Find<CheckBox>(setup, "chkPressureRegulatorStable").Checked);
                    Assert.True(Find<CheckBox>(repiSetup, "chkPressureRegulatorStable").Checked);
                }
                finally { repi.Disconnect(); }
            }
        }
    }
}
