/*
 * Keeps, within each case, only the events whose value in one event column equals that case's
 * value in one case column, and optionally also the events whose value there is null. Filter
 * checks that both column names are set and exist in the log's tables. It then gathers the
 * matching events case by case and asks the log to build a new case view from them. The settings
 * round-trip as JSON through SaveSettingsToString and LoadSettingsFromText, and the two static
 * helpers list the non-hidden columns a caller may choose from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	public class FilterEventAttributeSameAsCaseAttribute : IFilter
	{
		public string CaseColumnName { get; set; } = null;
		public string EventColumnName { get; set; } = null;
		/// <summary>
		/// When true, an event with a null value in the event column survives as well as an exact
		/// match.
		/// </summary>
		public bool KeepEventIfNull { get; set; } = true;

		public FilterEventAttributeSameAsCaseAttribute()
		{
		}

		public event FilterProgressChangedEventHandler ProgressEvent;

		public string ToEnglish(SuperCaseView caseView)
		{
			if ( KeepEventIfNull )
			{
				return $"Keep events where the event column '{EventColumnName}' value if null or equal to case column '{CaseColumnName}' value";
			}
			return $"Keep events where the event column '{EventColumnName}' value is equal to case column '{CaseColumnName}' value";

		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public SuperCaseView Filter(SuperCaseView caseView)
		{
			// Both names must be set, and both columns must exist, before any row is read, so a
			// bad setting fails before any work is done.
			if ( CaseColumnName == null || EventColumnName == null )
			{
				throw new Exception("CaseColumnName and EventColumnName must be set");
			}

			if ( !caseView.Log.CaseTable.HasColumn(CaseColumnName) )
			{
				throw new Exception("Case column '" + CaseColumnName + "' does not exist");
			}
			if ( !caseView.Log.EventTable.HasColumn(EventColumnName) )
			{
				throw new Exception("Event column '" + EventColumnName + "' does not exist");
			}

			List<SuperEventRow> eventList = new List<SuperEventRow>();
			// Each case's own value is the target for that case's events only. Example: a case
			// valued "A" with events "A", null and "B" keeps two events when KeepEventIfNull is
			// true and one when it is false.
			foreach ( SuperCaseRow caseRow in caseView.Rows )
			{
				var target = caseRow.GetValue(CaseColumnName);
				if ( KeepEventIfNull )
				{
					var eventRows = caseRow.Events.Select(e => new { e, EventValue = e.GetValue(EventColumnName) }).Where(a => (a.EventValue == null) || (a.EventValue == target)).Select(a => a.e);
					eventList.AddRange(eventRows);
				}
				else
				{
					var eventRows = caseRow.Events.Select(e => new { e, EventValue = e.GetValue(EventColumnName) }).Where(a => (a.EventValue == target)).Select(a => a.e);
					eventList.AddRange(eventRows);
				}
			}

			// The result is a new view built from the collected events; caseView itself is not
			// edited here.
			var view = caseView.Log.GenerateCaseViewFromEventRows(eventList, false);

			// Progress is reported only once, at 100, after the new view exists.
			SafelyFireProgressEvent(100);

			return view;
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			var settings = JsonConvert.DeserializeObject<FilterEventAttributeSameAsCaseAttribute>(text);

			// A JSON text of null deserializes to null and is rejected here, before any setting is
			// overwritten.
			if ( settings == null )
			{
				throw new ValdetorEngineException("Failed to deserialize FilterEventAttributeSameAsCaseAttribute settings");
			}

			this.EventColumnName = settings.EventColumnName;
			this.CaseColumnName = settings.CaseColumnName;
			this.KeepEventIfNull = settings.KeepEventIfNull;
		}

		public static string[] GetValidEventColumnNames(SuperCaseView caseView)
		{
			// Only non-hidden columns are offered, taken from the log's event table rather than
			// from the view.
			return caseView.CaseTable.Log.EventTable.ColumnList.Where(column => !column.Hidden).Select(column => column.ColumnName).ToArray();
		}

		public static string[] GetValidCaseColumnNames(SuperCaseView caseView)
		{
			return caseView.CaseTable.ColumnList.Where(column => !column.Hidden).Select(column => column.ColumnName).ToArray();
		}

		/// <summary>
		/// A handler exception is logged instead of rethrown so a failing listener cannot abort
		/// Filter, and values above 100 are clamped to 100.
		/// </summary>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				if ( percent > 100 )
				{
					percent = 100;
				}
				this.ProgressEvent?.Invoke(this, percent);
			}
			catch ( Exception progressException )
			{
				Log.Error(progressException, progressException.Message ?? "");
			}
		}
	}
}
