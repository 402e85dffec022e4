/*
 * Holds the viewer's rows in one DataTable with five string columns (place, group, date, Rank,
 * RankName) and one double column, RLU. The table overrides NewRowFromBuilder, so every row it
 * makes is a ChartDataTableRow, and NewChartDataTableRow can cast the result of NewRow. Each row
 * property reads or writes its cell by column name. A row belongs to the table only after
 * AddChartDataTableRow adds it.
 */
using System;
using System.Data;

namespace ChartDisp
{
	/// <summary>
	/// Typed DataSet holding the rows read from the data file: one table, ChartDataTable.
	/// </summary>
	public class ChartDataSet : DataSet
	{
		public ChartDataSet()
		{
			// The table is created and added to Tables here, so this property and the single entry
			// in Tables are the same object.
			ChartDataTable = new ChartDataTableDataTable();
			Tables.Add(ChartDataTable);
		}

		public ChartDataTableDataTable ChartDataTable { get; private set; }

		public class ChartDataTableDataTable : DataTable
		{
			public ChartDataTableDataTable() : base("ChartDataTable")
			{
				placeColumn = Columns.Add("place", typeof(string));
				groupColumn = Columns.Add("group", typeof(string));
				dateColumn = Columns.Add("date", typeof(string));
				RankColumn = Columns.Add("Rank", typeof(string));
				RankNameColumn = Columns.Add("RankName", typeof(string));
				RLUColumn = Columns.Add("RLU", typeof(double));
			}

			public DataColumn placeColumn { get; private set; }
			public DataColumn groupColumn { get; private set; }
			public DataColumn dateColumn { get; private set; }
			public DataColumn RankColumn { get; private set; }
			public DataColumn RankNameColumn { get; private set; }
			public DataColumn RLUColumn { get; private set; }

			public ChartDataTableRow NewChartDataTableRow()
			{
				// The cast holds because NewRowFromBuilder below builds every new row as a
				// ChartDataTableRow.
				return (ChartDataTableRow)NewRow();
			}

			public void AddChartDataTableRow(ChartDataTableRow row)
			{
				Rows.Add(row);
			}

			// Select and NewRow then give ChartDataTableRow objects, so their arrays cast.
			protected override Type GetRowType()
			{
				return typeof(ChartDataTableRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new ChartDataTableRow(builder);
			}
		}

		public class ChartDataTableRow : DataRow
		{
			internal ChartDataTableRow(DataRowBuilder builder) : base(builder)
			{
			}

			public string place
			{
				// Each getter casts the cell directly, so reading a field whose cell still holds
				// DBNull throws InvalidCastException rather than returning null or zero.
				get { return (string)this["place"]; }
				set { this["place"] = value; }
			}

			public string group
			{
				get { return (string)this["group"]; }
				set { this["group"] = value; }
			}

			public string date
			{
				get { return (string)this["date"]; }
				set { this["date"] = value; }
			}

			public string Rank
			{
				get { return (string)this["Rank"]; }
				set { this["Rank"] = value; }
			}

			public string RankName
			{
				get { return (string)this["RankName"]; }
				set { this["RankName"] = value; }
			}

			public double RLU
			{
				get { return (double)this["RLU"]; }
				set { this["RLU"] = value; }
			}
		}
	}
}
