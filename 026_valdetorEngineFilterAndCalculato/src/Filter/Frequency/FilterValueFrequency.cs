/*
 * Keeps the cases whose value in one column occurs a number of times that passes a comparison
 * against a threshold. Filter groups the rows by that column's value, turns a fractional threshold
 * into a row count for the current view, keeps or drops each whole group, and flattens the kept
 * groups back into rows. Settings round-trip through JSON with SaveSettingsToString and
 * LoadSettingsFromText. ValidateAndSuggest uses that round-trip to copy the settings into a
 * suggested filter, then swaps in a column name matched against the eligible columns from
 * GetValidColumnNameColumns. ToEnglish renders the same settings as a sentence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model.English;
using valdetor.Types.Helpers;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using ValidationAndSuggestionReturn = valdetor.Engine.FilterAndCalculator.ValidationAndSuggestionReturn;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Frequency
{
	public class FilterValueFrequency : IFilter
	{
		public string ColumnName { get; set; }

		public CompareMethodEnum CompareMethod { get; set; } = CompareMethodEnum.GreaterThanOrEqual;

		/// <summary>
		/// With Count this is cast to int, which truncates (2.9 gives 2). Otherwise it is
		/// multiplied by the view's row count, so 0.25 over 40 rows means 10 cases.
		/// </summary>
		public double CompareThreshold { get; set; }

		public ThresholdTypeEnum ThresholdType { get; set; } = ThresholdTypeEnum.Percent;

		public string ToEnglish(SuperCaseView caseView)
		{
			// A null ColumnName passes null to ShowAttributeName instead of looking the column up,
			// so the log is never queried with a null name.
			string showShortName = ModelToEnglishHelper.ShowAttributeName(ColumnName == null ? null : caseView.Log.GetColumn(ColumnName));
			string select = "select";
			string showCompareMethod = CompareMethod.GetDisplayName().ToLower();
			string showValueCompareThreshold = ModelToEnglishHelper.ShowValue(CompareThreshold);
			// For Count no unit word is shown; null interpolates as empty, and the trailing space
			// this leaves is removed by Trim below.
			string showThresholdType = ThresholdType == ThresholdTypeEnum.Count ? null : ThresholdType.GetDisplayName().ToLower();

			return ($"{select} cases where {showShortName} {showCompareMethod} {showValueCompareThreshold} {showThresholdType}").Trim();
		}

		public event FilterProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Validates the settings in the filter against a specific case view 
		/// Will return a message indicating the event and information about a suggested autocorrect
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			// base validation
			if (string.IsNullOrEmpty(ColumnName))
				return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.InvalidSettings, "ColumnName cannot be empty");

			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);

			// The suggestion starts as a JSON copy of these settings (the load just below), so
			// only the column name can differ from the current filter.
			FilterValueFrequency suggestedOperator = new FilterValueFrequency();

			void CheckSuggestColumnName()
			{
				// Compare Column names
				var columns = GetValidColumnNameColumns(caseView);
				// Matching is done only against columns this filter accepts, so a suggested name
				// is always one that Filter can group on.
				var columnResult = NameSuggestionHelper.SuggestColumn(ColumnName, columns, nameof(ColumnName));

				if (!columnResult.HasError)
				{
					if (columnResult.ValueWasChanged)
						retVal.AddChangedText(columnResult.SuggestionText);

					// On an error the suggestion keeps the copied original column name, and only
					// the result and message change.
					suggestedOperator.ColumnName = columnResult.SuggestedItem.ColumnName;
				}
				else
					retVal.ChangeResult(columnResult.Result, columnResult.ErrorMessage);
			}

			suggestedOperator.LoadSettingsFromText(SaveSettingsToString());

			CheckSuggestColumnName();

			retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();

			return retVal;
		}

		public SuperCaseView Filter(SuperCaseView caseView)
		{
			ArgumentNullException.ThrowIfNull(caseView);

			// An empty view is returned before the column check, so a missing column does not
			// throw when there are no rows.
			if (caseView.Rows.Count == 0)
			{
				return caseView;
			}

			//
			// Check that the frequency column still exists.
			//
			if ((ColumnName == null) || (!caseView.Log.HasColumn(ColumnName)))
			{
				throw new FilterErrorException($"Attribute: {ColumnName} - doesn't exist");
			}

			var column = caseView.Log.GetColumn(ColumnName);

			int countThreshold;
			if (ThresholdType == ThresholdTypeEnum.Count)
			{
				// The cast truncates toward zero.
				countThreshold = (int)CompareThreshold;
			}
			else
			{
				// Adding 0.5 before the int cast rounds half up for non-negative values: 0.25 with
				// 10 rows gives 0.5 + 2.5 = 3.0, so the threshold is 3.
				countThreshold = (int)(0.5 + CompareThreshold * caseView.Rows.Count);
			}
#pragma warning disable IDE0037 // Use inferred member name
			// Rows with the same value form one group, and groups are kept or dropped whole: for
			// values A, A, B with GreaterThanOrEqual 2, both A rows stay and B goes.
			var filteredCases = caseView.Rows.Select(c => new { c, value = c.GetValue(ColumnName) })
											.GroupBy(a => a.value, a => a.c)
											.Where(grp => CompareToThresholdIsOk(grp.Count(), countThreshold))
											.Select(grp => new { grp.Key, count = grp.Count(), Cases = grp.ToArray() })
											.ToArray()
											.SelectMany(p => p.Cases)
											.ToArray();
#pragma warning restore IDE0037 // Use inferred member name

			// When no group passes, the view is built without a row list, and no progress event is
			// fired on this path.
			if (!filteredCases.Any())
				return new SuperCaseView(caseView.CaseTable);
			var retVal = new SuperCaseView(caseView.CaseTable, filteredCases);

			SafelyFireProgressEvent(100);

			return retVal;
		}

		/// <summary>
		/// Maps CompareMethod onto an int comparison of group size against the threshold. Any value
		/// outside the six handled cases throws.
		/// </summary>
		private bool CompareToThresholdIsOk(int caseCount, int countThreshold)
		{
			switch (CompareMethod)
			{
				case CompareMethodEnum.Equal:
					return (caseCount == countThreshold);

				case CompareMethodEnum.GreaterThan:
					return (caseCount > countThreshold);

				case CompareMethodEnum.GreaterThanOrEqual:
					return (caseCount >= countThreshold);

				case CompareMethodEnum.LessThan:
					return (caseCount < countThreshold);

				case CompareMethodEnum.LessThanOrEqual:
					return (caseCount <= countThreshold);

				case CompareMethodEnum.NotEqual:
					return (caseCount != countThreshold);

				default:
					throw new FilterErrorException($"{GetType()} -  CompareMethod: {CompareMethod} is invalid");
			}
		}

		public static string[] GetValidColumns(SuperCaseView caseView)
		{
			return GetValidColumnNameColumns(caseView).Select(a => a.ColumnName).ToArray();
		}

		/// <summary>
		/// A column is eligible if it is Int32, String or Boolean, not hidden, and not the case id
		/// column.
		/// </summary>
		private static Model.Super.SuperColumn[] GetValidColumnNameColumns(Model.Super.SuperCaseView caseView)
		{
			return caseView.CaseTable.ColumnList.Where(column => ((column.DataType == Model.TypeEnum.Int32) || (column.DataType == Model.TypeEnum.String) || (column.DataType == Model.TypeEnum.Boolean))
				&& (column.Hidden == false) && (column.ColumnName != caseView.CaseTable.CaseIdColumnName)).ToArray();
		}

		public static CompareMethodEnum[] GetValidCompareMethods()
		{
			List<CompareMethodEnum> compareList = new List<CompareMethodEnum>();

			compareList.Add(CompareMethodEnum.Equal);
			compareList.Add(CompareMethodEnum.GreaterThan);
			compareList.Add(CompareMethodEnum.GreaterThanOrEqual);
			compareList.Add(CompareMethodEnum.LessThan);
			compareList.Add(CompareMethodEnum.LessThanOrEqual);
			compareList.Add(CompareMethodEnum.NotEqual);

			return compareList.ToArray();
		}

		/// <summary>
		/// If the text deserializes to null, the current settings are left unchanged.
		/// </summary>
		public void LoadSettingsFromText(string text)
		{
			FilterValueFrequency? settings = JsonConvert.DeserializeObject<FilterValueFrequency>(text);

			if (settings != null)
			{
				ColumnName = settings.ColumnName;
				CompareMethod = settings.CompareMethod;
				CompareThreshold = settings.CompareThreshold;
				ThresholdType = settings.ThresholdType;
			}
		}

		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// Caps the percent at 100 and logs any exception from a handler, so a failing subscriber
		/// cannot abort the filter.
		/// </summary>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				if (percent > 100)
					percent = 100;

				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception ex)
			{
				SuperLogging.Log.Error(ex, ex.Message ?? "");
			}
		}
	}
}
