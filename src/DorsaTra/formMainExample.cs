using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Diagnostics;


using DorsaTra.Models;
using FCManometer;
using REPIPlot;
using DorsaTra.Helpers;

namespace DorsaTra
{
	public partial class formMainExample : Form
	{
		/// <summary>
		/// Toolstrip menu holder when the DropDownMenu select Units.
		/// <para>Caution!!! This array must have the same size and order as the enumType decleared as: eUNIT</para>
		/// </summary>
		ToolStripMenuItem[] pressureUnitMenuItens;

		/// <summary>
		/// REPiTEXNet configuration container object
		/// </summary>
		cREPiTEXNet REPiTEXNet;

		cParameters Parameters;
		// Indicates if control is ready
		bool ready = false;
		cTime ChartTime;
		Stopwatch ChartIntervalTimer;
		Stopwatch SampleWatch;
		bool chartRunning = false;
		int lastAddedId;
		BindingSource CycleBindingSrc;
		BindingSource ResultsBindingSrc;
        BindableVar<float> SettledFlow = new BindableVar<float>();
        cCycleTest CycleTest;
        cUIDictionary UIDictionary;
		cSampler CurrentSampler;
		cSampler SamplesTest = new cSampler();

		public formMainExample()
		{
			InitializeComponent();
			UIDictionary = new cUIDictionary(this);
			Parameters = new cParameters();
			ChartIntervalTimer = new Stopwatch();
			SampleWatch = new Stopwatch();
			SampleWatch.Restart();

			// Instance of the cREPiTEXNet class
			REPiTEXNet = new cREPiTEXNet(this);
			REPiTEXNet.bSensorOrderByModel = true;
			// setting binding source of the config control
			ctrlREPiTEXNetConfiguration1.Configuration = REPiTEXNet;
			ctrlLocalPressureSensor.Configuration = REPiTEXNet.LocalSensorProperties;
			ctrlLocalPressureSensor.PressureSensor = REPiTEXNet.Sensor;

			buildUnitsMenu(); // Builds the drop down menu
			selectUnitsMenu(ePressureUnits.ePUNIT_KPA);

			UnitTempo.DataSource = TimeUnitConverter.TimeUnits.ToList();
			UnitTempo.DisplayMember = "Key"; //valor exibido pela combo
			UnitTempo.ValueMember = "Key";
			UnitTempo.Format += UnitTempo_Format;

			ChartTime = new cTime();
			ChartTime.InputUnit = eTimeUnit.eMS;

			// WIDTH of ComboSerial has been settled on the Forms Designer
			comboSerialREPiTEXNet.DropDown += ComboSerial_DropDown;
			comboSerialREPiTEXNet.Items.Add("AUTO");
			comboSerialREPiTEXNet.SelectedIndex = 0;

			edtREPiTEXNetSetpoint.DataBindings.Clear();
			var b = edtREPiTEXNetSetpoint.DataBindings.Add("Text", SettledFlow, "Value");

			b.Format += REPiTexNETSetpointBinding_Format;
			b.Parse += REPiTexNETSetpointBinding_Parse;

			loadParameters();
			// loadParameters must run before this line because it is where CycleTest is created.
			// Saved setpoints and tests are copied into it there.
			CycleTest.REPi = REPiTEXNet;
			// The saved unit is applied before the tests grid is bound, which draws the selected test.
			selectUnitsMenu(Parameters.PressureUnit);
			// Mono's DataGridView fails when the user adds a row to a bound list, so the setpoints
			// grid is unbound: it is filled from CycleTest.Setpoints here and read back by
			// readSetpoints. Setpoint values are kept in Pa, as in the list.
			gridCyclesSetpoints.Columns.Add("Setpoint", "Setpoint");
			gridCyclesSetpoints.Columns.Add("Seconds", "Seconds");
			gridCyclesSetpoints.Columns["Setpoint"].ValueType = typeof(double);
			gridCyclesSetpoints.Columns["Seconds"].ValueType = typeof(int);
			foreach (cCycleTestSetpoint sp in CycleTest.Setpoints)
				gridCyclesSetpoints.Rows.Add(sp.Setpoint, sp.Seconds);
			gridCyclesSetpoints.CellEndEdit += gridCyclesSetpoints_CellEndEdit;

			ResultsBindingSrc = new BindingSource();
			ResultsBindingSrc.DataSource = CycleTest.Tests;
			dataGridTests.DataSource = ResultsBindingSrc;
			// These columns exist only after DataSource is assigned. Hiding them any earlier would
			// look up a column that does not exist yet.
			dataGridTests.Columns["isRunning"].Visible = false;
			// Mono makes the bound columns again when a list is reset or shown, so these two are
			// hidden again as they come.
			dataGridTests.ColumnAdded += (s, ev) => ev.Column.Visible &= ev.Column.Name != "isRunning";
			dataGridSampler.ColumnAdded += (s, ev) => ev.Column.Visible &= ev.Column.Name != "Unit";
			// Mono's DataGridView takes the columns of a "Samples" DataMember from the list type
			// instead of its items and throws when the tests list grows, so the samples grid shows
			// one test's own Samples list (see showSamples).
			showSamples(new cSampler());
			if (Parameters.Sampler == null)
				Parameters.Sampler = new cSampler();

			reloadChart();
			// ready stays false until setup is done, so the CheckedChanged and
			// SelectedIndexChanged handlers ignore the events that data binding raises while the
			// form is being built.
			ready = true;
			// The saved auto-scale and Min/Max are applied now that the handler runs.
			AutoEscalaY_CheckedChanged(AutoEscalaY, EventArgs.Empty);
			UIDictionary.ChangeLanguage("en-US");
			UpdateUnit();
		}

