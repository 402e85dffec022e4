// Stand-in for the .NET Framework's chart control (System.Windows.Forms.DataVisualization), which Mono
// lacks: the chart control itself, drawn plainly (flat colours), with only the members that ChartDisp calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public class Chart : Control, ISupportInitialize
	{
		private static readonly Color[] BrightColors =
		{
			Color.Green, Color.Blue, Color.Purple, Color.Lime, Color.Fuchsia, Color.Teal,
			Color.Orange, Color.Gray, Color.Aqua, Color.Navy, Color.Red, Color.Maroon
		};

		// What was drawn where in the last picture, for the hover's hit test.
		private readonly List<KeyValuePair<GraphicsPath, HitTestResult>> hitAreas =
			new List<KeyValuePair<GraphicsPath, HitTestResult>>();
		private readonly ToolTip toolTip = new ToolTip();
		private string toolTipText;
		private Rectangle plot;
		private Point dragStart;
		private Rectangle selection;

		public Chart()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint |
				ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			Printing = new PrintingManager(this);
		}

		public Collection<ChartArea> ChartAreas { get; } = new Collection<ChartArea>();
		public Collection<Legend> Legends { get; } = new Collection<Legend>();
		public SeriesCollection Series { get; } = new SeriesCollection();
		public Collection<Title> Titles { get; } = new Collection<Title>();
		public Collection<Annotation> Annotations { get; } = new Collection<Annotation>();
		/// <summary>
		/// Palette is stored but never read by Draw, where a series or point without a colour takes
		/// BrightColors in turn whatever Palette holds; the library takes such colours from the
		/// palette that is set.
		/// </summary>
		public ChartColorPalette Palette { get; set; }
		public PrintingManager Printing { get; private set; }

		public event EventHandler<ToolTipEventArgs> GetToolTipText;

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void SaveImage(Stream imageStream, ImageFormat format)
		{
			using (Bitmap bitmap = new Bitmap(Width, Height))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					Draw(graphics, ClientRectangle);
				}
				bitmap.Save(imageStream, format);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(e.Graphics, ClientRectangle);
			if (!selection.IsEmpty)
			{
				using (Brush brush = new SolidBrush(Color.FromArgb(60, Color.Gray)))
				{
					e.Graphics.FillRectangle(brush, selection);
				}
			}
			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			dragStart = (e.Button == MouseButtons.Left && plot.Contains(e.Location)) ? e.Location : Point.Empty;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left && !dragStart.IsEmpty && ChartAreas.Count > 0)
			{
				// The selection spans the plot along an axis whose user selection is off.
				Point end = new Point(Math.Max(plot.Left, Math.Min(plot.Right, e.X)), Math.Max(plot.Top, Math.Min(plot.Bottom, e.Y)));
				ChartArea area = ChartAreas[0];
				selection = Rectangle.FromLTRB(
					area.CursorX.IsUserSelectionEnabled ? Math.Min(dragStart.X, end.X) : plot.Left,
					area.CursorY.IsUserSelectionEnabled ? Math.Min(dragStart.Y, end.Y) : plot.Top,
					area.CursorX.IsUserSelectionEnabled ? Math.Max(dragStart.X, end.X) : plot.Right,
					area.CursorY.IsUserSelectionEnabled ? Math.Max(dragStart.Y, end.Y) : plot.Bottom);
				Invalidate();
				return;
			}

			HitTestResult result = new HitTestResult();
			result.PointIndex = -1;
			foreach (KeyValuePair<GraphicsPath, HitTestResult> area in hitAreas)
			{
				if (area.Key.IsVisible(e.Location))
				{
					result = area.Value;
				}
			}
			ToolTipEventArgs args = new ToolTipEventArgs(e.X, e.Y, "", result);
			if (GetToolTipText != null)
			{
				GetToolTipText(this, args);
			}
			if (args.Text != toolTipText)
			{
				toolTipText = args.Text;
				if (string.IsNullOrEmpty(toolTipText))
				{
					toolTip.Hide(this);
				}
				else
				{
					toolTip.Show(toolTipText, this, e.X + 12, e.Y + 12);
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (selection.Width > 3 || selection.Height > 3)
			{
				ChartArea area = ChartAreas[0];
				if (area.CursorX.IsUserSelectionEnabled && selection.Width > 3)
				{
					area.AxisX.ViewMin = area.AxisX.PixelToValue(selection.Left);
					area.AxisX.ViewMax = area.AxisX.PixelToValue(selection.Right);
				}
				if (area.CursorY.IsUserSelectionEnabled && selection.Height > 3)
				{
					area.AxisY.ViewMin = area.AxisY.PixelToValue(selection.Bottom);
					area.AxisY.ViewMax = area.AxisY.PixelToValue(selection.Top);
				}
			}
			dragStart = Point.Empty;
			selection = Rectangle.Empty;
			Invalidate();
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			foreach (ChartArea area in ChartAreas)
			{
				area.AxisX.ViewMin = area.AxisX.ViewMax = area.AxisY.ViewMin = area.AxisY.ViewMax = double.NaN;
			}
			Invalidate();
		}

		// Draws the whole chart into bounds: titles, legend, then the plot.
		internal void Draw(Graphics g, Rectangle bounds)
		{
			g.FillRectangle(Brushes.White, bounds);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			hitAreas.Clear();
			plot = Rectangle.Empty;
			Rectangle rest = Rectangle.Inflate(bounds, -6, -6);

			foreach (Title title in Titles)
			{
				Size size = Size.Ceiling(g.MeasureString(title.Text, Font));
				Rectangle box;
				// A left-docked title is drawn unrotated here and TextOrientation is never read,
				// whereas the library turns an Auto-oriented title on the left side so that it
				// reads upward.
				if (title.Docking == Docking.Left)
				{
					box = new Rectangle(rest.X, rest.Y, size.Width, rest.Height);
					rest = Rectangle.FromLTRB(box.Right + 6, rest.Y, rest.Right, rest.Bottom);
				}
				else if (title.Docking == Docking.Bottom)
				{
					box = new Rectangle(rest.X, rest.Bottom - size.Height, rest.Width, size.Height);
					rest.Height -= size.Height;
				}
				else
				{
					box = new Rectangle(rest.X, rest.Y, rest.Width, size.Height);
					rest = Rectangle.FromLTRB(rest.X, box.Bottom, rest.Right, rest.Bottom);
				}
				DrawText(g, title.Text, Color.Black, box, title.Alignment);
			}

			// Each series, or each point of a pie, with its colour.
			List<KeyValuePair<string, Color>> entries = new List<KeyValuePair<string, Color>>();
			Dictionary<Series, Color> colors = new Dictionary<Series, Color>();
			foreach (Series series in Series)
			{
				colors[series] = series.Color.IsEmpty ? BrightColors[colors.Count % BrightColors.Length] : series.Color;
				if (series.ChartType == SeriesChartType.Pie)
				{
					for (int i = 0; i < series.Points.Count; i++)
					{
						entries.Add(new KeyValuePair<string, Color>(series.Points[i].LegendText, PointColor(series, i)));
					}
				}
				else
				{
					entries.Add(new KeyValuePair<string, Color>(
						string.IsNullOrEmpty(series.LegendText) ? series.Name : series.LegendText, colors[series]));
				}
			}

			if (Legends.Count > 0 && entries.Count > 0)
			{
				int width = 0;
				foreach (KeyValuePair<string, Color> entry in entries)
				{
					width = Math.Max(width, (int)g.MeasureString(entry.Key, Font).Width + 24);
				}
				int y = rest.Y + 6;
				foreach (KeyValuePair<string, Color> entry in entries)
				{
					int height = (int)g.MeasureString(entry.Key, Font).Height + 2;
					using (Brush brush = new SolidBrush(entry.Value))
					{
						g.FillRectangle(brush, rest.Right - width, y + height / 2 - 6, 12, 12);
					}
					g.DrawString(entry.Key, Font, Brushes.Black, rest.Right - width + 18, y);
					y += height;
				}
				rest.Width -= width + 6;
			}

			// Only the first series decides whether a pie is drawn, and only ChartAreas[0] is
			// drawn, with every series in it; the library draws every area and places each series
			// by its ChartArea name.
			if (Series.Count > 0 && Series[0].ChartType == SeriesChartType.Pie)
			{
				DrawPie(g, Series[0], rest);
			}
			else if (ChartAreas.Count > 0)
			{
				DrawAxes(g, ChartAreas[0], colors, rest);
			}
		}

		private void DrawPie(Graphics g, Series series, Rectangle rest)
		{
			int diameter = Math.Max(1, Math.Min(rest.Width, rest.Height) - 20);
			Rectangle circle = new Rectangle(rest.X + (rest.Width - diameter) / 2, rest.Y + (rest.Height - diameter) / 2, diameter, diameter);
			double total = 0;
			foreach (DataPoint point in series.Points)
			{
				total += point.YValues[0];
			}
			float angle = float.Parse(series["PieStartAngle"] ?? "0");
			for (int i = 0; i < series.Points.Count; i++)
			{
				DataPoint point = series.Points[i];
				float sweep = total > 0 ? (float)(360 * point.YValues[0] / total) : 0;
				GraphicsPath slice = new GraphicsPath();
				slice.AddPie(circle, angle, sweep);
				using (Brush brush = new SolidBrush(PointColor(series, i)))
				{
					g.FillPath(brush, slice);
				}
				AddHitArea(slice, series, i);

				double middle = (angle + sweep / 2) * Math.PI / 180;
				PointF center = new PointF(
					circle.X + diameter / 2f + (float)(Math.Cos(middle) * diameter * 0.33),
					circle.Y + diameter / 2f + (float)(Math.Sin(middle) * diameter * 0.33));
				DrawText(g, PointLabel(series, point), point.LabelForeColor,
					new RectangleF(center.X - 60, center.Y - 20, 120, 40), ContentAlignment.MiddleCenter);
				angle += sweep;
			}
		}

		private void DrawAxes(Graphics g, ChartArea area, Dictionary<Series, Color> colors, Rectangle rest)
		{
			Axis axisX = area.AxisX, axisY = area.AxisY;
			bool columns = false;
			double xMin = double.MaxValue, xMax = double.MinValue, yMin = 0, yMax = 0;
			foreach (Series series in Series)
			{
				columns |= series.ChartType == SeriesChartType.Column;
				foreach (DataPoint point in series.Points)
				{
					xMin = Math.Min(xMin, point.XValue);
					xMax = Math.Max(xMax, point.XValue);
					yMin = Math.Min(yMin, point.YValues[0]);
					yMax = Math.Max(yMax, point.YValues[0]);
				}
			}
			if (xMin > xMax)
			{
				xMin = xMax = 1;
			}
			xMin -= columns ? 0.5 : 1;
			xMax += columns ? 0.5 : 1;
			if (yMin == yMax)
			{
				yMax = yMin + 1;
			}
			double yStep = NiceStep((yMax - yMin) / 5);
			axisY.Min = double.IsNaN(axisY.ViewMin) ? Math.Floor(yMin / yStep) * yStep : axisY.ViewMin;
			axisY.Max = double.IsNaN(axisY.ViewMax) ? Math.Ceiling(yMax * 1.05 / yStep) * yStep : axisY.ViewMax;
			axisX.Min = double.IsNaN(axisX.ViewMin) ? xMin : axisX.ViewMin;
			axisX.Max = double.IsNaN(axisX.ViewMax) ? xMax : axisX.ViewMax;
			yStep = NiceStep((axisY.Max - axisY.Min) / 5);

			// Y labels and the plot's left edge.
			List<double> yTicks = new List<double>();
			int labelWidth = 0;
			for (double y = Math.Ceiling(axisY.Min / yStep) * yStep; y <= axisY.Max + yStep / 1000; y += yStep)
			{
				yTicks.Add(y);
				labelWidth = Math.Max(labelWidth, (int)g.MeasureString(y.ToString(axisY.LabelStyle.Format), Font).Width);
			}
			int left = rest.X + labelWidth + 6, right = rest.Right - 12;

			// X labels: a string X value at its point every Interval, else ticks across the range.
			List<KeyValuePair<double, string>> xLabels = new List<KeyValuePair<double, string>>();
			if (Series.Count > 0 && Series[0].Points.Count > 0 && Series[0].Points[0].AxisLabel != null)
			{
				int interval = Math.Max(1, (int)axisX.LabelStyle.Interval);
				for (int i = 0; i < Series[0].Points.Count; i += interval)
				{
					xLabels.Add(new KeyValuePair<double, string>(Series[0].Points[i].XValue, Series[0].Points[i].AxisLabel));
				}
			}
			else
			{
				bool dates = Series.Count > 0 && Series[0].XValueType == ChartValueType.Date;
				double count = Math.Max(1, (right - left) / 100);
				double step = dates ? Math.Max(1, Math.Ceiling((axisX.Max - axisX.Min) / count)) : NiceStep((axisX.Max - axisX.Min) / count);
				for (double x = Math.Ceiling(axisX.Min / step) * step; x <= axisX.Max; x += step)
				{
					xLabels.Add(new KeyValuePair<double, string>(x,
						dates ? DateTime.FromOADate(x).ToString(axisX.LabelStyle.Format) : x.ToString(axisX.LabelStyle.Format)));
				}
			}

			// Labels wider than their share of the axis go in two rows when StaggeredLabels is set.
			float share = (right - left) / (float)Math.Max(1, xLabels.Count);
			int rowHeight = 0;
			bool staggered = false;
			foreach (KeyValuePair<double, string> label in xLabels)
			{
				SizeF size = g.MeasureString(label.Value, Font);
				rowHeight = Math.Max(rowHeight, (int)size.Height + 2);
				staggered |= size.Width > share && (axisX.LabelAutoFitStyle & LabelAutoFitStyles.StaggeredLabels) != 0;
			}
			plot = Rectangle.FromLTRB(left, rest.Y + 6, right, rest.Bottom - rowHeight * (staggered ? 2 : 1) - 4);
			axisX.PixelMin = plot.Left;
			axisX.PixelMax = plot.Right;
			axisY.PixelMin = plot.Bottom;
			axisY.PixelMax = plot.Top;

			foreach (double y in yTicks)
			{
				float pixel = (float)axisY.ValueToPixelPosition(y);
				if (axisY.MajorGrid.Enabled)
				{
					g.DrawLine(Pens.LightGray, plot.Left, pixel, plot.Right, pixel);
				}
				DrawText(g, y.ToString(axisY.LabelStyle.Format), Color.Black,
					new RectangleF(rest.X, pixel - 10, labelWidth + 2, 20), ContentAlignment.MiddleRight);
			}
			for (int i = 0; i < xLabels.Count; i++)
			{
				float pixel = (float)axisX.ValueToPixelPosition(xLabels[i].Key);
				if (pixel < plot.Left - 1 || pixel > plot.Right + 1)
				{
					continue;
				}
				if (axisX.MajorGrid.Enabled)
				{
					g.DrawLine(Pens.LightGray, pixel, plot.Top, pixel, plot.Bottom);
				}
				float top = plot.Bottom + 4 + (staggered && i % 2 == 1 ? rowHeight : 0);
				float width = Math.Max(share, 200);
				DrawText(g, xLabels[i].Value, Color.Black, new RectangleF(pixel - width / 2, top, width, rowHeight), ContentAlignment.TopCenter);
			}

			GraphicsState state = g.Save();
			g.SetClip(plot);
			float slot = (float)(axisX.ValueToPixelPosition(1) - axisX.ValueToPixelPosition(0));
			foreach (Series series in Series)
			{
				List<PointF> line = new List<PointF>();
				for (int i = 0; i < series.Points.Count; i++)
				{
					DataPoint point = series.Points[i];
					PointF pixel = new PointF((float)axisX.ValueToPixelPosition(point.XValue), (float)axisY.ValueToPixelPosition(point.YValues[0]));
					float zero = (float)axisY.ValueToPixelPosition(Math.Max(axisY.Min, Math.Min(axisY.Max, 0)));
					GraphicsPath shape = new GraphicsPath();
					if (series.ChartType == SeriesChartType.Column)
					{
						shape.AddRectangle(RectangleF.FromLTRB(pixel.X - slot * 0.35f, Math.Min(pixel.Y, zero), pixel.X + slot * 0.35f, Math.Max(pixel.Y, zero)));
						using (Brush brush = new SolidBrush(PointColor(series, i, colors[series])))
						{
							g.FillPath(brush, shape);
						}
					}
					else
					{
						float size = Math.Max(series.MarkerSize, 6) + 2;
						shape.AddRectangle(new RectangleF(pixel.X - size, pixel.Y - size, size * 2, size * 2));
						line.Add(pixel);
					}
					AddHitArea(shape, series, i);
					if (series.IsValueShownAsLabel || point.Label != null)
					{
						DrawText(g, PointLabel(series, point), point.LabelForeColor,
							new RectangleF(pixel.X - 60, pixel.Y - 20, 120, 18), ContentAlignment.BottomCenter);
					}
				}
				using (Pen pen = new Pen(colors[series], 2))
				using (Brush brush = new SolidBrush(colors[series]))
				{
					if (line.Count > 1)
					{
						g.DrawLines(pen, line.ToArray());
					}
					foreach (PointF pixel in line)
					{
						float half = series.MarkerSize / 2f + 1;
						if (series.MarkerStyle == MarkerStyle.Triangle)
						{
							g.FillPolygon(brush, new PointF[] {
								new PointF(pixel.X, pixel.Y - half), new PointF(pixel.X + half, pixel.Y + half), new PointF(pixel.X - half, pixel.Y + half) });
						}
					}
				}
			}
			g.Restore(state);
			g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
			g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
		}

		private void AddHitArea(GraphicsPath area, Series series, int index)
		{
			HitTestResult result = new HitTestResult();
			result.ChartElementType = ChartElementType.DataPoint;
			result.Series = series;
			result.PointIndex = index;
			result.ChartArea = ChartAreas.Count > 0 ? ChartAreas[0] : null;
			hitAreas.Add(new KeyValuePair<GraphicsPath, HitTestResult>(area, result));
		}

		private Color PointColor(Series series, int index, Color seriesColor = default(Color))
		{
			Color color = series.Points[index].Color;
			return !color.IsEmpty ? color : !seriesColor.IsEmpty ? seriesColor : BrightColors[index % BrightColors.Length];
		}

		private static string PointLabel(Series series, DataPoint point)
		{
			return point.Label ?? point.YValues[0].ToString();
		}

		private void DrawText(Graphics g, string text, Color color, RectangleF box, ContentAlignment alignment)
		{
			string name = alignment.ToString();
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(color))
			{
				format.Alignment = name.EndsWith("Left") ? StringAlignment.Near : name.EndsWith("Right") ? StringAlignment.Far : StringAlignment.Center;
				format.LineAlignment = name.StartsWith("Top") ? StringAlignment.Near : name.StartsWith("Bottom") ? StringAlignment.Far : StringAlignment.Center;
				g.DrawString(text, Font, brush, box, format);
			}
		}

		// 1, 2 or 5 times a power of ten, at least the given step.
		private static double NiceStep(double step)
		{
			double power = Math.Pow(10, Math.Floor(Math.Log10(step)));
			return step <= power ? power : step <= 2 * power ? 2 * power : step <= 5 * power ? 5 * power : 10 * power;
		}
	}

	public class PrintingManager
	{
		private readonly Chart chart;

		internal PrintingManager(Chart chart)
		{
			this.chart = chart;
		}

		/// <summary>
		/// A plain property that stays null until assigned, so PrintPreview here needs a document
		/// set first; the library's PrintingManager makes its own PrintDocument when none has been
		/// given.
		/// </summary>
		public PrintDocument PrintDocument { get; set; }

		public void PrintPreview()
		{
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				// Mono's PrintDialog leaves its own print controller on the document, which would
				// send the pages to the printer instead of the preview.
				PrintDocument.PrintController = null;
				dialog.Document = PrintDocument;
				dialog.ShowDialog(chart);
			}
		}

		public void PrintPaint(Graphics graphics, Rectangle position)
		{
			chart.Draw(graphics, position);
		}
	}
}
