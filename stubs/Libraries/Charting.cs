// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly is a shell that throws
// on ChartArea). Not the real library: a plain Control that keeps the series' points and draws them
// simply (axes box, grid, tick labels, titles, legend, one polyline/markers per series in its colour).
// Only the members the project calls are here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	/// <summary>
	/// Draws a simple chart control with System.Drawing from the series points it keeps. Adding,
	/// removing or replacing items in the named collections or point lists, and setting axis
	/// titles, axis limits or title text, calls Repaint, which invalidates only once the control
	/// has a handle. Each paint stacks the titles at the top. The first chart area then scales its
	/// axes from the current data and draws the grid, labels, axis titles, its series and the first
	/// legend.
	/// </summary>
	public enum SeriesChartType { Point = 0, Line = 3, Spline = 4 }
	public enum MarkerStyle { None = 0, Square = 1, Circle = 2, Diamond = 3, Triangle = 4, Star6 = 8 }
	public enum AxisType { Primary, Secondary }
	public enum AxisEnabled { Auto, True, False }
	public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }
	public enum DateTimeIntervalType { Auto }
	public enum GradientStyle { None, LeftRight, TopBottom, Center, DiagonalLeft, DiagonalRight }

	/// <summary>Named list; Add and changes repaint the owning chart.</summary>
	public class ChartNamedCollection<T> : Collection<T> where T : class
	{
		internal Chart Owner;
		readonly Func<T, string> getName;
		readonly string prefix;

		internal ChartNamedCollection(Chart owner, Func<T, string> getName, string prefix)
		{
			Owner = owner; this.getName = getName; this.prefix = prefix;
		}

		public T this[string name]
		{
			get
			{
				var item = this.FirstOrDefault(x => getName(x) == name);
				if (item == null)
					throw new ArgumentException("No chart element named '" + name + "'.");
				return item;
			}
		}

		internal string NextName()
		{
			int n = Count + 1;
			while (this.Any(x => getName(x) == prefix + n)) n++;
			return prefix + n;
		}

		protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
		protected override void ClearItems() { base.ClearItems(); Changed(); }
		protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed(); }
		void Changed() { Owner?.Repaint(); }
	}

	public class SeriesCollection : ChartNamedCollection<Series>
	{
		internal SeriesCollection(Chart owner) : base(owner, s => s.Name, "Series") { }

		protected override void InsertItem(int index, Series item)
		{
			if (string.IsNullOrEmpty(item.Name)) item.Name = NextName();
			item.Owner = Owner;
			base.InsertItem(index, item);
		}
	}

	public class ChartAreaCollection : ChartNamedCollection<ChartArea>
	{
		internal ChartAreaCollection(Chart owner) : base(owner, a => a.Name, "ChartArea") { }

		protected override void InsertItem(int index, ChartArea item)
		{
			if (string.IsNullOrEmpty(item.Name)) item.Name = NextName();
			item.Owner = Owner;
			base.InsertItem(index, item);
		}
	}

	public class TitleCollection : ChartNamedCollection<Title>
	{
		internal TitleCollection(Chart owner) : base(owner, t => t.Name, "Title") { }

		protected override void InsertItem(int index, Title item)
		{
			item.Owner = Owner;
			base.InsertItem(index, item);
		}
	}

	public class LegendCollection : ChartNamedCollection<Legend>
	{
		internal LegendCollection(Chart owner) : base(owner, l => l.Name, "Legend") { }
	}

	public class Chart : Control, ISupportInitialize
	{
		public Chart()
		{
			Series = new SeriesCollection(this);
			ChartAreas = new ChartAreaCollection(this);
			Titles = new TitleCollection(this);
			Legends = new LegendCollection(this);
			BackColor = Color.White;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
		}

		public SeriesCollection Series { get; }
		public ChartAreaCollection ChartAreas { get; }
		public TitleCollection Titles { get; }
		public LegendCollection Legends { get; }
		/// <summary>
		/// Kept but never read: this stub paints no gradient, unlike the real chart.
		/// </summary>
		public GradientStyle BackGradientStyle { get; set; }

		public void BeginInit() { }
		public void EndInit() { Repaint(); }

		internal void Repaint()
		{
			if (IsHandleCreated && !IsDisposed)
				Invalidate();
		}

		static readonly Color[] palette = { Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10), Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105) };

		internal Color SeriesColor(Series s)
		{
			return s.Color.IsEmpty ? palette[Math.Max(0, Series.IndexOf(s)) % palette.Length] : s.Color;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var rect = ClientRectangle;
			rect.Inflate(-6, -6);

			foreach (var t in Titles)
			{
				var size = g.MeasureString(t.Text ?? "", t.Font);
				g.DrawString(t.Text ?? "", t.Font, new SolidBrush(t.ForeColor), rect.Left + (rect.Width - size.Width) / 2, rect.Top);
				rect.Y += (int)size.Height + 4; rect.Height -= (int)size.Height + 4;
			}
			// Only the first chart area is drawn in this stub; the real chart lays out and draws
			// every area in ChartAreas.
			if (ChartAreas.Count > 0)
				ChartAreas[0].Paint(g, rect, Series.Where(s => s.Enabled && (s.ChartArea == null || s.ChartArea == ChartAreas[0].Name || ChartAreas.Count == 1)).ToList(),
					Legends.FirstOrDefault());
		}
	}

	public class ChartArea
	{
		internal Chart Owner;
		public ChartArea()
		{
			AxisX = new Axis(this, true); AxisY = new Axis(this, false);
			AxisX2 = new Axis(this, true); AxisY2 = new Axis(this, false);
		}
		public ChartArea(string name) : this() { Name = name; }

		public string Name { get; set; }
		public Axis AxisX { get; }
		public Axis AxisY { get; }
		public Axis AxisX2 { get; }
		public Axis AxisY2 { get; }

		/// <summary>The stand-in scales at every paint; this just repaints.</summary>
		public void RecalculateAxesScale() { Owner?.Repaint(); }

		/// <summary>Axis range from Minimum/Maximum, or from the data rounded out to a plain step.</summary>
		static void Range(Axis axis, IEnumerable<double> values, out double min, out double max, out double step)
		{
			var v = values.Where(x => !double.IsNaN(x) && !double.IsInfinity(x)).ToList();
			min = !double.IsNaN(axis.Minimum) ? axis.Minimum : (v.Count > 0 ? v.Min() : 0);
			max = !double.IsNaN(axis.Maximum) ? axis.Maximum : (v.Count > 0 ? v.Max() : 1);
			if (max <= min) { min -= 1; max += 1; }
			step = axis.Interval;
			if (step <= 0)
			{
				double raw = (max - min) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), f = raw / mag;
				step = (f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10) * mag;
			}
			if (double.IsNaN(axis.Minimum)) min = Math.Floor(min / step) * step;
			if (double.IsNaN(axis.Maximum)) max = Math.Ceiling(max / step) * step;
		}

		static IEnumerable<double> Ticks(double lo, double hi, double step)
		{
			for (int k = 0; lo + k * step <= hi + step / 1000 && k <= 100; k++)
				yield return Math.Abs(lo + k * step) < step / 1e6 ? 0 : lo + k * step;
		}

		/// <summary>Without a format, as many decimals as the step between grid lines needs.</summary>
		static string Label(Axis axis, double v, double step)
		{
			int decimals = 0;
			for (double s = step; decimals < 15 && Math.Abs(s - Math.Round(s)) > 1e-6 * s; s *= 10)
				decimals++;
			return string.IsNullOrEmpty(axis.LabelStyle.Format) ? v.ToString("F" + decimals) : v.ToString(axis.LabelStyle.Format);
		}

		static Pen GridPen(Axis axis)
		{
			var pen = new Pen(axis.MajorGrid.LineColor);
			if (axis.MajorGrid.LineDashStyle == ChartDashStyle.Dash) pen.DashStyle = DashStyle.Dash;
			else if (axis.MajorGrid.LineDashStyle == ChartDashStyle.Dot) pen.DashStyle = DashStyle.Dot;
			return pen;
		}

		internal void Paint(Graphics g, Rectangle rect, List<Series> series, Legend legend)
		{
			var font = SystemFonts.DefaultFont;
			bool secondary = series.Any(s => s.YAxisType == AxisType.Secondary);
			Range(AxisX, series.SelectMany(s => s.Points.Select(p => p.XValue)), out double x0, out double x1, out double sx);
			Range(AxisY, series.Where(s => s.YAxisType == AxisType.Primary).SelectMany(s => s.Points.Select(p => p.YValues[0])), out double y0, out double y1, out double sy);
			Range(AxisY2, series.Where(s => s.YAxisType == AxisType.Secondary).SelectMany(s => s.Points.Select(p => p.YValues[0])), out double z0, out double z1, out double sz);

			float titleH = Math.Max(AxisX.TitleFont.Height, AxisY.TitleFont.Height);
			var plot = new RectangleF(rect.Left + titleH + 60, rect.Top + 10, 0, 0);
			plot.Width = rect.Right - plot.Left - (secondary ? titleH + 60 : 20);
			plot.Height = rect.Bottom - plot.Top - titleH - font.Height - 12;
			if (plot.Width < 10 || plot.Height < 10)
				return;

			Func<double, float> px = x => (float)(plot.Left + (x - x0) / (x1 - x0) * plot.Width);
			Func<double, double, double, float> py = (y, lo, hi) => (float)(plot.Bottom - (y - lo) / (hi - lo) * plot.Height);
			var black = Brushes.Black;

			using (var grid = GridPen(AxisX))
				foreach (double x in Ticks(x0, x1, sx))
				{
					g.DrawLine(grid, px(x), plot.Top, px(x), plot.Bottom);
					string l = Label(AxisX, x, sx);
					g.DrawString(l, font, black, px(x) - g.MeasureString(l, font).Width / 2, plot.Bottom + 3);
				}
			using (var grid = GridPen(AxisY))
				foreach (double y in Ticks(y0, y1, sy))
				{
					float fy = py(y, y0, y1);
					g.DrawLine(grid, plot.Left, fy, plot.Right, fy);
					string l = Label(AxisY, y, sy);
					g.DrawString(l, font, black, plot.Left - g.MeasureString(l, font).Width - 3, fy - font.Height / 2);
				}
			if (secondary)
				using (var b = new SolidBrush(AxisY2.LabelStyle.ForeColor))
					foreach (double z in Ticks(z0, z1, sz))
						g.DrawString(Label(AxisY2, z, sz), font, b, plot.Right + 3, py(z, z0, z1) - font.Height / 2);
			using (var pen = new Pen(AxisX.LineColor, Math.Max(1, AxisX.LineWidth)))
				g.DrawRectangle(pen, plot.Left, plot.Top, plot.Width, plot.Height);
			if (secondary)
				using (var pen = new Pen(AxisY2.LineColor, Math.Max(1, AxisY2.LineWidth)))
					g.DrawLine(pen, plot.Right, plot.Top, plot.Right, plot.Bottom);

			var xs = g.MeasureString(AxisX.Title ?? "", AxisX.TitleFont);
			g.DrawString(AxisX.Title ?? "", AxisX.TitleFont, new SolidBrush(AxisX.TitleForeColor), plot.Left + (plot.Width - xs.Width) / 2, plot.Bottom + font.Height + 6);
			DrawVertical(g, AxisY, rect.Left, plot);
			if (secondary)
				DrawVertical(g, AxisY2, rect.Right - titleH, plot);

			var clip = g.Clip;
			g.SetClip(new RectangleF(plot.Left - 5, plot.Top - 5, plot.Width + 10, plot.Height + 10));
			foreach (var s in series)
			{
				double lo = s.YAxisType == AxisType.Secondary ? z0 : y0, hi = s.YAxisType == AxisType.Secondary ? z1 : y1;
				var shown = s.Points.Where(p => !double.IsNaN(p.YValues[0])).ToArray();
				var pts = shown.Select(p => new PointF(px(p.XValue), py(p.YValues[0], lo, hi))).ToArray();
				var color = Owner.SeriesColor(s);
				// Spline series get the same straight polyline as Line here, where the real chart
				// draws a smoothed curve.
				if (s.ChartType != SeriesChartType.Point && pts.Length > 1)
					using (var pen = new Pen(color, Math.Max(1, s.BorderWidth)))
						g.DrawLines(pen, pts);
				for (int i = 0; i < pts.Length; i++)
				{
					var p = shown[i];
					var style = p.MarkerStyle != MarkerStyle.None ? p.MarkerStyle : s.MarkerStyle;
					if (style == MarkerStyle.None && s.ChartType != SeriesChartType.Point)
						continue;
					// MarkerBorderWidth only enlarges the filled marker, and MarkerBorderColor is
					// never read; the real chart outlines the marker with that colour and width.
					float r = Math.Max(3, s.MarkerSize) / 2f + p.MarkerBorderWidth / 2f;
					using (var b = new SolidBrush(s.MarkerColor.IsEmpty ? color : s.MarkerColor))
					{
						var c = pts[i];
						// Only Diamond and Triangle get their own shape; Square, Star6 and Circle
						// all fill a circle in this stub, while the real chart draws each style's
						// own shape.
						if (style == MarkerStyle.Diamond)
							g.FillPolygon(b, new[] { new PointF(c.X, c.Y - r), new PointF(c.X + r, c.Y), new PointF(c.X, c.Y + r), new PointF(c.X - r, c.Y) });
						else if (style == MarkerStyle.Triangle)
							g.FillPolygon(b, new[] { new PointF(c.X, c.Y - r), new PointF(c.X + r, c.Y + r), new PointF(c.X - r, c.Y + r) });
						else
							g.FillEllipse(b, c.X - r, c.Y - r, 2 * r, 2 * r);
					}
					if (p.IsValueShownAsLabel)
						g.DrawString(p.YValues[0].ToString("G5"), font, black, pts[i].X + r, pts[i].Y - r - font.Height);
				}
			}
			g.Clip = clip;

			// The legend always sits inside the plot at its top right, whatever Alignment or
			// DockedToChartArea hold; the real chart places it by those settings.
			if (legend != null && legend.Enabled)
			{
				var items = series.Where(s => s.IsVisibleInLegend).ToList();
				float y = plot.Top + 4;
				float w = items.Count == 0 ? 0 : items.Max(s => g.MeasureString(s.LegendText ?? s.Name, legend.Font).Width) + 30;
				foreach (var s in items)
				{
					float x = plot.Right - w - 4;
					using (var pen = new Pen(Owner.SeriesColor(s), 3))
						g.DrawLine(pen, x, y + legend.Font.Height / 2f, x + 20, y + legend.Font.Height / 2f);
					g.DrawString(string.IsNullOrEmpty(s.LegendText) ? s.Name : s.LegendText, legend.Font, black, x + 24, y);
					y += legend.Font.Height + 2;
				}
			}
		}

		static void DrawVertical(Graphics g, Axis axis, float left, RectangleF plot)
		{
			var size = g.MeasureString(axis.Title ?? "", axis.TitleFont);
			var state = g.Save();
			g.TranslateTransform(left, plot.Top + (plot.Height + size.Width) / 2);
			g.RotateTransform(-90);
			using (var b = new SolidBrush(axis.TitleForeColor))
				g.DrawString(axis.Title ?? "", axis.TitleFont, b, 0, 0);
			g.Restore(state);
		}
	}

	public class Axis
	{
		readonly ChartArea area;
		string title;
		double minimum = double.NaN, maximum = double.NaN;

		internal Axis(ChartArea area, bool horizontal) { this.area = area; }

		public string Title { get { return title; } set { title = value; area.Owner?.Repaint(); } }
		public Font TitleFont { get; set; } = new Font("Microsoft Sans Serif", 8F);
		public Color TitleForeColor { get; set; } = Color.Black;
		public double Minimum { get { return minimum; } set { minimum = value; area.Owner?.Repaint(); } }
		public double Maximum { get { return maximum; } set { maximum = value; area.Owner?.Repaint(); } }
		/// <summary>
		/// Crossing, Enabled, LineDashStyle and the label auto-fit sizes are stored but never read
		/// when drawing, unlike the real axis, which uses them.
		/// </summary>
		public double Crossing { get; set; } = double.NaN;
		public double Interval { get; set; }
		public AxisEnabled Enabled { get; set; }
		public int LineWidth { get; set; } = 1;
		public Color LineColor { get; set; } = Color.Black;
		public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
		public int LabelAutoFitMaxFontSize { get; set; } = 10;
		public int LabelAutoFitMinFontSize { get; set; } = 6;
		public LabelStyle LabelStyle { get; } = new LabelStyle();
		public Grid MajorGrid { get; } = new Grid();
	}

	public class LabelStyle
	{
		/// <summary>
		/// Enabled and Interval are never read: labels are drawn at every grid step, where the real
		/// chart can hide them or space them by Interval.
		/// </summary>
		public bool Enabled { get; set; } = true;
		public Color ForeColor { get; set; } = Color.Black;
		public string Format { get; set; } = "";
		public double Interval { get; set; }
	}

	public class Grid
	{
		public DateTimeIntervalType IntervalType { get; set; }
		public Color LineColor { get; set; } = Color.Black;
		public ChartDashStyle LineDashStyle { get; set; } = ChartDashStyle.Solid;
	}

	public class Legend
	{
		public string Name { get; set; }
		public bool Enabled { get; set; } = true;
		public string DockedToChartArea { get; set; }
		public StringAlignment Alignment { get; set; }
		public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8F);
		public bool IsTextAutoFit { get; set; } = true;
	}

	public class Title
	{
		internal Chart Owner;
		string text = "";
		public string Name { get; set; }
		public string Text { get { return text; } set { text = value; Owner?.Repaint(); } }
		public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8F);
		public Color ForeColor { get; set; } = Color.Black;
	}

	public class Series
	{
		Chart owner;
		public Series() { Points = new DataPointCollection(this); }
		public Series(string name) : this() { Name = name; }

		internal Chart Owner { get { return owner; } set { owner = value; } }

		public string Name { get; set; }
		public string ChartArea { get; set; }
		/// <summary>
		/// Defaults to Point here; the real Series defaults to Column.
		/// </summary>
		public SeriesChartType ChartType { get; set; } = SeriesChartType.Point;
		public AxisType YAxisType { get; set; }
		public Color Color { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; } = 1;
		public Font Font { get; set; }
		public bool Enabled { get; set; } = true;
		public string Legend { get; set; }
		public string LegendText { get; set; } = "";
		public bool IsVisibleInLegend { get; set; } = true;
		public MarkerStyle MarkerStyle { get; set; }
		public int MarkerSize { get; set; } = 5;
		public Color MarkerColor { get; set; }
		public Color MarkerBorderColor { get; set; }
		public DataPointCollection Points { get; }
	}

	public class DataPointCollection : Collection<DataPoint>
	{
		readonly Series series;
		internal DataPointCollection(Series series) { this.series = series; }

		public int AddXY(double xValue, double yValue)
		{
			Add(new DataPoint(xValue, yValue));
			return Count - 1;
		}

		protected override void InsertItem(int index, DataPoint item) { base.InsertItem(index, item); series.Owner?.Repaint(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); series.Owner?.Repaint(); }
		protected override void ClearItems() { base.ClearItems(); series.Owner?.Repaint(); }
	}

	public class DataPoint
	{
		public DataPoint() { YValues = new double[] { 0 }; }
		public DataPoint(double xValue, double yValue) { XValue = xValue; YValues = new[] { yValue }; }

		public double XValue { get; set; }
		public double[] YValues { get; set; }
		public MarkerStyle MarkerStyle { get; set; }
		public int MarkerBorderWidth { get; set; }
		public bool IsValueShownAsLabel { get; set; }
	}
}