		private void UnitTempo_Format(object sender, ListControlConvertEventArgs e)
		{
			eTimeUnit val = (eTimeUnit)e.Value;
			e.Value = TimeUnitConverter.TimeUnits[val].Name;
		}

		void reloadChart()
		{
			// Reviewed tests (the series after the empty first one) are drawn again instead.
			if (Grafico.Series.Count > 1)
			{
				dataGridTests_SelectionChanged(dataGridTests, EventArgs.Empty);
				return;
			}
			// The sampling timer is paused while the series is rebuilt, and it is put back to its
			// earlier state afterwards.
			bool autoChartRunning = timer1.Enabled;
			timer1.Enabled = false;
			//Scale setup ranges.
			Grafico.ChartAreas[0].AxisY.Title = UIDictionary.Translate("Pressao") + " [" + cPressureUnit.getUnitName(REPiTEXNet.LocalSensorProperties.Unit) + "]";
			Grafico.ChartAreas[0].AxisX.Title = UIDictionary.Translate("Tempo") + " [" + ChartTime.UnitName + "]";
			Grafico.Series[0].Points.Clear();
			foreach (SampleModel s in Parameters.Sampler.Samples)
			{
				// Stored timings are in ms. Passing them through ChartTime converts them to the
				// selected time unit for the X axis.
				this.ChartTime.Value = s.Timming;
				double val = cPressureUnit.Convert(s.Pressure, s.Unit, REPiTEXNet.LocalSensorProperties.Unit);
				Grafico.Series[0].Points.AddXY(this.ChartTime.Value, val);
			}
			Grafico.ChartAreas[0].RecalculateAxesScale();
			timer1.Enabled = autoChartRunning;
		}

		void chartPeakDetector()
		{
			if (Grafico.Series.Count == 0 || Grafico.Series[0].Points.Count == 0)
				return;
			var pts = Grafico.Series[0].Points.ToArray();

			List<double> ptYs = new List<double>();
			foreach (var pt in pts)
				ptYs.Add(pt.YValues[0]);

			var peaks = PeakDetector.GetPeaks(ptYs);

			// Index j walks the peak list alongside i. This needs GetPeaks to return point indices
			// in ascending order, or later peaks are never marked.
			for (int i = 0, j = 0; i < pts.Length; i++)
			{
				if (j < peaks.Count && i == peaks[j])
				{
					Grafico.Series[0].Points[i].MarkerBorderWidth = 5;
					Grafico.Series[0].Points[i].MarkerStyle = MarkerStyle.Triangle;
					Grafico.Series[0].Points[i].IsValueShownAsLabel = true;
					j++;
				}
				else
				{
					Grafico.Series[0].Points[i].MarkerStyle = MarkerStyle.None;
					Grafico.Series[0].Points[i].IsValueShownAsLabel = false;
				}
			}
			Grafico.ChartAreas[0].RecalculateAxesScale();
		}

		#region Menu de Unidades
		/// <summary>
		/// Builds all the items of the Drop Down menu
		/// </summary>
		void buildUnitsMenu()
		{
			// One menu item is built per pressure unit. The item at index i is tagged with
			// (ePressureUnits)i, so the enum values must be 0..count-1 in order.
			pressureUnitMenuItens = new ToolStripMenuItem[cPressureUnit.count()];
			for (int i = 0; i < pressureUnitMenuItens.Length; i++)
			{
				pressureUnitMenuItens[i] = new ToolStripMenuItem();
				pressureUnitMenuItens[i].Name = "stripPressUnit" + cPressureUnit.getUnitName((ePressureUnits)i);
				pressureUnitMenuItens[i].Tag = (ePressureUnits)i;
				pressureUnitMenuItens[i].Text = cPressureUnit.getUnitName((ePressureUnits)i);
				pressureUnitMenuItens[i].Click += stripPressUnit_Click;
			}
			stripMenuPressUnit.DropDownItems.AddRange(pressureUnitMenuItens);
		}

