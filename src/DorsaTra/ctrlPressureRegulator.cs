/*
 * Shows the live state of one pressure regulator and lets the user connect or disconnect it over a
 * chosen serial port. The host assigns DorsaTraParameters, and optionally a different regulator,
 * then calls RefreshControls repeatedly. Each refresh reads pressure, setpoint, stability and
 * connection status and repaints the labels, check boxes and button image. The connect button
 * reads the port chosen in comboSerial and hands it to the regulator before connecting. That port
 * list is rebuilt from the system's port names each time it drops down.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Collections.Generic;
namespace DorsaTra
{
    public class ctrlPressureRegulator : UserControl
    {
        /// <summary>
        /// Both configuration fields are public and read directly by RefreshControls;
        /// DorsaTraParameters is not created here, so it must be assigned before the first
        /// refresh.
        /// </summary>
        public cPressureSensorConfiguration PressureSensorConfiguration;
        public cDorsaTraParameters DorsaTraParameters;
        public cPressureRegulator _PressureRegulator; 

        private IContainer components;
        private GroupBox groupPressureRegulator;
        private Label label3;
        private ComboBox comboSerial;
        private Label label2;
        private Label label1;
        private CheckBox chkConnected;
        private CheckBox chkAtSetpoint;
        private Label lblPressure;
        private Label lblSetpoint;
        private CheckBox chkStable;
        private ImageList imageList1;
        private Button btnConnect;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;

        public float TargetRange { get; set; }

        /// <summary>
        /// RefreshControls and the click handler read the regulator through this property on every
        /// call, so a regulator assigned here is shown from the next refresh on.
        /// </summary>
        public cPressureRegulator PressureRegulator
        {
            get { return _PressureRegulator; }
            set { _PressureRegulator = value; AdjustBindings(); }
        }

        public ctrlPressureRegulator()
        {
            InitializeComponent();
            _PressureRegulator = new cPressureRegulator();
            PressureSensorConfiguration = new cPressureSensorConfiguration();
            comboSerial.DropDown += ComboSerial_DropDown;
            // "AUTO" is seeded as item 0 and selected, and the connect handler turns it into a
            // null port, so a user who never opens the list connects with no port name.
            comboSerial.Items.Add("AUTO");
            comboSerial.SelectedIndex = 0; 
            AdjustBindings();
        }
                
        void AdjustBindings()
        {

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

            // Pressure and setpoint are both converted from the sensor's own unit into the display
            // unit held by DorsaTraParameters, so the setpoint is treated as held in the sensor's
            // unit.
            ePressureUnits PressureUnit = DorsaTraParameters.PressureUnit;
            double Presure = cPressureUnit.Convert(PressureRegulator.PressureSensor.Pressure, PressureRegulator.PressureSensor.Unit, PressureUnit);
            double UnfilteredPressure = PressureRegulator.PressureSensor.UnfilteredPressure;            
            double Setpoint = cPressureUnit.Convert(PressureRegulator.Setpoint, PressureRegulator.PressureSensor.Unit, PressureUnit);
            lblPressure.Text = cPressureUnit.GetPressureString(Presure, PressureUnit, PressureSensorConfiguration.PositiveRange, true);
            // Red text marks a pressure that is not yet stable, and below a setpoint not yet
            // reached; the check boxes further down repeat the same two flags.
            if (PressureRegulator.PressureSensor.Stable)
            {
                lblPressure.ForeColor = Color.Black;
            }
            else
            {
                lblPressure.ForeColor = Color.Red;
            }

            lblSetpoint.Text = cPressureUnit.GetPressureString(Setpoint, PressureUnit, PressureSensorConfiguration.PositiveRange, true);
            if (PressureRegulator.ReachSetpoint)
            {
                lblSetpoint.ForeColor = Color.Black;
            }
            else
            {
                lblSetpoint.ForeColor = Color.Red;
            }

            chkStable.Checked = PressureRegulator.PressureSensor.Stable;
            chkAtSetpoint.Checked = PressureRegulator.ReachSetpoint;
            chkConnected.Checked = PressureRegulator.ConnectionStatus == eConnectionStatus.eCONNECTED;
            // Indexes follow the image list order set in InitializeComponent: 0 off, 1 waiting, 2
            // on. Any status other than disconnected or connecting shows as on.
            if (PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED) btnConnect.ImageIndex = 0;
            else if (PressureRegulator.ConnectionStatus == eConnectionStatus.eCONNECTING) btnConnect.ImageIndex = 1;
            else btnConnect.ImageIndex = 2;
        }

      
           

        private void btnConnectPressureRegulator_Click(object sender, EventArgs e)
        {
            // Only a disconnected regulator is connected; a connecting or connected one goes to
            // Disconnect, so clicking again during a connect attempt disconnects it.
            if (PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED)
            {
                // Init runs only when the regulator is not yet active, and both branches then pass
                // the port. Index 0 ("AUTO") or no selection gives null; any later item gives its
                // port name.
                if (!PressureRegulator.isActive())
                {
                    if (comboSerial.SelectedItem != null && comboSerial.SelectedIndex > 0)
                    {
                        PressureRegulator.setSerialPort(comboSerial.SelectedItem.ToString());
                    }
                    else
                    {
                        PressureRegulator.setSerialPort(null);
                    }

                    PressureRegulator.Init();
                    PressureRegulator.Connect();
                }
                else
                {
                    if (comboSerial.SelectedItem != null && comboSerial.SelectedIndex > 0)
                    {
                        PressureRegulator.setSerialPort(comboSerial.SelectedItem.ToString());
                    }
                    else
                    {
                        PressureRegulator.setSerialPort(null);
                    }

                    PressureRegulator.Connect();
                }                 
            }
            else
            {
                PressureRegulator.Disconnect();
            }
            // The image is set at once from the status left by the call. If Connect leaves the
            // regulator connecting, later RefreshControls calls move the image on.
            if (PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED) btnConnect.ImageIndex = 0;
            else if (PressureRegulator.ConnectionStatus == eConnectionStatus.eCONNECTING) btnConnect.ImageIndex = 1;
            else btnConnect.ImageIndex = 2;
        }

        /// <summary>
        /// Rebuilds the list on each opening so newly attached ports appear, keeping "AUTO" at
        /// index 0. The earlier choice is reselected by its text. If that port is gone, Items.Clear
        /// has already left nothing selected, so a later connect falls back to null. Sort compares
        /// strings, so ports COM2, COM10 and COM1 are listed as AUTO, COM1, COM10, COM2.
        /// </summary>
        void ComboSerial_DropDown(object sender, EventArgs e)
        {
            ComboBox Combo = sender as ComboBox;
            List<string> PortNames = new List<string>();
            String SelectedItem = "";
            // SelectedIndex is -1 when nothing is chosen, so SelectedItem is read only when an
            // item exists.
            if (Combo.SelectedIndex >= 0)
            {
                SelectedItem = Combo.SelectedItem.ToString();
            }
            PortNames.Clear();
            PortNames.AddRange(SerialPort.GetPortNames());
            PortNames.Sort();
            Combo.Items.Clear();
            Combo.Items.Add("AUTO");
            Combo.Items.AddRange(PortNames.ToArray());

            if (SelectedItem != "")
            {
                foreach (Object item in Combo.Items)
                {
                    if (item.ToString() == SelectedItem)
                    {
                        Combo.SelectedItem = item;
                        return;
                    }
                }
            }
        }

        private void lblPressure_Click(object sender, EventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        #region COMPONENT DESIGNER GENERATED CODE

        /// <summary>
        /// Disposing components also disposes imageList1, which InitializeComponent created inside
        /// this container.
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
        /// Builds the nesting: group box, table cell (1,1), panel, then the button, combo, labels
        /// and check boxes. Text, size and position come from the resource file through
        /// ApplyResources, and layout stays suspended until every control is added.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ctrlPressureRegulator));
            this.groupPressureRegulator = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.btnConnect = new Button();
            this.imageList1 = new ImageList(this.components);
            this.comboSerial = new ComboBox();
            this.label3 = new Label();
            this.lblSetpoint = new Label();
            this.lblPressure = new Label();
            this.label2 = new Label();
            this.chkStable = new CheckBox();
            this.label1 = new Label();
            this.chkAtSetpoint = new CheckBox();
            this.chkConnected = new CheckBox();
            this.groupPressureRegulator.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupPressureRegulator
            // 
            resources.ApplyResources(this.groupPressureRegulator, "groupPressureRegulator");
            this.groupPressureRegulator.Controls.Add(this.tableLayoutPanel1);
            this.groupPressureRegulator.Name = "groupPressureRegulator";
            this.groupPressureRegulator.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.btnConnect);
            this.panel1.Controls.Add(this.comboSerial);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.lblSetpoint);
            this.panel1.Controls.Add(this.lblPressure);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.chkStable);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.chkAtSetpoint);
            this.panel1.Controls.Add(this.chkConnected);
            this.panel1.Name = "panel1";
            // 
            // btnConnect
            // 
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.FlatAppearance.BorderSize = 0;
            this.btnConnect.ImageList = this.imageList1;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new EventHandler(this.btnConnectPressureRegulator_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "switch-off_20.png");
            this.imageList1.Images.SetKeyName(1, "switch-wait_yellow_20.png");
            this.imageList1.Images.SetKeyName(2, "switch-on_20.png");
            // 
            // comboSerial
            // 
            resources.ApplyResources(this.comboSerial, "comboSerial");
            this.comboSerial.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboSerial.FormattingEnabled = true;
            this.comboSerial.Name = "comboSerial";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // lblSetpoint
            // 
            resources.ApplyResources(this.lblSetpoint, "lblSetpoint");
            this.lblSetpoint.Name = "lblSetpoint";
            // 
            // lblPressure
            // 
            resources.ApplyResources(this.lblPressure, "lblPressure");
            this.lblPressure.Name = "lblPressure";
            this.lblPressure.Click += new EventHandler(this.lblPressure_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // chkStable
            // 
            resources.ApplyResources(this.chkStable, "chkStable");
            this.chkStable.Name = "chkStable";
            this.chkStable.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.Click += new EventHandler(this.label1_Click);
            // 
            // chkAtSetpoint
            // 
            resources.ApplyResources(this.chkAtSetpoint, "chkAtSetpoint");
            this.chkAtSetpoint.Name = "chkAtSetpoint";
            this.chkAtSetpoint.UseVisualStyleBackColor = true;
            // 
            // chkConnected
            // 
            resources.ApplyResources(this.chkConnected, "chkConnected");
            this.chkConnected.Name = "chkConnected";
            this.chkConnected.UseVisualStyleBackColor = true;
            // 
            // ctrlPressureRegulator
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupPressureRegulator);
            this.Name = "ctrlPressureRegulator";
            this.groupPressureRegulator.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
