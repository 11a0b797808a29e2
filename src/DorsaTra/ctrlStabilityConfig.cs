/*
 * Edits three stability thresholds of a cSignalParameters object through text boxes bound to its
 * properties, and labels the delta and rate boxes with a unit string set by the owner. Assigning a
 * different object rebinds the boxes. Each rebinding also hooks BoundValueChanged, because Mono's
 * bindings miss PropertyChanged and a changed value has to be read back into its box.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Runtime;
using System.ComponentModel;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Single;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Windows.Forms.DataVisualization.Charting;

namespace DorsaTra
{
    public class ctrlStabilityConfig : UserControl
    {
        cSignalParameters _SignalParameters;
        string _Unit;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblRate;
        private System.Windows.Forms.TextBox edtRate;
        private System.Windows.Forms.Label lblDelta;
        private System.Windows.Forms.TextBox edtDelta;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox edtTime;


        // Binding
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public cSignalParameters SignalParameters
        {
            get { return _SignalParameters; }
            set
            {
                // Rebinds only for a different reference; assigning the same object again, or null
                // while null is held, does nothing.
                if (value != _SignalParameters)
                {
                    _SignalParameters = value;
                    setBindings();
                }

            }
        }
        public string Unit
        {
            set
            {
                // Only the delta and rate labels carry the unit; for example, "Pa" gives "Delta
                // [Pa]:" and "Taxa [Pa/s]:". The time label is left as it is.
                if (value != _Unit)
                {
                    _Unit = value;
                    lblDelta.Text = "Delta [" + _Unit + "]:";
                    lblRate.Text = "Taxa [" + _Unit + "/s]:";
                }
            }
            get { return _Unit; }
        }
        public ctrlStabilityConfig()
        {
            InitializeComponent();
            // These defaults give the boxes an object to bind to before the owner assigns one.
            _SignalParameters = new cSignalParameters();
            _SignalParameters.DeltaToConsiderStable = 1000;
            _SignalParameters.RateToConsiderStable = 100;
            _SignalParameters.TimeToConsiderStable = 200;

            setBindings();
        }

        private void setBindings()
        {
            // The handler is switched off before the old bindings are cleared and switched on
            // again after the three new ones are added.
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, false);
            edtRate.DataBindings.Clear();
            edtDelta.DataBindings.Clear();
            edtTime.DataBindings.Clear();
            edtRate.DataBindings.Add("Text", SignalParameters, "RateToConsiderStable");
            edtDelta.DataBindings.Add("Text", SignalParameters, "DeltaToConsiderStable");
            edtTime.DataBindings.Add("Text", SignalParameters, "TimeToConsiderStable");
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, true);
        }

        // Mono's bindings do not follow PropertyChanged: a box reads a changed value again.
        void BoundValueChanged(object sender, PropertyChangedEventArgs e)
        {
            cTEXBindingParser.ReadBindings(this, sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctrlStabilityConfig));
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblRate = new System.Windows.Forms.Label();
            this.edtRate = new System.Windows.Forms.TextBox();
            this.lblDelta = new System.Windows.Forms.Label();
            this.edtDelta = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.edtTime = new System.Windows.Forms.TextBox();
            this.groupBox2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.groupBox2.Controls.Add(this.tableLayoutPanel1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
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
            this.panel1.Controls.Add(this.lblRate);
            this.panel1.Controls.Add(this.edtRate);
            this.panel1.Controls.Add(this.lblDelta);
            this.panel1.Controls.Add(this.edtDelta);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.edtTime);
            this.panel1.Name = "panel1";
            // 
            // lblRate
            // 
            resources.ApplyResources(this.lblRate, "lblRate");
            this.lblRate.Name = "lblRate";
            // 
            // edtRate
            // 
            resources.ApplyResources(this.edtRate, "edtRate");
            this.edtRate.Name = "edtRate";
            // 
            // lblDelta
            // 
            resources.ApplyResources(this.lblDelta, "lblDelta");
            this.lblDelta.Name = "lblDelta";
            // 
            // edtDelta
            // 
            resources.ApplyResources(this.edtDelta, "edtDelta");
            this.edtDelta.Name = "edtDelta";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // edtTime
            // 
            resources.ApplyResources(this.edtTime, "edtTime");
            this.edtTime.Name = "edtTime";
            // 
            // ctrlStabilityConfig
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Name = "ctrlStabilityConfig";
            this.groupBox2.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
