/*
 * Drives the viewer form through reflection. Show writes a data file and a summary file to
 * temporary paths and sets the form's private kind and path fields. It then clears the chart's
 * series and calls SetSumToChart before SetDataToChart, and most tests then check the resulting
 * titles, series, points and colours. Other tests paint the chart and hover over a point, print a
 * page, close the form, start the built program as a separate process, or change the UI culture
 * before building the form. Parallel runs are turned off for the assembly, and several tests
 * change the current thread's cultures.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;
using Viewer = ChartDisp.ChartDisp;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChartDisp.Tests
{
	// The form's own steps in OnLoad's order, on files the tests write (UTF-16LE, as the measuring
	// software writes them). The neutral resources are Japanese.
	public class ChartDispTests
	{
		/// <summary>
		/// A condition part of empty fields followed by two zeros, with as many fields as the
		/// condition list in the first test, which the form shows as no conditions.
		/// </summary>
		private const string NoConditions = ",,,,,,,,,,,,,,,,,,,,0,0";

		private static string Rlu(string no, string mode, string rlu, string rank, string rankName, string date, string place, string group)
		{
			// One tab-separated data row of fourteen fields; the fourth, seventh, eighth and last
			// three fields are fixed, and the rest come from the arguments in this order.
			return string.Join("\t", no, mode, rlu, "25.0", rank, rankName, "100", "300", date, place, group, "1", "Plan", "User") + "\r\n";
		}

		private static string Sum(string conditions, string region)
		{
			// After the conditions come the data count after summing, its first and last dates,
			// the count before summing, its first and last dates, and the region code last, as the
			// first test's expected text traces: 8, 20261201, 20261203, then 120, 20260101,
			// 20261231.
			return conditions + ",8,20261201,20261203,120,20260101,20261231," + region + "\r\n";
		}

		private static string WriteFile(string text)
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, text, new UnicodeEncoding(false, true));
			return path;
		}

		private static object Field(object form, string name)
		{
			// GetField gives null for a misspelt or missing name, so a wrong name fails here with
			// NullReferenceException rather than at the assertion.
			return typeof(Viewer).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		private static void SetField(object form, string name, object value)
		{
			typeof(Viewer).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, value);
		}

		private static void Call(object form, string name, params object[] args)
		{
			typeof(Viewer).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
		}

		private static Viewer Show(int kind, string data, string sum)
		{
			// The invariant UI culture makes the resource lookup fall back to the neutral
			// resources, which is the language the expected title strings are written in.
			Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			Viewer form = new Viewer();
			SetField(form, "m_ChartDispKind", kind);
			SetField(form, "m_ChartDispFilePath", WriteFile(data));
			SetField(form, "m_SumFilePath", WriteFile(sum));
			// Clearing any series already on the chart first means lookups by name and
			// Series.Count see only what the two calls add.
			Chart(form).Series.Clear();
			Call(form, "SetSumToChart");
			Call(form, "SetDataToChart");
			return form;
		}

		private static Chart Chart(Viewer form)
		{
			return (Chart)Field(form, "chart1");
		}

		[Fact]
		public void SummaryTitlesShowTheSetConditionsInTheRegionsOrderOrNoCondition()
		{
			Chart chart = Chart(Show(1, Rlu("0001", "1", "100", "A", "Pass", "12/01/2026 09:00", "Sink", "Kitchen"),
				Sum("1,100,,,,,,,,,,A,B,,,,,,,,20261201,0", "1")));
			// Fields 0 and 1 give the memory range 1 to 100, fields 11 and 12 give ranks A and B,
			// and field 20 gives the start date; with region 1, the yyyyMMdd value 20261201 is
			// shown month first as 12012026.
			Assert.Equal("【集計条件】\nメモリ番号: 1 ～ 100\nランク: A B \n測定日: 12012026 ～ ", chart.Titles[0].Text);
			Assert.Equal(ContentAlignment.TopLeft, chart.Titles[0].Alignment);
			Assert.Equal("\n【データ情報】\n集計前データ数: 120\n集計前期間: 01012026 ～ 12312026\n集計後データ数: 8\n集計後期間: 12012026 ～ 12032026",
				chart.Titles[1].Text);
			Assert.Equal(Docking.Bottom, chart.Titles[1].Docking);

			chart = Chart(Show(1, Rlu("0001", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen"), Sum(NoConditions, "0")));
			Assert.Equal("【集計条件】\n条件なし", chart.Titles[0].Text);
		}

		[Fact]
		public void BarChartShowsRoundedAveragesPerPlaceInGroupAndModeOrder()
		{
			// A header row and a row with only three fields are mixed in; neither adds a bar.
			string data = "No\tMode\tRLU\tTemp\tRank\tName\tL1\tL2\tDate\tObject\tGroup\tPlan\tName\tUser\r\n"
				+ Rlu("0001", "2", "450", "A", "Pass", "2026/12/01 09:00", "Board", "Kitchen")
				+ Rlu("0002", "2", "651", "A", "Pass", "2026/12/02 09:00", "Board", "Kitchen")
				+ Rlu("0003", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0004", "1", "101", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0005", "7", "-12.5", "B", "Caution", "2026/12/01 09:00", "", "Aisle")
				+ "0006\t1\t999\r\n";
			Chart chart = Chart(Show(1, data, Sum(NoConditions, "0")));

			Series series = chart.Series["RLU"];
			// Groups come in order (Aisle before Kitchen), then modes (1 before 2). A blank place
			// shows the placeholder, and a group's first bar carries the group in parentheses,
			// followed by an arrow when more places of that group come after it.
			Assert.Equal(new[] { "(なし)\r\n( Aisle )", "Sink\r\n( Kitchen ) ->", "Board" },
				series.Points.Select(p => p.AxisLabel));
			// Averages round half away from zero: (450 + 651) / 2 = 550.5 gives 551, (100 + 101) /
			// 2 = 100.5 gives 101, and -12.5 gives -13.
			Assert.Equal(new[] { -13.0, 101, 551 }, series.Points.Select(p => p.YValues[0]));
			Assert.Equal(Color.Lime, series.Color);
			Assert.True(series.IsValueShownAsLabel);
			Assert.Empty(chart.Legends);
			Assert.Contains("[RLU]", chart.Titles[2].Text);
			Assert.Equal(Docking.Left, chart.Titles[2].Docking);
		}

		[Fact]
		public void BarChartOfAnAxPlusBFileShowsOneBarWithTheUnitlessAxisTitle()
		{
			string data = "0001\t1.2\tAX+B\t0.5\t0.1\t2026/12/01 09:00\tUser\r\n"
				+ "0002\t2.0\tAX+B\t0.5\t0.1\t2026/12/02 09:00\tUser\r\n";
			Chart chart = Chart(Show(1, data, Sum(NoConditions, "0")));

			Series series = chart.Series["RLU"];
			Assert.Single(series.Points);
			Assert.Equal("", series.Points[0].AxisLabel);
			// The single bar's 2 is the mean of 1.2 and 2.0, which is 1.6, rounded.
			Assert.Equal(2, series.Points[0].YValues[0]);
			Assert.Contains("[-]", chart.Titles[2].Text);
			Assert.DoesNotContain("[RLU]", chart.Titles[2].Text);
		}

		[Fact]
		public void LineChartHasASeriesPerPlaceWithADailyAverageInTheRegionsDateOrder()
		{
			string data = Rlu("0001", "1", "100", "A", "Pass", "02/12/2026 09:00", "Sink", "Kitchen")
				+ Rlu("0002", "1", "111", "A", "Pass", "02/12/2026 15:00", "Sink", "Kitchen")
				+ Rlu("0003", "1", "120", "A", "Pass", "01/12/2026 09:00", "Sink", "Kitchen")
				+ Rlu("0004", "2", "300", "B", "Caution", "01/12/2026 09:00", "Board", "Kitchen");
			Chart chart = Chart(Show(2, data, Sum(NoConditions, "2")));

			Assert.Equal(2, chart.Series.Count);
			Series sink = chart.Series["0001Sink"];
			Assert.Equal(SeriesChartType.Line, sink.ChartType);
			Assert.Equal(MarkerStyle.Triangle, sink.MarkerStyle);
			Assert.Equal("Sink ( Kitchen ) ->", sink.LegendText);
			Assert.Equal(new[] { new DateTime(2026, 12, 1).ToOADate(), new DateTime(2026, 12, 2).ToOADate() },
				sink.Points.Select(p => p.XValue));
			// With region 2 the dates are read day first. Sink's two readings on 2 December, 100
			// and 111, average 105.5 and round to 106. The 1 December point comes first even
			// though it is last among Sink's rows in the file.
			Assert.Equal(new[] { 120.0, 106 }, sink.Points.Select(p => p.YValues[0]));
			Assert.Equal("Board", chart.Series["0002Board"].LegendText);
			Assert.Equal("dd/MM/yyyy", chart.ChartAreas[0].AxisX.LabelStyle.Format);
		}

		[Fact]
		public void HoveringALinePointShowsItsDateInTheRegionsFormatWhateverTheCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				string data = Rlu("0001", "1", "100", "A", "Pass", "12/01/2026 09:00", "Sink", "Kitchen")
					+ Rlu("0002", "1", "120", "A", "Pass", "12/05/2026 09:00", "Sink", "Kitchen");
				Chart chart = Chart(Show(2, data, Sum(NoConditions, "1")));
				// Drawing once sets each axis's Min, Max and pixel ends and fills the hit areas;
				// ValueToPixelPosition and the hover below depend on both.
				chart.SaveImage(new MemoryStream(), ImageFormat.Bmp);

				DataPoint point = chart.Series["0001Sink"].Points[1];
				ChartArea area = chart.ChartAreas[0];
				// Rounding to the nearest pixel stays inside the point's hit square, which extends
				// at least Math.Max(MarkerSize, 6) + 2 = 8 pixels on each side.
				int x = (int)Math.Round(area.AxisX.ValueToPixelPosition(point.XValue));
				int y = (int)Math.Round(area.AxisY.ValueToPixelPosition(point.YValues[0]));
				string text = null;
				chart.GetToolTipText += (sender, e) => text = e.Text;
				// OnMouseMove is protected, so it is invoked by reflection, and with no button
				// pressed the chart takes its hover branch rather than the drag branch.
				typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(chart, new object[] { new MouseEventArgs(MouseButtons.None, 0, x, y, 0) });

				// The tooltip joins place, date and value; with region 1 the date comes out month
				// first, as written in the data file, even though en-US is the formatting culture.
				Assert.Equal("Sink : 12/05/2026 : 120", text);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void PieChartShowsEachRanksShareWithItsColourAndOtherRanksLast()
		{
			string data = Rlu("0001", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0002", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0003", "1", "100", "0", "Unjudged", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0004", "1", "100", "C", "Fail", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0005", "1", "100", "B", "Caution", "2026/12/01 09:00", "Sink", "Kitchen")
				+ Rlu("0006", "1", "100", "B", "Caution", "2026/12/01 09:00", "Sink", "Kitchen");
			Chart chart = Chart(Show(3, data, Sum(NoConditions, "0")));

			Series series = chart.Series["RLU"];
						Assert.Equal(SeriesChartType.Pie, series.ChartType);
			Assert.Equal("270", series["PieStartAngle"]);
			// A and B each have two of the six rows, giving 33%; C and 0 each have one, so 16.67%
			// rounds to 17%. Rank 0 comes last even though it is third in the file.
			Assert.Equal(new[] { "33%", "33%", "17%", "17%" }, series.Points.Select(p => p.Label));
			Assert.Equal(new[] { "Pass", "Caution", "Fail", "Unjudged" }, series.Points.Select(p => p.LegendText));
			Assert.Equal(new[] { Color.Blue, Color.Yellow, Color.Magenta, Color.Gray }, series.Points.Select(p => p.Color));
			Assert.Equal(Color.White, series.Points[0].LabelForeColor);
		}

		[Fact]
		public void PrintPageDrawsTheChartInsideTheMargins()
		{
			Viewer form = Show(1, Rlu("0001", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen"), Sum(NoConditions, "0"));
			// Margin bounds of 650 by 900 pixels starting at 100,100 on an 850 by 1100 page;
			// anything drawn must stay inside them.
			Rectangle margins = new Rectangle(100, 100, 650, 900);
			using (Bitmap page = new Bitmap(850, 1100))
			{
				using (Graphics graphics = Graphics.FromImage(page))
				{
					// The handler is called directly with a PrintPageEventArgs built on the
					// bitmap's Graphics, so no printer or dialog is involved.
					Call(form, "pd_PrintPage", this, new PrintPageEventArgs(graphics, margins, new Rectangle(0, 0, 850, 1100), null));
				}
				int lime = 0;
				for (int x = 0; x < page.Width; x += 2)
				{
					for (int y = 0; y < page.Height; y += 2)
					{
						Color color = page.GetPixel(x, y);
						// A new Bitmap starts fully transparent, so any pixel outside the margins
						// with nonzero alpha was painted by the handler. Only every second row and
						// column is checked.
						Assert.True(margins.Contains(x, y) || color.A == 0, "drawn outside the margins at " + x + "," + y);
						lime += color.ToArgb() == Color.Lime.ToArgb() ? 1 : 0;
					}
				}
				// Lime is the bar colour (see the bar test), so more than 1000 sampled lime pixels
				// shows the bar itself reached the page and not just the frame and titles.
				Assert.True(lime > 1000);
			}
		}

		[Fact]
		public void AStartWithALetterBesideTheKindShowsTheCommandLineErrorInsteadOfCrashing()
		{
			// Only the kind argument, 1a, is malformed; the two files exist but are empty, and the
			// last argument is 0.
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChartDisp.exe"),
				"1a \"" + WriteFile("") + "\" \"" + WriteFile("") + "\" 0");
			start.UseShellExecute = false;
			using (Process viewer = Process.Start(start))
			{
				// The error box waits for OK; a crash would end the process.
				bool exited = viewer.WaitForExit(10000);
				if (!exited)
				{
					viewer.Kill();
				}
				// Passing means the process was still running after ten seconds and had to be
				// killed; an exit within that time for any reason fails the test.
				Assert.False(exited);
			}
		}

		[Fact]
		public void ClosingDeletesBothFiles()
		{
			Viewer form = Show(1, Rlu("0001", "1", "100", "A", "Pass", "2026/12/01 09:00", "Sink", "Kitchen"), Sum(NoConditions, "0"));
			// GetMethod with NonPublic also finds the protected OnClosed inherited from Form, so
			// this runs the form's close handling without showing it.
			Call(form, "OnClosed", EventArgs.Empty);
			Assert.False(File.Exists((string)Field(form, "m_ChartDispFilePath")));
			Assert.False(File.Exists((string)Field(form, "m_SumFilePath")));
		}

		[Fact]
		public void TheUiCultureChosenBeforeTheFormIsBuiltGivesThatLanguagesTexts()
		{
			try
			{
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
				Viewer form = new Viewer();
				Assert.Equal("Print", ((Button)Field(form, "btnPrint")).Text);
				Assert.Equal("End", ((Button)Field(form, "btnEnd")).Text);
				SetField(form, "m_SumFilePath", WriteFile(Sum(NoConditions, "0")));
				Call(form, "SetSumToChart");
				Assert.Equal("[Conditions]\nNo conditions", Chart(form).Titles[0].Text);
			}
			finally
			{
				// Restores the invariant UI culture that Show also sets, not whatever culture was
				// in effect before this test.
				Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
			}
		}
	}
}
