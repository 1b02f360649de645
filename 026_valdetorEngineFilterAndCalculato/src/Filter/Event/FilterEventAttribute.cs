/*
 * Filters a case view by comparing one named event attribute with a stored value, keeping or
 * dropping each case depending on whether any of its events matches. The column, value and keep
 * flag come from the constructor or from JSON text, and are saved back as JSON. Two static helpers
 * list the visible string-typed event columns and the values found in one, for choosing settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	public class FilterEventAttribute : IFilter
	{
		public FilterEventAttribute(string eventColumnName, object value, bool keepSelected = true)
		{
			this.EventValue = value;
			this.EventColumnName = eventColumnName;
			this.KeepSelected = keepSelected;
		}

		/// <summary>
		/// Leaves EventValue empty, so a default-built filter takes the null-or-empty branch of
		/// Filter; KeepSelected starts false and EventColumnName null until set or loaded.
		/// </summary>
		public FilterEventAttribute()
		{
			this.EventValue = string.Empty;
		}

		public string EventColumnName { get; set; }

		public object EventValue { get; set; }

		public bool KeepSelected { get; set; }

		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// Builds a new view on the same case table and adds the selected source rows to it; the
		/// source view is only read. A case matches when at least one of its events matches, so a
		/// case with no events is dropped when KeepSelected is true and kept when false.
		/// </summary>
		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			var return_value = new SuperCaseView(sourceView.CaseTable);

			// A null or empty-string EventValue means the attribute must be absent: an event
			// matches when its value is null or renders as an empty string.
			if ((this.EventValue == null) || ((this.EventValue is string eventText) && String.IsNullOrEmpty(eventText)))
			{
				// This is a filter on an attribute that has to be null or empty

				if (this.KeepSelected)
				{
					var filteredCases = from c in sourceView.Rows
										where
											(from p in c.Events
											 where
												(String.IsNullOrEmpty(p.GetValue(this.EventColumnName)?.ToString()))
											 select p).Any()
										select c;

					return_value.Rows.AddRange(filteredCases.ToArray());
				}
				else
				{
					var filteredCases = from c in sourceView.Rows
										where
											!(from p in c.Events
											  where
												(String.IsNullOrEmpty(p.GetValue(this.EventColumnName)?.ToString()))
											  select p).Any()
										select c;

					return_value.Rows.AddRange(filteredCases.ToArray());
				}
			}
			else
			{
				// Other values are compared with object.Equals, which is type-sensitive: a stored
				// string "5" does not equal an event value of int 5.
				if (this.KeepSelected)
				{
					var filteredCases = from c in sourceView.Rows
										where
											(from p in c.Events
											 where
												object.Equals(p.GetValue(this.EventColumnName), EventValue)
											 select p).Any()
										select c;

					return_value.Rows.AddRange(filteredCases.ToArray());
				}
				else
				{
					var filteredCases = from c in sourceView.Rows
										where
											!(from p in c.Events
											  where
												object.Equals(p.GetValue(this.EventColumnName), EventValue)
											  select p).Any()
										select c;

					return_value.Rows.AddRange(filteredCases.ToArray());
				}
			}

			return return_value;
		}

		public string SaveSettingsToString()
		{
			return (ValdetorJson.SerializeObject(this));
		}

		/// <summary>
		/// Copies only the three settings from a freshly deserialized instance, so subscribers to
		/// ProgressEvent stay attached; a null result, such as from the text "null", throws.
		/// </summary>
		public void LoadSettingsFromText(string text)
		{
			FilterEventAttribute data = JsonConvert.DeserializeObject<FilterEventAttribute>(text);
			if (data == null)
				throw new ValdetorEngineException("Failed to deserialize FilterEventAttribute settings");
			this.EventColumnName = data.EventColumnName;
			this.EventValue = data.EventValue;
			this.KeepSelected = data.KeepSelected;
		}

		public static string[] GetValidEventColumnNames(SuperCaseView caseView)
		{
			var data = from column in caseView.CaseTable.Log.EventTable.ColumnList
					   where
						(column.DataType == TypeEnum.String && !column.Hidden)
					   select column.ColumnName;

			return data.ToArray<string>();
		}

		/// <summary>
		/// Returns the first column of the calculator's first table as strings, skipping nulls;
		/// throws when no tables come back.
		/// </summary>
		public static string[] GetValidEventValues(SuperCaseView caseView, string eventColumnName)
		{
			var calculator = new CalculatorEventFrequencyByEventColumn(eventColumnName, 100);
			CalculatorOutputBase data = calculator.Calculate(caseView);
			if ((data?.Tables == null) || (data.Tables.Length == 0))
				throw new ValdetorEngineException("Calculate method returned no tables");
			return data.Tables[0].AsEnumerable().Select(row => row.Field<string>(0)).Where(s => s != null).Select(s => s).ToArray();
		}
		public event FilterProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Clamps values above 100 to 100 (negatives pass through) and logs any handler exception
		/// instead of passing it to the caller.
		/// </summary>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				if (percent > 100)
					percent = 100;
				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message ?? "");
			}
		}
	}
}
