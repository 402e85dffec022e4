/*
 * Windows Forms viewer that takes four command-line arguments (chart kind, tab-separated data
 * file, comma-separated summary file, language digit), sets the UI culture, then draws a bar, line
 * or pie chart from the two UTF-16LE files. The constructor checks the arguments and picks the
 * culture before the controls are built. OnLoad reads the summary first, which sets m_RegionNo and
 * the titles, then loads the data into a typed ChartDataSet and aggregates it with
 * DataTable.Compute. m_RegionNo drives date order and format, m_ReadMode picks the row layout, and
 * m_htPointInfo feeds line-chart tool tips. Closing deletes both input files.
 */
using System;
using System.Data;
using System.Drawing;
using System.Collections.Specialized;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.VisualBasic.FileIO;
using System.Threading;
using System.Globalization;
using ChartDisp.Properties;

namespace ChartDisp
{
	public partial class ChartDisp : System.Windows.Forms.Form
	{
		/// <summary>
		/// Name of the single bar series, and the name of the plain reading mode.
		/// </summary>
		private const string READ_MODE_RLU = "RLU";
		/// <summary>
		/// Value of the UNIT field in the first data row that switches reading to the seven-field
		/// aX+b layout.
		/// </summary>
		private const string READ_MODE_AXPLUSB = "AX+B";
		/// <summary>
		/// Four-character prefix of place keys built from rows without an object. It has the same
		/// width as the zero-padded mode prefix, so every place key can be cut after four
		/// characters when labels are made.
		/// </summary>
		private const string NOT_PLACE_PREFIX = "9999";

		/// <summary>
		/// Values match the first command-line argument, which ChkCmdLine limits to 1, 2 or 3.
		/// Starting at 1 makes the members equal those digits.
		/// </summary>
		private enum CHART_KIND
		{
			BAR = 1,
			LINE,
			CIRCLE
		}

		/// <summary>
		/// The order gives each member the number 0 to 7 that the fourth argument must hold.
		/// Enum.TryParse maps that digit straight to a member, so reordering changes which language
		/// a digit selects.
		/// </summary>
		private enum LanguageSel
		{
			LANG_SEL_ENGLISH,
			LANG_SEL_DEUTSCH,
			LANG_SEL_FRANCAIS,
			LANG_SEL_ESPANOL,
			LANG_SEL_JAPAN,
			LANG_SEL_KOREA,
			LANG_SEL_KANTAI,
			LANG_SEL_HANTAI
		}

		/// <summary>
		/// Field indices of the comma-separated summary row. The row must have at least REGION + 1
		/// fields, because every index up to REGION is read.
		/// </summary>
		private enum SUM_COL
		{
			MEMORY_FROM,
			MEMORY_TO,
			MODE_FROM,
			MODE_TO,
			PLAN_FROM,
			PLAN_TO,
			PLAN_NAME1,
			PLAN_NAME2,
			PLAN_NAME3,
			PLAN_NAME4,
			PLAN_NAME5,
			RANK1,
			RANK2,
			RANK3,
			PLACE1,
			PLACE2,
			PLACE3,
			PLACE4,
			PLACE5,
			GROUP,
			DATE_FROM,
			DATE_TO,
			SUM_DATA_CNT,
			SUM_DATA_DATE_FROM,
			SUM_DATA_DATE_TO,
			ORG_DATA_CNT,
			ORG_DATA_DATE_FROM,
			ORG_DATA_DATE_TO,
			REGION
		};
		/// <summary>
		/// Field indices of a tab-separated data row in RLU mode. The member count, 14, is also the
		/// exact field count a row needs to be accepted.
		/// </summary>
		private enum CHART_COL
		{
			NO,
			MODE,
			RLU,
			TEMPERTURE,
			RANK,
			RANK_NAME,
            LEVEL1,
            LEVEL2,
			DATE,
			OBJECT,
			GROUP,
			PLAN,
			PLAN_NAME,
			USER
		};
		/// <summary>
		/// Field indices of a data row in aX+b mode. Its seven members set the required field count
		/// for that layout, and UNIT is read from the first row of any layout to pick the mode.
		/// </summary>
		private enum CHART_COL_NEAR
		{
			NO,
			VALUE,
			UNIT,
			COEFFICIENT_A,
			COEFFICIENT_B,
			DATE,
			USER
		};

		private enum ReadMode
		{
			RLU,
			aXplusb
		}

		/// <summary>
		/// Chart kind from the first argument. It stays -1 when the arguments are never parsed,
		/// which matches no CHART_KIND case.
		/// </summary>
		private int m_ChartDispKind;
		private string m_ChartDispFilePath;
		private string m_SumFilePath;
		/// <summary>
		/// Date layout index taken from the summary file: 0 is year first, 1 is month first and 2
		/// is day first. It stays 0 when the summary file has no rows.
		/// </summary>
		private int m_RegionNo;
		/// <summary>
		/// Built only by SetDataToChartLine. It maps each series name (the place key) to an
		/// ArrayList of PointInfo in the same order as that series' points, so a hit-test point
		/// index finds its entry.
		/// </summary>
		private Hashtable m_htPointInfo;
		private bool m_ResultChkCmdLine;
		private LanguageSel m_LanguageSel;
		/// <summary>
		/// Chosen by GetDataFromTempFile from the first data row, so it is meaningful only after
		/// the data file has been read.
		/// </summary>
		private ReadMode m_ReadMode;


