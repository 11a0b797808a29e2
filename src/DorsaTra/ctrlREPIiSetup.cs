/*
 * Shows and edits a pressure regulator's settings in a WinForms user control. Edit boxes are
 * two-way bound to the regulator's tolerance and to its pressure sensor's signal statistics:
 * alpha, order, window and the three stability thresholds. Assigning REPi rebuilds those bindings
 * through AdjustBindings, and BoundValueChanged forwards each change notification to
 * cTEXBindingParser.ReadBindings. Pressure, setpoint, stability flags, delta and rate are not
 * bound. They change only when a caller runs RefreshControls, which reads REPi and the display
 * unit in DorsaTraParameters.
 */
namespace DorsaTra
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ctrlREPIiSetup : UserControl
    {
        private IContainer components;
        private GroupBox groupBox1;
        private TextBox edtWindow;
        private Label lblAlpha;
        private Label label4;
        private TextBox edtRate;
        private TextBox edtDelta;
        private TextBox edtTime;
        private Label label9;
        private Label label5;
        private Label label6;
        private TextBox edtOrder;
        private Label label8;
        private Label label7;
        /// <summary>
        /// Supplies the display pressure unit that RefreshControls converts into; the constructor
        /// gives it a default instance.
        /// </summary>
        public cDorsaTraParameters DorsaTraParameters;
        /// <summary>
        /// Assigning this field directly skips AdjustBindings, so the boxes stay bound to the
        /// previous regulator.
        /// </summary>
        public cPressureRegulator _REPi;
        private TextBox edtAlpha;
        private Label lblWindow;
        private TextBox edtTolerance;
        private Label label10;
        private CheckBox chkPressureRegulatorStable;
        private Label lblRate;
        private GroupBox groupBox2;
        private Label lblDelta;
        private Label label2;
        private Label label1;
        private CheckBox chkPressureRegulatorAtSetpoint;
        private Label lblPressureRegulatorPressure;
        private Label lblPressureRegulatorSetpoint;
        private GroupBox groupPressureRegulator;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;

        /// <summary>
        /// The setter rebinds every box, so the value needs a non-null PressureSensor and
        /// SignalStatistics, because AdjustBindings dereferences both.
        /// </summary>
        public cPressureRegulator REPi
        {
            get { return _REPi; }
            set 
            { 
                _REPi = value;
                AdjustBindings();
            }
        }

        public ctrlREPIiSetup()
        {
            InitializeComponent();
            // Binds the boxes to a default cREPi, so they have a source before any caller assigns
            // one.
            REPi = new cREPi();
            DorsaTraParameters = new cDorsaTraParameters();
            AdjustBindings();
        }

        private void AdjustBindings()
        {
            // Bracketed by the matching call with true at the end, so the follow-up is set again
            // only after the new bindings exist.
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, false);
            // Each box is cleared first: WinForms throws ArgumentException when a second binding
            // targets the same property, and repeated calls would do that.
            edtAlpha.DataBindings.Clear();
            edtOrder.DataBindings.Clear();
            edtWindow.DataBindings.Clear();
            edtRate.DataBindings.Clear();
            edtDelta.DataBindings.Clear();
            edtTime.DataBindings.Clear();
            edtTolerance.DataBindings.Clear();


            edtAlpha.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "Alpha");
            edtOrder.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "Order");
            edtWindow.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "Window");
            edtRate.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "RateToConsiderStable");
            edtDelta.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "DeltaToConsiderStable");
            edtTime.DataBindings.Add("Text", REPi.PressureSensor.SignalStatistics, "TimeToConsiderStable");
            // Tolerance is bound to the regulator itself, not to the sensor statistics like the
            // boxes above.
            edtTolerance.DataBindings.Add("Text", REPi, "Tolerance");
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, true);


        }

        // Mono's bindings do not follow PropertyChanged: a box reads a changed value again.
        void BoundValueChanged(object sender, PropertyChangedEventArgs e)
        {
            cTEXBindingParser.ReadBindings(this, sender, e);
        }

        public String TitleText
        {
            get
            {
                return groupPressureRegulator.Text;
            }

            set
            {
                groupPressureRegulator.Text = value;
            }
        }

        /// <summary>
        /// Pulls live values on demand and must be called again to update the labels.
        /// </summary>
        public void RefreshControls()
        {
            Double dVal;

            // Pressure and setpoint are both converted from the sensor's unit to the display unit
            // chosen in DorsaTraParameters before formatting.
            dVal = cPressureUnit.Convert(REPi.PressureSensor.Pressure, REPi.PressureSensor.Unit, DorsaTraParameters.PressureUnit);
            lblPressureRegulatorPressure.Text = cPressureUnit.GetPressureString(dVal, DorsaTraParameters.PressureUnit, REPi.PressureSensor.Range, true);

            dVal = cPressureUnit.Convert(REPi.Setpoint, REPi.PressureSensor.Unit, DorsaTraParameters.PressureUnit);
            lblPressureRegulatorSetpoint.Text = cPressureUnit.GetPressureString(dVal, DorsaTraParameters.PressureUnit, REPi.PressureSensor.Range, true);
            chkPressureRegulatorStable.Checked = REPi.PressureSensor.Stable;
            chkPressureRegulatorAtSetpoint.Checked = REPi.ReachSetpoint;

            // Delta is the Max minus Min spread of the statistics, shown in sensor units without
            // conversion. For example, Max 2.5 and Min 1.25 give "1.250".
            lblDelta.Text = (REPi.PressureSensor.SignalStatistics.Max - REPi.PressureSensor.SignalStatistics.Min).ToString("0.000");
            lblRate.Text = REPi.PressureSensor.SignalStatistics.Rate.ToString("0.000");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout; sizes, positions and texts come from the resource file, keyed by each
        /// control's name.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ctrlREPIiSetup));
            this.label7 = new Label();
            this.edtWindow = new TextBox();
            this.lblAlpha = new Label();
            this.label4 = new Label();
            this.edtRate = new TextBox();
            this.edtDelta = new TextBox();
            this.edtTime = new TextBox();
            this.label9 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.edtOrder = new TextBox();
            this.label8 = new Label();
            this.groupBox1 = new GroupBox();
            this.edtAlpha = new TextBox();
            this.lblWindow = new Label();
            this.edtTolerance = new TextBox();
            this.label10 = new Label();
            this.chkPressureRegulatorStable = new CheckBox();
            this.lblRate = new Label();
            this.groupBox2 = new GroupBox();
            this.lblDelta = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.chkPressureRegulatorAtSetpoint = new CheckBox();
            this.lblPressureRegulatorPressure = new Label();
            this.lblPressureRegulatorSetpoint = new Label();
            this.groupPressureRegulator = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupPressureRegulator.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            resources.ApplyResources(this.edtWindow, "edtWindow");
            this.edtWindow.Name = "edtWindow";
            resources.ApplyResources(this.lblAlpha, "lblAlpha");
            this.lblAlpha.Name = "lblAlpha";
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            resources.ApplyResources(this.edtRate, "edtRate");
            this.edtRate.Name = "edtRate";
            resources.ApplyResources(this.edtDelta, "edtDelta");
            this.edtDelta.Name = "edtDelta";
            resources.ApplyResources(this.edtTime, "edtTime");
            this.edtTime.Name = "edtTime";
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            resources.ApplyResources(this.edtOrder, "edtOrder");
            this.edtOrder.Name = "edtOrder";
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = Color.FromArgb(192, 0xff, 192);
            this.groupBox1.Controls.Add(this.edtWindow);
            this.groupBox1.Controls.Add(this.edtAlpha);
            this.groupBox1.Controls.Add(this.edtOrder);
            this.groupBox1.Controls.Add(this.lblAlpha);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.lblWindow);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            resources.ApplyResources(this.edtAlpha, "edtAlpha");
            this.edtAlpha.Name = "edtAlpha";
            resources.ApplyResources(this.lblWindow, "lblWindow");
            this.lblWindow.Name = "lblWindow";
            resources.ApplyResources(this.edtTolerance, "edtTolerance");
            this.edtTolerance.Name = "edtTolerance";
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            resources.ApplyResources(this.chkPressureRegulatorStable, "chkPressureRegulatorStable");
            this.chkPressureRegulatorStable.Name = "chkPressureRegulatorStable";
            this.chkPressureRegulatorStable.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.lblRate, "lblRate");
            this.lblRate.Name = "lblRate";
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackColor = Color.FromArgb(0xff, 0xff, 192);
            this.groupBox2.Controls.Add(this.edtRate);
            this.groupBox2.Controls.Add(this.edtDelta);
            this.groupBox2.Controls.Add(this.edtTime);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.lblDelta);
            this.groupBox2.Controls.Add(this.lblRate);
            this.groupBox2.Controls.Add(this.chkPressureRegulatorStable);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            resources.ApplyResources(this.lblDelta, "lblDelta");
            this.lblDelta.Name = "lblDelta";
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.chkPressureRegulatorAtSetpoint, "chkPressureRegulatorAtSetpoint");
            this.chkPressureRegulatorAtSetpoint.Name = "chkPressureRegulatorAtSetpoint";
            this.chkPressureRegulatorAtSetpoint.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.lblPressureRegulatorPressure, "lblPressureRegulatorPressure");
            this.lblPressureRegulatorPressure.Name = "lblPressureRegulatorPressure";
            resources.ApplyResources(this.lblPressureRegulatorSetpoint, "lblPressureRegulatorSetpoint");
            this.lblPressureRegulatorSetpoint.Name = "lblPressureRegulatorSetpoint";
            resources.ApplyResources(this.groupPressureRegulator, "groupPressureRegulator");
            this.groupPressureRegulator.Controls.Add(this.tableLayoutPanel1);
            this.groupPressureRegulator.Name = "groupPressureRegulator";
            this.groupPressureRegulator.TabStop = false;
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.lblPressureRegulatorSetpoint);
            this.panel1.Controls.Add(this.lblPressureRegulatorPressure);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.chkPressureRegulatorAtSetpoint);
            this.panel1.Controls.Add(this.edtTolerance);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Name = "panel1";
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.groupPressureRegulator);
            base.Name = "ctrlREPIiSetup";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupPressureRegulator.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
