/*
 * Shows one pressure sensor's reading as text. RefreshControls converts PressureSensor.Pressure
 * through Configuration into the configured unit and formats it with the positive range and the
 * extra decimals. It also sets the stable or unstable label. SimpleMode only changes whether that
 * label is visible.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace DorsaTra
{
    /// <summary>
    /// Shows a pressure sensor's filtered pressure in the unit and range of its configuration.
    /// Outside SimpleMode it also shows whether the reading is stable. Nothing is read until
    /// RefreshControls is called.
    /// </summary>
    public class ctrlPressureSensor : UserControl
    {
        private GroupBox grpSensor;
        private Label lblPressure;
        private Label lblStable;
        private bool _SimpleMode;

        /// <summary>
        /// Decimals shown beyond those the unit and range give.
        /// </summary>
        public int AditionalDecimalPlaces { get; set; }

        /// <summary>
        /// Hidden keeps the designer from writing this object into generated form code, and the
        /// default instance gives RefreshControls something to read before a sensor is assigned.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public cPressureSensor PressureSensor { get; set; } = new cPressureSensor();

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public cPressureSensorConfiguration Configuration { get; set; } = new cPressureSensorConfiguration();

        public bool SimpleMode
        {
            get { return _SimpleMode; }
            set
            {
                _SimpleMode = value;
                lblStable.Visible = !value;
            }
        }

        public string TitleText
        {
            get { return grpSensor.Text; }
            set { grpSensor.Text = value; }
        }

        public ctrlPressureSensor()
        {
            InitializeComponent();
        }

        public void RefreshControls()
        {
            double pressure = Configuration.PressureBasedOnConfig(PressureSensor.Pressure);
            lblPressure.Text = cPressureUnit.GetPressureString(pressure, Configuration.PressureUnitBaseOnConfig(), (float)Configuration.PositiveRange, true, AditionalDecimalPlaces).Trim();
            // The stability text is updated even while SimpleMode hides the label, so showing the
            // label again shows the latest refresh.
            lblStable.Text = PressureSensor.Stable ? "Estável" : "Instável";
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ctrlPressureSensor));
            this.grpSensor = new GroupBox();
            this.lblPressure = new Label();
            this.lblStable = new Label();
            this.grpSensor.SuspendLayout();
            this.SuspendLayout();
            this.grpSensor.Controls.Add(this.lblPressure);
            this.grpSensor.Controls.Add(this.lblStable);
            resources.ApplyResources(this.grpSensor, "grpSensor");
            this.grpSensor.Name = "grpSensor";
            this.grpSensor.TabStop = false;
            resources.ApplyResources(this.lblPressure, "lblPressure");
            this.lblPressure.Name = "lblPressure";
            resources.ApplyResources(this.lblStable, "lblStable");
            this.lblStable.Name = "lblStable";
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.grpSensor);
            this.Name = "ctrlPressureSensor";
            this.grpSensor.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
