// Stand-in for the .NET Framework's chart control (System.Windows.Forms.DataVisualization), which Mono
// lacks: the chart elements, with only the members that ChartDisp calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum ChartColorPalette { None, Bright }
	public enum Docking { Top, Bottom, Left }
	public enum TextOrientation { Auto, Horizontal }
	[Flags]
	public enum LabelAutoFitStyles { None = 0, StaggeredLabels = 1 }
	public enum ChartValueType { Auto, Double, String, Date }
	public enum SeriesChartType { Column, Line, Pie }
	public enum MarkerStyle { None, Triangle }
	public enum ChartElementType { Nothing, DataPoint }

	public class ChartArea
	{
		public string Name { get; set; }
		public Cursor CursorX { get; } = new Cursor();
		public Cursor CursorY { get; } = new Cursor();
		public Axis AxisX { get; } = new Axis();
		public Axis AxisY { get; } = new Axis();
	}

	public class Cursor
	{
		public bool IsUserSelectionEnabled { get; set; }
	}

	public class Axis
	{
		public LabelStyle LabelStyle { get; } = new LabelStyle();
		public LabelAutoFitStyles LabelAutoFitStyle { get; set; }
		public Grid MajorGrid { get; } = new Grid();

		// The zoomed range (NaN: the whole data range), and the range and pixels last drawn.
		internal double ViewMin = double.NaN, ViewMax = double.NaN;
		internal double Min, Max;
		internal float PixelMin, PixelMax;

		public double ValueToPixelPosition(double value)
		{
			return PixelMin + (value - Min) * (PixelMax - PixelMin) / (Max - Min);
		}

		internal double PixelToValue(double pixel)
		{
			return Min + (pixel - PixelMin) * (Max - Min) / (PixelMax - PixelMin);
		}
	}

	public class LabelStyle
	{
		public double Interval { get; set; }
		public string Format { get; set; }
	}

	public class Grid
	{
		public bool Enabled { get; set; } = true;
	}

	public class Legend
	{
		public string Name { get; set; }
		/// <summary>
		/// Never read by the drawing here, unlike the library, which wraps legend text longer than
		/// this many characters.
		/// </summary>
		public int TextWrapThreshold { get; set; } = 25;
	}

	public class Title
	{
		public Title(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
		public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
		public Docking Docking { get; set; }
		public TextOrientation TextOrientation { get; set; }
	}

	public abstract class Annotation
	{
		public bool Visible { get; set; } = true;
	}

	/// <summary>
	/// Has no text or position, and Chart.Draw never reads Annotations, so unlike the library's
	/// TextAnnotation an instance added here shows nothing.
	/// </summary>
	public class TextAnnotation : Annotation
	{
	}

	public class Series
	{
		private readonly Dictionary<string, string> customProperties = new Dictionary<string, string>();

		public Series()
		{
		}

		public Series(string name)
		{
			Name = name;
		}

		public string Name { get; set; }
		public string ChartArea { get; set; }
		public string Legend { get; set; }
		public SeriesChartType ChartType { get; set; }
		public ChartValueType XValueType { get; set; }
		public bool IsValueShownAsLabel { get; set; }
		public Color Color { get; set; }
		public MarkerStyle MarkerStyle { get; set; }
		public int MarkerSize { get; set; } = 5;
		public string LegendText { get; set; }
		public DataPointCollection Points { get; } = new DataPointCollection();

		// Custom properties such as "PieStartAngle".
		public string this[string name]
		{
			get
			{
				string value;
				return customProperties.TryGetValue(name, out value) ? value : null;
			}
			set { customProperties[name] = value; }
		}
	}

	public class DataPoint
	{
		public double XValue { get; set; }
		public double[] YValues { get; set; }
		public string Label { get; set; }
		public string LegendText { get; set; }
		public Color Color { get; set; }
		public Color LabelForeColor { get; set; } = Color.Black;
		// The X value when it is a string: the point is then placed by its index (1, 2, ...).
		public string AxisLabel { get; set; }
	}

	public class DataPointCollection : List<DataPoint>
	{
		public int AddXY(object xValue, double yValue)
		{
			DataPoint point = new DataPoint();
			point.YValues = new double[] { yValue };
			point.AxisLabel = xValue as string;
			if (xValue is DateTime)
			{
				point.XValue = ((DateTime)xValue).ToOADate();
			}
			else if (point.AxisLabel != null)
			{
				point.XValue = Count + 1;
			}
			else
			{
				point.XValue = Convert.ToDouble(xValue);
			}
			Add(point);
			return Count - 1;
		}
	}

	public class SeriesCollection : Collection<Series>
	{
		public Series Add(string name)
		{
			Series series = new Series(name);
			Add(series);
			return series;
		}

		public Series this[string name]
		{
			get
			{
				foreach (Series series in this)
				{
					if (series.Name == name)
					{
						return series;
					}
				}
				throw new ArgumentException("No series named " + name);
			}
		}
	}

	public class HitTestResult
	{
		public ChartElementType ChartElementType { get; set; }
		public Series Series { get; set; }
		public int PointIndex { get; set; }
		public ChartArea ChartArea { get; set; }
	}

	public class ToolTipEventArgs : EventArgs
	{
		public ToolTipEventArgs(int x, int y, string text, HitTestResult result)
		{
			X = x;
			Y = y;
			Text = text;
			HitTestResult = result;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public string Text { get; set; }
		public HitTestResult HitTestResult { get; private set; }
	}
}