		/// <summary>
		/// Command-line checking runs before InitializeComponent because the UI culture set here
		/// decides which localized resources ApplyResources loads into the controls.
		/// </summary>
		public ChartDisp()
		{
			m_ChartDispKind = -1;
			m_ChartDispFilePath = "";
			m_SumFilePath = "";
			m_LanguageSel = LanguageSel.LANG_SEL_JAPAN;
			m_RegionNo = 0;

            m_ResultChkCmdLine = ChkCmdLine();

            if (m_ResultChkCmdLine)
            {
                CultureInfo cultureinfo = null;
                switch (m_LanguageSel)
                {
                    case LanguageSel.LANG_SEL_ENGLISH:
                        cultureinfo = new CultureInfo("en-US");
                        break;
                    case LanguageSel.LANG_SEL_DEUTSCH:
                        cultureinfo = new CultureInfo("de-DE");
                        break;
                    case LanguageSel.LANG_SEL_FRANCAIS:
                        cultureinfo = new CultureInfo("fr-FR");
                        break;
                    case LanguageSel.LANG_SEL_ESPANOL:
                        cultureinfo = new CultureInfo("es-ES");
                        break;
                    // Japanese, like any unmatched value, leaves the thread's current UI culture
                    // unchanged.
                    case LanguageSel.LANG_SEL_JAPAN:
                        cultureinfo = null;
                        break;
                    case LanguageSel.LANG_SEL_KOREA:
                        cultureinfo = new CultureInfo("ko-KR");
                        break;
                    case LanguageSel.LANG_SEL_KANTAI:
                        cultureinfo = new CultureInfo("zh-CHS");
                        break;
                    case LanguageSel.LANG_SEL_HANTAI:
                        cultureinfo = new CultureInfo("zh-CHT");
                        break;
                    default:
                        cultureinfo = null;
                        break;
                }

                if (cultureinfo != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cultureinfo;
                }
            }

			InitializeComponent();
		}


		/// <summary>
		/// When the arguments were rejected, the form closes before base.OnLoad runs, so no Load
		/// handlers fire.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			if (false == m_ResultChkCmdLine)
			{
				MessageBox.Show(Resources.MES_ERR_CMDLINE,
					this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
				return;
			}

			base.OnLoad(e);

			try
			{
				// Removes the designer's empty Series1 so only the series built below are drawn.
				chart1.Series.Clear();

				// The summary must be read first: it sets m_RegionNo, which GetDataFromTempFile
				// and the line chart use to order and format dates.
				SetSumToChart();
				SetDataToChart();
			}
			catch (Exception ex)
			{
				// Any failure while reading the files or building the chart shows the full
				// exception text and closes the form.
				MessageBox.Show(ex.ToString());
				Close();
			}
		}

		/// <summary>
		/// Deletes both input files on close, whether or not a chart was drawn. The paths are
		/// stored whenever five arguments were given, even if another argument failed its check.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			try
			{
				if (File.Exists(m_ChartDispFilePath))
				{
					File.Delete(m_ChartDispFilePath);
				}
				if (File.Exists(m_SumFilePath))
				{
					File.Delete(m_SumFilePath);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}

			base.OnClosed(e);
		}


