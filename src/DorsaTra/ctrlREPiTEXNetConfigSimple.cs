/*
 * Shows a REPi TEXNet configuration's version, serial number and model, bound to a
 * cREPiTEXNetProperties instance. setBindings is run when Configuration is replaced and when the
 * control loads, and Configuration_PropertyChanged re-reads the matching box after each change.
 * Editing the model runs edtModel_Validating, either when focus leaves the box or when Return is
 * pressed. An invalid model is reverted. When a valid, different model is confirmed, the sensor
 * ranges, protocol and sensor configuration are derived from cREPiTEXNetModel.
 */
namespace DorsaTra
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ctrlREPiTEXNetConfigSimple : UserControl
    {
        /// <summary>
        /// The constructor fills this field directly without binding, so the boxes are first bound
        /// in the Load handler.
        /// </summary>
        private cREPiTEXNetProperties _Configuration;
        private bool _SimpleMode;
        private IContainer components;
        private TextBox edtModel;
        private Label label26;
        private GroupBox grpConfiguration;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Label label1;
        private TextBox edtSerialNumber;
        private Label lblVersion;
        private Label label2;

        /// <summary>
        /// Hidden from the designer so it never serializes a configuration object into the form
        /// code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public cREPiTEXNetProperties Configuration
        {
            get
            {
                return this._Configuration;
            }
            set
            {
                // Compares references, so assigning the same instance again does not rebind.
                if (value != this._Configuration)
                {
                    this._Configuration = value;
                    this.setBindings();
                }
            }
        }

        public bool SimpleMode
        {
            get
            {
                return this._SimpleMode;
            }
            set
            {
                this._SimpleMode = value;
            }
        }

        public ctrlREPiTEXNetConfigSimple()
        {
            this.InitializeComponent();
            // The backing field is set directly here, so no bindings are created until Load runs
            // setBindings.
            if (this.Configuration == null)
            {
                this._Configuration = new cREPiTEXNetProperties();
            }
        }

        /// <summary>
        /// Runs once the control is loaded. It guarantees a configuration exists and then creates
        /// the bindings.
        /// </summary>
        private void ctrlREPiTEXNetConfigSimple_Load(object sender, EventArgs e)
        {
            if (this.Configuration == null)
            {
                this._Configuration = new cREPiTEXNetProperties();
            }
            this.setBindings();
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
        /// Escape reverts the box's last edit; Return suppresses the key and runs the model check
        /// without leaving the field (Mono's ContainerControl.Validate does nothing).
        /// </summary>
        private void edtI2CAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                ((TextBox)sender).Undo();
                e.SuppressKeyPress = true;
            }
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                ((TextBox)sender).SelectAll();
                // A fresh CancelEventArgs is passed, so a Cancel set by the check would be
                // ignored, and focus stays in the box.
                this.edtModel_Validating(sender, new CancelEventArgs());
            }
        }

        /// <summary>
        /// An invalid model shows an error and restores the stored model. A valid model triggers
        /// the prompt only when no model is stored yet or the text differs from it. If the user
        /// answers No, no derived value changes.
        /// </summary>
        private void edtModel_Validating(object sender, CancelEventArgs e)
        {
            cREPiTEXNetModel model;
            if (!cREPiTEXNetModel.isModelValid(this.edtModel.Text))
            {
                MessageBox.Show("Modelo inválido!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // If the stored model is null, the box is emptied.
                this.edtModel.Text = this.Configuration.Model;
            }
            else if (((this.Configuration.Model == null) || (this.edtModel.Text != this.Configuration.Model)) && (MessageBox.Show("Ajustar valores em função do modelo informado?\nSerão modificados os seguintes valores:\n  \n  .Range positivo e negativo;\n  .Protocolo de comunicação;", "Alteração de modelo", MessageBoxButtons.YesNo) == DialogResult.Yes))
            {
                this.Configuration.Model = this.edtModel.Text;
                model = new cREPiTEXNetModel();
                model.setModel(this.edtModel.Text);
                // Ranges come from the model. A model with negative regulation and range 100000
                // gives a positive range of 100000 and a negative range of -100000, which is
                // clamped to -80000. A range of 50000 gives -50000.
                this.Configuration.LocalSensorProperties.PositiveRange = model.getRange();
                if (model.hasNegativeRegulation())
                {
                    this.Configuration.LocalSensorProperties.NegativeRange = -model.getRange();
                    if (this.Configuration.LocalSensorProperties.NegativeRange < -80000.0)
                    {
                        this.Configuration.LocalSensorProperties.NegativeRange = -80000.0;
                    }
                }
                else
                {
                    this.Configuration.LocalSensorProperties.NegativeRange = 0.0;
                }
                if (model.hasRemoteSensor())
                {
                    this.Configuration.RemoteSensorProperties.PositiveRange = model.getRange();
                    if (model.hasNegativeRegulation())
                    {
                        this.Configuration.RemoteSensorProperties.NegativeRange = -model.getRange();
                        if (this.Configuration.RemoteSensorProperties.NegativeRange < -80000.0)
                        {
                            this.Configuration.RemoteSensorProperties.NegativeRange = -80000.0;
                        }
                    }
                    else
                    {
                        this.Configuration.RemoteSensorProperties.NegativeRange = -80000.0;
                    }
                }
                else
                {
                    // Without a remote sensor, both remote ranges are zeroed.
                    this.Configuration.RemoteSensorProperties.PositiveRange = 0.0;
                    this.Configuration.RemoteSensorProperties.NegativeRange = 0.0;
                }
                // Protocol is 0 for TexNET models and 1 otherwise.
                if (model.isTexNET())
                {
                    this.Configuration.Protocol = 0;
                }
                else
                {
                    this.Configuration.Protocol = 1;
                }
                // SensorsConfiguration is 3 for remote models and 0 otherwise.
                if (model.isRemote())
                {
                    this.Configuration.SensorsConfiguration = 3;
                }
                else
                {
                    this.Configuration.SensorsConfiguration = 0;
                }
            }
        }

        private void grpConfiguration_Enter(object sender, EventArgs e)
        {
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ctrlREPiTEXNetConfigSimple));
            this.edtModel = new TextBox();
            this.label26 = new Label();
            this.grpConfiguration = new GroupBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.lblVersion = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.edtSerialNumber = new TextBox();
            this.grpConfiguration.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.edtModel, "edtModel");
            this.edtModel.Name = "edtModel";
            this.edtModel.KeyDown += new KeyEventHandler(this.edtI2CAddress_KeyDown);
            this.edtModel.Validating += new CancelEventHandler(this.edtModel_Validating);
            resources.ApplyResources(this.label26, "label26");
            this.label26.Name = "label26";
            resources.ApplyResources(this.grpConfiguration, "grpConfiguration");
            this.grpConfiguration.Controls.Add(this.tableLayoutPanel1);
            this.grpConfiguration.Name = "grpConfiguration";
            this.grpConfiguration.TabStop = false;
            this.grpConfiguration.Enter += new EventHandler(this.grpConfiguration_Enter);
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Paint += new PaintEventHandler(this.tableLayoutPanel1_Paint);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.lblVersion);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.edtSerialNumber);
            this.panel1.Controls.Add(this.label26);
            this.panel1.Controls.Add(this.edtModel);
            this.panel1.Name = "panel1";
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.Name = "lblVersion";
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            resources.ApplyResources(this.edtSerialNumber, "edtSerialNumber");
            this.edtSerialNumber.Name = "edtSerialNumber";
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.grpConfiguration);
            base.Name = "ctrlREPiTEXNetConfigSimple";
            base.Load += new EventHandler(this.ctrlREPiTEXNetConfigSimple_Load);
            this.grpConfiguration.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Rebinds all three controls to the current configuration. Nothing is bound while
        /// Configuration is null.
        /// </summary>
        private void setBindings()
        {
            if (this.Configuration != null)
            {
                this.lblVersion.DataBindings.Clear();
                this.lblVersion.DataBindings.Add("Text", this.Configuration, "Version");
                this.edtSerialNumber.DataBindings.Clear();
                this.edtSerialNumber.DataBindings.Add("Text", this.Configuration, "SerialNumber");
                this.edtModel.DataBindings.Clear();
                this.edtModel.DataBindings.Add("Text", this.Configuration, "Model");
                // Removing before adding keeps a single subscription, even though both the setter
                // and Load call this method on the same object.
                this.Configuration.PropertyChanged -= this.Configuration_PropertyChanged;
                this.Configuration.PropertyChanged += this.Configuration_PropertyChanged;
            }
        }

        /// <summary>
        /// Mono's Binding does not follow PropertyChanged, so the box bound to the changed
        /// property is read again here.
        /// </summary>
        private void Configuration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Scans only panel1's direct children, which hold all three bound controls. Each
            // binding whose field matches the changed property name re-reads its value.
            foreach (Control c in this.panel1.Controls)
                foreach (Binding b in c.DataBindings)
                    if (b.BindingMemberInfo.BindingField == e.PropertyName)
                        b.ReadValue();
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
        }
    }
}