		/// <summary>
		/// Selects the drop down elements and set the application to use de correct eUNIT 
		/// </summary>
		/// <param name="selectedUnit">eUNIT to be used by the Application as type</param>
		void selectUnitsMenu(ePressureUnits selectedUnit)
		{
			foreach (ToolStripMenuItem menu in pressureUnitMenuItens)
			{
				// Exactly one item ends up checked. The local and remote sensor units are updated
				// only through the matching item.
				menu.Checked = ((ePressureUnits)menu.Tag == selectedUnit);
				if (menu.Checked)
				{
					REPiTEXNet.LocalSensorProperties.Unit = selectedUnit;
					REPiTEXNet.RemoteSensorProperties.Unit = selectedUnit;
				}
			}
			UpdateUnit();
		}

		private void stripPressUnit_Click(object sender, EventArgs e)
		{
			selectUnitsMenu((ePressureUnits)((sender as ToolStripMenuItem).Tag));
			// The manual capture or the reviewed tests are redrawn in the new unit; a running cycle
			// test keeps its points.
			if (CycleTest.State != eCycleTestState.eRUNNING)
				reloadChart();
		}

		void UpdateUnit()
		{
			string selectedUnitName = cPressureUnit.getUnitName(REPiTEXNet.LocalSensorProperties.Unit);
			lblSetpoint.Text = UIDictionary.Translate("SetpointPressao") + " [" + selectedUnitName + "]";
			UnidPressGraf1.Text = selectedUnitName;
			UnidPressGraf2.Text = selectedUnitName;
			gridCyclesSetpoints.Refresh();
			dataGridSampler.Refresh();
			// The setpoint box is bound only after the first call, from the constructor.
			foreach (Binding b in edtREPiTEXNetSetpoint.DataBindings)
				b.ReadValue();
		}

		#endregion


		/// <summary>
		/// REPiTEXNet OPEN button code.
		/// </summary>
		private void btnAbrirREPiTEXNet_Click(object sender, EventArgs e)
		{
			if (REPiTEXNet.ConnectionStatus == eConnectionStatus.eDISCONNECTED)
			{
				// Index 0 is the "AUTO" entry. A null port is passed for it, which leaves the port
				// choice to Connect.
				if (this.comboSerialREPiTEXNet.SelectedItem != null && this.comboSerialREPiTEXNet.SelectedIndex > 0)
					REPiTEXNet.SerialPort = this.comboSerialREPiTEXNet.SelectedItem.ToString();
				else
					REPiTEXNet.SerialPort = null;

				REPiTEXNet.Connect();
				this.timerMainPolling.Enabled = true;
			}
			else
				REPiTEXNet.Disconnect();

			// The button text is taken from the status after Connect or Disconnect. If a connect
			// attempt fails, the button keeps reading "Open".
			if (REPiTEXNet.ConnectionStatus == eConnectionStatus.eDISCONNECTED)
				btnAbrirREPiTEXNet.Text = UIDictionary.Translate("Abrir");
			else
				btnAbrirREPiTEXNet.Text = UIDictionary.Translate("Fechar");



		}

		private void formMainExample_Load(object sender, EventArgs e)
		{
		}

		#region BindingEvents