		/// <summary>
		/// Markers shrink to size 1 for printing and go back to 5 in finally, even when the dialog
		/// is cancelled or printing throws.
		/// </summary>
		private void btnPrint_Click(object sender, System.EventArgs e)
		{
			// Set the marker size.
			SetMarkerSize(1);

			// A new PrintDocument with its own PrintPage handler is attached on every click, so
			// pd_PrintPage lays out each printed page.
			try
			{
				// Set the PrintDocument that will be printed with the Printing object.
				chart1.Printing.PrintDocument = new System.Drawing.Printing.PrintDocument();
				// Add an event handler that provides information on
				// how the layout of the page should be modified before printing.
				chart1.Printing.PrintDocument.PrintPage +=
					new System.Drawing.Printing.PrintPageEventHandler(this.pd_PrintPage);

				// Ask the user if they want to print.
				PrintDialog pdlg = new PrintDialog();
				pdlg.Document = chart1.Printing.PrintDocument;
				pdlg.UseEXDialog = true;
				// The preview opens only after the user confirms the print dialog.
				if (pdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Show the print preview of the Chart.
					chart1.Printing.PrintPreview();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
			finally
			{
				// Restore the marker size.
				SetMarkerSize(5);
			}
		}

		// Event to handle changing the print layout.
		private void pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
		{
			// Redefine the area of the page that the chart will be drawn.
			System.Drawing.Rectangle newBounds = new System.Drawing.Rectangle(
				ev.MarginBounds.X,
				ev.MarginBounds.Y,
				ev.MarginBounds.Width,
				ev.MarginBounds.Height);

			// Add a title and redefine the drawing area for the chart.

			// Create title font
			System.Drawing.Font titleFont = new System.Drawing.Font("Times New Roman", 16);
			// The title text is empty, so the height reserved above the chart is whatever
			// MeasureString returns for an empty string in this font.
			string chartTitle = "";

			// Measure title height
			System.Drawing.SizeF size = ev.Graphics.MeasureString(chartTitle, titleFont);

			// Determine the new bounds
			newBounds.Height = (int)size.Height;

			// Draw text
			System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat();
			strFormat.Alignment = System.Drawing.StringAlignment.Center;
			ev.Graphics.DrawString(
				chartTitle,
				titleFont,
				System.Drawing.Brushes.Black,
				newBounds,
				strFormat);

			// Resize for chart

			newBounds = new System.Drawing.Rectangle(
				ev.MarginBounds.X,
				newBounds.Bottom,
				this.chart1.Size.Width,
				this.chart1.Size.Height);

			// Resize the chart canvas to fit on the page.
			// Keep the chart proportional.

			// Determine scaling factors in Horizontal and Vertical directions
			float fScaleX = (float)ev.MarginBounds.Width / newBounds.Width;
			// Both factors compare the full margin box with the chart's on-screen size, and the
			// smaller one is applied to both sides to keep the aspect ratio. Example: margins of
			// 700 x 1000 and a chart of 800 x 600 give 0.875 and about 1.67, so the chart prints
			// at 700 x 525.
			float fScaleY = (float)ev.MarginBounds.Height / newBounds.Height;

			// Set New Width and Height
			newBounds.Width = (int)(newBounds.Width * Math.Min(fScaleX, fScaleY));
			newBounds.Height = (int)(newBounds.Height * Math.Min(fScaleX, fScaleY));

			// Print the chart to the Graphics object.
			chart1.Printing.PrintPaint(ev.Graphics, newBounds);
		}


		/// <summary>
		/// Renders the chart to BMP in memory and puts the decoded bitmap on the clipboard, then
		/// confirms with a message. Any failure shows the exception text instead.
		/// </summary>
		private void btnCopy_Click(object sender, System.EventArgs e)
		{
			try
			{
				//MemoryStreamのインスタンス作成
				MemoryStream ms = new MemoryStream();
				//MemoryStreamにBMP形式で保存する
				chart1.SaveImage(ms, System.Drawing.Imaging.ImageFormat.Bmp);
				//画像に↑で作ったMemoryStreamを指定してインスタンスを作成
				Bitmap bmp = new Bitmap(ms);
				//クリップボードに画像をコピーする
				Clipboard.SetDataObject(bmp);
				MessageBox.Show(Resources.MES_COPY,
					this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString());
			}
		}

		private void btnEnd_Click(object sender, System.EventArgs e)
		{
			Close();
		}


		/// <summary>
		/// Expects exactly four user arguments after the program path, which makes five entries in
		/// GetCommandLineArgs: chart kind 1–3, data file, summary file and language digit 0–7. The
		/// values are stored even when a check fails; only the returned flag tells the caller to
		/// stop.
		/// </summary>
		private bool ChkCmdLine()
		{
			bool result = true;

			try
			{
				string[] args = Environment.GetCommandLineArgs();
				if (5 == args.Length)
				{
					if (!Regex.IsMatch(args[1], "^[1-3]$"))
					{
						result = false;
					}
					if (!File.Exists(args[2]))
					{
						result = false;
					}
					if (!File.Exists(args[3]))
					{
						result = false;
					}
					if (!Regex.IsMatch(args[4], "^[0-7]$"))
					{
						result = false;
					}

					// If an argument failed its regex, these may still parse to some value, but
					// result is already false and the form closes on load.
					int.TryParse(args[1], out m_ChartDispKind);
					m_ChartDispFilePath = args[2];
					m_SumFilePath = args[3];
					Enum.TryParse(args[4], out m_LanguageSel);
				}
				else
				{
					result = false;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return result;
		}

		/// <summary>
		/// Builds two chart titles from the last summary row: a top-left list of filter conditions
		/// and a bottom block of record counts and date ranges. It sets m_RegionNo before any date
		/// is formatted. Nothing is added when the summary file has no rows.
		/// </summary>
		private void SetSumToChart()
		{
			try
			{

			string[] row;
			GetSumFromTempFile(out row);

			if (null != row)
			{
				m_RegionNo = int.Parse(row[(int)SUM_COL.REGION]);

				//---sum data---

				string chartSum = Resources.CHART_SUM_CONDITION;

				// memory

				if (0 < row[(int)SUM_COL.MEMORY_FROM].Length || 0 < row[(int)SUM_COL.MEMORY_TO].Length)
				{
					// Each condition gets its own line, added only when at least one of its bounds
					// is non-empty. The resource format receives both bounds, and an empty one
					// stays empty.
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_MEMORY,
						row[(int)SUM_COL.MEMORY_FROM],
						row[(int)SUM_COL.MEMORY_TO]);
				}

				// mode

				if (0 < row[(int)SUM_COL.MODE_FROM].Length || 0 < row[(int)SUM_COL.MODE_TO].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_MODE,
						row[(int)SUM_COL.MODE_FROM],
						row[(int)SUM_COL.MODE_TO]);
				}

				// plan id

				if (0 < row[(int)SUM_COL.PLAN_FROM].Length || 0 < row[(int)SUM_COL.PLAN_TO].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_PLAN,
						row[(int)SUM_COL.PLAN_FROM],
						row[(int)SUM_COL.PLAN_TO]);
				}

				// plan name

				if (0 < row[(int)SUM_COL.PLAN_NAME1].Length ||
				    0 < row[(int)SUM_COL.PLAN_NAME2].Length ||
				    0 < row[(int)SUM_COL.PLAN_NAME3].Length ||
					0 < row[(int)SUM_COL.PLAN_NAME4].Length ||
				    0 < row[(int)SUM_COL.PLAN_NAME5].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_PLAN_NAME,
						row[(int)SUM_COL.PLAN_NAME1],
						row[(int)SUM_COL.PLAN_NAME2],
						row[(int)SUM_COL.PLAN_NAME3],
						row[(int)SUM_COL.PLAN_NAME4],
						row[(int)SUM_COL.PLAN_NAME5]);
				}

				// rank

				if (0 < row[(int)SUM_COL.RANK1].Length ||
				    0 < row[(int)SUM_COL.RANK2].Length ||
					0 < row[(int)SUM_COL.RANK3].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_RANK,
						row[(int)SUM_COL.RANK1],
						row[(int)SUM_COL.RANK2],
						row[(int)SUM_COL.RANK3]);
				}

				// place name

				if (0 < row[(int)SUM_COL.PLACE1].Length ||
				    0 < row[(int)SUM_COL.PLACE2].Length ||
				    0 < row[(int)SUM_COL.PLACE3].Length ||
				    0 < row[(int)SUM_COL.PLACE4].Length ||
				    0 < row[(int)SUM_COL.PLACE5].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_PLACE,
						row[(int)SUM_COL.PLACE1],
						row[(int)SUM_COL.PLACE2],
						row[(int)SUM_COL.PLACE3],
						row[(int)SUM_COL.PLACE4],
						row[(int)SUM_COL.PLACE5]);
				}

				// group

				if (0 < row[(int)SUM_COL.GROUP].Length)
				{
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_GROUP,
						row[(int)SUM_COL.GROUP]);
				}

				// date

