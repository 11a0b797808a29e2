/*
 * Calibrates thermal compensation. Eight text boxes are bound to a cThermalCompensationProperties
 * object, six buttons copy the current temperature or pressure reading into its cold or hot
 * fields, and a seventh button asks cThermalCompensation to compute coefficients. The same
 * properties object goes to ThComp and to the bindings, both at construction and in
 * setProtperties, which also rebinds the boxes. Sensors are held by reference and read only when a
 * capture button is clicked, so replacing them needs no rebinding.
 */
using System;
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
    public class ctrlThermalCompensation : UserControl
    {
        /// <summary>
        /// The computation object; it receives each properties object that the boxes are bound to.
        /// </summary>
        cThermalCompensation ThComp;
        cThermalCompensationProperties THCompProperties;
        cPressureSensor PressureSensor;
        cTemperatureSensor TemperatureSensor;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox edtTCold;
        private System.Windows.Forms.TextBox edtZeroCold;
        private System.Windows.Forms.TextBox edtSpanCold;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox edtSpanHot;
        private System.Windows.Forms.TextBox edtTHot;
        private System.Windows.Forms.TextBox edtZeroHot;
        private System.Windows.Forms.TextBox edtCoefB;
        private System.Windows.Forms.TextBox edtCoefA;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnSpanCold;
        private System.Windows.Forms.Button btnZeroCold;
        private System.Windows.Forms.Button btnTCold;
        private System.Windows.Forms.Button btnTHot;
        private System.Windows.Forms.Button btnZeroHot;
        private System.Windows.Forms.Button btnSpanHot;
        private System.Windows.Forms.Button button7;

        public ctrlThermalCompensation()
        {
            InitializeComponent();

            ThComp = new cThermalCompensation();

            THCompProperties = new cThermalCompensationProperties();
            // The object is given to ThComp before binding, so the calculation and the boxes start
            // with the same instance.
            ThComp.setProperties(THCompProperties);

            // These are placeholders until setPressureSensor and setTemperatureSensor are called;
            // a capture before that reads these instances.
            PressureSensor = new cPressureSensor();
            TemperatureSensor = new cTemperatureSensor();

            updateBindings();

        }

        public void setProtperties(cThermalCompensationProperties THCompProperties)
        {
            this.THCompProperties = THCompProperties;
            ThComp.setProperties(THCompProperties);
            updateBindings();
        }

        public void setPressureSensor(cPressureSensor pressureSensor)
        {
            PressureSensor = pressureSensor;
        }

        public void setTemperatureSensor(cTemperatureSensor temperatureSensor)
        {
            TemperatureSensor = temperatureSensor;
        }

        private void updateBindings()
        {
            // The handler is switched off before the eight old bindings are cleared and switched
            // on again once the new ones exist.
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, false);
            edtTCold.DataBindings.Clear();
            edtZeroCold.DataBindings.Clear();
            edtSpanCold.DataBindings.Clear();
            edtTHot.DataBindings.Clear();
            edtZeroHot.DataBindings.Clear();
            edtSpanHot.DataBindings.Clear();
            edtCoefA.DataBindings.Clear();
            edtCoefB.DataBindings.Clear();

            edtTCold.DataBindings.Add("Text", THCompProperties, "TCold");
            edtZeroCold.DataBindings.Add("Text", THCompProperties, "ZeroCold");
            edtSpanCold.DataBindings.Add("Text", THCompProperties, "SpanCold");
            edtTHot.DataBindings.Add("Text", THCompProperties, "THot");
            edtZeroHot.DataBindings.Add("Text", THCompProperties, "ZeroHot");
            edtSpanHot.DataBindings.Add("Text", THCompProperties, "SpanHot");
            // The coefficient property names start in lower case, unlike the six fields above. The
            // strings must match the property names exactly, or Add throws.
            edtCoefA.DataBindings.Add("Text", THCompProperties, "coefA");
            edtCoefB.DataBindings.Add("Text", THCompProperties, "coefB");
            cTEXBindingParser.FollowBindings(this, BoundValueChanged, true);
        }

        // Mono's bindings do not follow PropertyChanged: a box reads a changed value again.
        void BoundValueChanged(object sender, PropertyChangedEventArgs e)
        {
            cTEXBindingParser.ReadBindings(this, sender, e);
        }

        private void btnTCold_Click(object sender, EventArgs e)
        {
            // The reading is written to the property, not to the text box.
            THCompProperties.TCold = TemperatureSensor.Temperature;
        }

        private void btnTHot_Click(object sender, EventArgs e)
        {
            THCompProperties.THot = TemperatureSensor.Temperature;
        }

        private void btnZeroCold_Click(object sender, EventArgs e)
        {
            // Zero and span captures at the same temperature both read the pressure sensor; only
            // the button pressed decides which field receives the value.
            THCompProperties.ZeroCold = PressureSensor.Pressure;
        }

        private void btnZeroHot_Click(object sender, EventArgs e)
        {
            THCompProperties.ZeroHot = PressureSensor.Pressure;
        }

        private void btnSpanCold_Click(object sender, EventArgs e)
        {
            THCompProperties.SpanCold = PressureSensor.Pressure;
        }

        private void btnSpanHot_Click(object sender, EventArgs e)
        {
            THCompProperties.SpanHot = PressureSensor.Pressure;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            // Works from whatever object ThComp was last given, which is the same object the boxes
            // edit.
            ThComp.calcCoefs();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: cold fields and their capture buttons sit in panel1, hot fields in
        /// panel2, and the two coefficient boxes in panel3. button7 is the calculation button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctrlThermalCompensation));
            this.edtTCold = new System.Windows.Forms.TextBox();
            this.edtZeroCold = new System.Windows.Forms.TextBox();
            this.edtSpanCold = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnSpanCold = new System.Windows.Forms.Button();
            this.btnZeroCold = new System.Windows.Forms.Button();
            this.btnTCold = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnTHot = new System.Windows.Forms.Button();
            this.btnZeroHot = new System.Windows.Forms.Button();
            this.btnSpanHot = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.edtSpanHot = new System.Windows.Forms.TextBox();
            this.edtTHot = new System.Windows.Forms.TextBox();
            this.edtZeroHot = new System.Windows.Forms.TextBox();
            this.edtCoefB = new System.Windows.Forms.TextBox();
            this.edtCoefA = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.button7 = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // edtTCold
            // 
            resources.ApplyResources(this.edtTCold, "edtTCold");
            this.edtTCold.Name = "edtTCold";
            // 
            // edtZeroCold
            // 
            resources.ApplyResources(this.edtZeroCold, "edtZeroCold");
            this.edtZeroCold.Name = "edtZeroCold";
            // 
            // edtSpanCold
            // 
            resources.ApplyResources(this.edtSpanCold, "edtSpanCold");
            this.edtSpanCold.Name = "edtSpanCold";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
            this.panel1.Controls.Add(this.btnSpanCold);
            this.panel1.Controls.Add(this.btnZeroCold);
            this.panel1.Controls.Add(this.btnTCold);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.edtSpanCold);
            this.panel1.Controls.Add(this.edtTCold);
            this.panel1.Controls.Add(this.edtZeroCold);
            this.panel1.Name = "panel1";
            // 
            // btnSpanCold
            // 
            resources.ApplyResources(this.btnSpanCold, "btnSpanCold");
            this.btnSpanCold.Name = "btnSpanCold";
            this.btnSpanCold.UseVisualStyleBackColor = true;
            this.btnSpanCold.Click += new System.EventHandler(this.btnSpanCold_Click);
            // 
            // btnZeroCold
            // 
            resources.ApplyResources(this.btnZeroCold, "btnZeroCold");
            this.btnZeroCold.Name = "btnZeroCold";
            this.btnZeroCold.UseVisualStyleBackColor = true;
            this.btnZeroCold.Click += new System.EventHandler(this.btnZeroCold_Click);
            // 
            // btnTCold
            // 
            resources.ApplyResources(this.btnTCold, "btnTCold");
            this.btnTCold.Name = "btnTCold";
            this.btnTCold.UseVisualStyleBackColor = true;
            this.btnTCold.Click += new System.EventHandler(this.btnTCold_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.Color.PaleVioletRed;
            this.panel2.Controls.Add(this.btnTHot);
            this.panel2.Controls.Add(this.btnZeroHot);
            this.panel2.Controls.Add(this.btnSpanHot);
            this.panel2.Controls.Add(this.label5);
            this.panel2.Controls.Add(this.edtSpanHot);
            this.panel2.Controls.Add(this.edtTHot);
            this.panel2.Controls.Add(this.edtZeroHot);
            this.panel2.Name = "panel2";
            // 
            // btnTHot
            // 
            resources.ApplyResources(this.btnTHot, "btnTHot");
            this.btnTHot.Name = "btnTHot";
            this.btnTHot.UseVisualStyleBackColor = true;
            this.btnTHot.Click += new System.EventHandler(this.btnTHot_Click);
            // 
            // btnZeroHot
            // 
            resources.ApplyResources(this.btnZeroHot, "btnZeroHot");
            this.btnZeroHot.Name = "btnZeroHot";
            this.btnZeroHot.UseVisualStyleBackColor = true;
            this.btnZeroHot.Click += new System.EventHandler(this.btnZeroHot_Click);
            // 
            // btnSpanHot
            // 
            resources.ApplyResources(this.btnSpanHot, "btnSpanHot");
            this.btnSpanHot.Name = "btnSpanHot";
            this.btnSpanHot.UseVisualStyleBackColor = true;
            this.btnSpanHot.Click += new System.EventHandler(this.btnSpanHot_Click);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // edtSpanHot
            // 
            resources.ApplyResources(this.edtSpanHot, "edtSpanHot");
            this.edtSpanHot.Name = "edtSpanHot";
            // 
            // edtTHot
            // 
            resources.ApplyResources(this.edtTHot, "edtTHot");
            this.edtTHot.Name = "edtTHot";
            // 
            // edtZeroHot
            // 
            resources.ApplyResources(this.edtZeroHot, "edtZeroHot");
            this.edtZeroHot.Name = "edtZeroHot";
            // 
            // edtCoefB
            // 
            resources.ApplyResources(this.edtCoefB, "edtCoefB");
            this.edtCoefB.Name = "edtCoefB";
            // 
            // edtCoefA
            // 
            resources.ApplyResources(this.edtCoefA, "edtCoefA");
            this.edtCoefA.Name = "edtCoefA";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.panel3.Controls.Add(this.edtCoefB);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Controls.Add(this.edtCoefA);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Name = "panel3";
            // 
            // button7
            // 
            resources.ApplyResources(this.button7, "button7");
            this.button7.BackColor = System.Drawing.Color.FromArgb(192, 192, 0);
            this.button7.ForeColor = System.Drawing.Color.White;
            this.button7.Name = "button7";
            this.button7.UseVisualStyleBackColor = false;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // ctrlThermalCompensation
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button7);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "ctrlThermalCompensation";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
