/*
 * Gathers the dataset time summary from CalculatorTimeInfo and the activity-frequency table from
 * CalculatorActivityFrequency into one LogInfo, then reports progress 100. It has no settings and
 * its validation reports NotImplemented.
 */
using System;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Info
{
	public class CalculatorLogInfo : Calculator.CalculatorBase, ICalculator<LogInfo>
	{
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(BlockResultTypeEnum.Success);
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			return "show process log information";
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public LogInfo Calculate(SuperCaseView caseView)
		{
			var logInfo = new LogInfo();
			var timeInfo = new CalculatorTimeInfo();
			logInfo.Times = timeInfo.Calculate(caseView);

			var activityFrequency = new CalculatorActivityFrequency();
			// Takes the first table of the frequency output, or an empty DataTable when Tables is
			// null.
			logInfo.ActivityFrequencyTable = activityFrequency.Calculate(caseView).Tables?[0] ?? new System.Data.DataTable();

			try
			{
				// A handler exception is logged and does not stop the result from being returned.
				ProgressEvent?.Invoke(100);
			}
			catch (Exception ex)
			{
				Log.Error(ex, ex.Message ?? "");
			}

			return logInfo;
		}

		public event CalculateProgressChangedEventHandler ProgressEvent;

		public string SaveSettingsToString()
		{
			return string.Empty;
		}

		public void LoadSettingsFromText(string text)
		{
		}
	}
}
