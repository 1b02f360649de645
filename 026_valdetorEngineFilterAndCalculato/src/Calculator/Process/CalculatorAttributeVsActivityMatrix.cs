using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
    /// <summary>
    ///  This is a valdetor calculator that calculates how many cases have a certain attribute value. This is
    ///  very useful for studying attribute values like Countries to see whether all countries have cases and events
    ///  in your processes. For every combination of attribute value and activity name, the magnitude of this combination
    ///  is calculated. This is useful for identifying data quality issues around missing attribute values.
    /// </summary>
    public class CalculatorAttributeVsActivityMatrix : CalculatorBase, ICalculator<CalculatorOutputBase>
	{

		private const string AttributeName = "AttributeName";

		/// <summary>
		/// When true, the calculator runs over derived attributes only; otherwise it runs over non-derived attributes.
		/// Calculated attributes are always excluded.
		/// </summary>
		public bool IncludeDerivedAttributes { get; set; }

		/// <summary>
		/// Internal, unused function for multi-threading
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Converts the settings of this calculator into an English statement
		/// </summary>
		/// <param name="caseView">The case view over which the calculator is operating</param>
		/// <returns>The english statement describing the calculator</returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		/// <summary>
		/// Validates the calculator settings against a case view
		/// </summary>
		/// <param name="caseView">The case view being validated</param>
		/// <returns>A ValidationAndSuggestionReturn indicating NotImplemented status</returns>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// The calculator reads only the cases and events of the view, so any view will do;
		/// a missing view is an error.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var result = new CalculatorResult(caseView != null);
			if (caseView == null)
				result.MessageList.Add("No case view to calculate on.");
			return result;
		}

		/// <summary>
		/// The function that will perform the actual calculation. All calculation are passed a case view that
		/// they will run over. The outputs from the calculation are returned in a CalculatorOutputBase (or class inheriting from it)
		/// </summary>
		/// <param name="caseView">The case view containing cases and events to calculate</param>
		/// <returns>The calculation outputs with attribute-activity matrix data</returns>
		public CalculatorOutputBase Calculate(SuperCaseView caseView)
		{
			var calculatorOutput = new CalculatorOutputBase(this.GetType().Name, null, null);

			// A column is kept only when its derived flag equals the setting, so one run never
			// mixes derived and non-derived attributes.
			var caseColumns = caseView.Log.CaseTable.ColumnList.Where(p => !p.IsCalculated && p.IsDerived == this.IncludeDerivedAttributes).ToArray();
			var eventColumns = caseView.Log.EventTable.ColumnList.Where(p => !p.IsCalculated && p.IsDerived == this.IncludeDerivedAttributes).ToArray();

			// The activity names become the column names of the output table, so each must be
			// unique within the table.
			var activities = caseView.GetAllActivities(false);
			var table = CreateDataTable(caseView, caseColumns, eventColumns, activities);

			// Case attribute rows are added before event attribute rows, and each group keeps the
			// column order of its source table.
			FillTable(table, caseView, caseColumns, eventColumns, activities);

			calculatorOutput.Tables = new DataTable[] { table };

			this.ProgressEvent?.Invoke(100);
			return calculatorOutput;
		}

		private static void FillTable(DataTable table, SuperCaseView caseView, IEnumerable<SuperColumn> caseColumns, IEnumerable<SuperColumn> eventColumns, string[] activities)
		{
			foreach (var caseColumn in caseColumns)
			{
				var caseRow = table.NewRow();
				caseRow[AttributeName] = caseColumn.ColumnName;
				foreach (var activityName in activities)
				{
					// Counts distinct cases, not events: a case counts once for an activity if any
					// of its events with that activity has a non-null value for the case
					// attribute.
					var caseCount = caseView.Rows
						.Where(c => c.Events.Where(e => e.Activity == activityName && e.Case != null && e.Case.GetValue(caseColumn.ColumnName) != null).Any());
					caseRow[activityName] = caseCount.Count();
				}
				table.Rows.Add(caseRow);
			}

			foreach (SuperColumn eventColumn in eventColumns)
			{
				var eventRow = table.NewRow();
				eventRow[AttributeName] = eventColumn.ColumnName;
				foreach (var activityName in activities)
				{
					// For event attributes the value is read from the event itself, so a case
					// counts when at least one matching event has the attribute set.
					var caseCount = caseView.Rows
						.Where(c => c.Events.Where(e => e.Activity == activityName && e.GetValue(eventColumn.ColumnName) != null).Any());
					eventRow[activityName] = caseCount.Count();
				}
				table.Rows.Add(eventRow);
			}
		}

		private static DataTable CreateDataTable(SuperCaseView caseView, IEnumerable<SuperColumn> caseColumns, IEnumerable<SuperColumn> eventColumns, string[] activities)
		{
			DataTable table = new DataTable(nameof(CalculatorAttributeVsActivityMatrix));

			// The first column holds the attribute name; every other column is named after an
			// activity.
			table.Columns.Add(new DataColumn() { ColumnName = CalculatorAttributeVsActivityMatrix.AttributeName, DataType = typeof(string), Caption = "Attribute Name" });

			foreach (var activityName in activities)
			{
				table.Columns.Add(new DataColumn() { ColumnName = activityName, DataType = typeof(int), Caption = activityName });
			}

			return table;
		}

		/// <summary>
		/// Loads calculator settings from a JSON text string
		/// </summary>
		/// <param name="text">The JSON string containing saved settings</param>
		public void LoadSettingsFromText(string text)
		{
			// Only IncludeDerivedAttributes is copied over; when the text deserializes to null the
			// current setting stays as it is.
			CalculatorAttributeVsActivityMatrix calculator = JsonConvert.DeserializeObject<CalculatorAttributeVsActivityMatrix>(text);
			if (calculator != null)
			{
				this.IncludeDerivedAttributes = calculator.IncludeDerivedAttributes;
			}
			return;
		}

		/// <summary>
		/// Serializes the calculator settings to a JSON string
		/// </summary>
		/// <returns>A JSON string representation of the calculator settings</returns>
		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
