/*
 * Builds a two-column Name/Value table of dataset statistics: time bounds and case-duration
 * figures from CalculatorTimeInfo, case and event counts, the distinct activity count and the case
 * and event column counts. Each figure becomes one row through AddRow, SpeedLogger timings are
 * written at debug level, and the table is wrapped in CalculatorDataInformationOutput. It has no
 * settings.
 */
using System;
using System.Data;
using valdetor.Engine.Types;
using valdetor.Engine.Helpers.LLM;
using valdetor.SuperLogging;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Info
{
	public class CalculatorDataInformation : Calculator.CalculatorBase, ICalculator<CalculatorDataInformationOutput>
	{
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			return "show data overview";
		}

		/// <summary>
		/// Suggests the empty settings string, since there is nothing to configure.
		/// </summary>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
			{
				SuggestedOperatorSettings = SaveSettingsToString()
			};
		}

		public CalculatorDataInformationOutput Calculate(SuperCaseView caseView)
		{
			var speedLogger = new SpeedLogger(nameof(CalculatorDataInformation));
			var timeInfo = new CalculatorTimeInfo();
			// A null case view makes CalculatorTimeInfo throw; with zero cases the time rows hold
			// whatever defaults its TimeInfo keeps.
			var time = timeInfo.Calculate(caseView);
			Log.Debug(speedLogger.GetLogText(nameof(CalculatorTimeInfo)));
			var table = new DataTable();
			table.Columns.Add("Name", typeof(String));
			// Value is typed Object so one column can hold DateTime, TimeSpan, int, double and
			// string values.
			table.Columns.Add("Value", typeof(Object));

			// Row labels are matched by text in CalculatorDataInformationOutput.GenerateChatText,
			// so renaming "Total Activity Count" or "Activity Columns" changes that output.
			AddRow(table, "Start Dataset Time", time.StartTime);
			AddRow(table, "End Dataset Time", time.EndTime);
			AddRow(table, "Dataset Timespan", time.LogTimeSpan);

			AddRow(table, "Min Case Time", time.SmallestCaseTime);
			AddRow(table, "Max Case Time", time.LargestCaseTime);
			AddRow(table, "Average Case Time", time.MeanCaseTime);
			AddRow(table, "Median Case Time", time.MedianCaseTime);

			var casesInLog = caseView.Rows.Count;
			var activitiesInLog = caseView.GetEventCount();
			AddRow(table, "Total Case Count", casesInLog);
			AddRow(table, "Total Activity Count", activitiesInLog);
			double averageActsPerCase = 0;
			// E.g. 1200 events over 300 cases gives 4.0; zero cases leaves 0 rather than dividing
			// by zero.
			if (casesInLog > 0)
			{
				averageActsPerCase = (double)activitiesInLog / (double)casesInLog;
			}

			AddRow(table, "Average activities per case", averageActsPerCase);

			Log.Debug(speedLogger.GetLogText("Added Table"));

			// Activity Count
			try
			{
				// A null result or a thrown exception both yield "N/A", so the table is still
				// returned.
				var allActivities = caseView.GetAllActivities(false);
				if (allActivities != null)
				{
					AddRow(table, "Activities", allActivities.Length);
				} else
				{
					AddRow(table, "Activities", "N/A");
				}
			}
			catch (Exception ex)
			{
				AddRow(table, "Activities", "N/A");
				Log.Error(ex, ex.Message ?? "");
			}

			Log.Debug(speedLogger.GetLogText(nameof(CalculatorActivityFrequency)));

			// Calculate the Case column count
			AddRow(table, "Case Columns", caseView.CaseTable.ColumnList.Count);

			// Calculate the Activity column count
			AddRow(table, "Activity Columns", caseView.CaseTable.Log.EventTable.ColumnList.Count);

			Log.Debug(speedLogger.GetLogText("Activity Columns"));

			try
			{
				ProgressEvent?.Invoke(100);
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message ?? "");
			}

			return new CalculatorDataInformationOutput(this.GetType().Name ?? "", table);
		}

		public event CalculateProgressChangedEventHandler ProgressEvent;

		private static void AddRow(DataTable table, string name, dynamic dynValue)
		{
			DataRow row = table.NewRow();
			row[0] = name;
			row[1] = dynValue;
			table.Rows.Add(row);
		}

		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		public void LoadSettingsFromText(string text)
		{
		}
	}
}
