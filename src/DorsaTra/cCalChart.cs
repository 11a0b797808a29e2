/*
 * Shows calibrated pressure points in a chart. The chart plots read pressure against reference
 * pressure, and the error in percent on the secondary axis. Pressures are stored in pascals and
 * converted to the unit in the parameters object. The Show overload stores the data and subscribes
 * to the parameters' PropertyChanged, so any parameter change redraws the chart. It must be used
 * instead of the plain Show, because updateChart needs the fields it sets. Closing the form
 * removes the subscription.
 */
namespace DorsaTra
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    public partial class cCalChart : Form
    {
        private BindingList<cPressureCalibratedPoint> CalibratedPoints;
        private cDorsaTraParameters DorsaTraParameters;
        private cREPiTEXNetSensorProperties SensorProperties;
        private string SensorDescription;

        public cCalChart()
        {
            this.InitializeComponent();
        }

        private double calcY(double X, BindingList<QuadraticInterpolation.cQuadraticPart> Parts)
        {
            return QuadraticInterpolation.cQuadraticInterpolation.CalcY(X, Parts.ToList());
        }

        public void Show(cREPiTEXNetSensorProperties SensorProperties, BindingList<cPressureCalibratedPoint> CalibratedPoints, cDorsaTraParameters DorsaTraParameters, string SensorDescription)
        {
            this.CalibratedPoints = CalibratedPoints;
            this.DorsaTraParameters = DorsaTraParameters;
            this.SensorProperties = SensorProperties;
            // The parameters object keeps this form reachable through the handler until FormClosed
            // removes it.
            this.DorsaTraParameters.PropertyChanged += this.CurveInfo_PropertyChanged;
            this.SensorDescription = SensorDescription;
            this.updateChart();

            this.Show();
        }

        private void CurveInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.updateChart();
        }

        private void updateChart()
        {
            this.chart1.Titles[0].Text = "Curva de calibração - " + this.SensorDescription;

            this.chart1.ChartAreas[0].AxisX.Title = "Prssão de referência [" + cPressureUnit.getUnitName(this.DorsaTraParameters.PressureUnit) + "]";
            this.chart1.ChartAreas[0].AxisY.Title = "Pressão [" + cPressureUnit.getUnitName(this.DorsaTraParameters.PressureUnit) + "]";

            // Both series are rebuilt from scratch on every update, so repeated redraws do not
            // pile up points.
            this.chart1.Series["serieCalPoints"].Points.Clear();
            this.chart1.Series["serieError"].Points.Clear();

            string sCalPoints = "serieCalPoints";
            string sError = "serieError";

            // Both series share the converted reference pressure as X. Error is a fraction, so
            // 0.015 plots as 1.5 on the secondary axis, which the designer limits to -10 to 10.
            for (var i = 0; i < this.CalibratedPoints.Count; i++)
            {
                this.chart1.Series[sError].Points.AddXY(
                    cPressureUnit.Convert(this.CalibratedPoints[i].ReferencePressure, ePressureUnits.ePUNIT_PA, this.DorsaTraParameters.PressureUnit),
                    this.CalibratedPoints[i].Error * 100);

                this.chart1.Series[sCalPoints].Points.AddXY(
                    cPressureUnit.Convert(this.CalibratedPoints[i].ReferencePressure, ePressureUnits.ePUNIT_PA, this.DorsaTraParameters.PressureUnit),
                    cPressureUnit.Convert(this.CalibratedPoints[i].PressureRead, ePressureUnits.ePUNIT_PA, this.DorsaTraParameters.PressureUnit));
            }

            this.chart1.Update();
        }

        private void cCalChart_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Without this, later unit changes would still redraw a closed form.
            this.DorsaTraParameters.PropertyChanged -= this.CurveInfo_PropertyChanged;
        }
    }
}