		private void REPiTexNETSetpointBinding_Parse(object sender, ConvertEventArgs e)
		{
			if (e.Value != null)
			{
				// A separate ConvertEventArgs is passed to the parser, and only its resulting
				// Value is copied back into the binding's event.
				ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
				// The text is read in the selected unit and stored in Pa. The Format handler below
				// reverses this, so SettledFlow always holds Pa.
				cTEXBindingParser.ParseUnitToPA(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
				e.Value = InnerE.Value;
			}
		}

		private void REPiTexNETSetpointBinding_Format(object sender, ConvertEventArgs e)
		{
			if (e.Value != null)
			{
				ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
				cTEXBindingParser.FormatPaToUnit(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
				e.Value = InnerE.Value;
			}
		}

		private void ComboSerial_DropDown(object sender, EventArgs e)
		{
			var cmp = sender as ComboBox;

			List<string> srls = new List<string>();

			// The current selection is remembered by its text, because the list is rebuilt from
			// the ports present now. A port that has disappeared leaves nothing selected.
			string selected = "";
			if (cmp.SelectedIndex >= 0)
				selected = cmp.SelectedItem.ToString();

			srls.Clear();
			srls.AddRange(System.IO.Ports.SerialPort.GetPortNames());
			srls.Sort();
			cmp.Items.Clear();
			cmp.Items.Add("AUTO");
			cmp.Items.AddRange(srls.ToArray());
			if (selected != "")
				foreach (var itm in cmp.Items)
					if (itm.ToString() == selected)
					{
						cmp.SelectedItem = itm;
						break;
					}
		}

		#endregion Types bindings

		#region REPi Flow Conrol Panel

		private void btnFlowGO_Click(object sender, EventArgs e)
		{
			REPiTEXNet.regulatorRun();
		}

		private void btnFlowPause_Click(object sender, EventArgs e)
		{
			REPiTEXNet.regulatorPause();
		}

		private void btnFlowStop_Click(object sender, EventArgs e)
		{
			REPiTEXNet.regulatorStop();
		}

		private void edtREPiTEXNetSetpoint_Validated(object sender, EventArgs e)
		{
			// The value is sent to the regulator and the regulator is run each time the field
			// passes validation.
			REPiTEXNet.Setpoint = SettledFlow.Value;
			REPiTEXNet.setSetpoint();
			REPiTEXNet.regulatorRun();
		}

		private void edtREPiTEXNetSetpoint_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Enter writes the text through the binding and runs the Validated handler, which
				// sends the setpoint (Mono's ContainerControl.Validate does nothing). The key is
				// suppressed so the TextBox does not handle the newline.
				edtREPiTEXNetSetpoint.DataBindings[0].WriteValue();
				edtREPiTEXNetSetpoint_Validated(sender, e);
				e.Handled = e.SuppressKeyPress = true;
				edtREPiTEXNetSetpoint.SelectAll();
			}
		}
		#endregion

		#region REPi Poling

		private void timerMainPolling_Tick(object sender, EventArgs e)
		{
			//CycleTest polling function
			CycleTest.poll();

			if (CycleTest.State == eCycleTestState.eRUNNING)
			{
				// The chart is rebuilt when the cycle test switches to another sampler, which
				// happens at each new test. Existing samples are replayed, and lastAddedId is set
				// to the last one so the incremental step below does not add it twice.
				if (CurrentSampler != CycleTest.Sampler || CurrentSampler == null)
				{
					CurrentSampler = CycleTest.Sampler;
					if (CurrentSampler != null)
					{
						showSamples(CurrentSampler);
						Grafico.Series[0].Points.Clear();
						lastAddedId = 0;

						for (int i = 0; i < CurrentSampler.Samples.Count; i++)
						{
							Grafico.Series[0].Points.AddXY(TimeUnitConverter.convertMsToUnit(CurrentSampler.Samples[i].Timming, ChartTime.Unit), cPressureUnit.Convert(CurrentSampler.Samples[i].Pressure, CurrentSampler.Samples[i].Unit, REPiTEXNet.LocalSensorProperties.Unit));
							lastAddedId = CurrentSampler.Samples[i].Id;
						}
					}
				}

				if (CurrentSampler != null)
				{
					// Only the newest sample is compared with lastAddedId. If the sampler gained
					// several samples since the previous 10 ms tick, only the last one reaches the
					// chart.
					var s = CurrentSampler.Samples.Last();
					if (s.Id != lastAddedId)
					{
						Grafico.Series[0].Points.AddXY(TimeUnitConverter.convertMsToUnit(s.Timming, ChartTime.Unit), cPressureUnit.Convert(s.Pressure, s.Unit, REPiTEXNet.LocalSensorProperties.Unit));
						lastAddedId = s.Id;
                        // Settings and results are written to the XML file each time a new
                        // cycle-test sample is charted.
                        saveParameters();
					}
				}
			}

			//Indicador de Status da comunicação 
			if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
				icoREPiTEXNet.Image = imgStatus.Images[1];
			else
				icoREPiTEXNet.Image = imgStatus.Images[0];

			ctrlLocalPressureSensor.RefreshControls();

			lblREPiTemperature.Text = UIDictionary.Translate("Temperatura") + " : " + REPiTEXNet.TemperatureSensor.Temperature.ToString("0.0") + "°C";

		}

		#endregion

		private void GroupBox4_Enter(object sender, EventArgs e)
		{

		}


