using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
    /// <summary>
    /// Returns all the cases which completed in the past couple of months, either Fully Contained in the time period, or possible contained in the months.
    /// </summary>
    public class FilterPastMonths : IFilter
    {
        /// <summary>
        /// Returns all the cases which completed in the past couple of months, either Fully Contained in the time period, or possible contained in the months.
        /// </summary>
        /// <param name="numberOfMonths">The number of months to go back and filter on.</param>
        /// <param name="onlyCompletedMonths">If this is true, only the completed months will be taken, if it is not the months to filter are measured from the latest date found in the data file.</param>
        /// <param name="filterType">Defined the types of cases which will be filtered</param>
        public FilterPastMonths(int numberOfMonths, bool onlyCompletedMonths, ETimeFilterType filterType = ETimeFilterType.Contained)
        {
            // Zero or a negative count would give an empty or reversed window, so it is rejected
            // here. The parameterless constructor used for deserialization does not run this
            // check.
            if (numberOfMonths <= 0)
            {
                throw new System.ArgumentOutOfRangeException("numberOfMonths", "numberOfMonths must be greater than 0");
            }

            NumberOfMonths = numberOfMonths;
            OnlyCompletedMonths = onlyCompletedMonths;
            FilterType = filterType;
        }

        /// <summary>
        /// Returns all the cases which completed in the past couple of months, either Fully Contained in the time period, or possible contained in the months.
        /// </summary>
        public FilterPastMonths()
        {
        }


        #region IFilter

        /// <summary>
        /// The event that allows the filter to communicate the progress
        /// </summary>
        public event FilterProgressChangedEventHandler ProgressEvent;


        /// <summary>
        /// The number of months to filter on.
        /// </summary>
        public int NumberOfMonths { get; set; }

        /// <summary>
        /// Defines if the filter only uses full months, or a number of months starting from the lates date in the data.
        /// </summary>
        public bool OnlyCompletedMonths { get; set; }

        /// <summary>
        /// Defined the types of cases that match the filter.
        /// </summary>
        public ETimeFilterType FilterType { get; set; }

        /// <summary>
        /// Converts the filter into an english string.
        /// </summary>
        /// <param name="caseView">The case view used to make conversions for translations.</param>
        /// <returns>The string with the english translation of the filter.</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return (null);
        }


        /// <summary>
        /// Determines if the filter is valid and suggests a new filter if required.
        /// </summary>
        /// <param name="caseView">The filter used to validate the filtration object details.</param>
        /// <returns>A ValidationReturn object.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// The main code that does the filtration
        /// </summary>
        /// <param name="caseView">The source case view to be filtered</param>
        /// <returns>A filtered case view</returns>
        public SuperCaseView Filter(SuperCaseView caseView)
        {
            if (caseView == null)
            {
                throw new System.ArgumentNullException("caseView");
            }
            // An empty view is returned as the same instance, not as a copy.
            if (caseView.Rows.Count == 0)
            {
                return caseView;
            }

            DateTime startdate;
            DateTime enddate;

            // This is the newest event across all cases. It is null only when no case has any
            // event, and that case returns an empty view.
            var maxDate = caseView.GetAllEvents().OrderByDescending(p => p.Time).FirstOrDefault();
            if (maxDate == null)
            {
                return new SuperCaseView(caseView.CaseTable);
            }

            var lastDateRow = maxDate.Time.Date;
            var todaysDate = caseView.Log.GetCompanyCurrentDate();
            // The reference date is the earlier of the last event's date and the current date, so
            // a log ending in the past is measured from its own end.
            DateTime referenceDate = todaysDate;
            if (lastDateRow < todaysDate)
            {
                referenceDate = lastDateRow;
            }

            // last month
            if (OnlyCompletedMonths)
            {
                // Adding a day changes the month only when the reference date is the last day of
                // its month.
                if (referenceDate.Month != referenceDate.AddDays(1).Month)
                {
                    // today was already the end of the month
                    startdate = referenceDate;
                }
                else
                {
                    // today is not the end of the month, find the end of the previous month
                    DateTime t = new DateTime(referenceDate.Year, referenceDate.Month, 1);
                    startdate = t.AddDays(-1);
                }

                // Example: reference 15 March, 3 months. startdate is the last day of February and
                // enddate is 1 December, which covers December, January and February in full.
                enddate = new DateTime(startdate.Year, startdate.Month, 1).AddMonths(-(NumberOfMonths - 1));
            }
            else
            {
                startdate = referenceDate;
                // Example: reference 20 May, 2 months. enddate is 21 March, giving a window of two
                // months that ends on the reference date.
                enddate = startdate.AddMonths(-NumberOfMonths).AddDays(1);
            }

            // enddate is the earlier bound and startdate the later one, so they are passed in that
            // order.
            FilterDateRange filter = new FilterDateRange(enddate, startdate, FilterType);

            return filter.Filter(caseView);
        }

        #endregion


        #region Settings

        /// <summary>
        /// Saves the filter settings to a json string
        /// </summary>
        /// <returns>Returns a string containing the Filter settings as a json string</returns>
        public string SaveSettingsToString()
        {
            return valdetor.Engine.Helpers.ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Loads the filter settings from a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns>Returns a filter object with the filter set according to the Json string</returns>
        public void LoadSettingsFromText(string text)
        {
            var deserializedObject = Newtonsoft.Json.JsonConvert.DeserializeObject<FilterPastMonths>(text);
            if (deserializedObject == null)
            {
                throw new valdetor.Types.ValdetorEngineException("Failed to deserialize FilterPastMonths settings");
            }
            // Only the settings are copied, so this instance keeps its own ProgressEvent
            // subscribers.
            NumberOfMonths = deserializedObject.NumberOfMonths;
            OnlyCompletedMonths = deserializedObject.OnlyCompletedMonths;
            FilterType = deserializedObject.FilterType;
        }
        #endregion

        #region Events

        /// <summary>
        /// Fires a progress event, ensuring the percent is at maximum 100, and catches any exceptions thrown
        /// </summary>
        /// <param name="percent">The percentage complete for the filter</param>
        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                if (percent > 100)
                {
                    percent = 100;
                }
                // Percent is capped at 100 before the handlers are called, and handler exceptions
                // are logged below.
                ProgressEvent?.Invoke(this, percent);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, ex.Message ?? "");
            }
        }
        #endregion

    }
}
