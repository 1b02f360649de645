using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.FilterAndCalculator.Interfaces;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Filter.Follows
{
	/// <summary>
	/// Remove all cases where "Activity 1" occurs before "Activity 2" and the attribute
	/// value is the same or greater than the Optional "Value To Compare to" filter can only
	/// calculate cases where the Activity are directly after one another.
	/// </summary>
	public class FilterFollows : IFilter
	{
		#region IFilter Implementation

		/// <summary>
		/// Convert the filter settings to easy to read English sentence.
		/// This can contain any of the filter settings
		/// </summary>
		/// <param name="caseView">The case view this filter will be applied to.</param>
		/// <returns></returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			// When RemoveFilter is false (select cases)
			// When RemoveFilter is true (remove cases)
			string retVal;
			// RemoveFilter only picks the verb. The same match set is built either way, and Filter
			// then keeps it or drops it.
			if (RemoveFilter)
				retVal = "remove cases where";
			else
				retVal = "select cases where";

			string instruction = null;
			switch (FollowMethod)
			{
				case FollowMethodEnum.DirectlyFollows:
					instruction = "directly follows";
					break;
				case FollowMethodEnum.EventuallyFollows:
					instruction = "eventually follows";
					break;
				case FollowMethodEnum.SameDates:
					instruction = "has same date as";
					break;
				case FollowMethodEnum.SameTimes:
					instruction = "has same time as";
					break;
				default:
					// An unrecognised FollowMethod yields just the verb phrase with no activities,
					// so no half-built sentence appears.
					return retVal ?? "";
			}



			// The second activity is named first in the sentence. With ActivityFirst "A" and
			// ActivityFollows "B" this gives "select cases where B directly follows A".
			return $"{retVal} {ActivityFollows} {instruction} {ActivityFirst}";
		}

		/// <summary>
		/// Validate the settings of the filter and provide suggestions on how to correct
		/// any errors. This does not change the current filter objects.
		/// </summary>
		/// <param name="caseView">The case view this filter will be applied to.</param>
		/// <returns></returns>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			// Starts as Success. Each Suggest step may lower the result through ChangeResult.
			var retVal = new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
			// The suggested copy is made by a JSON round trip, so suggestions never alter this
			// instance's settings.
			var suggestedOperator = new FilterFollows();
			suggestedOperator.LoadSettingsFromText(SaveSettingsToString());
			SuggestForAttributeColumnName(caseView, retVal, suggestedOperator);
			// Validation stops at the first error, so later fields are not checked and no
			// suggested settings are returned.
			if (retVal.HasError)
				return retVal;

			SuggestActivityFirst(caseView, retVal, suggestedOperator);
			if (retVal.HasError)
				return retVal;

			SuggestActivityFollows(caseView, retVal, suggestedOperator);
			if (retVal.HasError)
				return retVal;

			// The compare column is optional, so it is validated only when set.
			if (CompareAttributeName != null)
			{
				SuggestCompareColumn(caseView, retVal, suggestedOperator);
				if (retVal.HasError)
					return retVal;
			}

			// Suggested settings are attached only when every check has passed.
			retVal.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString();
			return retVal;
		}

		private void SuggestCompareColumn(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterFollows suggestedOperator)
		{
			// The main attribute is excluded here, so the compare column can never be suggested as
			// the same column as AttributeName.
			var columns = GetValidSuperColumns(caseView).Where(p => p.ColumnName != AttributeName).ToArray();
			var result = AttributeSuggestionHelper.SuggestAttribute(CompareAttributeName, columns, "Compare Attribute");
			if (result.HasError)
			{
				retVal.ChangeResult(result.Result, result.ErrorMessage);
				return;
			}

			// The resolved column name is always written, even when unchanged. The copy therefore
			// carries the name as it appears in the case view.
			suggestedOperator.CompareAttributeName = result.SuggestedColumn.ColumnName;
			if (result.ValueWasChanged)
				retVal.AddChangedText(result.SuggestionText);
		}

		private void SuggestForAttributeColumnName(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterFollows suggestedOperator)
		{
			var columns = GetValidSuperColumns(caseView);
			var result = AttributeSuggestionHelper.SuggestAttribute(AttributeName, columns, "Attribute");
			if (result.HasError)
			{
				retVal.ChangeResult(result.Result, result.ErrorMessage);
				return;
			}

			suggestedOperator.AttributeName = result.SuggestedColumn.ColumnName;
			if (result.ValueWasChanged)
				retVal.AddChangedText(result.SuggestionText);
		}

		private void SuggestActivityFirst(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterFollows suggestedFilter)
		{
			var activityInfo = GetValidActivityInfos(caseView);
			var result = ActivitySuggestionHelper.GetBestActivity(activityInfo, ActivityFirst, "Activity First");
			if (result.HasError)
			{
				retVal.ChangeResult(result.Result, result.ErrorMessage);
				return;
			}

			// The activity is overwritten only when the helper changed it. Otherwise the copy
			// keeps the value loaded from these settings.
			if (result.ValueWasChanged)
			{
				suggestedFilter.ActivityFirst = result.ActivityInfo.ActivityName;
				retVal.AddChangedText(result.SuggestionText);
			}
		}

		private void SuggestActivityFollows(SuperCaseView caseView, ValidationAndSuggestionReturn retVal, FilterFollows suggestedFilter)
		{
			var activityInfo = GetValidActivityInfos(caseView);
			var result = ActivitySuggestionHelper.GetBestActivity(activityInfo, ActivityFollows, "Activity Follows");
			if (result.HasError)
			{
				retVal.ChangeResult(result.Result, result.ErrorMessage);
				return;
			}

			if (result.ValueWasChanged)
			{
				suggestedFilter.ActivityFollows = result.ActivityInfo.ActivityName;
				retVal.AddChangedText(result.SuggestionText);
			}

		}
		/// <summary>
		/// Apply the filter and the supplied Case View and return a new Case View that has only the filtered cases
		/// </summary>
		/// <param name="caseView">Case View containing the cases that will be filtered.</param>
		/// <returns></returns>
		public SuperCaseView Filter(SuperCaseView caseView)
		{
			if (caseView is null)
				throw new ArgumentNullException(nameof(caseView));

			// An empty view is returned as the same instance, not a copy, and the AttributeName
			// default below is not applied.
			if (caseView.Rows.Count == 0)
				return caseView;

			// This sets the filter's own AttributeName to the activity column. The default then
			// stays in place for later runs and saves.
			if (String.IsNullOrEmpty(AttributeName))
				AttributeName = (caseView.Log.EventTable.ActivityColumnName) ?? string.Empty;

			// An attribute that is not an event column is an argument error, not an empty result.
			var column = caseView.Log.EventTable.GetColumn(AttributeName);
			if (column == null)
				throw new ArgumentException("Attribute: " + AttributeName + " is not an event attribute");

			// If FollowMethod matches no case below, this list stays empty. Select mode then
			// returns no cases and remove mode returns all of them.
			var filteredList = new System.Collections.Generic.List<SuperCaseRow>();
			switch (FollowMethod)
			{
				case FollowMethodEnum.DirectlyFollows:
					filteredList = caseView.Rows.Select(c =>
						new { c, isEventuallyFollows = c.DirectlyFollows(AttributeName, ActivityFirst, ActivityFollows, CompareAttributeName, UseDateIfNoTime) }
						).Where(a => a.isEventuallyFollows).Select(a => a.c).ToList();
					break;
				case FollowMethodEnum.EventuallyFollows:
					filteredList = caseView.Rows.Select(c =>
						new { c, isEventuallyFollows = c.EventuallyFollows(AttributeName, ActivityFirst, ActivityFollows, CompareAttributeName, UseDateIfNoTime) }
						).Where(a => a.isEventuallyFollows).Select(a => a.c).ToList();
					break;
				case FollowMethodEnum.SameDates:
					// SameDates and SameTimes compare only the two activities. AttributeName,
					// CompareAttributeName and UseDateIfNoTime play no part here.
					filteredList = caseView.Rows.Select(c =>
						new { c, isSameDates = c.SameDates(ActivityFirst, ActivityFollows) }
						).Where(a => a.isSameDates).Select(a => a.c).ToList();
					break;
				case FollowMethodEnum.SameTimes:
					filteredList = caseView.Rows.Select(c =>
						new { c, isSameTimes = c.SameTimes(ActivityFirst, ActivityFollows) }
						).Where(a => a.isSameTimes).Select(a => a.c).ToList();
					break;
			}
			
			// The result shares the source's case table. Rows are added, not copied.
			var retCaseView = new SuperCaseView(caseView.CaseTable);
			if (RemoveFilter)
			{
				// Except keeps source order but drops duplicate rows, as set difference does.
				var remainder = caseView.Rows.Except(filteredList);
				retCaseView.Rows.AddRange(remainder);
			}
			else
			{
				retCaseView.Rows.AddRange(filteredList);
			}

			return retCaseView;
		}


		/// <summary>
		/// Load and save from objects are performed using JSON text representations of the object.
		/// </summary>
		/// <param name="text">
		/// Load the JSON into a valid object.
		/// </param>
		public void LoadSettingsFromText(string text)
		{
			// A null result leaves the current settings untouched. Each property is copied by
			// hand, so a new setting must also be added here.
			var filter = JsonConvert.DeserializeObject<FilterFollows>(text);
			// ReSharper disable once ConditionIsAlwaysTrueOrFalse
			if (filter != null)
			{
				ActivityFirst = filter.ActivityFirst;
				ActivityFollows = filter.ActivityFollows;
				RemoveFilter = filter.RemoveFilter;
				FollowMethod = filter.FollowMethod;
				AttributeName = filter.AttributeName;
				CompareAttributeName = filter.CompareAttributeName;
				UseDateIfNoTime = filter.UseDateIfNoTime;
			}
		}

		/// <summary>
		/// Save the current object out to a string that can be loaded back in to save the object into another case table
		/// </summary>
		/// <returns>
		/// Returns the filter settings as a string value.
		/// </returns>
		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		/// <summary>
		/// Event that will be fired during the process of applying the filter. This is used to provide progress updates to the UI.
		/// </summary>
		public event FilterProgressChangedEventHandler ProgressEvent;

		#endregion




		#region Properties

		#region Activity First

		/// <summary>
		/// Activity that is checked to occur before the activity follows
		/// </summary>
		[ValdetorSetting(Label = "Activity First", Description = "Activity that is checked to occur before the activity follows.", Order = 1)]
		public string ActivityFirst { get; set; }
		#endregion

		#region Activity Follows
		/// <summary>
		/// Activity that is checked to follow the activity in activity first
		/// </summary>
		[ValdetorSetting(Label = "Activity Occurs After", Description = "Check if case contains \"first activity\" occuring before this activity", Order = 1)]
		public string ActivityFollows { get; set; }
		#endregion

		#region Remove Filter
		/// <summary>
		/// If the value should be removed instead of being kept.
		/// </summary>
		[ValdetorSetting(Label = "Exclude Cases", Description = "Remove the cases where needed instead of keeping them", Order = 1)]
		public bool RemoveFilter { get; set; }
		#endregion

		#region Attribute Name
		/// <summary>
		/// Attribute to check to see if the activities are in the correct order.
		/// </summary>
		[ValdetorSetting(Label = "Attribute Name", Description = "Column to check if the activities are in the correct order.", Order = 1)]
		public string AttributeName { get; set; }
		#endregion

		#region Compare Attribute Name
		/// <summary>
		/// The attribute to used to compare the value in Attribute Name with.
		/// if attribute name is NULL only check that the activity follows happened or not.
		/// </summary>
		[ValdetorSetting(Label = "Attribute To Compare To", Description = "A 2nd Attribute that will be used in a comparison with the main attribute.  One is used to compare the current value of the other.", Order = 1, AttributeRequired = false)]
		public string CompareAttributeName { get; set; }
		#endregion

		#region Follow Method
		/// <summary>
		/// What type of following do we need to check for
		/// </summary>
		[ValdetorSetting(Label = "Follow Method", Description = "Selection of possible Follow methods", Order = 1)]
		public FollowMethodEnum FollowMethod { get; set; }
		#endregion

		#region Use Date If No Time

		/// <summary>
		/// Should we use the Date value if the column does not have a time availalbe.
		/// </summary>
		[ValdetorSetting(DefaultValue = typeof(bool), AttributeRequired = false, Label = "Use Date If No Time", Description = "When checking time value use Date if time is missing. Was default behavior pre October 2024", Order = 120)]
		public bool UseDateIfNoTime { get; set; }

		#endregion



		#endregion

		#region Valid Values

		/// <summary>
		/// Get a list of all SuperColumns in the Event Table
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static string[] GetValidAttributeNames(SuperCaseView caseView)
		{
			// Only visible string columns qualify. This matches GetValidSuperColumns, which
			// validation uses.
			return caseView.CaseTable.Log.EventTable.ColumnList
				.Where(column => (column.DataType == TypeEnum.String) && (!column.Hidden))
				.Select(column => column.ColumnName).ToArray();
		}


		/// <summary>
		/// Return the list of valid SuperColumn objects that can be used as the AttributeName
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static SuperColumn[] GetValidSuperColumns(SuperCaseView caseView)
		{
			return caseView.CaseTable.Log.EventTable.ColumnList
				.Where(column => (column.DataType == TypeEnum.String) && (!column.Hidden)).ToArray();
		}

		/// <summary>
		/// Return the list of obects that can be used for the ActivityFirst or ActivityFollows value.
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static SuperActivityInfo[] GetValidActivityInfos(SuperCaseView caseView)
		{
			return caseView.GetAllActivityInfos();
		}
		#endregion

		/// <summary>
		/// Utility function to send progress events but catch any processing errors signalled by the progress event handler.
		/// </summary>
		/// <param name="percent"></param>
		public void SafelyFireProgressEvent(int percent)
		{
			try
			{
				// Values above 100 are capped. Negative values pass through unchanged.
				if (percent > 100)
					percent = 100;
				ProgressEvent?.Invoke(this, percent);
			}
			catch (Exception exception)
			{
				// A failing progress handler is logged and swallowed, so it never aborts the
				// filter run.
				Log.Error(exception, exception.Message ?? "");
			}
		}

	}
}
