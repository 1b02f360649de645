/*
 * Filters a case view by a case-insensitive substring search in one named event attribute, keeping
 * or dropping each case depending on whether any of its events contains the text. Settings come
 * from the constructor or from JSON and are saved back as JSON. A static helper lists the visible
 * string-typed event columns that can be searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Types;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	public class FilterEventAttributeContain : IFilter
	{
		public FilterEventAttributeContain(string eventColumnName, string searchForText, bool keepSelected = true)
		{
			this.SearchForText = searchForText;
			this.EventColumnName = eventColumnName;
			this.KeepSelected = keepSelected;
		}

		public FilterEventAttributeContain()
		{
		}

		public string EventColumnName { get; set; } = string.Empty;

		public string SearchForText { get; set; } = string.Empty;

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
		/// Only string attribute values are searched: a null or non-string value fails the as-cast
		/// and counts as no match through ?? false. An empty SearchForText matches every event
		/// whose value is a string. A case with no matching event is dropped when KeepSelected is
		/// true and kept otherwise.
		/// </summary>
		public SuperCaseView Filter(SuperCaseView sourceView)
		{
			var return_value = new SuperCaseView(sourceView.CaseTable);

			if (this.KeepSelected)
			{
				var filteredCases = from c in sourceView.Rows
									where
										(from p in c.Events
										 where
											(p.GetValue(this.EventColumnName) as string)?.Contains(this.SearchForText, StringComparison.OrdinalIgnoreCase) ?? false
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
											(p.GetValue(this.EventColumnName) as string)?.Contains(this.SearchForText, StringComparison.OrdinalIgnoreCase) ?? false
										  select p).Any()
									select c;

				return_value.Rows.AddRange(filteredCases.ToArray());
			}

			return return_value;
		}

		public string SaveSettingsToString()
		{
			return (ValdetorJson.SerializeObject(this));
		}

		/// <summary>
		/// Replaces the three settings from a deserialized instance and leaves event subscriptions
		/// untouched; throws if deserialization yields null.
		/// </summary>
		public void LoadSettingsFromText(string text)
		{
			FilterEventAttributeContain data = JsonConvert.DeserializeObject<FilterEventAttributeContain>(text);
			if (data == null)
				throw new ValdetorEngineException("Failed to deserialize FilterEventAttributeContain settings");
			this.EventColumnName = data.EventColumnName;
			this.SearchForText = data.SearchForText;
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
		public event FilterProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Clamps values above 100 to 100 and logs handler exceptions rather than passing them on.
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
