/*
 * Converts stored UTC values of every non-calculated DateTime column, in both the case and event
 * tables, into the log's named time zone, then marks the log as local time. The IsLocalTime flag
 * is both the guard near the start of Execute and the answer of IsAlreadyCalculated, so once a log
 * is converted, this operator never shifts it again. The operator has no settings: loading ignores
 * the text and saving returns an empty string.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.Enrichment.TimeZone
{
	public class OperatorCorrectTimeZone : IEnrichmentOperator
	{
		public string OperatorName => GetType().Name;

		public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
		{
			if (string.IsNullOrEmpty(log.TimeZoneName))
			{
				return log;
			}
			// An unknown zone name is logged and the log is returned unconverted, with IsLocalTime
			// still false.
			if (!TimeZoneInfo.TryFindSystemTimeZoneById(log.TimeZoneName, out var timeZoneInfo) || timeZoneInfo == null)
			{
				Log.Error("OperatorCorrectTimeZone - The timezone name couldn't be found: " + log.TimeZoneName);
				return log;
			}

			if (log.IsLocalTime)
			{
				return log;
			}

			try
			{
				// A trial conversion of the current time; if it throws, the error is logged and
				// execution still continues to the per-row conversion.
				var dateStart = DateTime.UtcNow;
				var localStart = TimeZoneInfo.ConvertTimeFromUtc(dateStart, timeZoneInfo);
			}
			catch (Exception error)
			{
				Log.Error(error, "OperatorCorrectTimeZone - The timezone name didn't work: " + log.TimeZoneName);
			}

			// Calculated columns are excluded, so only values taken from the source data are
			// shifted.
			var caseColumnList = log.CaseTable.ColumnList.Where(p => p.DataType == TypeEnum.DateTime && !p.IsCalculated);
			var eventColumnList = log.EventTable.ColumnList.Where(p => p.DataType == TypeEnum.DateTime && !p.IsCalculated);
			foreach (var caseRow in log.CaseView.Rows)
			{
				foreach (var caseColumn in caseColumnList)
				{
					var value = caseRow.GetValue(caseColumn.ColumnName) as DateTime?;
					if (value != null)
					{
						// A value whose time of day is exactly midnight is left as it is, so
						// 00:00:00 is not converted while 00:00:01 is.
						if (value.Value.TimeOfDay > TimeSpan.Zero)
						{
							var localDate = TimeZoneInfo.ConvertTimeFromUtc(value.Value, timeZoneInfo);
							ArgumentNullException.ThrowIfNull(caseColumn.ColumnName);
							caseRow.SetValue(caseColumn.ColumnName, localDate);
						}
					}

				}

				foreach (var eventRow in caseRow.Events)
				{
					foreach (var eventColumn in eventColumnList)
					{
						var value = eventRow.GetValue(eventColumn.ColumnName) as DateTime?;
						if (value != null)
						{
							if (value.Value.TimeOfDay > TimeSpan.Zero)
							{
								var localDate = TimeZoneInfo.ConvertTimeFromUtc(value.Value, timeZoneInfo);
								ArgumentNullException.ThrowIfNull(eventColumn.ColumnName);
								eventRow.SetValue(eventColumn.ColumnName, localDate);
							}
						}

					}
				}
			}
			// The flag is set only after every row has been converted, which makes later calls
			// return early.
			log.IsLocalTime = true;
			return log;
		}


		public bool IsAlreadyCalculated(SuperLog log)
		{
            return log.IsLocalTime;
		}

		public void LoadSettingsFromText(string text)
		{
		}

		public string SaveSettingsToString()
		{
			return string.Empty;
		}
	}
}
