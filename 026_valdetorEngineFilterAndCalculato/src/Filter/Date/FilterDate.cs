/*
 * Filters the cases or events of a SuperCaseView by date and describes that filter in plain
 * English. Filter first resolves StartDateSelection and EndDateSelection to concrete dates through
 * GetActualDate and stores them in UsedStartDate and UsedEndDate. It replaces a missing bound with
 * DateTime.MinValue or DateTime.MaxValue and passes both bounds to one query method chosen by
 * FilterType. Those query methods read UsedStartDate and UsedEndDate again to choose an open-ended
 * or closed comparison, so they give correct results only after Filter has set them. ToEnglish
 * builds a sentence from the same settings, ValidateAndSuggest corrects attribute and activity
 * names against a view, and settings travel as JSON through SaveSettingsToString and
 * LoadSettingsFromText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter.Date;

/// <summary>
/// Date filter operator whose public properties are its settings; UsedStartDate and UsedEndDate are
/// outputs written on each Filter call.
/// </summary>
public class FilterDate : IFilter
{
	/// <summary>
	///     Error message to be used if Start or End time have more then just day component.
	/// </summary>
	private const string errorMessage = "Only date value is allowed, the time component should be set to zero";

	/// <summary>
	///     Event to display the progress of the data load.
	/// </summary>
	public event FilterProgressChangedEventHandler ProgressEvent;

	/// <summary>
	///     Start date selection.
	///     Can't be null for Contained or Intersecting filters.
	///     Can be null for Started, Completed or Active filters.
	/// </summary>
	public DateSelection StartDateSelection { get; set; }

	/// <summary>
	///     End date selection.
	///     Can't be null for Contained or Intersecting filters.
	///     Can be null for Started, Completed or Active filters.
	/// </summary>
	public DateSelection EndDateSelection { get; set; }

	/// <summary>
	///     Type of used filter, can be Contained, Intersecting, Started, Complete or Active
	/// </summary>
	public ETimeFilterType FilterType { get; set; } = ETimeFilterType.Contained;

	/// <summary>
	///     Activity on which the field selection is being made
	/// </summary>
	public string ActivityName { get; set; }

	/// <summary>
	///     Attribute to use for filtering
	/// </summary>
	public string AttributeName { get; set; }

	/// <summary>
	///     If set to true, two filters will happen, first one will select all cases that follow the filter criteria and then the
	///     results will be used as reverse, all cases that do no follow the filter criteria.
	///     This is the same as providing Remove property to the filter string value.
	/// </summary>
	public bool RemoveFilter { get; set; }

	/// <summary>
	///     Start date that was used in filter processing
	/// </summary>
	public DateTime? UsedStartDate { get; private set; }

	/// <summary>
	///     End date that was used in filter processing
	/// </summary>
	public DateTime? UsedEndDate { get; private set; }

	/// <summary>
	///     Returns the plain english output for the filter currently set. If not enough information is set it will return null;
	/// </summary>
	/// <param name="caseView">The case view that is used to retrieve the column display name from the column id's</param>
	/// <returns>a string containing the plain english description of what this filter does.</returns>
	public string ToEnglish( SuperCaseView caseView )
	{
		// Any exception while building the text is logged and turned into null, so callers cannot
		// tell a failure from "not enough settings".
		try
		{
			string returnValue = null;

			// first check to see that we have the minimum required settings
			if ( StartDateSelection == null && EndDateSelection == null )
				return null;

			// Gives "select " or "remove " depending on RemoveFilter; this word always starts the
			// sentence.
			var selectText = CreateSelectText();
			var typeText = CreateTypeText( caseView );
			// A null type text means an Activity or Attribute filter lacks its name or column, and
			// no sentence is produced.
			if ( typeText == null )
				return null;

			// the following code is used to provide specific English based on particular options.

			if ( StartDateSelection != null && EndDateSelection != null )
			{
				
				// we would like to see if we can match the selected dates to some common used date ranges
				returnValue = TextBasedOnTwoDateSelections( StartDateSelection, EndDateSelection, selectText, typeText );
				
				// When both selections are set but match no known pattern, the two
				// single-selection blocks below are skipped because both are non-null, and the
				// method ends at the final null.
				if ( returnValue != null )
					return returnValue;
			}

			// Only a start selection is set, so the sentence uses "after"; for example "select
			// cases started after yesterday".
			if ( StartDateSelection != null && EndDateSelection == null )
			{
				
				// we would like to see if we can match the selected dates to some common used date patterns
				returnValue = TextBasedOnOneDateSelection( StartDateSelection, selectText, typeText, false );
				
				if ( returnValue != null )
					return returnValue;
			}

			// Only an end selection is set, so the helper is told isEndDate and the sentence uses
			// "before".
			if ( StartDateSelection == null && EndDateSelection != null )
			{
				
				// we would like to see if we can match the selected dates to some common used time ranges
				returnValue = TextBasedOnOneDateSelection( EndDateSelection, selectText, typeText, true );
				
				if ( returnValue != null )
					return returnValue;
			}

			return null;
		}
		catch ( Exception exception )
		{
			Log.Error( exception, "Error getting english text" );
			return null;
		}
	}

	/// <summary>
	/// Checks the attribute and activity names against caseView and returns a suggested settings
	/// string with corrected names, leaving this instance unchanged.
	/// </summary>
	public ValidationAndSuggestionReturn ValidateAndSuggest( SuperCaseView caseView )
	{
		var returnValue = new ValidationAndSuggestionReturn( ValidationAndSuggestionResultEnum.Success );

		// The JSON round trip gives an independent copy, so suggested names are written to
		// newSettings and never to this filter.
		var newSettings = new FilterDate();
		newSettings.LoadSettingsFromText( SaveSettingsToString() );

		// this filter has three basic parts, the activity name, time variables and attribute name 
		// let's start with the attribute name and exchange it first.

		if ( FilterType == ETimeFilterType.Attribute )
		{
			// Only columns whose DataType is DateTime are candidates, so a non-date attribute
			// cannot be suggested.
			var columns = GetValidDateAttribute( caseView );

			var columnSuggestion = NameSuggestionHelper.SuggestColumn( AttributeName, columns, "AttributeName" );
			if ( columnSuggestion.HasError == true )
			{
				// A column error returns at once with the changed result, and the activity name is
				// not checked.
				returnValue.ChangeResult( columnSuggestion.Result, columnSuggestion.ErrorMessage );
				return returnValue;
			}

			if ( columnSuggestion.ValueWasChanged == true )
				returnValue.AddChangedText( columnSuggestion.SuggestionText );

			// The suggested column name is written even when unchanged, so newSettings always
			// holds the matched column's exact name.
			newSettings.AttributeName = columnSuggestion.SuggestedItem.ColumnName;
		}

		if ( FilterType == ETimeFilterType.Attribute || FilterType == ETimeFilterType.Activity )
		{
			// the most complicated part is to search and get the names right for activities

			var activitySuggestion = ActivitySuggestionHelper.GetBestActivity( GetValidActivityInfos( caseView ),
				ActivityName, "activity name" );
			// An activity error builds a fresh result, so any changed text already added for the
			// attribute is not returned.
			if ( activitySuggestion.HasError == true )
				return new ValidationAndSuggestionReturn( activitySuggestion.Result, activitySuggestion.ErrorMessage );

			if ( activitySuggestion.ValueWasChanged == true )
			{
				newSettings.ActivityName = activitySuggestion.ActivityInfo.ActivityName;
				returnValue.AddChangedText( activitySuggestion.SuggestionText );
			}
		}

		// The suggestion is returned as a serialized copy of newSettings, in the same format
		// LoadSettingsFromText reads.
		returnValue.SuggestedOperatorSettings = newSettings.SaveSettingsToString();

		return returnValue;
	}

	/// <summary>
	/// Returns the subject part of the sentence with a trailing space, or null when an Activity or
	/// Attribute filter lacks what it needs; a FilterType not listed here also leaves the result
	/// null.
	/// </summary>
	private string CreateTypeText( SuperCaseView caseView )
	{
		string returnValue = null;
		switch ( FilterType )
		{
			case ETimeFilterType.Active:
				returnValue = "cases active ";
				break;
			case ETimeFilterType.Activity:
				if ( ActivityName == null )
					return null;
				// The stored activity name is shown through the log's display name.
				var activityDisplayName = caseView.Log.GetActivityDisplayName( ActivityName );
				returnValue = "cases where activity " + activityDisplayName + " ";
				break;
			case ETimeFilterType.Attribute:
				if ( AttributeName == null )
					return null;
				// HasColumn is checked first, so a column missing from the view gives null and the
				// sentence is dropped.
				var caseColumn = caseView.HasColumn( AttributeName )
					? caseView.Log.GetColumn( AttributeName )
					: null;
				if ( caseColumn == null )
					return null;
				returnValue = "cases where attribute " + caseColumn.DisplayName + " ";
				break;
			case ETimeFilterType.Completed:
				returnValue = "cases ending ";
				break;
			case ETimeFilterType.Contained:
				returnValue = "cases contained ";
				break;
			case ETimeFilterType.Events:
				returnValue = "events ";
				break;
			case ETimeFilterType.Intersecting:
				returnValue = "cases intersecting ";
				break;
			case ETimeFilterType.Started:
				returnValue = "cases started ";
				break;
		}

		return returnValue;
	}

	/// <summary>
	/// "remove " matches the RemoveFilter behaviour in Filter, where the matching cases are
	/// excluded.
	/// </summary>
	private string CreateSelectText()
	{
		var returnValue = "select ";
		if ( RemoveFilter )
			returnValue = "remove ";
		return returnValue;
	}

	/// <summary>
	/// Names a range only for known pairs: two explicit times, or a StartOf/EndOf pair of the same
	/// unit with equal PeriodsToAdd of -1, 0 or 1. For example StartOfMonth and EndOfMonth both
	/// with -1 give "last month"; StartOfMonth with EndOfWeek, or offsets of 2, return null.
	/// </summary>
	private string TextBasedOnTwoDateSelections( DateSelection startDateSelection, DateSelection endDateSelection,
		string selectedText, string typeText )
	{
		if ( startDateSelection == null || endDateSelection == null )
			return null;

		// any time activated start and end dates
		if ( startDateSelection.Time.HasValue == true )
			if ( endDateSelection.Time.HasValue == true )
			{
				var startString = ModelToEnglishHelper.ShowValue( startDateSelection.Time.Value );
				var endString = ModelToEnglishHelper.ShowValue( endDateSelection.Time.Value );
				return selectedText + typeText + "between " + startString + " and " + endString;
			}

		// this month
		if ( startDateSelection.Time.HasValue == false )
			if ( endDateSelection.Time.HasValue == false )
				if ( startDateSelection.Variable == TimeVariableEnum.StartOfMonth
				     && endDateSelection.Variable == TimeVariableEnum.EndOfMonth )
				{
					if ( startDateSelection.PeriodsToAdd == 0 && endDateSelection.PeriodsToAdd == 0 )
						return selectedText + typeText + "this month";
					if ( startDateSelection.PeriodsToAdd == 1 && endDateSelection.PeriodsToAdd == 1 )
						return selectedText + typeText + "next month";
					if ( startDateSelection.PeriodsToAdd == -1 && endDateSelection.PeriodsToAdd == -1 )
						return selectedText + typeText + "last month";
				}

		// this week
		if ( startDateSelection.Time.HasValue == false )
			if ( endDateSelection.Time.HasValue == false )
				if ( startDateSelection.Variable == TimeVariableEnum.StartOfWeek
				     && endDateSelection.Variable == TimeVariableEnum.EndOfWeek )
				{
					if ( startDateSelection.PeriodsToAdd == 0 && endDateSelection.PeriodsToAdd == 0 )
						return selectedText + typeText + "this week";
					if ( startDateSelection.PeriodsToAdd == 1 && endDateSelection.PeriodsToAdd == 1 )
						return selectedText + typeText + "next week";
					if ( startDateSelection.PeriodsToAdd == -1 && endDateSelection.PeriodsToAdd == -1 )
						return selectedText + typeText + "last week";
				}

		// year
		if ( startDateSelection.Time.HasValue == false )
			if ( endDateSelection.Time.HasValue == false )
				if ( startDateSelection.Variable == TimeVariableEnum.StartOfYear
				     && endDateSelection.Variable == TimeVariableEnum.EndOfYear )
				{
					if ( startDateSelection.PeriodsToAdd == 0 && endDateSelection.PeriodsToAdd == 0 )
						return selectedText + typeText + "this year";
					if ( startDateSelection.PeriodsToAdd == 1 && endDateSelection.PeriodsToAdd == 1 )
						return selectedText + typeText + "next year";
					if ( startDateSelection.PeriodsToAdd == -1 && endDateSelection.PeriodsToAdd == -1 )
						return selectedText + typeText + "last year";
				}

		return null;
	}

	/// <summary>
	/// Describes a single bound as "after" or "before" it. An explicit Time always wins over
	/// Variable; otherwise NumberOfPeriods chooses the wording, and a Variable or value not handled
	/// below returns null.
	/// </summary>
	private static string TextBasedOnOneDateSelection( DateSelection dateSelection, string selectedText, string typeText,
		bool isEndDate )
	{
		if ( dateSelection == null )
			return null;

		var dateText = "after ";
		if ( isEndDate )
			dateText = "before ";

		if ( dateSelection.Time.HasValue == true )
			return selectedText + typeText + dateText + ModelToEnglishHelper.ShowValue( dateSelection.Time.Value );

		switch ( dateSelection.Variable )
		{
			case TimeVariableEnum.StartOfWeek:

				// In this wording NumberOfPeriods -1 reads as "next", 0 as "this", 1 as "last" and
				// values above 1 as that many periods ago; for example 3 gives "the start of the
				// week 3 weeks ago". Values below -1 reach break and yield null.
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "start of next week";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "start of this week";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the start of last week";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the start of the week " +
					       dateSelection.NumberOfPeriods + " weeks ago";
				break;

			case TimeVariableEnum.StartOfMonth:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "start of next month";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "start of this month";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the start of last month";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the start of the month " +
					       dateSelection.NumberOfPeriods + " month ago";
				break;

			case TimeVariableEnum.StartOfYear:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "start of next year";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "start of this year";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the start of last year";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the start of the year " +
					       dateSelection.NumberOfPeriods + " year ago";
				break;

			case TimeVariableEnum.EndOfWeek:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "end of next week";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "end of this week";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the end of last week";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the end of the week " + dateSelection.NumberOfPeriods +
					       " weeks ago";
				break;

			case TimeVariableEnum.EndOfMonth:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "end of next month";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "end of this month";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the end of last month";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the end of the month " + dateSelection.NumberOfPeriods +
					       " month ago";
				break;

			case TimeVariableEnum.EndOfYear:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "end of next year";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "end of this year";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "the end of last year";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + "the end of the year " + dateSelection.NumberOfPeriods +
					       " year ago";
				break;

			// For Days, 0 gives "today", 1 "yesterday" and 5 "5 days ago".
			case TimeVariableEnum.Days:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "tomorrow";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "yesterday";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + dateSelection.NumberOfPeriods + " days ago";
				break;

			// For Weeks, Months and Years a count of 0 is worded as "today", the same as for Days.
			case TimeVariableEnum.Weeks:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "one week in future";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "one week ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + dateSelection.NumberOfPeriods + " weeks ago";
				break;

			case TimeVariableEnum.Months:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "one month in future";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "one month ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + dateSelection.NumberOfPeriods + " months ago";
				break;

			case TimeVariableEnum.Years:
				if ( dateSelection.NumberOfPeriods == -1 )
					return selectedText + typeText + dateText + "one year in future";
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + dateText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + dateText + "one year ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + dateText + dateSelection.NumberOfPeriods + " years ago";
				break;
		}

		// Reached for values below -1 and for a Variable not handled above, such as NotUsed.
		return null;
	}

	/// <summary>
	/// Variant wording that says "on or before" the bound. It has no branch for -1, so negative
	/// NumberOfPeriods values return null.
	/// </summary>
	private static string TextBasedOnEndDateSelection( DateSelection dateSelection, string selectedText, string typeText )
	{
		if ( dateSelection == null )
			return null;
		// The end bound is phrased as inclusive, while TextBasedOnOneDateSelection says "before".
		var startEndText = "on or before ";

		if ( dateSelection.Time.HasValue == true )
			return selectedText + typeText + startEndText + ModelToEnglishHelper.ShowValue( dateSelection.Time.Value );

		switch ( dateSelection.Variable )
		{
			case TimeVariableEnum.StartOfWeek:

				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "start of this week";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the start of last week";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the start of the week " +
					       dateSelection.NumberOfPeriods + " weeks ago";
				break;

			case TimeVariableEnum.StartOfMonth:

				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "start of this month";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the start of last month";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the start of the month " +
					       dateSelection.NumberOfPeriods + " month ago";
				break;

			case TimeVariableEnum.StartOfYear:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "start of this year";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the start of last year";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the start of the year " +
					       dateSelection.NumberOfPeriods + " year ago";
				break;

			case TimeVariableEnum.EndOfWeek:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "end of this week";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the end of last week";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the end of the week " + dateSelection.NumberOfPeriods +
					       " weeks ago";
				break;

			case TimeVariableEnum.EndOfMonth:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "end of this month";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the end of last month";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the end of the month " + dateSelection.NumberOfPeriods +
					       " month ago";
				break;

			case TimeVariableEnum.EndOfYear:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "end of this year";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "the end of last year";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + "the end of the year " + dateSelection.NumberOfPeriods +
					       " year ago";
				break;

			case TimeVariableEnum.Days:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "yesterday";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + dateSelection.NumberOfPeriods + " days ago";
				break;

			case TimeVariableEnum.Weeks:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "one week ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + dateSelection.NumberOfPeriods + " weeks ago";
				break;

			case TimeVariableEnum.Months:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "one month ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + dateSelection.NumberOfPeriods + " months ago";
				break;

			case TimeVariableEnum.Years:
				if ( dateSelection.NumberOfPeriods == 0 )
					return selectedText + typeText + startEndText + "today";
				if ( dateSelection.NumberOfPeriods == 1 )
					return selectedText + typeText + startEndText + "one year ago";
				if ( dateSelection.NumberOfPeriods > 1 )
					return selectedText + typeText + startEndText + dateSelection.NumberOfPeriods + " years ago";
				break;
		}

		return null;
	}

	/// <summary>
	/// Returns a new view over the same CaseTable holding the matching cases, or the non-matching
	/// ones when RemoveFilter is true. The Events type returns its own rebuilt view instead.
	/// </summary>
	public SuperCaseView Filter( SuperCaseView caseView )
	{
		if ( caseView == null )
			throw new ArgumentNullException( nameof(caseView) );
		// An empty view is returned as is, not copied, and UsedStartDate and UsedEndDate keep
		// their previous values.
		if ( caseView.Rows.Count == 0 )
			return caseView;
		// Created before filtering so the null-rows path below can return it empty.
		var returnValue = new SuperCaseView( caseView.CaseTable );

		DateTime startDate;
		DateTime endDate;
		IEnumerable<SuperCaseRow> rows = null;

		// A selection with no Time and Variable NotUsed resolves to null here, so it counts as
		// unset.
		UsedStartDate = StartDateSelection == null ? null : GetActualDate( StartDateSelection, caseView );
		UsedEndDate = EndDateSelection == null ? null : GetActualDate( EndDateSelection, caseView );

		// At least one bound must resolve; a filter whose selections are both unset or NotUsed
		// throws.
		if ( UsedStartDate == null && UsedEndDate == null )
			throw new FilterErrorException( "Start or End date must be set" );

		// A missing bound becomes MinValue or MaxValue, but the query methods branch on
		// UsedStartDate and UsedEndDate and never compare against these extremes for a missing
		// bound.
		startDate = UsedStartDate == null ? DateTime.MinValue : UsedStartDate.Value;
		endDate = UsedEndDate == null ? DateTime.MaxValue : UsedEndDate.Value;

		switch ( FilterType )
		{
			case ETimeFilterType.Contained:
				rows = ContainedFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Intersecting:
				rows = InterSectingFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Started:
				rows = StartedFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Completed:
				rows = CompletedFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Activity:
				rows = ActivityFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Attribute:
				rows = AttributeFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Active:
				rows = ActiveFilter( caseView, startDate, endDate );
				break;

			case ETimeFilterType.Events:
				// Events returns the rebuilt view directly, so RemoveFilter has no effect for this
				// type.
				return EventFilter( caseView, startDate, endDate );
		}

		// rows stays null only for a FilterType not handled in the switch, which gives an empty
		// view.
		if ( rows == null ) return returnValue;
		// we now need to ether include or remove results
		if ( RemoveFilter )
		{
			// Except keeps input rows absent from the matches, with duplicates removed. The
			// deferred queries run here or in ToArray below, not when they were built.
			var negativeRows = caseView.Rows.Except( rows );
			returnValue.Rows.AddRange( negativeRows.ToArray() );
		}
		else
		{
			returnValue.Rows.AddRange( rows.ToArray() );
		}

		return returnValue;
	}

	/// <summary>
	/// Keeps cases whose DateTime attribute lies within the bounds. A case-level column is read
	/// from the case row; otherwise the case matches when any of its events for ActivityName holds
	/// a date in range.
	/// </summary>
	private IEnumerable<SuperCaseRow> AttributeFilter( SuperCaseView caseView, DateTime startDate,
		DateTime endDate )
	{
		if ( string.IsNullOrEmpty( AttributeName ) )
			throw new FilterErrorException( "AttributeName must be set" );

		if ( caseView.HasColumn( AttributeName ) == false )
			throw new FilterWarningException( AttributeName + " attribute can't be found" );

		IEnumerable<SuperCaseRow> rows;
		// When the column is null or not case-sourced, the event-based branches are used.
		var column = caseView.Log.GetColumn( AttributeName );
		if ( UsedEndDate == null )
		{
			// The start-only case: values that are not DateTime become null through the as cast
			// and are skipped.
			if ( column != null && column.Source == SourceEnum.Case )
			{
				rows = from c in caseView.Rows
					let time = c.GetValue( AttributeName ) as DateTime?
					where time != null && time >= startDate
					select c;
			}
			else
			{
				// Event values are compared through dynamic here, and only events whose Activity
				// equals ActivityName are tested.
				rows = from c in caseView.Rows
					where ( from p in c.Events
						where p.Activity == ActivityName && ( dynamic ) p.GetValue( AttributeName ) != null &&
						      ( dynamic ) p.GetValue( AttributeName ) >= startDate
						select p ).Any()
					select c;
			}
		}
		else if ( UsedStartDate == null )
		{
			if ( column != null && column.Source == SourceEnum.Case )
			{
				rows = from c in caseView.Rows
					let time = c.GetValue( AttributeName ) as DateTime?
					where time != null && time.Value.Date <= endDate
					select c;
			}
			else
			{
				// The end bound compares only the date part, so an event at 15:00 on the end day
				// still matches an end date at midnight.
				rows = from c in caseView.Rows
					where ( from p in c.Events
						where p.Activity == ActivityName &&
						      p.GetValue( AttributeName ) is DateTime &&
						      ( (DateTime) ( dynamic ) p.GetValue( AttributeName ) ).Date <= endDate
						select p ).Any()
					select c;
			}
		}
		else
		{
			if ( column != null && column.Source == SourceEnum.Case )
			{
				rows = from c in caseView.Rows
					let time = c.GetValue( AttributeName ) as DateTime?
					where time != null && time >= startDate && time.Value.Date <= endDate
					select c;
			}
			else
			{
				rows = from c in caseView.Rows
					where ( from p in c.Events
						where p.Activity == ActivityName && p.GetValue( AttributeName ) is DateTime
						      && (DateTime) ( dynamic ) p.GetValue( AttributeName ) >= startDate &&
						      ( (DateTime) ( dynamic ) p.GetValue( AttributeName ) ).Date <= endDate
						select p ).Any()
					select c;
			}
		}

		return rows;
	}

	/// <summary>
	/// Keeps cases with at least one event named ActivityName whose timestamp is in range. The
	/// start bound compares the full TimeRaw and the end bound only its date.
	/// </summary>
	private IEnumerable<SuperCaseRow> ActivityFilter( SuperCaseView caseView, DateTime startDate,
		DateTime endDate )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			rows = from c in caseView.Rows
				where ( from p in c.Events where p.Activity == ActivityName && p.TimeRaw >= startDate select p ).Any()
				select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows
				where ( from p in c.Events where p.Activity == ActivityName && p.TimeRaw.Date <= endDate select p ).Any()
				select c;
		}
		else
		{
			rows = from c in caseView.Rows
				where ( from p in c.Events
					where p.Activity == ActivityName && p.TimeRaw >= startDate && p.TimeRaw.Date <= endDate
					select p ).Any()
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Filters individual events from every case instead of whole cases, then builds a new case
	/// view from the surviving event rows.
	/// </summary>
	private SuperCaseView EventFilter( SuperCaseView caseView, DateTime startDate, DateTime endDate )
	{
		IEnumerable<SuperEventRow> rows;
		if ( UsedEndDate == null )
		{
			rows = caseView.GetAllEvents().Where( e => e.TimeRaw >= startDate );
		}
		else if ( UsedStartDate == null )
		{
			rows = caseView.GetAllEvents().Where( e => e.TimeRaw.Date <= endDate );
		}
		else
		{
			rows = caseView.GetAllEvents().Where( e => e.TimeRaw >= startDate && e.TimeRaw.Date <= endDate );
		}

		// The view is generated from the log of the input's CaseTable, not added to a copy of
		// caseView.
		return caseView.CaseTable.Log.GenerateCaseViewFromEventRows( rows, false );
	}

	/// <summary>
	/// Keeps cases whose span overlaps the range. With one bound missing this reduces to an end
	/// time after the start, or a start date on or before the end.
	/// </summary>
	private IEnumerable<SuperCaseRow> ActiveFilter( SuperCaseView caseView, DateTime startDate, DateTime endDate )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseEndTime() >= startDate select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseStartTime().Date <= endDate select c;
		}
		else
		{
			// A case matches if its end falls in range, its start falls in range, or it spans the
			// whole range. For example a case running from day 1 to day 10 with a range of day 3
			// to day 5 has neither endpoint inside but passes the third test.
			rows = from c in caseView.Rows
				where
					c.CalcCaseEndTime() >= startDate && c.CalcCaseEndTime().Date <= endDate
					|| c.CalcCaseStartTime() >= startDate && c.CalcCaseStartTime().Date <= endDate
					|| c.CalcCaseStartTime() <= startDate && c.CalcCaseEndTime() >= endDate
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Selects by case end time only: from the start bound, up to the end date inclusive, or both.
	/// </summary>
	private IEnumerable<SuperCaseRow> CompletedFilter( SuperCaseView caseView, DateTime startDate, DateTime endDate )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseEndTime() >= startDate select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseEndTime().Date <= endDate select c;
		}
		else
		{
			rows = from c in caseView.Rows
				where c.CalcCaseEndTime() >= startDate && c.CalcCaseEndTime().Date <= endDate
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Selects by case start time only; like the other filters, it compares the end bound against
	/// the date part.
	/// </summary>
	private IEnumerable<SuperCaseRow> StartedFilter( SuperCaseView caseView, DateTime startDate, DateTime endDate )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseStartTime() >= startDate select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseStartTime().Date <= endDate select c;
		}
		else
		{
			rows = from c in caseView.Rows
				where c.CalcCaseStartTime() >= startDate && c.CalcCaseStartTime().Date <= endDate
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Same overlap tests as ActiveFilter, except that the spanning test compares the date part of
	/// the case end against endDate.
	/// </summary>
	private IEnumerable<SuperCaseRow> InterSectingFilter( SuperCaseView caseView, DateTime startDate,
		DateTime endDate )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			rows = from c in caseView.Rows
				where
					c.CalcCaseEndTime() >= startDate
				select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows
				where
					c.CalcCaseStartTime().Date <= endDate
				select c;
		}
		else
		{
			// For a range of day 3 to day 5, a case from day 4 to day 8 passes the second test
			// because its start falls inside, though its end does not.
			rows = from c in caseView.Rows
				where
					c.CalcCaseEndTime() >= startDate && c.CalcCaseEndTime().Date <= endDate
					|| c.CalcCaseStartTime() >= startDate && c.CalcCaseStartTime().Date <= endDate
					|| c.CalcCaseStartTime() <= startDate && c.CalcCaseEndTime().Date >= endDate
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Keeps cases lying wholly inside the range, comparing the date part of both the case start
	/// and the case end.
	/// </summary>
	private IEnumerable<SuperCaseRow> ContainedFilter( SuperCaseView caseView, DateTime startTime,
		DateTime endTime )
	{
		IEnumerable<SuperCaseRow> rows;
		if ( UsedEndDate == null )
		{
			// EventCount > 0 is required only in this start-only branch.
			rows = from c in caseView.Rows where c.EventCount > 0 && c.CalcCaseStartTime().Date >= startTime select c;
		}
		else if ( UsedStartDate == null )
		{
			rows = from c in caseView.Rows where c.CalcCaseEndTime().Date <= endTime select c;
		}
		else
		{
			// beginTime is computed once for the start test. For a midnight start bound, a case
			// beginning at 10:00 on the start day passes because only its date is compared.
			rows = from c in caseView.Rows
				let beginTime = c.CalcCaseStartTime()
				where beginTime.Date >= startTime && c.CalcCaseEndTime().Date <= endTime
				select c;
		}

		return rows;
	}

	/// <summary>
	/// Converts a selection into one date. An explicit Time wins; NotUsed gives null; otherwise the
	/// date is taken relative to the log's current date and moved by PeriodsToAdd, where positive
	/// values move forward.
	/// </summary>
	public static DateTime? GetActualDate( DateSelection timeVariable, SuperCaseView caseView )
	{
		if ( timeVariable == null )
			return null;

		// The time component of an explicit Time is dropped, so only its day is used.
		if ( timeVariable.Time != null ) return timeVariable.Time.Value.Date;

		if ( timeVariable.Variable == TimeVariableEnum.NotUsed )
			return null;

		// Every relative selection is anchored on the date the log reports as current, not on the
		// machine clock.
		var start = caseView.Log.GetCompanyCurrentDate();

		switch ( timeVariable.Variable )
		{
			// Weeks run Monday to Sunday: StartOfWeek walks back to Monday and EndOfWeek forward
			// to Sunday.
			case TimeVariableEnum.StartOfWeek:
				var date = StartOfWeek( start );
				// PeriodsToAdd counts whole weeks; -1 moves seven days back to the previous
				// Monday.
				return date.AddDays( 7 * timeVariable.PeriodsToAdd );

			case TimeVariableEnum.StartOfMonth:
				var month = StartOfMonth( start );
				return month.AddMonths( timeVariable.PeriodsToAdd );

			case TimeVariableEnum.StartOfYear:
				var year = StartOfYear( start );
				return year.AddYears( timeVariable.PeriodsToAdd );

			case TimeVariableEnum.EndOfWeek:
				var endDate = EndOfWeek( start );
				return endDate.AddDays( 7 * timeVariable.PeriodsToAdd );

			case TimeVariableEnum.EndOfMonth:
				// The month is shifted before its end is taken so the result is always the last
				// day. From a current day in April with PeriodsToAdd 1, May gives day 31, whereas
				// shifting April's last day by one month would give day 30 of May.
				return EndOfMonth( start.AddMonths( timeVariable.PeriodsToAdd ) );

			case TimeVariableEnum.EndOfYear:
				var endOfYear = EndOfYear( start );
				// Shifting the last day of a year by whole years always lands on the last day of
				// that year, so here the order does not matter.
				return endOfYear.AddYears( timeVariable.PeriodsToAdd );

			// Days, Weeks, Months and Years are plain offsets from the current date and keep
			// whatever time it carries.
			case TimeVariableEnum.Days:
				return start.AddDays( timeVariable.PeriodsToAdd );

			case TimeVariableEnum.Weeks:
				return start.AddDays( 7 * timeVariable.PeriodsToAdd );

			case TimeVariableEnum.Months:
				return start.AddMonths( timeVariable.PeriodsToAdd );

			case TimeVariableEnum.Years:
				return start.AddYears( timeVariable.PeriodsToAdd );

			default:
				throw new FilterErrorException( "Unknown TimeVariableEnum" );
		}
	}

	/// <summary>
	/// Goes to the following year, takes its first day and steps back one day, giving the last day
	/// of start's year at midnight.
	/// </summary>
	private static DateTime EndOfYear( DateTime start )
	{
		var nextYear = start.AddYears( 1 );
		var endOfYear = new DateTime( nextYear.Year, 1, 1 );
		return endOfYear.AddDays( -1 );
	}

	/// <summary>
	/// Takes the first day of the following month and steps back one day, so the result is day 28,
	/// 29, 30 or 31 of start's month at midnight.
	/// </summary>
	private static DateTime EndOfMonth( DateTime start )
	{
		var nextMonth = start.AddMonths( 1 );
		var firstOfNextMonth = new DateTime( nextMonth.Year, nextMonth.Month, 1 );
		var lastOfThisMonth = firstOfNextMonth.AddDays( -1 );

		return lastOfThisMonth;
	}

	/// <summary>
	/// Steps forward one day at a time, at most six steps; a Sunday input returns the same day with
	/// its time dropped.
	/// </summary>
	private static DateTime EndOfWeek( DateTime start )
	{
		while ( start.DayOfWeek != DayOfWeek.Sunday )
			start = start.AddDays( 1 );
		return start.Date;
	}

	/// <summary>
	/// Steps back one day at a time to Monday, at most six steps, and drops the time.
	/// </summary>
	private static DateTime StartOfWeek( DateTime start )
	{
		while ( start.DayOfWeek != DayOfWeek.Monday )
			start = start.AddDays( -1 );
		return start.Date;
	}

	private static DateTime StartOfMonth( DateTime start )
	{
		return new DateTime( start.Year, start.Month, 1 );
	}

	private static DateTime StartOfYear( DateTime start )
	{
		return new DateTime( start.Year, 1, 1 );
	}

	/// <summary>
	/// Names of the same DateTime columns that GetValidDateAttribute returns, in the same order.
	/// </summary>
	public static string[] GetValidDateAttributeNames( SuperCaseView caseView )
	{
		return GetValidDateAttribute( caseView ).Select( a => a.ColumnName ).ToArray();
	}

	/// <summary>
	/// Lists every log column with DataType DateTime; ValidateAndSuggest matches AttributeName only
	/// against these.
	/// </summary>
	public static SuperColumn[] GetValidDateAttribute( SuperCaseView caseView )
	{
		return caseView.Log.GetAllColumns().Where( column => column.DataType == TypeEnum.DateTime ).ToArray();
	}

	/// <summary>
	///     Generate a text based version of the filter operator.
	/// </summary>
	/// <returns></returns>
	public string SaveSettingsToString()
	{
		// Serializes this instance, including the read-only UsedStartDate and UsedEndDate outputs.
		return ValdetorJson.SerializeObject( this );
	}

	/// <summary>
	///     Load filter operator settings from text based string.
	/// </summary>
	/// <param name="text"></param>
	public void LoadSettingsFromText( string text )
	{
		// Reads into a temporary instance and copies only the six settings, so UsedStartDate,
		// UsedEndDate and the event subscribers of this instance are untouched.
		var newSelf = JsonConvert.DeserializeObject<FilterDate>( text );
		if ( newSelf == null )
			throw new FilterErrorException( "Failed to deserialize FilterDate settings" );
		// Selections are assigned from the temporary instance, not copied field by field.
		StartDateSelection = newSelf.StartDateSelection;
		EndDateSelection = newSelf.EndDateSelection;
		FilterType = newSelf.FilterType;
		ActivityName = newSelf.ActivityName;
		AttributeName = newSelf.AttributeName;
		RemoveFilter = newSelf.RemoveFilter;
	}

	/// <summary>
	///     Safely fire the progress event.
	/// </summary>
	/// <param name="percent"></param>
	public void SafelyFireProgressEvent( int percent )
	{
		// Exceptions thrown by handlers are logged and not passed on, so progress reporting never
		// stops a filter run.
		try
		{
			// Values above 100 are clamped; negative values are passed on unchanged.
			if ( percent > 100 )
				percent = 100;
			ProgressEvent?.Invoke( this, percent );
		}
		catch ( Exception exception )
		{
			// The null-coalescing keeps a null message from being passed to the logger.
			Log.Error( exception, exception.Message ?? "" );
		}
	}

	/// <summary>
	///     Return valid activity info's from the cases
	/// </summary>
	/// <param name="caseView">The cases that will be used to return the list of the names</param>
	/// <returns></returns>
	public static SuperActivityInfo[] GetValidActivityInfos( SuperCaseView caseView )
	{
		// Delegates to the view, so the candidate activities for ValidateAndSuggest come from the
		// cases in caseView.
		return caseView.GetAllActivityInfos();
	}
}
