/*
 * Plots a sensor's adjustment points against the quadratic interpolation curve in its properties,
 * in the pressure unit chosen in the shared parameters. Show stores the points, parameters and
 * sensor, subscribes to the parameters' PropertyChanged event and draws once. Every later property
 * change redraws through UpdateChart, and closing the form removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using QuadraticInterpolation;

namespace DorsaTra
{
    public partial class cCurveChart : Form
    {
        BindingList
 <cPressureAdjustedPoint> AdjustedPoints;
        cDorsaTraParameters DorsaTraParameters;
        cREPiTEXNetSensorProperties SensorProperties;
        string SensorDescription;

        public cCurveChart()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies Parts into a new List on every call, so each of UpdateChart's 1000 curve samples
        /// makes its own copy.
        /// </summary>
        double calcY(double X, BindingList
 <cQuadraticPart> Parts)
        {
            return cQuadraticInterpolation.CalcY(X, Parts.ToList());
        }

        /// <summary>
        /// Assigns every field UpdateChart reads before the first redraw; the handler attached here
        /// is detached in cCurveChart_FormClosed.
        /// </summary>
        public void Show(cREPiTEXNetSensorProperties SensorProperties, BindingList
 <cPressureAdjustedPoint> AdjustedPoints, cDorsaTraParameters DorsaTraParameters, string SensorDescription)
        {
            this.AdjustedPoints = AdjustedPoints;
            this.DorsaTraParameters = DorsaTraParameters;
            this.SensorProperties = SensorProperties;
            this.DorsaTraParameters.PropertyChanged += CurveInfo_PropertyChanged;
            this.SensorDescription = SensorDescription;

            UpdateChart();
            this.Show();
        }

        private void CurveInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateChart();
        }

        class AdjSample
        {
            double _raw;
            double _reference;

            public double Raw
            {
                get { return _raw; }
                set { _raw = value; }
            }

            public double Reference
            {
                get { return _reference; }
                set { _reference = value; }
            }
        }

        /// <summary>
        /// Both series are cleared first so redraws never pile up points. With no adjusted points,
        /// only the titles change and the chart stays empty.
        /// </summary>
        private void UpdateChart()
        {
            this.chart1.Titles[0].Text = "Ajuste de indicação - " + this.SensorDescription;
            this.chart1.ChartAreas[0].AxisY.Title = "Pressão [" + cPressureUnit.getUnitName(DorsaTraParameters.PressureUnit) + "]";
            this.chart1.Series["serieAjustedPoints"].Points.Clear();
            this.chart1.Series["serieInterpolation"].Points.Clear();

            List
 <AdjSample> sampleList = new List
 <AdjSample>();
            
            if (AdjustedPoints.Count > 0)
            {
                for (int i = 0; i < AdjustedPoints.Count; i++)
                {
                    // Raw is taken relative to the sensor's zero: RawRead 15000 with ZeroRaw 5000
                    // plots at x = 10000. References are kept in Pa until plotted.
                    sampleList.Add(new AdjSample() { Raw = (AdjustedPoints[i].RawRead - SensorProperties.ZeroRaw), Reference = AdjustedPoints[i].ReferencePressure });
                }

                // Ascending by Raw, so the spline series is added, and drawn, from left to right.
                sampleList.Sort(delegate (AdjSample x, AdjSample y)
                {
                    if (x.Raw > y.Raw) return 1;
                    else if (x.Raw < y.Raw) return -1;
                    else return 0;
                });

                double maxRaw = sampleList[0].Raw;
                double minRaw = sampleList[0].Raw;

                for (int i = 0; i < sampleList.Count; i++)
                {
                    double x = sampleList[i].Raw;
                    this.chart1.Series["serieAjustedPoints"].Points.AddXY(x, cPressureUnit.Convert(sampleList[i].Reference, ePressureUnits.ePUNIT_PA, this.DorsaTraParameters.PressureUnit));
                    if (x > maxRaw) maxRaw = x;
                    if (x < minRaw) minRaw = x;
                }

                // Splits the range into 1000 steps from minRaw, so the last sample falls one step
                // short of maxRaw: minRaw 0 and maxRaw 1000 give x = 0, 1, ..., 999. With one
                // point, or all points at the same Raw, the step is 0 and all 1000 samples share
                // one x.
                double increment = (maxRaw - minRaw) / 1000; // 1000 pontos estáticos
                double xVal = minRaw;

                for (uint i = 0; i < 1000; i++)
                {
                    // The curve value is treated as Pa and converted like the reference points, so
                    // both series share the Y axis unit.
                    double y = cPressureUnit.Convert(calcY(xVal, this.SensorProperties.QInterpolationParts), ePressureUnits.ePUNIT_PA, this.DorsaTraParameters.PressureUnit);
                    this.chart1.Series["serieInterpolation"].Points.AddXY(xVal, y);
                    xVal += increment;
                }
            }

            this.chart1.Update();
        }

        private void cCurveChart_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.DorsaTraParameters.PropertyChanged -= CurveInfo_PropertyChanged;
        }
    }
}