				if ((0 < int.Parse(row[(int)SUM_COL.DATE_FROM])) ||
				    (0 < int.Parse(row[(int)SUM_COL.DATE_TO])))
				{
					// Date bounds are numeric text in which 0 means unset. A non-zero bound must
					// be an eight-digit yyyyMMdd value, which ConvertDateAtRegion reorders here
					// with no separator between the parts.
					chartSum += "\n";
					chartSum += string.Format(Resources.CHART_DATE,
						(int.Parse(row[(int)SUM_COL.DATE_FROM]) == 0) ? "" : ConvertDateAtRegion(row[(int)SUM_COL.DATE_FROM], string.Empty),
						(int.Parse(row[(int)SUM_COL.DATE_TO]) == 0) ? "" : ConvertDateAtRegion(row[(int)SUM_COL.DATE_TO], string.Empty));
				}

				// If no condition line was appended, the text still equals the heading, so a
				// no-condition line is added instead.
				if (chartSum.Equals(Resources.CHART_SUM_CONDITION))
				{
					chartSum += "\n";
					chartSum += Resources.CHART_NOT_SUM_CONDITION;
				}

				Title title = new Title(chartSum);
				title.Alignment = ContentAlignment.TopLeft;
				chart1.Titles.Add(title);

				// data count

				string bottomData;

				// Unlike the filter dates, these date fields are not tested for 0. Each must be at
				// least eight characters long, or ConvertDateAtRegion throws.
				bottomData = "\n";
				bottomData += Resources.CHART_DATA_INFO;
				bottomData += "\n";
				bottomData += string.Format(Resources.CHART_BEFORE_SUM_CNT, row[(int)SUM_COL.ORG_DATA_CNT]);
				bottomData += "\n";
				bottomData += string.Format(Resources.CHART_BEFORE_SUM_DATE,
					ConvertDateAtRegion(row[(int)SUM_COL.ORG_DATA_DATE_FROM], string.Empty),
					ConvertDateAtRegion(row[(int)SUM_COL.ORG_DATA_DATE_TO], string.Empty));
				bottomData += "\n";
				bottomData += string.Format(Resources.CHART_AFTER_SUM_CNT, row[(int)SUM_COL.SUM_DATA_CNT]);
				bottomData += "\n";
				bottomData += string.Format(Resources.CHART_AFTER_SUM_DATE,
					ConvertDateAtRegion(row[(int)SUM_COL.SUM_DATA_DATE_FROM], string.Empty),
					ConvertDateAtRegion(row[(int)SUM_COL.SUM_DATA_DATE_TO], string.Empty));

