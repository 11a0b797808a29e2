/*
 * Runs the response and leak tests against a REPiStandIn, and checks the stability editor and the
 * saving and loading of the setup file. Response and leak tests are given a connected cREPi
 * through setRegulator, then started and awaited with Pump until testIsRunning turns false, and
 * their states, results and the device's Running flag are checked after. The response test inside
 * ctrlResponseTest is driven as a user would, typing step values into its grid in bar and seconds,
 * and the stored values are checked in Pa and ms. The setup test saves a filled cDorsaTraSetup to
 * a temporary file, loads it into a new one and compares a field from each section.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devices;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    public class ResponseLeakTests
    {
        static cREPi ConnectedREPi(PtyPair pty)
        {
            var repi = new cREPi();
            repi.setSerialPort(pty.ProgramPort);
            repi.Init();
            repi.Connect();
            // The regulator is returned already connected, so the tests can start at once; if it
            // is not connected within the wait the test fails here.
            Assert.True(Pump(() => repi.ConnectionStatus == eConnectionStatus.eCONNECTED, 8000));
            return repi;
        }

        // Mono names generated columns after their DisplayName, so cells are found by property.
        static DataGridViewCell Cell(DataGridView grid, int row, string property) =>
            grid.Rows[row].Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == property).Index];

        /// <summary>
        /// Unlike a search that takes the first match, Single makes the test fail if the name is
        /// missing or appears more than once.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        [Fact]
        public void ResponseTestInItsControlPassesAStepFailsASlowOneAndShowsBar()
        {
            using (var pty = new PtyPair(60))
            using (var device = new REPiStandIn())
            using (var form = new Form { ClientSize = new Size(640, 360) })
            {
                device.Start(pty.DevicePort, 9600);
                var repi = ConnectedREPi(pty);
                try
                {
                    var ctrl = new ctrlResponseTest { Dock = DockStyle.Fill };
                    form.Controls.Add(ctrl);
                    form.Show();
                    ctrl.setConfiguration(new cDorsaTraParameters { PressureUnit = ePressureUnits.ePUNIT_BAR });
                    var test = ctrl.ResponseTest;
                    test.setRegulator(repi);
                    var steps = Find<DataGridView>(ctrl, "gridResponseParam");
                    // The grid must first show at least four steps; rows 2 and 3 are removed later
                    // so only two steps run.
                    Assert.True(Pump(() => steps.Rows.Count >= 4, 1000));
                    // Typed as a user does: the pressure in bar, the time in seconds.
                    foreach (var (property, text) in new[] { ("testPressure", "8"), ("maxTime", "0.3") })
                    {
                        steps.CurrentCell = Cell(steps, 1, property);
                        steps.BeginEdit(true);
                        steps.EditingControl.Text = text;
                        steps.EndEdit();
                    }
                    // Worked example: 8 bar typed in the grid is stored as 800000 Pa, and 0.3 s as
                    // 300 ms.
                    Assert.Equal(800000f, test.TestParameters[1].testPressure);
                    Assert.Equal(300, test.TestParameters[1].maxTime);
                    // Index 3 is removed before index 2 so that the second removal still hits the
                    // original third row.
                    test.TestParameters.RemoveAt(3);
                    test.TestParameters.RemoveAt(2);

                    test.start();
                    // The control's own timer polls the test.
                    Assert.True(Pump(() => !test.testIsRunning(), 30000));
                    test.stop();
                    // The slow second step ends at its time limit, so the whole test is rejected
                    // even though the first step passes.
                    Assert.Equal(eResponsetestState.eREPROVED, test.ResponsetestState);
                    Assert.Equal(2, test.TestResults.Count);
                    // 0 -> 100 kPa at 250 kPa/s: in band (> 99 kPa) after ~0.4 s, within 2 s.
                    Assert.InRange(test.TestResults[0].regulationTime, 200, 2000);
                    Assert.InRange(test.TestResults[0].peakPressure, 99000f, 102000f);
                    // 100 -> 800 kPa takes about 2 s: the step ends at its 0.3 s limit.
                    Assert.InRange(test.TestResults[1].regulationTime, 300, 1000);
                    Assert.True(Pump(() => !device.Running, 2000));

                    // The condition is never true, so this is a fixed 100 ms wait for the control
                    // to update its status label.
                    Pump(() => false, 100);
                    var status = Find<Label>(ctrl, "lblStatus");
                    Assert.Equal("REPROVADO", status.Text);
                    Assert.Equal(Color.Red.ToArgb(), status.BackColor.ToArgb());
                    var results = Find<DataGridView>(ctrl, "gridResponseResult");
                    // The result grid shows the step in bar and seconds, the unit chosen in the
                    // parameters.
                    Assert.Equal("8.000 bar", Cell(results, 1, "testPressure").FormattedValue.ToString().Trim());
                    Assert.Equal("0.300 s", Cell(results, 1, "maxTime").FormattedValue.ToString());
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void ResponseTestStopStopsTheRegulator()
        {
            using (var pty = new PtyPair(62))
            using (var device = new REPiStandIn())
            {
                device.Start(pty.DevicePort, 9600);
                var repi = ConnectedREPi(pty);
                try
                {
                    var test = new cREPiResponseTest();
                    test.setRegulator(repi);
                    test.TestParameters.Add(new cREPiResponseTestParameters(300000, 5000, 2000, 1000));
                    test.start();
                    // No control drives this test, so poll is called on each check to advance it
                    // until it is regulating and the device runs.
                    Assert.True(Pump(() => { test.poll(); return test.ResponsetestState == eResponsetestState.eREGULATING && device.Running; }, 10000));
                    test.stop();
                    Assert.True(Pump(() => !device.Running, 2000));
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void LeakTestApprovesATightHoldAndRejectsABleed()
        {
            using (var pty = new PtyPair(61))
            using (var device = new REPiStandIn())
            {
                device.Start(pty.DevicePort, 9600);
                var repi = ConnectedREPi(pty);
                try
                {
                    var test = new cREPiLeakTest();
                    test.setRegulator(repi);
                    // The hold is tight at first, so the test must be approved and the regulator
                    // stopped afterwards.
                    test.TestParameters = new cREPiLeakTestParameters { testPressure = 100000, fillTime = 1000, stabTime = 300, measureTime = 1000, tolerance = 1000 };
                    test.start();
                    Assert.True(Pump(() => !test.testIsRunning(), 6000));
                    Assert.Equal(eLeaktestState.eAPPROVED, test.LeaktestState);
                    Assert.True(Pump(() => !device.Running, 2000));

                    device.Leak = 0.1;   // 5 kPa/s while paused
                    test.start();
                    Assert.True(Pump(() => !test.testIsRunning(), 6000));
                    Assert.Equal(eLeaktestState.eREPROVED_LEAK_BLEED, test.LeaktestState);

                    // A stop while filling stops the regulator.
                    test.start();
                    Assert.True(Pump(() => device.Running, 2000));
                    test.stop();
                    Assert.True(Pump(() => !device.Running, 2000));
                }
                finally { repi.Disconnect(); }
            }
        }

        [Fact]
        public void StabilityEditorBindsDeltaRateAndTimeAndLabelsThemInTheUnit()
        {
            using (var form = new Form())
            {
                var ctrl = new ctrlStabilityConfig();
                form.Controls.Add(ctrl);
                form.Show();
                var signal = new cSignalParameters { DeltaToConsiderStable = 0.5, RateToConsiderStable = 0.25, TimeToConsiderStable = 3000 };
                // The box texts come from the bound object, and the unit is put into the labels.
                ctrl.SignalParameters = signal;
                ctrl.Unit = "bar";
                Assert.Equal("Delta [bar]:", Find<Label>(ctrl, "lblDelta").Text);
                Assert.Equal("Taxa [bar/s]:", Find<Label>(ctrl, "lblRate").Text);
                var delta = Find<TextBox>(ctrl, "edtDelta");
                Assert.Equal(0.5.ToString(), delta.Text);
                Assert.Equal(0.25.ToString(), Find<TextBox>(ctrl, "edtRate").Text);
                delta.Text = 2.5.ToString();
                // Writing the box back must put 2.5 into the bound object.
                delta.DataBindings[0].WriteValue();
                Assert.Equal(2.5, signal.DeltaToConsiderStable);
                // A value set in code shows, and leaving the box keeps it.
                signal.TimeToConsiderStable = 1234;
                var time = Find<TextBox>(ctrl, "edtTime");
                Assert.Equal("1234", time.Text);
                time.DataBindings[0].WriteValue();
                Assert.Equal(1234u, signal.TimeToConsiderStable);
                // A new object is bound in place of the old one.
                ctrl.SignalParameters = new cSignalParameters { TimeToConsiderStable = 500 };
                Assert.Equal("500", Find<TextBox>(ctrl, "edtTime").Text);
            }
        }

        [Fact]
        public void SetupFileSavesAndLoadsParametersPointListsAndTestLists()
        {
            // The file goes to the temporary folder with the setup's default extension and is
            // deleted in the finally block even if an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "dorsatra-tests10" + cDorsaTraSetup.DefaultExtension);
            var setup = new cDorsaTraSetup();
            setup.DorsaTraParameters.PressureUnit = ePressureUnits.ePUNIT_BAR;
            setup.REPiTEXNetProperties.SerialNumber = "TX42";
            setup.AdjustPoints.Add(new cPressurePoint(200000, true, false, 3, 1, 500, 50, 2000));
            setup.CalibrationPoints.Add(new cCalibrationPressurePoint(400000, false, true, 1, 0, 500, 50, 2000, 0.25f));
            setup.LocalSensorAdjustedPoints.Add(new cPressureAdjustedPoint(200000, 199000, 200100, 31000, 24, 0));
            setup.REPiLeaktestParameters.testPressure = 123000;
            setup.ResponseTestParamters.Add(new cREPiResponseTestParameters(150000, 2500, 1500, 500));
            setup.ResponseTestResults.Add(new cREPiResponseTestResult { peakPressure = 151000, regulationTime = 800 });
            try
            {
                setup.Save(path);
                var loaded = new cDorsaTraSetup();
                // A new object is loaded so that every value checked must come from the file, one
                // per saved section.
                loaded.Load(path);
                Assert.Equal(ePressureUnits.ePUNIT_BAR, loaded.DorsaTraParameters.PressureUnit);
                Assert.Equal("TX42", loaded.REPiTEXNetProperties.SerialNumber);
                Assert.Equal(200000f, loaded.AdjustPoints.Single().PressureSetpoint);
                Assert.Equal((byte)3, loaded.AdjustPoints[0].Outputs);
                Assert.True(loaded.CalibrationPoints.Single().RemoteSensor);
                Assert.Equal(31000f, loaded.LocalSensorAdjustedPoints.Single().RawRead);
                Assert.Equal(123000f, loaded.REPiLeaktestParameters.testPressure);
                Assert.Equal(2500, loaded.ResponseTestParamters.Single().maxTime);
                Assert.Equal(800, loaded.ResponseTestResults.Single().regulationTime);
            }
            finally { File.Delete(path); }
        }
    }
}