		private void AutoEscalaY_CheckedChanged(object sender, EventArgs e)
		{
			if (ready)
			{
				Parameters.ChartAutoScale = AutoEscalaY.Checked;

				if (Parameters.ChartAutoScale)
				{
					// NaN on Minimum and Maximum lets the chart choose the Y range again.
					Grafico.ChartAreas[0].AxisY.Maximum = Double.NaN;
					Grafico.ChartAreas[0].AxisY.Minimum = Double.NaN;

					EscalaPressGraf_Max.Enabled = false;
					EscalaPressGraf_Min.Enabled = false;

				}
				else
				{
					setChartMax();
					setChartMin();

					EscalaPressGraf_Max.Enabled = true;
					EscalaPressGraf_Min.Enabled = true;
				}
			}
		}

		void setChartMin()
		{
			try
			{
				Grafico.ChartAreas[0].AxisY.Minimum = Parameters.ChartMin;
				Grafico.ChartAreas[0].RecalculateAxesScale();
			}
			catch
			{
				// If the stored limit is rejected, the axis falls back to automatic. The textbox
				// is refreshed from the binding so that it shows "AUTO".
				Parameters.ChartMin = Double.NaN;
				Grafico.ChartAreas[0].AxisY.Minimum = Double.NaN;
				if (EscalaPressGraf_Min.DataBindings.Count > 0)
					EscalaPressGraf_Min.DataBindings[0].ReadValue();
			}
		}

		void setChartMax()
		{
			try
			{
				Grafico.ChartAreas[0].AxisY.Maximum = Parameters.ChartMax;
				Grafico.ChartAreas[0].RecalculateAxesScale();
			}
			catch
			{
				Parameters.ChartMax = Double.NaN;
				Grafico.ChartAreas[0].AxisY.Maximum = Double.NaN;
				if (EscalaPressGraf_Max.DataBindings.Count > 0)
					EscalaPressGraf_Max.DataBindings[0].ReadValue();
			}
		}

		private void EscalaPressGraf_Min_Validated(object sender, EventArgs e)
		{
			setChartMin();
		}

		private void EscalaPressGraf_Max_Validated(object sender, EventArgs e)
		{
			setChartMax();
		}

		/// <summary>
		/// Iniciates chart.
		/// </summary>
		void startChart()
		{
			if (!chartRunning)
			{
				resetChart();
				chartRunning = true;
			}
		}

		/// 
		/// <summary>
		/// Stops chart.
		/// </summary>
		void stopChart()
		{
			if (chartRunning)
			{
				Parameters.Sampler.end();
				chartRunning = false;
			}
		}

		/// <summary>
		/// Reset the chart.
		/// Resets Series Collection.
		/// Resets Y axis title with sensor ePressureUnit.
		/// Resets X axis title with ChartTime ePressureUnit.
		/// Resets stopwatchs.
		/// </summary>
		void resetChart()
		{
			timer1.Enabled = false;
			Grafico.ChartAreas[0].AxisY.Title = UIDictionary.Translate("Pressao") + " [" + cPressureUnit.getUnitName(REPiTEXNet.LocalSensorProperties.Unit) + "]";
			Grafico.ChartAreas[0].AxisX.Title = UIDictionary.Translate("Tempo") + " [" + ChartTime.UnitName + "]";
			Grafico.Series[0].Points.Clear();
			// The sample timestamps start from zero at each reset.
			SampleWatch.Restart();
			ChartIntervalTimer.Stop();
			Parameters.Sampler.start(0);
			timer1.Enabled = true;
		}

		/// <summary>
		/// Timer task.
		/// Get pressure ePressureUnit conversion to chart.
		/// Gets time in chart time ePressureUnit.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			double ms = SampleWatch.ElapsedMilliseconds;

			ChartTime.Value = ms;
			double chartInputTime = ChartTime.Value;

