/*
 * Drives the main window, formMainExample, through reflection: private fields are read by name and
 * private handlers are invoked directly, as a click or key press would. WithForm starts a shown
 * window in a chosen or fresh working folder, where its config.xml is read and written.
 * WithRegulator adds a socat-linked pty pair and a REPiTEXNetStandIn device, then connects through
 * the port list. Each test then checks the window's visible output against the device and the
 * saved settings. Conditions are polled with Pump, which also runs the message loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Devices;
using FCManometer;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
    /// <summary>The jobs of the main window, formMainExample, against the REPiTEXNet stand-in on ptys 40-49.</summary>
    public class MainWindowTests
    {
        /// <summary>
        /// Reads an instance field of any visibility. GetField returns null for an unknown name, so
        /// a misspelled field fails here with a NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Looks up only non-public instance methods, so a public handler would not be found.
        /// Reflection wraps any exception the handler throws in a TargetInvocationException.
        /// </summary>
        static void Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        /// <summary>A shown main window started in an empty folder (its config.xml lives there).</summary>
        static void WithForm(Action<formMainExample> body, string folder = null)
        {
            // The window resolves config.xml against the current directory, so the directory is
            // switched for the form's lifetime and restored in finally, even when the body fails.
            string old = Environment.CurrentDirectory;
            // With no folder given, each call gets a new GUID-named temp folder and so starts with
            // no saved settings. Passing the same folder twice, as the settings test does, lets
            // the second window load what the first one saved.
            Environment.CurrentDirectory = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                using (var form = new formMainExample())
                {
                    form.Show();
                    body(form);
                }
            }
            finally { Environment.CurrentDirectory = old; }
        }

        /// <summary>The main window opened on the stand-in's port through the port list.</summary>
        static void WithRegulator(int pty, Action<formMainExample, REPiTEXNetStandIn, cREPiTEXNet> body)
        {
            // The pty pair is disposed after the form and device, so the socat link outlives every
            // use of the port.
            using (var cable = new PtyPair(pty))
            using (var device = new REPiTEXNetStandIn())
            {
                // The device listens on its end before the window opens, so the first requests
                // from the program already get answers.
                device.Start(cable.DevicePort);
                WithForm(form =>
                {
                    var combo = Get<ComboBox>(form, "comboSerialREPiTEXNet");
                    var regulator = Get<cREPiTEXNet>(form, "REPiTEXNet");
                    // Fills the port list the way opening the drop-down does. Without it
                    // ProgramPort is not an item, and setting SelectedItem would select nothing.
                    Call(form, "ComboSerial_DropDown", combo, EventArgs.Empty);
                    combo.SelectedItem = cable.ProgramPort;
                    Get<Button>(form, "btnAbrirREPiTEXNet").PerformClick();
                    try
                    {
                        // Waits up to Pump's default 10 s. The body only runs on a live
                        // connection, and the finally disconnects even if the body throws.
                        Assert.True(Pump(() => regulator.ConnectionStatus == eConnectionStatus.eCONNECTED));
                        body(form, device, regulator);
                    }
                    finally { regulator.Disconnect(); }
                });
            }
        }

        [Fact]
        public void OpensFromPortListAndAutoShowsIdentityAndCloses()
        {
            WithRegulator(40, (form, device, regulator) =>
            {
                var open = Get<Button>(form, "btnAbrirREPiTEXNet");
                var panel = Get<ctrlREPiTEXNetConfigSimple>(form, "ctrlREPiTEXNetConfiguration1");
                // The identity panel is filled without any click: serial number, model and version
                // must match what the device reports.
                Assert.True(Pump(() => Get<TextBox>(panel, "edtSerialNumber").Text == device.SerialNumber
                    && Get<TextBox>(panel, "edtModel").Text == device.Model && Get<Label>(panel, "lblVersion").Text == device.Version));
                // The open button doubles as close; its caption switches between "Abrir" and
                // "Fechar" with the connection state.
                Assert.Equal("Fechar", open.Text);
                open.PerformClick();
                Assert.Equal(eConnectionStatus.eDISCONNECTED, regulator.ConnectionStatus);
                Assert.Equal("Abrir", open.Text);

                Get<ComboBox>(form, "comboSerialREPiTEXNet").SelectedIndex = 0;   // AUTO
                open.PerformClick();
                // An AUTO scan probes every /dev/ttyUSBn in turn, so this wait gets 30 s instead
                // of the default 10 s.
                Assert.True(Pump(() => regulator.ConnectionStatus == eConnectionStatus.eCONNECTED, 30000));
            });
        }

        [Fact]
        public void ShowsLivePressureAndTemperature()
        {
            WithRegulator(41, (form, device, regulator) =>
            {
                // With setpoint 2000 and the device running, the local sensor label is expected to
                // start with "2.01" and end in " kPa". The second argument shows the last text if
                // the wait times out.
                device.Setpoint = 2000;
                device.State = REPiTEXNetStandIn.eState.Running;
                var pressure = Get<Label>(Get<ctrlPressureSensor>(form, "ctrlLocalPressureSensor"), "lblPressure");
                Assert.True(Pump(() => pressure.Text.StartsWith("2.01") && pressure.Text.EndsWith(" kPa")), pressure.Text);
                // The device's temperature reading reaches this label in the format "Temperatura :
                // 23.5°C".
                Assert.Equal("Temperatura : 23.5°C", Get<Label>(form, "lblREPiTemperature").Text);
            });
        }

        [Fact]
        public void PressureUnitMenuAppliesEveryUnit()
        {
            WithForm(form =>
            {
                var menu = Get<ToolStripMenuItem>(form, "stripMenuPressUnit");
                var setpoint = Get<TextBox>(form, "edtREPiTEXNetSetpoint");
                var grid = Get<DataGridView>(form, "gridCyclesSetpoints");
                var chart = Get<Chart>(form, "Grafico");
                // SettledFlow is read as object and its Value set through reflection, so the test
                // needs no compile-time reference to its type. 100000 is in Pa and feeds the
                // setpoint box.
                object settled = Get<object>(form, "SettledFlow");
                settled.GetType().GetProperty("Value").SetValue(settled, 100000f);
                // The grid row holds 1000 Pa for 1 second. Its Setpoint column must be re-rendered
                // in each chosen unit.
                grid.Rows.Add(1000.0, 1);
                // The menu has exactly 11 units. Each item's Tag holds its ePressureUnits value,
                // which the loop casts.
                Assert.Equal(11, menu.DropDownItems.Count);
                foreach (ToolStripMenuItem item in menu.DropDownItems)
                {
                    // One click must update all of these together: the setpoint label, the chart
                    // unit text, the Y axis title, the setpoint box and the grid's formatted cell.
                    // Each is checked against cPressureUnit's own conversion with 0 as the third
                    // argument.
                    item.PerformClick();
                    var unit = (ePressureUnits)item.Tag;
                    string name = cPressureUnit.getUnitName(unit);
                    Assert.Equal("Setpoint de pressão [" + name + "]", Get<Label>(form, "lblSetpoint").Text);
                    Assert.Equal(name, form.UnidPressGraf1.Text);
                    Assert.Equal("Pressão [" + name + "]", chart.ChartAreas[0].AxisY.Title);
                    Assert.Equal(cPressureUnit.GetPressureString(cPressureUnit.Convert(100000, ePressureUnits.ePUNIT_PA, unit), unit, 0, false), setpoint.Text);
                    Assert.Equal(cPressureUnit.GetPressureString(cPressureUnit.Convert(1000, ePressureUnits.ePUNIT_PA, unit), unit, 0, false), grid.Rows[0].Cells["Setpoint"].FormattedValue);
                }
                // A fixed example: 100000 Pa / 98066.5 Pa per kgf/cm² = 1.019716…, shown as
                // "1.01972".
                menu.DropDownItems.Cast<ToolStripMenuItem>().First(i => i.Text == "kgf/cm²").PerformClick();
                Assert.Equal("1.01972", setpoint.Text);
            });
        }

        [Fact]
        public void SetpointEnterSendsAndRunsAndButtonsDriveTheRegulator()
        {
            WithRegulator(42, (form, device, regulator) =>
            {
                // With bar chosen, the text "0.02" converts to 0.02 × 100000 = 2000 Pa. The device
                // is then expected to hold 2000f.
                Get<ToolStripMenuItem>(form, "stripMenuPressUnit").DropDownItems.Cast<ToolStripMenuItem>().First(i => i.Text == "bar").PerformClick();
                var setpoint = Get<TextBox>(form, "edtREPiTEXNetSetpoint");
                setpoint.Text = "0.02";
                // The key handler is invoked directly. Enter must both send the setpoint and start
                // the device running.
                Call(form, "edtREPiTEXNetSetpoint_KeyDown", setpoint, new KeyEventArgs(Keys.Enter));
                Assert.True(Pump(() => device.Setpoint == 2000f && device.State == REPiTEXNetStandIn.eState.Running));
                Get<Button>(form, "btnFlowPause").PerformClick();
                Assert.True(Pump(() => device.State == REPiTEXNetStandIn.eState.Paused));
                Get<Button>(form, "btnFlowStop").PerformClick();
                Assert.True(Pump(() => device.State == REPiTEXNetStandIn.eState.Stopped));
                Get<Button>(form, "btnFlowGO").PerformClick();
                Assert.True(Pump(() => device.State == REPiTEXNetStandIn.eState.Running));
                // button4 is the zero action. Success is seen only as a non-zero ZeroCorrection on
                // the device.
                Get<Button>(form, "button4").PerformClick();
                Assert.True(Pump(() => device.ZeroCorrection != 0));
            });
        }

        [Fact]
        public void ManualChartKeepsLimitIntervalTimeUnitAndScale()
        {
            WithForm(form =>
            {
                var chart = Get<Chart>(form, "Grafico");
                var parameters = Get<cParameters>(form, "Parameters");
                // The combo is set by SelectedValue; its Text must then read "s".
                form.UnitTempo.SelectedValue = eTimeUnit.eSEC;
                Assert.Equal("s", form.UnitTempo.Text);
                foreach (var (box, text) in new[] { (form.DadosNoGrafico, "5"), (form.IntervaloTomada, "0.05"), (form.EscalaPressGraf_Max, "2"), (form.EscalaPressGraf_Min, "-1") })
                {
                    box.Text = text;
                    // WriteValue pushes the typed text into the bound parameter at once, instead
                    // of waiting for the box to validate on losing focus.
                    box.DataBindings[0].WriteValue();
                }
                // With auto scale off, the fixed limits of 2 and -1 apply to the Y axis.
                form.AutoEscalaY.Checked = false;
                form.PlotaGrafico.PerformClick();
                Assert.True(Pump(() => parameters.Sampler.Samples.Count >= 5));
                // Runs the message loop for 500 ms unconditionally, since the condition is always
                // false. Sampling keeps going meanwhile, so the count check below shows the
                // capture stops at the limit of 5.
                Pump(() => false, 500);
                form.PlotaGrafico.PerformClick();
                Assert.Equal("4", form.PlotaGrafico.Text);
                var xs = chart.Series[0].Points.Select(p => p.XValue).ToList();
                Assert.Equal(5, xs.Count);
                Assert.Equal(5, parameters.Sampler.Samples.Count);
                // Each pair of neighbouring X values must differ by 0.05 to 1. Time is plotted in
                // seconds at the 0.05 s interval.
                Assert.All(xs.Zip(xs.Skip(1), (a, b) => b - a), step => Assert.InRange(step, 0.05, 1));   // seconds
                Assert.Equal("Tempo [s]", chart.ChartAreas[0].AxisX.Title);
                Assert.Equal(2, chart.ChartAreas[0].AxisY.Maximum);
                Assert.Equal(-1, chart.ChartAreas[0].AxisY.Minimum);
            });
        }

        [Fact]
        public void CycleTestRunsChartsListsStopsAndReviews()
        {
            WithRegulator(43, (form, device, regulator) =>
            {
                var grid = Get<DataGridView>(form, "gridCyclesSetpoints");
                var chart = Get<Chart>(form, "Grafico");
                var cycle = Get<cCycleTest>(form, "CycleTest");
                form.UnitTempo.SelectedValue = eTimeUnit.eSEC;   // a sample each 0.1 s
                form.IntervaloTomada.Text = "0.1";
                form.IntervaloTomada.DataBindings[0].WriteValue();
                grid.Rows.Add("1", "1");   // as Mono leaves typed text: 1 kPa for 1 s
                // Calling the end-edit handler for columns 0 and 1 converts the typed strings. "1"
                // kPa becomes the double 1000.0 Pa, and "1" second becomes the int 1.
                Call(form, "gridCyclesSetpoints_CellEndEdit", grid, new DataGridViewCellEventArgs(0, 0));
                Call(form, "gridCyclesSetpoints_CellEndEdit", grid, new DataGridViewCellEventArgs(1, 0));
                Assert.True(Pump(() => 1000.0.Equals(grid.Rows[0].Cells[0].Value) && 1.Equals(grid.Rows[0].Cells[1].Value)));
                // button1 starts the cycle test. The device must take the 1000 Pa setpoint, and
                // the chart and sample grid must both fill.
                Get<Button>(form, "button1").PerformClick();
                Assert.True(Pump(() => device.Setpoint == 1000f && chart.Series[0].Points.Count > 3));
                Assert.True(Get<DataGridView>(form, "dataGridSampler").Rows.Count > 3);
                Assert.InRange(chart.Series[0].Points.Last().XValue, 0.1, 10);   // s
                Assert.True(Pump(() => cycle.Tests.Count == 2));
                // button2 stops the cycle test, and the state is IDLE at once, with no wait.
                Get<Button>(form, "button2").PerformClick();
                Assert.Equal(eCycleTestState.eIDLE, cycle.State);

                var tests = Get<DataGridView>(form, "dataGridTests");
                // Selecting a finished test row draws it as a second chart series, with one point
                // per sample, and binds the sample grid to that very list.
                tests.ClearSelection();
                tests.Rows[0].Selected = true;
                Assert.Equal(2, chart.Series.Count);
                Assert.Equal(cycle.Tests[0].Samples.Count, chart.Series[1].Points.Count);
                Assert.Same(cycle.Tests[0].Samples, Get<DataGridView>(form, "dataGridSampler").DataSource);
            });
        }

        [Fact]
        public void SettingsSaveToConfigXmlAndComeBackAtTheNextStart()
        {
            // One folder is shared by both windows, so the second start reads the config.xml the
            // first wrote.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            WithForm(form =>
            {
                Get<ToolStripMenuItem>(form, "stripMenuPressUnit").DropDownItems.Cast<ToolStripMenuItem>().First(i => i.Text == "bar").PerformClick();
                form.UnitTempo.SelectedValue = eTimeUnit.eSEC;
                foreach (var (box, text) in new[] { (form.DadosNoGrafico, "50"), (form.EscalaPressGraf_Max, "2"), (form.EscalaPressGraf_Min, "-1") })
                {
                    box.Text = text;
                    box.DataBindings[0].WriteValue();
                }
                form.AutoEscalaY.Checked = false;
                // 150000 Pa for 3 s. After the restart, in bar, it must show as "1.50000".
                Get<DataGridView>(form, "gridCyclesSetpoints").Rows.Add(150000.0, 3);
                var test = new cSampler();   // a finished cycle test, kept in Pa as the cycle test keeps it
                test.start(1);
                test.add(100000, ePressureUnits.ePUNIT_PA, 25, 0);
                test.add(200000, ePressureUnits.ePUNIT_PA, 25, 1000);
                test.end();
                Get<cCycleTest>(form, "CycleTest").Tests.Add(test);
                var capture = Get<cParameters>(form, "Parameters").Sampler;   // a manual capture
                capture.start(0);
                capture.add(3, ePressureUnits.ePUNIT_BAR, 25, 0);
                capture.end();
                // button3 saves the settings and the cycle test data to config.xml before the
                // first window is disposed.
                Get<Button>(form, "button3").PerformClick();
            }, folder);
            Assert.True(File.Exists(Path.Combine(folder, "config.xml")));
            WithForm(form =>
            {
                var axis = Get<Chart>(form, "Grafico").ChartAreas[0].AxisY;
                Assert.Equal(ePressureUnits.ePUNIT_BAR, Get<cREPiTEXNet>(form, "REPiTEXNet").LocalSensorProperties.Unit);
                Assert.Equal("Setpoint de pressão [bar]", Get<Label>(form, "lblSetpoint").Text);
                Assert.Equal(eTimeUnit.eSEC, form.UnitTempo.SelectedValue);
                Assert.Equal("50", form.DadosNoGrafico.Text);
                Assert.False(form.AutoEscalaY.Checked);
                // The max box is enabled only because auto scale was saved as off.
                Assert.True(form.EscalaPressGraf_Max.Enabled);
                Assert.Equal(2, axis.Maximum);
                Assert.Equal(-1, axis.Minimum);
                var row = Get<DataGridView>(form, "gridCyclesSetpoints").Rows[0];
                Assert.Equal("1.50000", row.Cells["Setpoint"].FormattedValue);
                Assert.Equal(3, row.Cells["Seconds"].Value);

                // The finished test, selected at the start, is drawn in the saved unit, and again
                // in each unit picked while it is reviewed, with no manual capture in between.
                var series = Get<Chart>(form, "Grafico").Series;
                // The stored samples of 100000 and 200000 Pa are drawn as 1 and 2 bar. After
                // switching to kPa they become 100 and 200.
                Assert.Equal(new[] { 1.0, 2.0 }, series[1].Points.Select(p => p.YValues[0]));
                Get<ToolStripMenuItem>(form, "stripMenuPressUnit").DropDownItems.Cast<ToolStripMenuItem>().First(i => i.Text == "kPa").PerformClick();
                Assert.Equal(new[] { 100.0, 200.0 }, series[1].Points.Select(p => p.YValues[0]));
                // The manual capture of 3 bar is not redrawn on the live series while a finished
                // test is reviewed.
                Assert.Empty(series[0].Points);
            }, folder);
        }

        [Fact]
        public void IdentityPanelModelEditDerivesRangesAndProtocol()
        {
            WithForm(form =>
            {
                var config = Get<cREPiTEXNet>(form, "REPiTEXNet");
                var panel = Get<ctrlREPiTEXNetConfigSimple>(form, "ctrlREPiTEXNetConfiguration1");
                var model = Get<TextBox>(panel, "edtModel");
                // The panel asks with a MessageBox: "Yes" to derive the values, "OK" for a bad code.
                var answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += (o, a) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        box.DialogResult = box.Controls.OfType<Button>().Any(b => b.Text == "Yes") ? DialogResult.Yes : DialogResult.OK;
                };
                answer.Start();
                try
                {
                    model.Text = "REPi-105-21/0000-2";   // 100 kPa, TexNET, vacuum regulation, no remote sensor
                    // This key handler, by its name as it stands, is wired to the model box here.
                    // Return makes it apply the typed code to the config.
                    Call(panel, "edtI2CAddress_KeyDown", model, new KeyEventArgs(Keys.Return));
                    Assert.Equal("REPi-105-21/0000-2", config.Model);
                    // The existing comment on the model code gives the ranges checked here: 100000
                    // Pa positive, -80000 Pa negative, 0 for the remote sensor.
                    Assert.Equal(100000, config.LocalSensorProperties.PositiveRange);
                    Assert.Equal(-80000, config.LocalSensorProperties.NegativeRange);
                    Assert.Equal(0, config.RemoteSensorProperties.PositiveRange);
                    Assert.Equal(0, config.Protocol);
                    Assert.Equal(0, config.SensorsConfiguration);

                    model.Text = "REPi-105";
                    Call(panel, "edtI2CAddress_KeyDown", model, new KeyEventArgs(Keys.Return));
                    // A code that does not parse is refused. The box reverts to the last valid
                    // model, and the config keeps it.
                    Assert.Equal("REPi-105-21/0000-2", model.Text);
                    Assert.Equal("REPi-105-21/0000-2", config.Model);
                }
                finally { answer.Stop(); }
            });
        }
    }
}