				Title bottom_title = new Title(bottomData);
				bottom_title.Alignment = ContentAlignment.BottomLeft;
				// Docking at the bottom places the count block under the plot area.
				bottom_title.Docking = Docking.Bottom;
				chart1.Titles.Add(bottom_title);
			}

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Dispatches on the chart kind. A value outside 1–3 adds no series and leaves the chart
		/// empty.
		/// </summary>
		private void SetDataToChart()
		{
			try
			{
				switch (m_ChartDispKind)
				{
					case (int)CHART_KIND.BAR:
						SetDataToChartBar();
						break;
					case (int)CHART_KIND.LINE:
						SetDataToChartLine();
						break;
					case (int)CHART_KIND.CIRCLE:
						SetDataToChartCircle();
						break;
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Draws one bar per place, with places grouped under group names. Groups and places are
		/// each sorted as strings, and each bar is the rounded average RLU of all rows for that
		/// place key.
		/// </summary>
		private void SetDataToChartBar()
		{
			Series series;

			try
			{

			chart1.Legends.Clear();

			// An interval of 1 labels every bar, and long labels may be staggered onto two rows.
			chart1.ChartAreas[0].AxisX.LabelStyle.Interval = 1;
			chart1.ChartAreas[0].AxisX.LabelAutoFitStyle = LabelAutoFitStyles.StaggeredLabels;

			series = new Series(READ_MODE_RLU);

			series.XValueType = ChartValueType.String;
			series.IsValueShownAsLabel = true;
			series.Color = System.Drawing.Color.Lime;
			
			using (ChartDataSet ds = new ChartDataSet())
			{
				// Reading the file also sets m_ReadMode, so the axis-title check below must come
				// after it.
				GetDataFromTempFile(ds);

				string axisTitle = Resources.CHART_AVG_RLU;
				if (m_ReadMode == ReadMode.aXplusb)
				{
					// In aX+b mode the unit text in the axis title is replaced.
					axisTitle = axisTitle.Replace("[RLU]", "[-]");
				}
				Title title = new Title(axisTitle);
				title.Docking = Docking.Left;
				title.TextOrientation = TextOrientation.Horizontal;

				// The typed rows are copied into an array because GetKeyFromChartData takes an
				// array.
				ChartDataSet.ChartDataTableRow[] rows_org_data =
					new ChartDataSet.ChartDataTableRow[ds.ChartDataTable.Rows.Count];
				ds.ChartDataTable.Rows.CopyTo(rows_org_data, 0);

				ArrayList alGroup = new ArrayList();
				GetKeyFromChartData(alGroup,
				                    ds.ChartDataTable.groupColumn.ColumnName,
				                    rows_org_data);

				alGroup.Sort();

				foreach (string group in alGroup.ToArray())
				{
					// Selects this group's rows, with the group name escaped, to find the group's
					// distinct places.
					ChartDataSet.ChartDataTableRow[] rows_grp_data =
						(ChartDataSet.ChartDataTableRow[])ds.ChartDataTable.Select(
						"group = '" + EscapeFilterValue(group) + "'");

					ArrayList alPlace = new ArrayList();
					GetKeyFromChartData(alPlace,
					                    ds.ChartDataTable.placeColumn.ColumnName,
					                    rows_grp_data);

					alPlace.Sort();

					for (int i = 0; i < alPlace.Count; i++)
					{
						string place = alPlace[i].ToString();
						// The average is filtered by place only, not by group. No-object place
						// keys include the group name, so those rows still stay separate per
						// group.
						double avg = (double)ds.ChartDataTable.Compute("Avg(RLU)", "place = '" + EscapeFilterValue(place) + "'");

						// Rounded half away from zero to a whole number, then clamped into
						// ±7.922816251426434e+27 before plotting.
						avg = ToHalfAdjust(avg, 0);

						const double dchMax = 7.922816251426434e+27;
						const double dchMin = -7.922816251426434e+27;
						if (avg > dchMax)
						{
							avg = dchMax;
						}
						if (avg < dchMin)
						{
							avg = dchMin;
						}

						string axisXDataName;

						// In aX+b mode every row shares one place, so the single bar gets no
						// label.
						if (m_ReadMode == ReadMode.aXplusb)
						{
							axisXDataName = "";
						}
						else
						{
							// Labels drop the four-character prefix. For a no-object key of '9999'
							// + group + marker, the group name is cut as well, which leaves only
							// the marker. Example: mode '12' and object 'P' give the key '0012P'
							// and the label 'P'.
							if (place.Substring(0, 4) == NOT_PLACE_PREFIX)
							{
								axisXDataName = place.Remove(0, 4 + group.Length);
							}
							else
							{
								axisXDataName = place.Remove(0, 4);
							}
							// Only the first place of each group carries the group name on a
							// second line, followed by ' ->' when more places of that group
							// follow.
							if (i == 0)
							{
								axisXDataName += "\r\n( " + group + " )";
								if (1 < alPlace.Count)
								{
									axisXDataName += " ->";
								}
							}
						}

						series.Points.AddXY(axisXDataName, avg);

					}

				}

				chart1.Titles.Add(title);

			}

			chart1.Series.Add(series);
			chart1.ChartAreas[0].AxisX.MajorGrid.Enabled = false;

			}
			catch (Exception ex)
			{
				throw ex;
			}

		}

		/// <summary>
		/// Draws one line series per place, where each point is the rounded average RLU of that
		/// place on one date, and records every point in m_htPointInfo for the tool tip. X values
		/// are dates, so the axis label format is chosen from m_RegionNo at the end.
		/// </summary>
		private void SetDataToChartLine()
		{
			try
			{
				chart1.Legends[0].TextWrapThreshold = 50;

				TextAnnotation note = new TextAnnotation();
				note.Visible = false;
				chart1.Annotations.Add(note);

				// Rebuilt on each call, so its entries match the series created below.
				m_htPointInfo = new Hashtable();
				using (ChartDataSet ds = new ChartDataSet())
				{
					GetDataFromTempFile(ds);

					string axisTitle = Resources.CHART_AVG_RLU;
					if (m_ReadMode == ReadMode.aXplusb)
					{
						axisTitle = axisTitle.Replace("[RLU]", "[-]");
					}
					Title title = new Title(axisTitle);
					title.Docking = Docking.Left;
					title.TextOrientation = TextOrientation.Horizontal;

					ChartDataSet.ChartDataTableRow[] rows_org_data =
						new ChartDataSet.ChartDataTableRow[ds.ChartDataTable.Rows.Count];
					ds.ChartDataTable.Rows.CopyTo(rows_org_data, 0);

					ArrayList alGroup = new ArrayList();
					GetKeyFromChartData(alGroup,
					                    ds.ChartDataTable.groupColumn.ColumnName,
					                    rows_org_data);

					alGroup.Sort();

					foreach(string group in alGroup.ToArray())
					{
						ChartDataSet.ChartDataTableRow[] rows_grp_data =
							(ChartDataSet.ChartDataTableRow[])ds.ChartDataTable.Select(
							"group = '" + EscapeFilterValue(group) + "'");

						ArrayList alPlace = new ArrayList();
						GetKeyFromChartData(alPlace,
						                    ds.ChartDataTable.placeColumn.ColumnName,
						                    rows_grp_data);

						alPlace.Sort();

						for (int i = 0; i < alPlace.Count; i++)
						{
							string place = alPlace[i].ToString();
							ChartDataSet.ChartDataTableRow[] rows_plc_data =
								(ChartDataSet.ChartDataTableRow[])ds.ChartDataTable.Select(
								"place = '" + EscapeFilterValue(place) + "'");

							ArrayList alDate = new ArrayList();
							GetKeyFromChartData(alDate,
							                    ds.ChartDataTable.dateColumn.ColumnName,
							                    rows_plc_data);
							// Stored dates are year first, so sorting the strings orders them by
							// year, month and day as long as each part has a fixed width.
							alDate.Sort();

							string legend;

							if (m_ReadMode == ReadMode.aXplusb)
							{
								legend  = "　";     // 全角空白を設定する
							}
							else
							{
								if (place.Substring(0, 4) == NOT_PLACE_PREFIX)
								{
									legend = place.Remove(0, 4 + group.Length);
								}
								else
								{
									legend = place.Remove(0, 4);
								}

								if (i == 0)
								{
									legend += " ( " + group + " ) ";
									if (1 < alPlace.Count)
									{
										legend += "->";
									}
								}
							}

							// The series name is the full place key, and the tool tip later looks
							// up the point list by this name.
							chart1.Series.Add(place);

							chart1.Series[place].ChartType = SeriesChartType.Line;
							chart1.Series[place].XValueType = ChartValueType.Date;
							chart1.Series[place].MarkerStyle = MarkerStyle.Triangle;
							chart1.Series[place].LegendText = legend;

							ArrayList alPointInfo = new ArrayList();

							foreach(string date in alDate.ToArray())
							{

								// GetDataFromTempFile stores dates as year/month/day in every
								// region, so the parts are read in that order.
								string[] d = date.Split('/');
								DateTime dt = new DateTime(
									int.Parse(d[0]),
									int.Parse(d[1]),
									int.Parse(d[2]));
								// Averages only the rows of this place on this date, escaping both
								// values for the filter.
								double avg = (double)ds.ChartDataTable.Compute("Avg(RLU)", "place = '" + EscapeFilterValue(place) + "' and date = '" + EscapeFilterValue(date) + "'");

								avg = ToHalfAdjust(avg, 0);

								const double dchMax = 7.922816251426434e+27;
								const double dchMin = -7.922816251426434e+27;
								if (avg > dchMax)
								{
									avg = dchMax;
								}
								if (avg < dchMin)
								{
									avg = dchMin;
								}

								chart1.Series[place].Points.AddXY(dt, avg);

								// Reads back the point just added to get the X and Y values the
								// chart stored, so the tool tip can test the mouse against those
								// exact values.
								DataPoint dp = chart1.Series[place].Points[chart1.Series[place].Points.Count - 1];

								PointInfo pnti;
								// The invariant culture keeps '/' as the separator, which the tool
								// tip splits on.
								pnti.AxisXDataName = dt.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
								pnti.RLU = avg;
								pnti.x = dp.XValue;
								pnti.y = dp.YValues[0];

								alPointInfo.Add(pnti);
							}

							// The list index matches the point index in the series because both
							// are filled in the same loop.
							m_htPointInfo.Add(place, alPointInfo);

						}

					}

					chart1.Titles.Add(title);

				}

				chart1.ChartAreas[0].AxisX.MajorGrid.Enabled = false;

				// Regions 0, 1 and 2 give year-first, month-first and day-first labels. Any other
				// value keeps the default format.
				switch (m_RegionNo)
				{
					case 0:
						chart1.ChartAreas[0].AxisX.LabelStyle.Format = "yyyy/MM/dd";
						break;
					case 1:
						chart1.ChartAreas[0].AxisX.LabelStyle.Format = "MM/dd/yyyy";
						break;
					case 2:
						chart1.ChartAreas[0].AxisX.LabelStyle.Format = "dd/MM/yyyy";
						break;
				}

			}
			catch (Exception ex)
			{
				throw ex;
			}

		}

		/// <summary>
		/// Draws a pie of how many rows fall into each rank, shown as whole percentages. Ranks
		/// containing A, B or C come first in sorted order, all others follow, and each rank gets
		/// its own colour.
		/// </summary>
		private void SetDataToChartCircle()
		{
			Series series;

			try
			{

			using (ChartDataSet ds = new ChartDataSet())
			{

				string seriesName = ds.ChartDataTable.RLUColumn.ColumnName;

				series = new Series(seriesName);
				series.ChartType = SeriesChartType.Pie;
				series.XValueType = ChartValueType.String;
				// Slices start at 270 degrees.
				series["PieStartAngle"] = "270";

				// The series is set up before the file is read and is added to the chart only
				// after every point is filled.
				GetDataFromTempFile(ds);

				ArrayList alRank = new ArrayList();
				ArrayList alRankName = new ArrayList();

				ChartDataSet.ChartDataTableRow[] rows_org_data =
					new ChartDataSet.ChartDataTableRow[ds.ChartDataTable.Rows.Count];
				ds.ChartDataTable.Rows.CopyTo(rows_org_data, 0);
				GetKeyFromChartData(alRank,
				                    ds.ChartDataTable.RankColumn.ColumnName,
				                    rows_org_data);
				// Distinct ranks and distinct rank names are each listed in order of first
				// appearance. Pairing them by index below needs each rank to have its own name,
				// first seen in the same row order.
				GetKeyFromChartData(alRankName,
				                    ds.ChartDataTable.RankNameColumn.ColumnName,
				                    rows_org_data);

				Hashtable htRank = new Hashtable();
				for (int i = 0; i < alRank.Count; i++)
				{
					// Hashtable.Add would throw on a repeated rank, but GetKeyFromChartData has
					// already removed duplicates.
					htRank.Add(alRank[i], alRankName[i]);
				}

				alRank.Sort();

				// "A","B","C"以外を最後に持ってくる
				StringCollection scAddLast = new StringCollection();
				foreach (string rank_str in alRank)
				{
					// The pattern is not anchored, so any rank whose text contains A, B or C stays
					// where it is.
					if (!Regex.IsMatch(rank_str, "A|B|C"))
					{
						scAddLast.Add(rank_str);
					}
				}

				// Moving each other rank to the end, in sorted order, keeps their relative order.
				// Example: sorted '1', 'A', 'Z' becomes 'A', '1', 'Z'.
				foreach(string rank_str in scAddLast)
				{
					alRank.Remove(rank_str);
					alRank.Add(rank_str);
				}

				int[] work = new int[alRank.Count];

				int sum = 0;
				for (int i = 0; i < alRank.Count; i++)
				{
					string rank = alRank[i].ToString();
					// Counts the rows of each rank, and sum becomes the total across all ranks.
					work[i] = (int)ds.ChartDataTable.Compute("Count(Rank)", "Rank = '" + EscapeFilterValue(rank) + "'");
					sum += work[i];
				}

				for (int i = 0; i < alRank.Count; i++)
				{
					string rank = alRank[i].ToString();
					// Each share is rounded on its own, so the labels may not add up to 100.
					// Example: counts of 1, 1 and 1 give 33 each, for a total of 99.
					int data = (int)ToHalfAdjust(((double)work[i] / sum) * 100, 0);

					Color PieColor;
					Color PieTextColor;
					series.Points.AddXY(rank, data);
					series.Points[i].Label = string.Format("{0}%", data);
					// The legend shows the rank name paired with this rank in htRank.
					series.Points[i].LegendText = htRank[rank].ToString();
					if (rank.Equals("A"))
					{
						PieColor = Color.Blue;
						PieTextColor = Color.White;
					}
					else if (rank.Equals("B"))
					{
						PieColor = Color.Yellow;
						PieTextColor = Color.Black;
					}
					else if (rank.Equals("C"))
					{
						PieColor = Color.Magenta;
						PieTextColor = Color.Black;
					}
					else
					{
						PieColor = Color.Gray;
						PieTextColor = Color.Black;
					}
					series.Points[i].Color = PieColor;
					series.Points[i].LabelForeColor = PieTextColor;
				}


			}

			chart1.Series.Add(series);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// Reads the comma-separated UTF-16LE summary file and returns its last row. row stays null
		/// when the file has no data lines, and the parser is closed in finally on every path.
		/// </summary>
		private void GetSumFromTempFile(out string[] row)
		{
			TextFieldParser parser = null;
			row = null;

			try
			{

			parser = new TextFieldParser(
				m_SumFilePath,
				Encoding.GetEncoding("UTF-16LE"));

			parser.TextFieldType = FieldType.Delimited;
			parser.SetDelimiters(",");

			while (!parser.EndOfData)
			{
				row = parser.ReadFields();
			}

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(null != parser)
				{
					parser.Close();
				}
			}
		}

		/// <summary>
		/// Loads the UTF-16LE tab-separated data file into ds.ChartDataTable. The first row sets
		/// m_ReadMode from its UNIT field. Every row, the first included, is kept only when its
		/// field count equals that layout's column count and its NO field contains four digits in a
		/// row, so header lines and short lines are skipped.
		/// </summary>
		private void GetDataFromTempFile(ChartDataSet ds)
		{
			TextFieldParser parser = null;

			try
			{

			parser = new TextFieldParser(
				m_ChartDispFilePath,
				Encoding.GetEncoding("UTF-16LE"));

			parser.TextFieldType = FieldType.Delimited;
			parser.SetDelimiters("\t");

			bool res1st = true;
			while (!parser.EndOfData)
			{

				string[] data = parser.ReadFields();

				if (res1st == true)
				{
					res1st = false;

					if (data[(int)CHART_COL_NEAR.UNIT] == READ_MODE_AXPLUSB)
					{
						m_ReadMode = ReadMode.aXplusb;
					}
					else
					{
						m_ReadMode = ReadMode.RLU;
					}
				}
				if (m_ReadMode == ReadMode.aXplusb)
				{
					if ((Enum.GetValues(typeof(CHART_COL_NEAR)).GetLength(0) == data.Length) &&
						Regex.IsMatch(data[(int)CHART_COL_NEAR.NO], "[0-9]{4}"))
					{
						ChartDataSet.ChartDataTableRow item;

						item = ds.ChartDataTable.NewChartDataTableRow();

						// In aX+b mode every row gets the same group and place, so the charts show
						// one entry for all values.
						item.place = NOT_PLACE_PREFIX + Resources.KEY_VALUE_NO_DATA;
						item.group = Resources.KEY_VALUE_NO_DATA;
						// Takes the first ten characters of the date, splits them on '/' and
						// reorders the parts by m_RegionNo so the stored date is always
						// year/month/day. Short or malformed dates become 1900/01/01, and with a
						// region other than 0, 1 or 2 the date is left unset.
						if (10 <= data[(int)CHART_COL_NEAR.DATE].Length)
						{

							string dt = data[(int)CHART_COL_NEAR.DATE].Substring(0,10);
							string[] ndt = dt.Split('/');

							if (ndt.Length == 3)
							{
								switch (m_RegionNo)
								{
									// Example: with region 1 the input 'MM/DD/YYYY' becomes
									// 'YYYY/MM/DD'; with region 2 the input 'DD/MM/YYYY' is
									// reversed to the same form.
									case 0:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[0], ndt[1], ndt[2]);
										break;
									case 1:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[2], ndt[0], ndt[1]);
										break;
									case 2:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[2], ndt[1], ndt[0]);
										break;
								}
							}
							else
							{
								item.date = "1900/01/01";
							}

						}
						else
						{
							item.date = "1900/01/01";
						}

						// Parsed with the current culture. A value that does not parse throws, and
						// loading is aborted.
						item.RLU = double.Parse(data[(int)CHART_COL_NEAR.VALUE]);

						ds.ChartDataTable.AddChartDataTableRow(item);
					}
				}
				else
				{
					if ((Enum.GetValues(typeof(CHART_COL)).GetLength(0) == data.Length) &&
						Regex.IsMatch(data[(int)CHART_COL.NO], "[0-9]{4}"))
					{
						ChartDataSet.ChartDataTableRow item;

						item = ds.ChartDataTable.NewChartDataTableRow();

						if(0 < data[(int)CHART_COL.GROUP].Length)
						{
							item.group = data[(int)CHART_COL.GROUP];
						}
						else
						{
							item.group = Resources.KEY_VALUE_NO_DATA;
						}

						if(0 < data[(int)CHART_COL.OBJECT].Length)
						{
							// The place key is the mode, left-padded with zeros to four
							// characters, followed by the object. Example: mode '7' and object
							// 'B1' give '0007B1'.
							item.place = data[(int)CHART_COL.MODE].PadLeft(4, '0') + data[(int)CHART_COL.OBJECT];
						}
						else
						{
							// Rows without an object get '9999' + group + the no-data text, which
							// keeps one such place per group.
							item.place = NOT_PLACE_PREFIX + item.group + Resources.KEY_VALUE_NO_DATA;
						}
						if (10 <= data[(int)CHART_COL.DATE].Length)
						{

							// Same date handling as in the aX+b branch.
							string dt = data[(int)CHART_COL.DATE].Substring(0,10);
							string[] ndt = dt.Split('/');

							if (ndt.Length == 3)
							{
								switch (m_RegionNo)
								{
									case 0:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[0], ndt[1], ndt[2]);
										break;
									case 1:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[2], ndt[0], ndt[1]);
										break;
									case 2:
										item.date = string.Format("{0}/{1}/{2}",
										                          ndt[2], ndt[1], ndt[0]);
										break;
								}
							}
							else
							{
								item.date = "1900/01/01";
							}

						}
						else
						{
							item.date = "1900/01/01";
						}

						if (0 < data[(int)CHART_COL.RANK].Length)
						{
							item.Rank = data[(int)CHART_COL.RANK];
						}
						else
						{
							item.Rank = Resources.KEY_VALUE_NO_DATA;
						}
						if (0 < data[(int)CHART_COL.RANK_NAME].Length)
						{
							item.RankName = data[(int)CHART_COL.RANK_NAME];
						}
						else
						{
							item.RankName = Resources.KEY_VALUE_NO_DATA;
						}

						// Parsed with the current culture, like the aX+b value.
						item.RLU = double.Parse(data[(int)CHART_COL.RLU]);

						ds.ChartDataTable.AddChartDataTableRow(item);
					}
				}
			}

			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(null != parser)
				{
					parser.Close();
				}
			}
		}

