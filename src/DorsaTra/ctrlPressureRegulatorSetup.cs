/*
 * Shows a pressure regulator's readings and lets the user edit its stability settings and
 * tolerance through bound text boxes. Six boxes are bound to the SignalStatistics object of the
 * regulator's pressure sensor and one to the regulator's Tolerance. Assigning PressureRegulator
 * rebuilds these bindings against the new regulator. RefreshControls, called by the host, formats
 * pressure and setpoint through Configuration and shows the measured spread and rate next to the
 * editable limits.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace DorsaTra
{
    public class ctrlPressureRegulatorSetup: UserControl
    {
        public cPressureSensorConfiguration Configuration;
        public cPressureRegulator _PressureRegulator;

        private IContainer components;
        private Label label7;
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
        private GroupBox groupBox1;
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
        private Label lblPressure;
        private Label lblPressureRegulatorSetpoint;
        private GroupBox groupPressureRegulator;

        public cPressureRegulator PressureRegulator
        {
            get { return _PressureRegulator; }
            set { _PressureRegulator = value;  AdjustBindings(); }
        }

        public ctrlPressureRegulatorSetup()
        {
            InitializeComponent();
            // Setting the property rather than the field builds the bindings against the new
            // regulator. Configuration is created so RefreshControls has a formatter before the
            // host supplies one.
            PressureRegulator = new cPressureRegulator();
            AdjustBindings();
            Configuration = new cPressureSensorConfiguration();
        }
        
        void AdjustBindings()
        {
            // The false and true calls bracket the rebinding, so BoundValueChanged is hooked for
            // the objects bound at the end rather than the ones being replaced. Clearing first is
            // needed because adding a second Text binding to the same box throws.
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, false);
            edtAlpha.DataBindings.Clear();
            edtOrder.DataBindings.Clear();
            edtWindow.DataBindings.Clear();
            edtRate.DataBindings.Clear();
            edtDelta.DataBindings.Clear();
            edtTime.DataBindings.Clear();
            edtTolerance.DataBindings.Clear();

            edtAlpha.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "Alpha");
            edtOrder.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "Order");
            edtWindow.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "Window");             
            edtRate.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "RateToConsiderStable");
            edtDelta.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "DeltaToConsiderStable");
            edtTime.DataBindings.Add("Text", PressureRegulator.PressureSensor.SignalStatistics, "TimeToConsiderStable");
            // Tolerance is bound on the regulator itself and the other six on its sensor's
            // SignalStatistics instance. If the regulator later swaps that sensor, these boxes
            // keep the old statistics until AdjustBindings runs again.
            edtTolerance.DataBindings.Add("Text", PressureRegulator, "Tolerance");
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, true);
        }

        // Mono's bindings do not follow PropertyChanged: a box reads a changed value again.
        void BoundValueChanged(object sender, PropertyChangedEventArgs e)
        {
            cTEXBindingParser.ReadBindings(this, sender, e);
        }

        public string TitleText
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
        
        public void RefreshControls()
        {
            // Both strings go through Configuration, so a configuration the host assigns changes
            // the formatting on the next refresh.
            lblPressure.Text = Configuration.PressureStringBaseOnConfig(PressureRegulator.PressureSensor.Pressure);
            lblPressureRegulatorSetpoint.Text = Configuration.PressureStringBaseOnConfig(PressureRegulator.Setpoint);
            chkPressureRegulatorStable.Checked = PressureRegulator.PressureSensor.Stable;
            chkPressureRegulatorAtSetpoint.Checked = PressureRegulator.ReachSetpoint;
            // Spread is Max minus Min of the signal statistics, shown with three decimals: Max
            // 101.250 and Min 100.875 give "0.375".
            lblDelta.Text = (PressureRegulator.PressureSensor.SignalStatistics.Max - PressureRegulator.PressureSensor.SignalStatistics.Min).ToString("0.000");
            lblRate.Text = PressureRegulator.PressureSensor.SignalStatistics.Rate.ToString("0.000");
        }

        #region COMPONENT DESIGNER GENERATED CODE

        /// <summary>
        /// Child controls are released through base.Dispose after the container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Nests two coloured group boxes inside groupPressureRegulator: green holds the Alpha,
        /// Order and Window boxes, and yellow holds the rate, delta and time boxes with their
        /// measured values. Text and placement come from the resource file.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ctrlPressureRegulatorSetup));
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
            this.lblPressure = new Label();
            this.lblPressureRegulatorSetpoint = new Label();
            this.groupPressureRegulator = new GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupPressureRegulator.SuspendLayout();
            this.SuspendLayout();
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // edtWindow
            // 
            resources.ApplyResources(this.edtWindow, "edtWindow");
            this.edtWindow.Name = "edtWindow";
            // 
            // lblAlpha
            // 
            resources.ApplyResources(this.lblAlpha, "lblAlpha");
            this.lblAlpha.Name = "lblAlpha";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // edtRate
            // 
            resources.ApplyResources(this.edtRate, "edtRate");
            this.edtRate.Name = "edtRate";
            // 
            // edtDelta
            // 
            resources.ApplyResources(this.edtDelta, "edtDelta");
            this.edtDelta.Name = "edtDelta";
            // 
            // edtTime
            // 
            resources.ApplyResources(this.edtTime, "edtTime");
            this.edtTime.Name = "edtTime";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // edtOrder
            // 
            resources.ApplyResources(this.edtOrder, "edtOrder");
            this.edtOrder.Name = "edtOrder";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackColor = Color.FromArgb(192, 255, 192);
            this.groupBox1.Controls.Add(this.edtWindow);
            this.groupBox1.Controls.Add(this.edtAlpha);
            this.groupBox1.Controls.Add(this.edtOrder);
            this.groupBox1.Controls.Add(this.lblAlpha);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.lblWindow);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // edtAlpha
            // 
            resources.ApplyResources(this.edtAlpha, "edtAlpha");
            this.edtAlpha.Name = "edtAlpha";
            // 
            // lblWindow
            // 
            resources.ApplyResources(this.lblWindow, "lblWindow");
            this.lblWindow.Name = "lblWindow";
            // 
            // edtTolerance
            // 
            resources.ApplyResources(this.edtTolerance, "edtTolerance");
            this.edtTolerance.Name = "edtTolerance";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // chkPressureRegulatorStable
            // 
            resources.ApplyResources(this.chkPressureRegulatorStable, "chkPressureRegulatorStable");
            this.chkPressureRegulatorStable.Name = "chkPressureRegulatorStable";
            this.chkPressureRegulatorStable.UseVisualStyleBackColor = true;
            // 
            // lblRate
            // 
            resources.ApplyResources(this.lblRate, "lblRate");
            this.lblRate.Name = "lblRate";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackColor = Color.FromArgb(255, 255, 192);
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
            // 
            // lblDelta
            // 
            resources.ApplyResources(this.lblDelta, "lblDelta");
            this.lblDelta.Name = "lblDelta";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // chkPressureRegulatorAtSetpoint
            // 
            resources.ApplyResources(this.chkPressureRegulatorAtSetpoint, "chkPressureRegulatorAtSetpoint");
            this.chkPressureRegulatorAtSetpoint.Name = "chkPressureRegulatorAtSetpoint";
            this.chkPressureRegulatorAtSetpoint.UseVisualStyleBackColor = true;
            // 
            // lblPressure
            // 
            resources.ApplyResources(this.lblPressure, "lblPressure");
            this.lblPressure.Name = "lblPressure";
            // 
            // lblPressureRegulatorSetpoint
            // 
            resources.ApplyResources(this.lblPressureRegulatorSetpoint, "lblPressureRegulatorSetpoint");
            this.lblPressureRegulatorSetpoint.Name = "lblPressureRegulatorSetpoint";
            // 
            // groupPressureRegulator
            // 
            resources.ApplyResources(this.groupPressureRegulator, "groupPressureRegulator");
            this.groupPressureRegulator.Controls.Add(this.groupBox2);
            this.groupPressureRegulator.Controls.Add(this.groupBox1);
            this.groupPressureRegulator.Controls.Add(this.edtTolerance);
            this.groupPressureRegulator.Controls.Add(this.label10);
            this.groupPressureRegulator.Controls.Add(this.label2);
            this.groupPressureRegulator.Controls.Add(this.label1);
            this.groupPressureRegulator.Controls.Add(this.chkPressureRegulatorAtSetpoint);
            this.groupPressureRegulator.Controls.Add(this.lblPressure);
            this.groupPressureRegulator.Controls.Add(this.lblPressureRegulatorSetpoint);
            this.groupPressureRegulator.Name = "groupPressureRegulator";
            this.groupPressureRegulator.TabStop = false;
            // 
            // ctrlPressureRegulatorSetup
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupPressureRegulator);
            this.Name = "ctrlPressureRegulatorSetup";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupPressureRegulator.ResumeLayout(false);
            this.groupPressureRegulator.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