			// Points are added only on the first tick after a reset, when the interval stopwatch
			// is not yet running, or once ChartInterval, in ChartTime units, has elapsed. timer1
			// fires every 20 ms, so an interval shorter than that still records only one point per
			// tick.
			if (ChartIntervalTimer.IsRunning == false || ChartIntervalTimer.ElapsedMilliseconds > TimeUnitConverter.convertUnitToMs(Parameters.ChartInterval, ChartTime.Unit))
			{
				if (chartRunning)
				{
					// The sensor reports in Pa. The value is converted to the selected unit before
					// it is charted and stored, so each stored sample keeps the unit it was taken
					// in.
					double chartInputPressure = cPressureUnit.Convert(REPiTEXNet.Sensor.UnfilteredPressure, ePressureUnits.ePUNIT_PA, REPiTEXNet.LocalSensorProperties.Unit);

					ChartIntervalTimer.Restart();
					Grafico.Series[0].Points.AddXY(chartInputTime, chartInputPressure);

					//Scale setup labels.
					Grafico.ChartAreas[0].AxisY.Title = UIDictionary.Translate("Pressao") + " [" + cPressureUnit.getUnitName(REPiTEXNet.LocalSensorProperties.Unit) + "]";
					Grafico.ChartAreas[0].AxisX.Title = UIDictionary.Translate("Tempo") + " [" + ChartTime.UnitName + "]";

					//Chart Sample add.
					Parameters.Sampler.add(chartInputPressure, REPiTEXNet.LocalSensorProperties.Unit, REPiTEXNet.TemperatureSensor.UnfilteredTemperature, ms);

					//Drop oldest sample if the max number of sample is exceeded.
					if (Grafico.Series[0].Points.Count > Parameters.ChartSamples)
						Grafico.Series[0].Points.RemoveAt(0);
					// The second check lets the series shrink when ChartSamples has been lowered.
					// Each tick adds one point and can drop two, so the series loses one point per
					// tick until it fits. For example, with 105 points and a limit of 100, it
					// takes five ticks.
					if (Grafico.Series[0].Points.Count > Parameters.ChartSamples)
						Grafico.Series[0].Points.RemoveAt(0);

					//Drop oldest sample List from TEXSampler if the max number of sample is exceeded.
					if (Parameters.Sampler.Samples.Count > Parameters.ChartSamples)
						Parameters.Sampler.Samples.RemoveAt(0);
					// This mirrors the chart trim so that the stored samples follow the same limit
					// and shrink in the same way when ChartSamples is lowered.
					if (Parameters.Sampler.Samples.Count > Parameters.ChartSamples)
						Parameters.Sampler.Samples.RemoveAt(0);

					Grafico.ChartAreas[0].RecalculateAxesScale();

				}
			}
		}

		/// <summary>
		/// Button for starting or stopping the chart.
		/// </summary>
		private void PlotaGrafico_Click(object sender, EventArgs e)
		{
			// Manual capture is toggled only while no cycle test is running, because both use
			// series 0.
			if (CycleTest.State != eCycleTestState.eRUNNING)
			{
				if (chartRunning)
				{

					stopChart();
					PlotaGrafico.Text = "4"; // "Click to start capture";
					return;
				}

				// The designer series is replaced with a fresh line series. The peak marking and
				// incremental adds all work on Series[0].
				Grafico.Series.Clear();

				Series ser = new Series();
				ser.ChartType = SeriesChartType.Line;
				ser.BorderWidth = 2;
				Grafico.Series.Add(ser);

				startChart();
				PlotaGrafico.Text = ";"; //"Click to stop capture";
			}
		}