		/// <summary>
		/// Appends to keys each distinct string value of the column across rows, in order of first
		/// appearance. Values already in keys, even from an earlier call, are skipped. Contains is
		/// a linear search, so the cost grows with the square of the number of distinct values.
		/// </summary>
		private void GetKeyFromChartData(
			ArrayList keys,
			string column,
			ChartDataSet.ChartDataTableRow[] rows)
		{
			try
			{

			foreach(ChartDataSet.ChartDataTableRow row in rows)
			{
				if(!keys.Contains(row[column].ToString()))
				{
					keys.Add(row[column].ToString());
				}
			}

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


		/// <summary>
		/// For line charts only, shows place, date and value when the mouse is within 10 pixels, on
		/// both axes, of the point the hit test found.
		/// </summary>
		private void chart1_GetToolTipText(object sender, ToolTipEventArgs e)
		{
			if ((int)CHART_KIND.LINE == m_ChartDispKind)
			{
				//マウスカーソルがポイントにあるかどうか調べる 
				if (e.HitTestResult.ChartElementType == ChartElementType.DataPoint)
				{
					ArrayList alPointInfo;

					// Series names are place keys, the same keys used to fill m_htPointInfo.
					alPointInfo = (ArrayList)m_htPointInfo[e.HitTestResult.Series.Name];

					if ((alPointInfo.Count >= e.HitTestResult.PointIndex) &&
					    (0 <= e.HitTestResult.PointIndex))
					{

						PointInfo pntinfo = (PointInfo)alPointInfo[e.HitTestResult.PointIndex];

						// Converts the stored point values to pixels on the hit chart area's axes
						// so they can be compared with the mouse position.
						double xPixelPos = e.HitTestResult.ChartArea.AxisX.ValueToPixelPosition(pntinfo.x);
						double yPixelPos = e.HitTestResult.ChartArea.AxisY.ValueToPixelPosition(pntinfo.y);

						if (((e.X - 10) < xPixelPos) &&
						    (xPixelPos < (e.X + 10)) &&
						    ((e.Y - 10) < yPixelPos) &&
						    (yPixelPos < (e.Y + 10)))
						{
							string mode;
							string[] dd;
							string date;

							// Drops the four-character prefix of the place key.
							mode = e.HitTestResult.Series.Name.Remove(0, 4);

							dd = pntinfo.AxisXDataName.Split('/');
							date = pntinfo.AxisXDataName;
							// The date is stored as yyyy/MM/dd, whatever the machine's culture, and
							// is reformatted for the region.
							if(3 == dd.Length)
							{
								// Joins the three parts into eight digits and lets
								// ConvertDateAtRegion reorder them with '/'.
								date = ConvertDateAtRegion(dd[0] + dd[1] + dd[2], "/");
							}

							e.Text = mode + " : " + date + " : " + pntinfo.RLU.ToString();

						}
					}
				}
			}
		}


		/// <summary>
		/// Rounds half away from zero at iDigits decimal places: 2.5 gives 3 and -2.5 gives -3,
		/// where Math.Round's default would give 2 and -2.
		/// </summary>
		private double ToHalfAdjust(double dValue, int iDigits)
		{
			double dCoef = System.Math.Pow(10, iDigits);

			return ((dValue > 0) ?
				(System.Math.Floor((dValue * dCoef) + 0.5) / dCoef) :
				(System.Math.Ceiling((dValue * dCoef) - 0.5) / dCoef));
		}


		/// <summary>
		/// Applies the marker size to every series currently in the chart.
		/// </summary>
		private void SetMarkerSize(int size)
		{
			foreach (Series seri in chart1.Series)
			{
				seri.MarkerSize = size;
			}
		}

		/// <summary>
		/// Data kept for each line-chart point for the tool tip.
		/// </summary>
		struct PointInfo
		{
			/// <summary>
			/// Date as yyyy/MM/dd in the invariant culture.
			/// </summary>
			public string AxisXDataName;
			public double RLU;
			/// <summary>
			/// X and Y as stored by the chart, used for the pixel test.
			/// </summary>
			public double x;
			public double y;
		}

		/// <summary>
		/// Reorders an eight-character yyyyMMdd string for m_RegionNo, joining the parts with
		/// split. A shorter string throws, and a region other than 0, 1 or 2 returns an empty
		/// string. Example: 'YYYYMMDD' with region 2 and '/' gives 'DD/MM/YYYY'.
		/// </summary>
		private string ConvertDateAtRegion(string date, string split)
		{
			string res = string.Empty;
			string yyyy = date.Substring(0, 4);
			string mm = date.Substring(4, 2);
			string dd = date.Substring(6, 2);

			switch (m_RegionNo)
			{
				case 0:
					res = yyyy + split + mm + split + dd;
					break;
				case 1:
					res = mm + split + dd + split + yyyy;
					break;
				case 2:
					res = dd + split + mm + split + yyyy;
					break;
			}

			return res;
		}

		/// <summary>
		/// Doubles single quotes so a value can sit inside a quoted DataTable filter literal; for
		/// example, a'b becomes a''b.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			return value.Replace("'", "''");
		}
	}
}
