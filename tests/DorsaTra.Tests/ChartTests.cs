/*
 * Shows cCurveChart and cCalChart with known data, then checks the series contents, the pixels
 * drawn in each series colour, and that switching the shared cDorsaTraParameters pressure unit
 * redraws the values and the axis title. Each check follows a Pump call whose condition is never
 * true, giving the form time to lay out and draw.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using DorsaTra;
using QuadraticInterpolation;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
	public class ChartTests
	{
		/// <summary>Counts the chart's drawn pixels close to the given colour.</summary>
		static int Pixels(Chart chart, Color c)
		{
			// Draws into a 32-bit ARGB bitmap so each pixel copies out as one int.
			using (var bmp = new Bitmap(chart.Width, chart.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				chart.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
				var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
				var argb = new int[bmp.Width * bmp.Height];
				System.Runtime.InteropServices.Marshal.Copy(data.Scan0, argb, 0, argb.Length);
				bmp.UnlockBits(data);
				// Alpha is ignored. A pixel counts when |dR| + |dG| + |dB| < 60; for example (230,
				// 20, 250) against Fuchsia (255, 0, 255) gives 25 + 20 + 5 = 50 and counts.
				return argb.Select(Color.FromArgb).Count(p => Math.Abs(p.R - c.R) + Math.Abs(p.G - c.G) + Math.Abs(p.B - c.B) < 60);
			}
		}

		[Fact]
		public void CurveChartShowDrawsPointsAndCurveAndRedrawsOnUnitChange()
		{
			var props = new cREPiTEXNetSensorProperties { ZeroRaw = 10000 };
			var adjusted = new BindingList<cPressureAdjustedPoint>();
			var q = new cQuadraticInterpolation();
			for (int i = 0; i < 5; i++)
			{
				// Raw steps of 12500 counts per 25000 Pa above ZeroRaw 10000, which is 2 Pa per
				// count.
				float raw = 10000 + 12500 * i, reference = 25000 * i;
				adjusted.Add(new cPressureAdjustedPoint(reference, reference, reference, raw, 25, i));
				// The fit takes raw minus the zero raw, matching ZeroRaw in props.
				q.AddXY(raw - 10000, reference);
			}
			foreach (var part in q.Solve())
				props.QInterpolationParts.Add(part);
			var parameters = new cDorsaTraParameters { PressureUnit = ePressureUnits.ePUNIT_KPA };

			using (var form = new cCurveChart())
			{
				form.Show(props, adjusted, parameters, "Local");
				Pump(() => false, 300);
				var chart = form.Controls.OfType<Chart>().Single();
				var points = chart.Series["serieAjustedPoints"].Points;
				Assert.Equal(5, points.Count);
				Assert.Equal(1000, chart.Series["serieInterpolation"].Points.Count);
				// The x axis shows raw minus ZeroRaw: 60000 - 10000 = 50000.
				Assert.Equal(50000.0, points[4].XValue);
				// 100000 Pa is plotted as 100 in kPa.
				Assert.Equal(100.0, points[4].YValues[0], 6);
				// The last of the 1000 interpolation points meets the last measured point to
				// within 0 decimal places.
				Assert.Equal(100.0, chart.Series["serieInterpolation"].Points[999].YValues[0], 0);
				Assert.True(Pixels(chart, Color.Fuchsia) > 100);
				Assert.True(Pixels(chart, Color.Blue) > 10);

				// Only the parameter changes; the form redraws by itself, and the same point
				// collection now holds bar values.
				parameters.PressureUnit = ePressureUnits.ePUNIT_BAR;
				Pump(() => false, 100);
				Assert.Equal(5, points.Count);
				Assert.Equal(1.0, points[4].YValues[0], 6);
				Assert.Equal("Pressão [bar]", chart.ChartAreas[0].AxisY.Title);
				form.Close();
			}
		}

		[Fact]
		public void CalChartShowDrawsReadingsAndErrorsAndRedrawsOnUnitChange()
		{
			var calibrated = new BindingList<cPressureCalibratedPoint>();
			for (int i = 0; i < 5; i++)
				calibrated.Add(new cPressureCalibratedPoint { ReferencePressure = 25000 * i, PressureRead = 25000 * i + 200, Error = 0.002f });
			var parameters = new cDorsaTraParameters { PressureUnit = ePressureUnits.ePUNIT_KPA };

			using (var form = new cCalChart())
			{
				form.Show(new cREPiTEXNetSensorProperties(), calibrated, parameters, "Local");
				Pump(() => false, 300);
				var chart = form.Controls.OfType<Chart>().Single();
				var readings = chart.Series["serieCalPoints"].Points;
				var errors = chart.Series["serieError"].Points;
				Assert.Equal(5, readings.Count);
				// The x value is the reference and the y value is the reading, both in kPa: 100
				// and 100.2.
				Assert.Equal(100.0, readings[4].XValue, 6);
				Assert.Equal(100.2, readings[4].YValues[0], 6);
				Assert.Equal(0.2, errors[4].YValues[0], 4);
				Assert.True(Pixels(chart, Color.Blue) > 50);
				Assert.True(Pixels(chart, Color.Red) > 50);

				parameters.PressureUnit = ePressureUnits.ePUNIT_BAR;
				Pump(() => false, 100);
				Assert.Equal(1.002, readings[4].YValues[0], 6);
				Assert.Equal(0.2, errors[4].YValues[0], 4);
				Assert.Equal("Pressão [bar]", chart.ChartAreas[0].AxisY.Title);
				form.Close();
			}
		}
	}
}