		/// <summary>
		/// Loads parameters from XML file
		/// </summary>
		private void loadParameters(string filePath = "config.xml")
		{
			Parameters = new cParameters();
			// The folder and the file name are split from the full path. A relative path such as
			// "config.xml" is resolved against the current working directory.
			new XMLParameters() { ConfigurationFolder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath)) }.Load(Parameters, System.IO.Path.GetFileName(filePath));

			DadosNoGrafico.DataBindings.Clear();
			AutoEscalaY.DataBindings.Clear();

			IntervaloTomada.DataBindings.Clear();
			DadosNoGrafico.DataBindings.Add("Text", Parameters, "ChartSamples");
			AutoEscalaY.DataBindings.Add("Checked", Parameters, "ChartAutoScale");
			IntervaloTomada.DataBindings.Add("Text", Parameters, "ChartInterval");
			// The time unit is applied from the saved file. The combo's event is still ignored
			// here because ready is false.
			UnitTempo.SelectedValue = Parameters.TimeUnit;
			ChartTime.Unit = Parameters.TimeUnit;
			EscalaPressGraf_Max.DataBindings.Clear();
			var bmax = EscalaPressGraf_Max.DataBindings.Add("Text", Parameters, "ChartMax");
			bmax.Format += GrafMax_Format;
			bmax.Parse += GrafMax_Parse;
			EscalaPressGraf_Min.DataBindings.Clear();
			var bmin = EscalaPressGraf_Min.DataBindings.Add("Text", Parameters, "ChartMin");
			// Min uses the same Format and Parse handlers as Max. In both, NaN shows as "AUTO" and
			// blank text parses to NaN.
			bmin.Format += GrafMax_Format;
			bmin.Parse += GrafMax_Parse;

			if (Parameters.Sampler == null)
				Parameters.Sampler = new cSampler();

			if (CycleTest == null)
				CycleTest = new cCycleTest();

			if (Parameters.Setpoints != null)
				Parameters.Setpoints.CopyTo(CycleTest.Setpoints);
			if (Parameters.Tests != null)
				Parameters.Tests.CopyTo(CycleTest.Tests);
		}

		/// <summary>
		/// Save program values to XML file
		/// </summary>
		private void saveParameters(string filePath = "config.xml")
		{
			//Get Parameters values first
			Parameters.TimeUnit = (eTimeUnit)UnitTempo.SelectedValue;

			if (Parameters.Sampler == null)
				Parameters.Sampler = new cSampler();

			if (CycleTest == null)
				CycleTest = new cCycleTest();

			Parameters.PressureUnit = REPiTEXNet.LocalSensorProperties.Unit;
			// Fresh lists are built on every save, and the current setpoints and tests are copied
			// into them.
			readSetpoints();
			Parameters.Setpoints = new LandaTra.SafeBindingList<cCycleTestSetpoint>();
			CycleTest.Setpoints.CopyTo(Parameters.Setpoints);
			Parameters.Tests = new LandaTra.SafeBindingList<cSampler>();
			CycleTest.Tests.CopyTo(Parameters.Tests);
			new XMLParameters() { ConfigurationFolder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filePath)) }.Save(Parameters, System.IO.Path.GetFileName(filePath));
		}

		private void GrafMax_Parse(object sender, ConvertEventArgs e)
		{
			try
			{
				// Blank text, or text whose Trim fails, becomes NaN, which means automatic
				// scaling. Any other text is left for the binding to convert.
				if ((e.Value as string).Trim() == string.Empty)
				{
					e.Value = double.NaN;
				}
			}
			catch
			{
				e.Value = double.NaN;
			}
		}

		private void GrafMax_Format(object sender, ConvertEventArgs e)
		{
			if (double.IsNaN((double)e.Value))
				e.Value = "AUTO";
		}

		private void UnitTempo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (ready)
			{
				ChartTime.Unit = (eTimeUnit)UnitTempo.SelectedValue;
				// The cycle-test sampling period is kept in ms, so it is recomputed whenever the
				// time unit or the interval changes.
				CycleTest.SamplingTime = (int)TimeUnitConverter.convertUnitToMs(Parameters.ChartInterval, ChartTime.Unit);
				reloadChart();
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			if (!chartRunning && CycleTest.State != eCycleTestState.eRUNNING)
			{
				Grafico.Series.Clear();
				Series ser = new Series();
				ser.ChartType = SeriesChartType.Line;
				ser.BorderWidth = 2;
				Grafico.Series.Add(ser);
				// Resetting lastAddedId lets the polling tick treat the new sampler's samples as
				// unseen.
				lastAddedId = 0;
				CycleTest.SamplingTime = (int)TimeUnitConverter.convertUnitToMs(Parameters.ChartInterval, ChartTime.Unit);
				readSetpoints();
				CycleTest.start();
				CurrentSampler = CycleTest.Sampler;
				tabControl1.SelectTab(tabPage2);
			}
		}

		/// <summary>
		/// Copies the rows of gridCyclesSetpoints into CycleTest.Setpoints; an empty cell reads as 0.
		/// </summary>
		void readSetpoints()
		{
			CycleTest.Setpoints.Clear();
			foreach (DataGridViewRow r in gridCyclesSetpoints.Rows)
				if (!r.IsNewRow)
					CycleTest.Setpoints.Add(new cCycleTestSetpoint(Convert.ToDouble(r.Cells["Setpoint"].Value), Convert.ToInt32(r.Cells["Seconds"].Value)));
		}

		private void gridCyclesSetpoints_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.ColumnIndex == gridCyclesSetpoints.Columns["Setpoint"].Index)
				// Text still being typed is shown as it is (see gridCyclesSetpoints_CellEndEdit).
				if (e.Value is double)
				{
					ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
					cTEXBindingParser.FormatPaToUnit(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
					e.Value = InnerE.Value;
				}
		}

		/// <summary>
		/// Mono raises no CellParsing in an unbound grid and stores the typed text only after this
		/// event, so the text is read once the edit is over: the setpoint in the selected unit to
		/// Pa, the seconds as a whole number. Text that is not a number empties the cell.
		/// </summary>
		private void gridCyclesSetpoints_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewCell cell = gridCyclesSetpoints.Rows[e.RowIndex].Cells[e.ColumnIndex];
			BeginInvoke((Action)(() =>
			{
				double value;
				if (!(cell.Value is string))
					return;
				if (!double.TryParse((string)cell.Value, out value))
					cell.Value = null;
				else if (cell.ColumnIndex == gridCyclesSetpoints.Columns["Setpoint"].Index)
					cell.Value = cPressureUnit.Convert(value, REPiTEXNet.LocalSensorProperties.Unit, ePressureUnits.ePUNIT_PA);
				else
					cell.Value = (int)value;
			}));
		}

		private void gridCyclesSetpoints_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if (e.ColumnIndex == gridCyclesSetpoints.Columns["Setpoint"].Index)
				if (e.Value != null)
				{
					ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
					cTEXBindingParser.ParseUnitToPA(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
					e.Value = InnerE.Value;
					// ParsingApplied tells the grid to keep the Pa value set here instead of
					// running its own conversion.
					e.ParsingApplied = true;
				}
		}

		private void dataGridSampler_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (e.ColumnIndex == dataGridSampler.Columns["Pressure"].Index)
				if (e.Value != null)
				{
					ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
					cTEXBindingParser.FormatPaToUnit(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
					e.Value = InnerE.Value;
				}
		}

		private void dataGridSampler_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if (e.ColumnIndex == dataGridSampler.Columns["Pressure"].Index)
				if (e.Value != null)
				{
					ConvertEventArgs InnerE = new ConvertEventArgs(e.Value, e.DesiredType);
					cTEXBindingParser.ParseUnitToPA(sender, InnerE, REPiTEXNet.LocalSensorProperties.Unit);
					e.Value = InnerE.Value;
					e.ParsingApplied = true;
				}
		}

		/// <summary>
		/// Lists the samples of one test in dataGridSampler.
		/// </summary>
		void showSamples(cSampler sampler)
		{
			dataGridSampler.DataSource = sampler.Samples;
		}

		private void button2_Click(object sender, EventArgs e)
		{
			CycleTest.stop();
		}

		private void dataGridTests_SelectionChanged(object sender, EventArgs e)
		{
			DataGridViewSelectedRowCollection selRows = dataGridTests.SelectedRows;
			// Each selected test is drawn as its own series after an empty first series. Series[0]
			// therefore holds no points in this view.
			Grafico.Series.Clear();
			Series ser = new Series();
			ser.ChartType = SeriesChartType.Line;
			ser.BorderWidth = 2;
			Grafico.Series.Add(ser);

			Grafico.ChartAreas[0].AxisY.Title = UIDictionary.Translate("Pressao") + " [" + cPressureUnit.getUnitName(REPiTEXNet.LocalSensorProperties.Unit) + "]";
			Grafico.ChartAreas[0].AxisX.Title = UIDictionary.Translate("Tempo") + " [" + ChartTime.UnitName + "]";

			for (int i = 0; i < selRows.Count; i++)
			{
				cSampler ct = selRows[i].DataBoundItem as cSampler;

				ser = new Series();
				ser.ChartType = SeriesChartType.Line;
				ser.BorderWidth = 2;

				for (int j = 0; j < ct.Samples.Count; j++)
				{
					ser.Points.AddXY(TimeUnitConverter.convertMsToUnit(ct.Samples[j].Timming, ChartTime.Unit), cPressureUnit.Convert(ct.Samples[j].Pressure, ct.Samples[j].Unit, REPiTEXNet.LocalSensorProperties.Unit));
				}
				Grafico.Series.Add(ser);
			}
			if (selRows.Count > 0)
				showSamples(selRows[0].DataBoundItem as cSampler);

			// Any exception from rescaling is swallowed here, for example when the selected tests
			// have no samples.
			try
			{
				Grafico.ChartAreas[0].RecalculateAxesScale();
			}
			catch
			{
			}
		}

		private void IntervaloTomada_Validated(object sender, EventArgs e)
		{
			CycleTest.SamplingTime = (int)TimeUnitConverter.convertUnitToMs(Parameters.ChartInterval, ChartTime.Unit);
		}

		private void button3_Click(object sender, EventArgs e)
		{
			saveParameters();
		}

		private void ctrlREPiTEXNetConfiguration1_Load(object sender, EventArgs e)
		{

		}

		private void gridCyclesSetpoints_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{

		}

		private void button4_Click(object sender, EventArgs e)
		{
			REPiTEXNet.regulatorZero();
		}

		/// <summary>
		/// This wraps a single value so it can be data-bound. It raises PropertyChanged with the
		/// name "Value" on every set, even when the value has not changed.
		/// </summary>
		private class BindableVar<T> : System.ComponentModel.INotifyPropertyChanged
		{
			private T _variable;

			public T Value
			{
				get { return _variable; }
				set
				{
					_variable = value;
					NotifyPropertyChanged();
				}
			}

			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

			private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}
			}
		}
	}
}
