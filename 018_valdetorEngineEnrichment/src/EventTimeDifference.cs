/*
 * Adds a calculated TimeSpan event column that holds, for each event, the duration between two
 * DateTime attributes of that same event. The duration comes from WorkingCalendarCalculator, which
 * receives the optional working-calendar flag. Settings travel as JSON through
 * LoadSettingsFromText and SaveSettingsToString. IsAlreadyCalculated reports done once the target
 * column exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Data;

namespace valdetor.Engine.Enrichment
{
	public class EventTimeDifference : IEnrichmentOperator
	{
		/// <summary>
		/// True to use the Working Calendar to calculate the duration.
		/// </summary>
		public bool? UseWorkingCalendar { get; set; }

		public string AttributeNameFirst { get; set; } = "";

		public string AttributeNameLast { get; set; } = "";

		public string NewAttributeName { get; set; } = "";

		[JsonIgnore]
		public string OperatorName => GetType().Name;

		public EventTimeDifference()
		{
		}

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			// Both source columns must be named and present in the event table; otherwise the log
			// comes back unchanged and no target column is added.
			if (string.IsNullOrEmpty(AttributeNameFirst) || !log.EventTable.HasColumn(AttributeNameFirst))
			{
				return log;
			}
			if (string.IsNullOrEmpty(AttributeNameLast) || !log.EventTable.HasColumn(AttributeNameLast))
			{
				return log;
			}
			// The two source column names are passed as the inputs of the new calculated column.
			log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, new string[] { AttributeNameFirst, AttributeNameLast }, null, NewAttributeName, Types.DisplayFormatEnum.TimeSpan);

			foreach (var caseRow in log.CaseView.GetAllEvents())
			{
				// The as-cast yields null for an empty cell and for any value that is not a
				// DateTime, so such events get no value in the new column.
				var valueFirst = caseRow.GetValue(AttributeNameFirst) as DateTime?;
				var valueLast = caseRow.GetValue(AttributeNameLast) as DateTime?;
				if (valueFirst != null && valueLast != null)
				{
					var timeDifference = WorkingCalendarCalculator.CalculateDuration(valueFirst.Value, valueLast.Value, log, UseWorkingCalendar);
					caseRow.SetValue(NewAttributeName, timeDifference);
				}
			}
			return log;
		}

		public bool IsAlreadyCalculated(SuperLog log)
		{
			return log.EventTable.HasColumn(NewAttributeName);
		}

		public void LoadSettingsFromText(string text)
		{
			// A null deserialization result leaves the current settings untouched.
			var newSettings = JsonConvert.DeserializeObject<EventTimeDifference>(text);
			if (newSettings != null)
			{
				NewAttributeName = newSettings.NewAttributeName;
				AttributeNameFirst = newSettings.AttributeNameFirst;
				AttributeNameLast = newSettings.AttributeNameLast;
				UseWorkingCalendar = newSettings.UseWorkingCalendar;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}
	}
}
