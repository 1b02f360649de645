/*
 * Turns the grouped aggregate results in GroupArray into a JSON table for chat text, with one row
 * per period. GenerateChatText builds the table schema from Function, fills it period by period
 * from the earliest to the latest group, and passes it to LlmDataTableHelper for JSON. Periods
 * with no matching group still get a row with Value left unset, so the series has no gaps.
 */
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.SuperMath;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	public class OutputValueOverTime : CalculatorOutputBase
	{
		/// <summary>
		/// The period for the calculation (month, week, etc.)
		/// </summary>
		public DatePeriodEnum OverTimePeriod { get; set; } = DatePeriodEnum.PeriodMonth;

		/// <summary>
		/// The data grouping done by the aggregation calculation
		/// </summary>
		public ValueItem[] GroupArray { get; set; } = [];

		/// <summary>
		/// The calculation function used (count, sum, avg, median, etc.)
		/// </summary>
		public EnumAggregateFunction Function { get; set; }

		public override string GenerateChatText()
		{
			var table = CreateTable();
			FillDataTable(GroupArray, table);

			return LlmDataTableHelper.CreateJsonFromTable(table);
		}

		private DataTable CreateTable()
		{
			var dataTable = new DataTable("CalculatorValueOverTime");

			AddColumn(dataTable, "PeriodDate", typeof(DateTime), "Period");
			// The Value column's type and caption follow Function: int for count, double for each
			// other listed function.
			switch (Function)
			{
				case EnumAggregateFunction.CalculationValueTypeCount:
					AddColumn(dataTable, "Value", typeof(int), "Case Count");
					break;
				case EnumAggregateFunction.Sum:
					AddColumn(dataTable, "Value", typeof(double), "Total");
					break;
				case EnumAggregateFunction.Average:
					AddColumn(dataTable, "Value", typeof(double), "Average");
					break;
				case EnumAggregateFunction.Max:
					AddColumn(dataTable, "Value", typeof(double), "Max");
					break;
				case EnumAggregateFunction.Min:
					AddColumn(dataTable, "Value", typeof(double), "Min");
					break;
				case EnumAggregateFunction.Median:
					AddColumn(dataTable, "Value", typeof(double), "Median");
					break;
			}

			return dataTable;
		}

		private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
		{
			var newColumn = dataTable.Columns.Add(columnName, type);
			newColumn.Caption = displayName;
		}

		private void FillDataTable(ValueItem[] dataArray, DataTable table)
		{
			// With no groups, the table keeps its columns but gets no rows.
			if (dataArray.Length == 0)
				return;

			// The earliest and latest groups are found by Year, then SubYear, so GroupArray need
			// not be sorted.
			var firstItem = dataArray.OrderBy(p => p.Year).ThenBy(p => p.SubYear).First();
			var lastItem = dataArray.OrderByDescending(p => p.Year).ThenByDescending(p => p.SubYear).First();

			var firstDate = CalculatorValueOverTime.GetDateFromRow(firstItem, OverTimePeriod);
			var lastDate = CalculatorValueOverTime.GetDateFromRow(lastItem, OverTimePeriod);

			var date = firstDate;
			// The last period is included. For example, monthly groups for months 1 and 3 of one
			// year give three rows, with month 2 having no Value.
			while (date <= lastDate)
			{
				var row = table.NewRow();

				var year = date.Year;
				var subYear = SubYearHelper.GetSubYear(date, OverTimePeriod);

				row["PeriodDate"] = date;

				// A period's group is matched by Year and by the sub-year computed from its date.
				// If several groups match, only the first is used.
				var valueData = dataArray.Where(valueItem => valueItem.Year == year && valueItem.SubYear == subYear).FirstOrDefault();
				if (valueData != null)
				{
					row["Value"] = valueData.Value;
				}

				date = CalculatorValueOverTime.NextDate(date, OverTimePeriod);

				table.Rows.Add(row);
			}
		}
	}
}
