/*
 * Filters a case view down to the cases whose events all hold one value in a chosen event column,
 * and lists which event columns can be chosen. Filter builds a new view over the source's case
 * table and adds the matching rows to it. The column name is the only setting; it is saved as JSON
 * and restored by copying it from a deserialized instance. Progress reports go through
 * SafelyFireProgressEvent, which keeps handler failures from reaching the caller.
 */
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Types;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System.Collections.Generic;
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
	/// <summary>
	/// Checks all cases to see if the attributes attached to all the events are the same
	/// </summary>
	public class FilterEventAttributesMustAllBeTheSame : IFilter
	{
		public string EventColumnName { get; set; } = String.Empty;
		public event FilterProgressChangedEventHandler? ProgressEvent;

		public FilterEventAttributesMustAllBeTheSame(string eventColumnName)
		{
			this.EventColumnName = eventColumnName;
		}

		public FilterEventAttributesMustAllBeTheSame()
		{

		}

		public string? ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			SuperCaseView resultView = new(sourceView.CaseTable);

			// A case with no events passes, because All is true on an empty sequence and First is
			// then never called; otherwise each event is compared with the first, so values A, A,
			// B drop the case.
			var resultRows = sourceView.Rows
				.Where(c => c.Events.All(p => p.GetValue(EventColumnName) == c.Events.First().GetValue(EventColumnName)));
			resultView.Rows.AddRange(resultRows.ToArray());

			return resultView;
		}

		public static string[] GetValidEventColumnNames(SuperCaseView caseView)
		{
			// Only columns that are not hidden and have one of the listed scalar types are
			// offered.
			return caseView.CaseTable.Log.EventTable.ColumnList
				.Where(column =>
				(
					column.DataType == TypeEnum.Int32
					|| column.DataType == TypeEnum.Double
					|| column.DataType == TypeEnum.String
					|| column.DataType == TypeEnum.TimeSpan
					|| column.DataType == TypeEnum.Int32
					|| column.DataType == TypeEnum.DateTime
					|| column.DataType == TypeEnum.Boolean
					|| column.DataType == TypeEnum.Int64
				) &&
				!column.Hidden)
				.Select(column => column.ColumnName)
				.ToArray();
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			// Only EventColumnName is copied from the deserialized instance; a null result, such
			// as from the text "null", throws instead.
			FilterEventAttributesMustAllBeTheSame? filter = JsonConvert.DeserializeObject<FilterEventAttributesMustAllBeTheSame>(text);
			if (filter == null)
			{
				throw new ValdetorEngineException("Failed to deserialize FilterEventAttributesMustAllBeTheSame settings");
			}

			EventColumnName = filter.EventColumnName;
		}

		public void SafelyFireProgressEvent(int percent)
		{
			// A handler exception is logged and swallowed rather than propagated to the caller.
			try
			{
				// Values above 100 are clamped to 100; lower values, including negatives, pass
				// through unchanged.
				if (percent > 100)
				{
					percent = 100;
				}

				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message ?? "");
			}
		}
	}
}
