/*
 * Hosts a response test: one grid edits the test parameters, another shows the results, and a 10
 * ms timer polls the test and updates a status label. Both grids share one formatting handler and
 * one parsing handler. They show time in seconds but store milliseconds, and show pressure in the
 * configured unit but store it in the regulator sensor's unit. Because Mono raises no CellParsing,
 * CellValidating and DataError send the typed text through the same parsing handler.
 * setConfiguration can swap the configuration, and any change to it repaints both grids.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Single;
using System.Drawing;
namespace DorsaTra
{
    public class ctrlResponseTest : UserControl
    {
        /// <summary>
        /// This is public so the owner can reach the test; the timer polls it and the grids bind to
        /// its lists.
        /// </summary>
        public cREPiResponseTest ResponseTest;
        /// <summary>
        /// This is a local default until setConfiguration replaces it; its PressureUnit is the
        /// display unit for pressure cells.
        /// </summary>
        private cDorsaTraParameters ConfigParameters;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabResponseParam;
        private System.Windows.Forms.DataGridView gridResponseParam;
        private System.Windows.Forms.TabPage tabResponseResult;
        private System.Windows.Forms.DataGridView gridResponseResult;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Panel panel1;

        public ctrlResponseTest()
        {
            InitializeComponent();
            ConfigParameters = new cDorsaTraParameters();
            ConfigParameters.PropertyChanged+= new System.ComponentModel.PropertyChangedEventHandler(ConfigParameters_PropertyChanged);
            ResponseTest = new cREPiResponseTest();
            gridResponseResult.DataSource = ResponseTest.TestResults;
            timer1.Enabled = true;

            // Four default rows that differ only in their first value, from 100000 to 250000 in
            // steps of 50000.
            ResponseTest.TestParameters.Add(new cREPiResponseTestParameters(100000,2000,2000,1000));
            ResponseTest.TestParameters.Add(new cREPiResponseTestParameters(150000, 2000, 2000, 1000));
            ResponseTest.TestParameters.Add(new cREPiResponseTestParameters(200000, 2000, 2000, 1000));
            ResponseTest.TestParameters.Add(new cREPiResponseTestParameters(250000, 2000, 2000, 1000));
            // Bound after seeding: Mono's grid throws when a row is added to an empty list it shows.
            gridResponseParam.DataSource = ResponseTest.TestParameters;
            // Mono raises no CellParsing: typed text reaches the parsing handler through these.
            foreach (DataGridView grid in new[] { gridResponseParam, gridResponseResult })
            {
                grid.CellValidating += (s, e) => e.Cancel = readTypedText(grid, e.RowIndex, e.ColumnIndex);
                // In DataError the return value is discarded; the call only stores the parsed
                // value when one applies.
                grid.DataError += (s, e) => readTypedText(grid, e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Mono converts typed text as a plain number in the stored unit before CellValidating, and
        /// a whole number of ms refuses seconds with decimals (DataError). The typed text is read
        /// here by the parsing handler instead; when it applies, the edit ends with the value it
        /// gives and true tells CellValidating to drop Mono's own value.
        /// </summary>
        private bool readTypedText(DataGridView grid, int row, int column)
        {
            DataGridViewCell cell = grid.Rows[row].Cells[column];
            // The handler gets the text as currently edited and the column's bound type, as a real
            // CellParsing would, so the same DesiredType checks apply.
            var parsing = new DataGridViewCellParsingEventArgs(row, column, cell.EditedFormattedValue, grid.Columns[column].ValueType, cell.InheritedStyle);
            gridResponseParam_CellParsing(grid, parsing);
            if (!parsing.ParsingApplied)
                return false;
            // Ending the edit first discards the pending text, so the value assigned next is what
            // stays in the cell.
            grid.CancelEdit();
            cell.Value = parsing.Value;
            return true;
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Tick is raised on the UI thread, so refreshControls can set the label directly.
            ResponseTest.poll();
            refreshControls();
        }
        public void refreshControls()
        {
            // The switch runs while a test is running or the state is anything but idle; the eIDLE
            // case is reached only with a running test in the idle state. eREGULATING and states
            // without a case leave the label as it was.
            if (ResponseTest.testIsRunning() || ResponseTest.ResponsetestState!= eResponsetestState.eIDLE)
            {
                switch (ResponseTest.ResponsetestState)
                {
                    case eResponsetestState.eREGULATING:
                        break;
                    case eResponsetestState.eIDLE:
                        lblStatus.BackColor = Color.Transparent;
                        lblStatus.Text = "";
                        break;
                    case eResponsetestState.eZERO:
                    case eResponsetestState.eSET_PRESSURE:
                    case eResponsetestState.eWATCH_OVERSHOOT:
                    case eResponsetestState.eWAIT_STABLE:
                        lblStatus.BackColor = Color.Transparent;
                        lblStatus.Text = DescriptionAttr(ResponseTest.ResponsetestState);
                        break;
                    case eResponsetestState.eAPPROVED:
                        lblStatus.BackColor = Color.Green;
                        lblStatus.Text = DescriptionAttr(ResponseTest.ResponsetestState);
                        break;
                    case eResponsetestState.eREPROVED:
                        lblStatus.BackColor = Color.Red;
                        lblStatus.Text = DescriptionAttr(ResponseTest.ResponsetestState);
                        break;
                }
            }
            else
            {
                lblStatus.BackColor = Color.Transparent;
                lblStatus.Text = "";
            }
        }
        public void setConfiguration(cDorsaTraParameters Configuration)
        {
            // The old object is unhooked before the swap so it stops repainting this control;
            // removing a new delegate works because delegates compare by target and method.
            ConfigParameters.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ConfigParameters_PropertyChanged);
            ConfigParameters = Configuration;
 
           
            // Atualiza a tabela com a nova unidade de pressão
            gridResponseParam.Refresh();
            gridResponseResult.Refresh();
            // This is hooked after the repaint, so later unit changes on the new object also
            // refresh the grids.
            ConfigParameters.PropertyChanged+= new System.ComponentModel.PropertyChangedEventHandler(ConfigParameters_PropertyChanged);
        }

        private void ConfigParameters_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Atualiza a tabela com a nova unidade de pressão
            gridResponseParam.Refresh();
            // Any property change repaints both grids, which runs CellFormatting again with the
            // current unit.
            gridResponseResult.Refresh();
        }
        private static string DescriptionAttr<T>(T source)
        {
            // Reads the DescriptionAttribute on the enum member named by source.ToString(); a
            // member without one shows its name.
            System.ComponentModel.DescriptionAttribute[] attributes =
(System.ComponentModel.DescriptionAttribute[])(source.GetType().GetField(source.ToString())).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return source.ToString();
        }

        private void gridResponseParam_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Null values keep the grid's default display.
            if (e.Value != null)
            {
                DataGridView grid = sender as DataGridView;

                // Format time unit as miliseconds and seconds
                if (grid.Columns[e.ColumnIndex].DataPropertyName == "stabTime" || grid.Columns[e.ColumnIndex].DataPropertyName == "regulationTime" || grid.Columns[e.ColumnIndex].DataPropertyName == "maxTime")
                {
                    // Convert miliseconds to seconds with 3 decimals

                    try
                    {
                        // Unboxing needs the exact type, so an Int64 value throws here and is
                        // tried again below; for example, 2000 shows as "2.000 s".
                        double value = (Int32)e.Value / 1000.0;

                        e.Value = value.ToString("0.000") + " s";
                    }
                    catch
                    {
                        // A value of any other type ends in the empty catch and keeps its raw
                        // display.
                        try
                        {
                            double value = (Int64)e.Value / 1000.0;

                            e.Value = value.ToString("0.000") + " s";
                        }
                        catch
                        {
                        }
                    }
                }
                if (grid.Columns[e.ColumnIndex].DataPropertyName == "testPressure" || grid.Columns[e.ColumnIndex].DataPropertyName == "tolerance" || grid.Columns[e.ColumnIndex].DataPropertyName == "maxOvershoot" || grid.Columns[e.ColumnIndex].DataPropertyName == "finalPressure" || grid.Columns[e.ColumnIndex].DataPropertyName == "peakPressure")
                {
                    try
                    {
                        // Stored values are in the regulator sensor's unit and are shown in the
                        // configured unit. The cast expects a boxed float, and any failure leaves
                        // the default display.
                        double valuePa = cPressureUnit.Convert((float)e.Value, ResponseTest.Regulator.PressureSensor.Unit, ConfigParameters.PressureUnit);

                        e.Value = cPressureUnit.GetPressureString(valuePa, ConfigParameters.PressureUnit, ResponseTest.Regulator.PressureSensor.Range, true);
                        e.FormattingApplied = true;
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void gridResponseParam_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            // A null value leaves ParsingApplied false, so the grid's own conversion is used.
            if (e.Value != null)
            {
                DataGridView grid = sender as DataGridView;
                // Any exception, including a non-string value failing the (String) cast, is
                // swallowed and leaves ParsingApplied false.
                try
                {
                    // Format time unit as miliseconds and seconds
                    if (grid.Columns[e.ColumnIndex].DataPropertyName == "stabTime" || grid.Columns[e.ColumnIndex].DataPropertyName == "regulationTime" || grid.Columns[e.ColumnIndex].DataPropertyName == "maxTime")
                    {
                        // Convert seconds with 3 decimals to miliseconds 
                        double value;
                        // TryParse uses the current culture. For example, "1.2345" s gives 1234.5
                        // + 0.5 = 1235.0, cast to 1235 ms; adding 0.5 before truncation rounds
                        // half up for values that are not negative.
                        if (e.DesiredType == typeof(Int32) && double.TryParse((String)e.Value, out value))
                        {
                            double valueS = value * 1000.0+0.5;
                            e.Value = (Int32)valueS;
                            e.ParsingApplied = true;
                        }

                    }

                    if (grid.Columns[e.ColumnIndex].DataPropertyName == "testPressure" || grid.Columns[e.ColumnIndex].DataPropertyName == "tolerance" || grid.Columns[e.ColumnIndex].DataPropertyName == "maxOvershoot" || grid.Columns[e.ColumnIndex].DataPropertyName == "finalPressure" || grid.Columns[e.ColumnIndex].DataPropertyName == "peakPressure")
                    {
                        double value;
                        if (e.DesiredType == typeof(double) && double.TryParse((String)e.Value, out value))
                        {
                            // This is the inverse of CellFormatting: it converts from the
                            // configured unit back to the sensor's unit, which is what the object
                            // stores.
                            double valuePa = cPressureUnit.Convert(value, ConfigParameters.PressureUnit, ResponseTest.Regulator.PressureSensor.Unit);

                            // Store value and applies parsing
                            e.Value = valuePa;
                            e.ParsingApplied = true;
                        }
                        
                        float valuef;
                        // This is checked after the double branch; DesiredType cannot be both
                        // types, so at most one of the two applies.
                        if (e.DesiredType == typeof(float) && float.TryParse((String)e.Value, out valuef))
                        {
                            float valuePa = (float)cPressureUnit.Convert(valuef, ConfigParameters.PressureUnit, ResponseTest.Regulator.PressureSensor.Unit);


                            // Store value and applies parsing
                            e.Value = valuePa;
                            e.ParsingApplied = true;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                // The container owns timer1, so disposing it also stops the polling.
                components.Dispose();
            }
            // The configuration may outlive this control (setConfiguration), so the handler leaves it.
            if (disposing)
                ConfigParameters.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ConfigParameters_PropertyChanged);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: each control's settings come from this control's resources by the Name
        /// string, which cUIDictionary also uses when it reapplies them. Both grids are wired to
        /// the same format and parse handlers, and the timer interval is 10 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctrlResponseTest));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabResponseParam = new System.Windows.Forms.TabPage();
            this.gridResponseParam = new System.Windows.Forms.DataGridView();
            this.tabResponseResult = new System.Windows.Forms.TabPage();
            this.gridResponseResult = new System.Windows.Forms.DataGridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1.SuspendLayout();
            this.tabResponseParam.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridResponseParam)).BeginInit();
            this.tabResponseResult.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridResponseResult)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabResponseParam);
            this.tabControl1.Controls.Add(this.tabResponseResult);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabResponseParam
            // 
            resources.ApplyResources(this.tabResponseParam, "tabResponseParam");
            this.tabResponseParam.Controls.Add(this.gridResponseParam);
            this.tabResponseParam.Name = "tabResponseParam";
            this.tabResponseParam.UseVisualStyleBackColor = true;
            // 
            // gridResponseParam
            // 
            resources.ApplyResources(this.gridResponseParam, "gridResponseParam");
            this.gridResponseParam.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridResponseParam.Name = "gridResponseParam";
            this.gridResponseParam.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridResponseParam_CellFormatting);
            this.gridResponseParam.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.gridResponseParam_CellParsing);
            // 
            // tabResponseResult
            // 
            resources.ApplyResources(this.tabResponseResult, "tabResponseResult");
            this.tabResponseResult.Controls.Add(this.gridResponseResult);
            this.tabResponseResult.Name = "tabResponseResult";
            this.tabResponseResult.UseVisualStyleBackColor = true;
            // 
            // gridResponseResult
            // 
            resources.ApplyResources(this.gridResponseResult, "gridResponseResult");
            this.gridResponseResult.AllowUserToAddRows = false;
            this.gridResponseResult.AllowUserToDeleteRows = false;
            this.gridResponseResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridResponseResult.Name = "gridResponseResult";
            this.gridResponseResult.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.gridResponseParam_CellFormatting);
            this.gridResponseResult.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.gridResponseParam_CellParsing);
            // 
            // timer1
            // 
            this.timer1.Interval = 10;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lblStatus
            // 
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatus.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.lblStatus.Name = "lblStatus";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.lblStatus);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Name = "panel1";
            // 
            // ctrlResponseTest
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.panel1);
            this.Name = "ctrlResponseTest";
            this.tabControl1.ResumeLayout(false);
            this.tabResponseParam.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridResponseParam)).EndInit();
            this.tabResponseResult.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridResponseResult)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
