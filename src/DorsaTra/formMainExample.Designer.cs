namespace DorsaTra
{
	partial class formMainExample
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be deleted; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formMainExample));
			System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
			System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
			System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
			cPressureSensor cPressureSensor1 = new cPressureSensor();
			cSignalStatistics cSignalStatistics3 = new cSignalStatistics();
			cSignalStatistics cSignalStatistics4 = new cSignalStatistics();
			this.icoREPiTEXNet = new System.Windows.Forms.PictureBox();
			this.comboSerialREPiTEXNet = new System.Windows.Forms.ComboBox();
			this.btnAbrirREPiTEXNet = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.lblREPiTemperature = new System.Windows.Forms.Label();
			this.panel11 = new System.Windows.Forms.Panel();
			this.button4 = new System.Windows.Forms.Button();
			this.btnFlowStop = new System.Windows.Forms.Button();
			this.lblSetpoint = new System.Windows.Forms.Label();
			this.btnFlowPause = new System.Windows.Forms.Button();
			this.edtREPiTEXNetSetpoint = new System.Windows.Forms.TextBox();
			this.btnFlowGO = new System.Windows.Forms.Button();
			this.timerMainPolling = new System.Windows.Forms.Timer(this.components);
			this.menuPrincipal = new System.Windows.Forms.MenuStrip();
			this.stripMenuPressUnit = new System.Windows.Forms.ToolStripMenuItem();
			this.imgStatus = new System.Windows.Forms.ImageList(this.components);
			this.Grafico = new System.Windows.Forms.DataVisualization.Charting.Chart();
			this.GroupBox4 = new System.Windows.Forms.GroupBox();
			this.NrDadosLabel = new System.Windows.Forms.Label();
			this.DadosNoGrafico = new System.Windows.Forms.TextBox();
			this.PlotaGrafico = new System.Windows.Forms.Button();
			this.UnitTempo = new System.Windows.Forms.ComboBox();
			this.Label11 = new System.Windows.Forms.Label();
			this.IntervaloTomada = new System.Windows.Forms.TextBox();
			this.Label10 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.UnidPressGraf2 = new System.Windows.Forms.Label();
			this.EscalaPressGraf_Min = new System.Windows.Forms.TextBox();
			this.UnidPressGraf1 = new System.Windows.Forms.Label();
			this.EscalaPressGraf_Max = new System.Windows.Forms.TextBox();
			this.AutoEscalaY = new System.Windows.Forms.CheckBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.ctrlREPiTEXNetConfiguration1 = new DorsaTra.ctrlREPiTEXNetConfigSimple();
			this.ctrlLocalPressureSensor = new DorsaTra.ctrlPressureSensor();
			this.gridCyclesSetpoints = new System.Windows.Forms.DataGridView();
			this.dataGridSampler = new System.Windows.Forms.DataGridView();
			this.dataGridTests = new System.Windows.Forms.DataGridView();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.button3 = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.icoREPiTEXNet)).BeginInit();
			this.panel11.SuspendLayout();
			this.menuPrincipal.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Grafico)).BeginInit();
			this.GroupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridCyclesSetpoints)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridSampler)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridTests)).BeginInit();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// icoREPiTEXNet
			// 
			resources.ApplyResources(this.icoREPiTEXNet, "icoREPiTEXNet");
			this.icoREPiTEXNet.Name = "icoREPiTEXNet";
			this.icoREPiTEXNet.TabStop = false;
			// 
			// comboSerialREPiTEXNet
			// 
			this.comboSerialREPiTEXNet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.comboSerialREPiTEXNet, "comboSerialREPiTEXNet");
			this.comboSerialREPiTEXNet.FormattingEnabled = true;
			this.comboSerialREPiTEXNet.Name = "comboSerialREPiTEXNet";
			// 
			// btnAbrirREPiTEXNet
			// 
			resources.ApplyResources(this.btnAbrirREPiTEXNet, "btnAbrirREPiTEXNet");
			this.btnAbrirREPiTEXNet.Name = "btnAbrirREPiTEXNet";
			this.btnAbrirREPiTEXNet.UseVisualStyleBackColor = true;
			this.btnAbrirREPiTEXNet.Click += new System.EventHandler(this.btnAbrirREPiTEXNet_Click);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// lblREPiTemperature
			// 
			resources.ApplyResources(this.lblREPiTemperature, "lblREPiTemperature");
			this.lblREPiTemperature.Name = "lblREPiTemperature";
			// 
			// panel11
			// 
			this.panel11.Controls.Add(this.button4);
			this.panel11.Controls.Add(this.btnFlowStop);
			this.panel11.Controls.Add(this.lblSetpoint);
			this.panel11.Controls.Add(this.btnFlowPause);
			this.panel11.Controls.Add(this.edtREPiTEXNetSetpoint);
			this.panel11.Controls.Add(this.btnFlowGO);
			resources.ApplyResources(this.panel11, "panel11");
			this.panel11.Name = "panel11";
			// 
			// button4
			// 
			this.button4.BackColor = System.Drawing.Color.Blue;
			resources.ApplyResources(this.button4, "button4");
			this.button4.ForeColor = System.Drawing.Color.White;
			this.button4.Name = "button4";
			this.button4.UseVisualStyleBackColor = false;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// btnFlowStop
			// 
			this.btnFlowStop.BackColor = System.Drawing.Color.Red;
			resources.ApplyResources(this.btnFlowStop, "btnFlowStop");
			this.btnFlowStop.ForeColor = System.Drawing.Color.White;
			this.btnFlowStop.Name = "btnFlowStop";
			this.btnFlowStop.UseVisualStyleBackColor = false;
			this.btnFlowStop.Click += new System.EventHandler(this.btnFlowStop_Click);
			// 
			// lblSetpoint
			// 
			resources.ApplyResources(this.lblSetpoint, "lblSetpoint");
			this.lblSetpoint.Name = "lblSetpoint";
			// 
			// btnFlowPause
			// 
			this.btnFlowPause.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
			resources.ApplyResources(this.btnFlowPause, "btnFlowPause");
			this.btnFlowPause.ForeColor = System.Drawing.Color.White;
			this.btnFlowPause.Name = "btnFlowPause";
			this.btnFlowPause.UseVisualStyleBackColor = false;
			this.btnFlowPause.Click += new System.EventHandler(this.btnFlowPause_Click);
			// 
			// edtREPiTEXNetSetpoint
			// 
			this.edtREPiTEXNetSetpoint.AcceptsReturn = true;
			resources.ApplyResources(this.edtREPiTEXNetSetpoint, "edtREPiTEXNetSetpoint");
			this.edtREPiTEXNetSetpoint.Name = "edtREPiTEXNetSetpoint";
			this.edtREPiTEXNetSetpoint.KeyDown += new System.Windows.Forms.KeyEventHandler(this.edtREPiTEXNetSetpoint_KeyDown);
			this.edtREPiTEXNetSetpoint.Validated += new System.EventHandler(this.edtREPiTEXNetSetpoint_Validated);
			// 
			// btnFlowGO
			// 
			this.btnFlowGO.BackColor = System.Drawing.Color.Green;
			resources.ApplyResources(this.btnFlowGO, "btnFlowGO");
			this.btnFlowGO.ForeColor = System.Drawing.Color.White;
			this.btnFlowGO.Name = "btnFlowGO";
			this.btnFlowGO.UseVisualStyleBackColor = false;
			this.btnFlowGO.Click += new System.EventHandler(this.btnFlowGO_Click);
			// 
			// timerMainPolling
			// 
			this.timerMainPolling.Enabled = true;
			this.timerMainPolling.Interval = 10;
			this.timerMainPolling.Tick += new System.EventHandler(this.timerMainPolling_Tick);
			// 
			// menuPrincipal
			// 
			this.menuPrincipal.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.menuPrincipal.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stripMenuPressUnit});
			resources.ApplyResources(this.menuPrincipal, "menuPrincipal");
			this.menuPrincipal.Name = "menuPrincipal";
			// 
			// stripMenuPressUnit
			// 
			this.stripMenuPressUnit.Name = "stripMenuPressUnit";
			resources.ApplyResources(this.stripMenuPressUnit, "stripMenuPressUnit");
			// 
			// imgStatus
			// 
			this.imgStatus.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgStatus.ImageStream")));
			this.imgStatus.TransparentColor = System.Drawing.Color.White;
			this.imgStatus.Images.SetKeyName(0, "OK.png");
			this.imgStatus.Images.SetKeyName(1, "Alert2.png");
			// 
			// Grafico
			// 
			resources.ApplyResources(this.Grafico, "Grafico");
			chartArea2.AxisX.LineWidth = 2;
			chartArea2.AxisX.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
			chartArea2.AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
			chartArea2.AxisX.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
			chartArea2.AxisX.Title = "Time [ms]";
			chartArea2.AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			chartArea2.AxisX2.Crossing = 0D;
			chartArea2.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
			chartArea2.AxisX2.LabelStyle.Enabled = false;
			chartArea2.AxisX2.LineWidth = 2;
			chartArea2.AxisX2.MajorGrid.LineColor = System.Drawing.Color.LightGray;
			chartArea2.AxisX2.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
			chartArea2.AxisY.Crossing = 0D;
			chartArea2.AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;
			chartArea2.AxisY.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
			chartArea2.AxisY.Title = "Pressure";
			chartArea2.AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			chartArea2.AxisY2.Crossing = 0D;
			chartArea2.AxisY2.LabelStyle.ForeColor = System.Drawing.Color.Red;
			chartArea2.AxisY2.LineColor = System.Drawing.Color.Red;
			chartArea2.AxisY2.LineWidth = 2;
			chartArea2.AxisY2.MajorGrid.LineColor = System.Drawing.Color.LightGray;
			chartArea2.AxisY2.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
			chartArea2.AxisY2.Maximum = 10D;
			chartArea2.AxisY2.Minimum = -10D;
			chartArea2.AxisY2.Title = "Erro [%]";
			chartArea2.AxisY2.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			chartArea2.AxisY2.TitleForeColor = System.Drawing.Color.Red;
			chartArea2.Name = "ChartArea1";
			this.Grafico.ChartAreas.Add(chartArea2);
			legend1.DockedToChartArea = "ChartArea1";
			legend1.Enabled = false;
			legend1.Name = "Legend1";
			this.Grafico.Legends.Add(legend1);
			this.Grafico.Name = "Grafico";
			series1.BorderColor = System.Drawing.Color.Blue;
			series1.ChartArea = "ChartArea1";
			series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
			series1.Color = System.Drawing.Color.Blue;
			series1.IsVisibleInLegend = false;
			series1.Legend = "Legend1";
			series1.LegendText = "MTD";
			series1.MarkerSize = 8;
			series1.Name = "Pressao";
			this.Grafico.Series.Add(series1);
			// 
			// GroupBox4
			// 
			this.GroupBox4.Controls.Add(this.NrDadosLabel);
			this.GroupBox4.Controls.Add(this.DadosNoGrafico);
			this.GroupBox4.Controls.Add(this.PlotaGrafico);
			this.GroupBox4.Controls.Add(this.UnitTempo);
			this.GroupBox4.Controls.Add(this.Label11);
			this.GroupBox4.Controls.Add(this.IntervaloTomada);
			this.GroupBox4.Controls.Add(this.Label10);
			this.GroupBox4.Controls.Add(this.label1);
			this.GroupBox4.Controls.Add(this.UnidPressGraf2);
			this.GroupBox4.Controls.Add(this.EscalaPressGraf_Min);
			this.GroupBox4.Controls.Add(this.UnidPressGraf1);
			this.GroupBox4.Controls.Add(this.EscalaPressGraf_Max);
			this.GroupBox4.Controls.Add(this.AutoEscalaY);
			resources.ApplyResources(this.GroupBox4, "GroupBox4");
			this.GroupBox4.Name = "GroupBox4";
			this.GroupBox4.TabStop = false;
			this.GroupBox4.Enter += new System.EventHandler(this.GroupBox4_Enter);
			// 
			// NrDadosLabel
			// 
			resources.ApplyResources(this.NrDadosLabel, "NrDadosLabel");
			this.NrDadosLabel.Name = "NrDadosLabel";
			// 
			// DadosNoGrafico
			// 
			resources.ApplyResources(this.DadosNoGrafico, "DadosNoGrafico");
			this.DadosNoGrafico.Name = "DadosNoGrafico";
			// 
			// PlotaGrafico
			// 
			resources.ApplyResources(this.PlotaGrafico, "PlotaGrafico");
			this.PlotaGrafico.ForeColor = System.Drawing.Color.Green;
			this.PlotaGrafico.Name = "PlotaGrafico";
			this.PlotaGrafico.UseVisualStyleBackColor = true;
			this.PlotaGrafico.Click += new System.EventHandler(this.PlotaGrafico_Click);
			// 
			// UnitTempo
			// 
			this.UnitTempo.FormattingEnabled = true;
			this.UnitTempo.Items.AddRange(new object[] {
            resources.GetString("UnitTempo.Items"),
            resources.GetString("UnitTempo.Items1"),
            resources.GetString("UnitTempo.Items2"),
            resources.GetString("UnitTempo.Items3")});
			resources.ApplyResources(this.UnitTempo, "UnitTempo");
			this.UnitTempo.Name = "UnitTempo";
			this.UnitTempo.SelectedIndexChanged += new System.EventHandler(this.UnitTempo_SelectedIndexChanged);
			// 
			// Label11
			// 
			resources.ApplyResources(this.Label11, "Label11");
			this.Label11.Name = "Label11";
			// 
			// IntervaloTomada
			// 
			resources.ApplyResources(this.IntervaloTomada, "IntervaloTomada");
			this.IntervaloTomada.Name = "IntervaloTomada";
			this.IntervaloTomada.Validated += new System.EventHandler(this.IntervaloTomada_Validated);
			// 
			// Label10
			// 
			resources.ApplyResources(this.Label10, "Label10");
			this.Label10.Name = "Label10";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// UnidPressGraf2
			// 
			resources.ApplyResources(this.UnidPressGraf2, "UnidPressGraf2");
			this.UnidPressGraf2.Name = "UnidPressGraf2";
			// 
			// EscalaPressGraf_Min
			// 
			resources.ApplyResources(this.EscalaPressGraf_Min, "EscalaPressGraf_Min");
			this.EscalaPressGraf_Min.Name = "EscalaPressGraf_Min";
			this.EscalaPressGraf_Min.Validated += new System.EventHandler(this.EscalaPressGraf_Min_Validated);
			// 
			// UnidPressGraf1
			// 
			resources.ApplyResources(this.UnidPressGraf1, "UnidPressGraf1");
			this.UnidPressGraf1.Name = "UnidPressGraf1";
			// 
			// EscalaPressGraf_Max
			// 
			resources.ApplyResources(this.EscalaPressGraf_Max, "EscalaPressGraf_Max");
			this.EscalaPressGraf_Max.Name = "EscalaPressGraf_Max";
			this.EscalaPressGraf_Max.Validated += new System.EventHandler(this.EscalaPressGraf_Max_Validated);
			// 
			// AutoEscalaY
			// 
			resources.ApplyResources(this.AutoEscalaY, "AutoEscalaY");
			this.AutoEscalaY.Checked = true;
			this.AutoEscalaY.CheckState = System.Windows.Forms.CheckState.Checked;
			this.AutoEscalaY.Name = "AutoEscalaY";
			this.AutoEscalaY.UseVisualStyleBackColor = true;
			this.AutoEscalaY.CheckedChanged += new System.EventHandler(this.AutoEscalaY_CheckedChanged);
			// 
			// timer1
			// 
			this.timer1.Interval = 20;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// ctrlREPiTEXNetConfiguration1
			// 
			resources.ApplyResources(this.ctrlREPiTEXNetConfiguration1, "ctrlREPiTEXNetConfiguration1");
			this.ctrlREPiTEXNetConfiguration1.Name = "ctrlREPiTEXNetConfiguration1";
			this.ctrlREPiTEXNetConfiguration1.SimpleMode = false;
			this.ctrlREPiTEXNetConfiguration1.Load += new System.EventHandler(this.ctrlREPiTEXNetConfiguration1_Load);
			// 
			// ctrlLocalPressureSensor
			// 
			this.ctrlLocalPressureSensor.AditionalDecimalPlaces = 0;
			resources.ApplyResources(this.ctrlLocalPressureSensor, "ctrlLocalPressureSensor");
			this.ctrlLocalPressureSensor.Name = "ctrlLocalPressureSensor";
			cSignalStatistics3.Alpha = 0.5D;
			cSignalStatistics3.DeltaToConsiderStable = 1000D;
			cSignalStatistics3.Order = ((uint)(3u));
			cSignalStatistics3.RateToConsiderStable = 100D;
			cSignalStatistics3.TimeToConsiderStable = ((uint)(200u));
			cSignalStatistics3.Window = ((uint)(10u));
			cPressureSensor1.RawStatistics = cSignalStatistics3;
			cSignalStatistics4.Alpha = 0.5D;
			cSignalStatistics4.DeltaToConsiderStable = 10D;
			cSignalStatistics4.Order = ((uint)(3u));
			cSignalStatistics4.RateToConsiderStable = 0.01D;
			cSignalStatistics4.TimeToConsiderStable = ((uint)(200u));
			cSignalStatistics4.Window = ((uint)(10u));
			cPressureSensor1.SignalStatistics = cSignalStatistics4;
			this.ctrlLocalPressureSensor.PressureSensor = cPressureSensor1;
			this.ctrlLocalPressureSensor.SimpleMode = true;
			this.ctrlLocalPressureSensor.TitleText = " ";
			// 
			// gridCyclesSetpoints
			// 
			this.gridCyclesSetpoints.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			resources.ApplyResources(this.gridCyclesSetpoints, "gridCyclesSetpoints");
			this.gridCyclesSetpoints.Name = "gridCyclesSetpoints";
			this.gridCyclesSetpoints.RowTemplate.Height = 24;
			this.gridCyclesSetpoints.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridCyclesSetpoints_CellContentClick);
			this.gridCyclesSetpoints.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridCyclesSetpoints_CellFormatting);
			this.gridCyclesSetpoints.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.gridCyclesSetpoints_CellParsing);
			// 
			// dataGridSampler
			// 
			this.dataGridSampler.AllowUserToAddRows = false;
			this.dataGridSampler.AllowUserToDeleteRows = false;
			this.dataGridSampler.AllowUserToOrderColumns = true;
			this.dataGridSampler.AllowUserToResizeRows = false;
			this.dataGridSampler.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			resources.ApplyResources(this.dataGridSampler, "dataGridSampler");
			this.dataGridSampler.Name = "dataGridSampler";
			this.dataGridSampler.RowTemplate.Height = 24;
			this.dataGridSampler.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridSampler_CellFormatting);
			this.dataGridSampler.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.dataGridSampler_CellParsing);
			// 
			// dataGridTests
			// 
			this.dataGridTests.AllowUserToAddRows = false;
			this.dataGridTests.AllowUserToDeleteRows = false;
			this.dataGridTests.AllowUserToOrderColumns = true;
			this.dataGridTests.AllowUserToResizeRows = false;
			this.dataGridTests.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			resources.ApplyResources(this.dataGridTests, "dataGridTests");
			this.dataGridTests.Name = "dataGridTests";
			this.dataGridTests.RowTemplate.Height = 24;
			this.dataGridTests.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridTests.SelectionChanged += new System.EventHandler(this.dataGridTests_SelectionChanged);
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.gridCyclesSetpoints);
			resources.ApplyResources(this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.dataGridTests);
			resources.ApplyResources(this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.dataGridSampler);
			resources.ApplyResources(this.tabPage3, "tabPage3");
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.tabControl1);
			this.groupBox1.Controls.Add(this.button2);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// button3
			// 
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// formMainExample
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.button3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.ctrlREPiTEXNetConfiguration1);
			this.Controls.Add(this.lblREPiTemperature);
			this.Controls.Add(this.ctrlLocalPressureSensor);
			this.Controls.Add(this.Grafico);
			this.Controls.Add(this.GroupBox4);
			this.Controls.Add(this.menuPrincipal);
			this.Controls.Add(this.panel11);
			this.Controls.Add(this.icoREPiTEXNet);
			this.Controls.Add(this.comboSerialREPiTEXNet);
			this.Controls.Add(this.btnAbrirREPiTEXNet);
			this.Controls.Add(this.label5);
			this.Name = "formMainExample";
			this.Load += new System.EventHandler(this.formMainExample_Load);
			((System.ComponentModel.ISupportInitialize)(this.icoREPiTEXNet)).EndInit();
			this.panel11.ResumeLayout(false);
			this.panel11.PerformLayout();
			this.menuPrincipal.ResumeLayout(false);
			this.menuPrincipal.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Grafico)).EndInit();
			this.GroupBox4.ResumeLayout(false);
			this.GroupBox4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridCyclesSetpoints)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridSampler)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridTests)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.PictureBox icoREPiTEXNet;
		private System.Windows.Forms.ComboBox comboSerialREPiTEXNet;
		private System.Windows.Forms.Button btnAbrirREPiTEXNet;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lblREPiTemperature;
		private System.Windows.Forms.Panel panel11;
		private System.Windows.Forms.Button btnFlowStop;
		private System.Windows.Forms.Label lblSetpoint;
		private System.Windows.Forms.Button btnFlowPause;
		private System.Windows.Forms.TextBox edtREPiTEXNetSetpoint;
		private System.Windows.Forms.Button btnFlowGO;
		private System.Windows.Forms.Timer timerMainPolling;
		private System.Windows.Forms.MenuStrip menuPrincipal;
		private System.Windows.Forms.ImageList imgStatus;
		private System.Windows.Forms.DataVisualization.Charting.Chart Grafico;
		internal System.Windows.Forms.GroupBox GroupBox4;
		internal System.Windows.Forms.Label NrDadosLabel;
		internal System.Windows.Forms.TextBox DadosNoGrafico;
		internal System.Windows.Forms.Button PlotaGrafico;
		internal System.Windows.Forms.ComboBox UnitTempo;
		internal System.Windows.Forms.Label Label11;
		internal System.Windows.Forms.TextBox IntervaloTomada;
		internal System.Windows.Forms.Label Label10;
		internal System.Windows.Forms.Label label1;
		internal System.Windows.Forms.Label UnidPressGraf2;
		internal System.Windows.Forms.TextBox EscalaPressGraf_Min;
		internal System.Windows.Forms.Label UnidPressGraf1;
		internal System.Windows.Forms.TextBox EscalaPressGraf_Max;
		internal System.Windows.Forms.CheckBox AutoEscalaY;
		private System.Windows.Forms.Timer timer1;
		private ctrlPressureSensor ctrlLocalPressureSensor;
		public System.Windows.Forms.ToolStripMenuItem stripMenuPressUnit;
        private ctrlREPiTEXNetConfigSimple ctrlREPiTEXNetConfiguration1;
        private System.Windows.Forms.DataGridView gridCyclesSetpoints;
        private System.Windows.Forms.DataGridView dataGridSampler;
        private System.Windows.Forms.DataGridView dataGridTests;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
    }
}
