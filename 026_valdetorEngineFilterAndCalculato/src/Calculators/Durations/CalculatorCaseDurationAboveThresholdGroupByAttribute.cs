using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using valdetor.Engine.Model.Calendar;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Durations
{
    /// <summary>
    /// Used to calculate the number of cases that exceed a duration threshold grouped by a particular case attribute
    /// </summary>
    public class CalculatorCaseDurationAboveThresholdGroupByAttribute : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// The threshold the case duration will be compared with
        /// </summary>
        public TimeSpan DurationThreshold { get; set; }

        /// <summary>
        /// Overrride the default working calendar setting
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

        /// <summary>
        /// Gets or sets the duration threshold in days when a case is considered delayed.
        /// </summary>
        public double DurationThresholdInDays { get => DurationThreshold.TotalDays; set => DurationThreshold = TimeSpan.FromDays(value); }

        /// <summary>
        /// Gets or sets the duration threshold in hours when a case is considered delayed.
        /// </summary>
        public double DurationThresholdInHours { get => DurationThreshold.TotalHours; set => DurationThreshold = TimeSpan.FromHours(value); }

        /// <summary>
        /// Attribute used to group the results when determining what cases are delayed
        /// </summary>
        public string GroupByAttributeName { get; set; } = string.Empty;

    	/// <summary>
    	/// Event at occurs when progress has been changed.
    	/// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Performs the calculation.
        /// </summary>
        /// <param name="caseView" type="valdetor.Engine.Model.Super.SuperCaseView">
        /// <para>
        /// Used to restrict the set of cases selected for the calculation.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// An instance of the valdetor.Engine.FilterAndCalculator.CalculatorOutputBase class
        /// </para>
        /// </returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {

            var log = caseView.CaseTable.Log;
            // An attribute can be both a case column and an event column. The event branch is
            // checked first, so an event column wins.
            var IsCase = log.IsCaseColumn(GroupByAttributeName);
            var IsEvent = log.IsEventColumn(GroupByAttributeName);

            // A case qualifies when the time from its first to its last event is at least
            // DurationThreshold; a duration exactly equal to the threshold counts. Cases with no
            // events are excluded before their duration is measured. The query is deferred and
            // runs inside the grouping query below.
            var casesQuery = from Case in caseView.Rows
                             where Case.Events.Any() &&
                             WorkingCalendarCalculator.CalculateExactDuration(Case.Events.First().Time, Case.Events.Last().Time, log, UseWorkingCalendar) >= DurationThreshold
                             select Case;

            // Create results table
            var resultsTable = new DataTable();
            // A null or empty GroupByAttributeName reaches this column name without any earlier
            // check.
            resultsTable.Columns.Add(GroupByAttributeName, typeof(string));
            resultsTable.Columns.Add("Case Count", typeof(int));

            // For an event attribute, only the value on each case's first event is used to place
            // the case in a group.
            if (IsEvent)
            {
                // Query for a case/event attribute
                var query = from grp in
                                from Case in casesQuery
                                group Case by Case.Events.First().GetValue(GroupByAttributeName)
                                orderby grp.Count() descending
                                select new 
                                {
                                    Name = grp.Key,
                                    Count = grp.Count()
                                };
                
                foreach (var item in query)
                {
                    var newRow = resultsTable.NewRow();
                    // The group key is written into a string column. A null key may need DBNull,
                    // which the StartsWith calculator supplies and this code does not.
                    newRow[0] = item.Name;
                    newRow[1] = item.Count;
                    resultsTable.Rows.Add(newRow);
                }
            }
            else if (IsCase)
            {
                // Query for a case attribute
                var query = from grp in
                                from Case in casesQuery
                                group Case by Case.GetValue(GroupByAttributeName)
                                orderby grp.Count() descending
                                select new 
                                {
                                    Name = grp.Key,
                                    Count = grp.Count()
                                };

                foreach (var item in query)
                {
                    var newRow = resultsTable.NewRow();
                    newRow[0] = item.Name;
                    newRow[1] = item.Count;
                    resultsTable.Rows.Add(newRow);
                }
            }
            else
            {
                // This is thrown for a name that is neither a case column nor an event column,
                // including the default empty string.
                throw new ArgumentException("The attribute: " + GroupByAttributeName + " doesn't exist");
            }
            
            // Return results
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            // Unlike the frequency calculators, the output is named with the full type name,
            // namespace included.
            return new CalculatorOutputBase(GetType().ToString(), null, resultsTable);
        }

        /// <summary>
        /// Save the settings for the calculator
        /// </summary>
        /// <returns>JSON text serialization</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Load the settings for the calculator
        /// </summary>
        /// <param name="text">Text version saved using the SaveSettingsToString method</param>
        public void LoadSettingsFromText(string text)
        {
            // Only DurationThreshold, GroupByAttributeName and UseWorkingCalendar are copied. The
            // day and hour properties both write DurationThreshold, so whichever of them the JSON
            // sets last decides the value.
            var settings = JsonConvert.DeserializeObject<CalculatorCaseDurationAboveThresholdGroupByAttribute>(text);

            if (settings == null)
            {
                throw new ArgumentException("Failed to deserialize CalculatorCaseDurationAboveThresholdGroupByAttribute settings");
            }

            DurationThreshold = settings.DurationThreshold;
            GroupByAttributeName = settings.GroupByAttributeName;
            UseWorkingCalendar = settings.UseWorkingCalendar;
        }

        /// <summary>
        /// Get a list of the column names that can be used for the group by attribute
        /// </summary>
        /// <param name="caseView">The Case and Event attributes will be listed</param>
        /// <returns>An array of the column names</returns>
        public static string[] GetValidGroupByAttributeNames(SuperCaseView caseView)
        {
            // Case columns are listed before event columns. A name that exists in both places
            // appears twice.
            var Names = new List<string>();

            // Query for a case and event attributes
            foreach (var column in caseView.CaseTable.ColumnList)
            {
                if (!column.Hidden && column.DataType == TypeEnum.String)
                {
                    Names.Add(column.ColumnName ?? string.Empty);
                }
            }

            foreach (var column in caseView.CaseTable.Log.EventTable.ColumnList)
            {
                // The event time column is left out, and only visible string columns are offered.
                if (!column.Hidden && column.ColumnName != caseView.CaseTable.Log.EventTable.TimeColumnName && column.DataType == TypeEnum.String)
                {
                    Names.Add(column.ColumnName ?? string.Empty);
                }
            }
            return Names.ToArray();
        }
    }
}
