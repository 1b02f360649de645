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
    /// Used to calculate the duration statistics of cases
    /// </summary>
    public class CalculatorCaseDurations : CalculatorBase, ICalculator<DurationStats>
    {
        /// <summary>
        /// A null value leaves the working-calendar choice to GetCaseDuration. When set, it
        /// overrides that default.
        /// </summary>
        public bool? UseWorkingCalendar { get; set; }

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
            return "show case duration information";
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
        /// An instance of the DurationStats class
        /// </para>
        /// </returns>
        public DurationStats Calculate(SuperCaseView caseView)
        {
            // An empty view returns default stats with no tables, unlike the populated path, which
            // always sets Tables.
            if (caseView.Rows.Count == 0)
                return new DurationStats();

            var ourStats = new DurationStats();
            var durations = new List<TimeSpan>();
            var events = new List<EventsDuration>();

            // Add data to calc
            foreach (var Case in caseView.Rows)
            {
                if (Case.Events.Any())
                {
                    var duration = Case.GetCaseDuration(UseWorkingCalendar);
                    
                    // Every case that has events contributes its duration to the statistics,
                    // including durations of zero.
                    durations.Add(duration);
                    // Only cases with a positive duration are listed in Durations. The stats can
                    // therefore cover more cases than that list holds.
                    if (duration.TotalSeconds > 0)
                    {
                        events.Add(new EventsDuration()
                        {
                            Case = Case,
                            StartEvent = Case.Events.First(),
                            EndEvent = Case.Events.Last(),
                            UseWorkingCalendar = UseWorkingCalendar,
                        });
                    }
                }
            }
            var values = durations.ToArray();

            // Do the stats calculation
            ourStats.Durations = events.ToArray();
            // Durations is assigned before CalculateStats runs, which keeps the case list in place
            // before the numbers are computed.
            ourStats.CalculateStats(values);

            // Add tables
            var table = new DataTable("Duration Statistics");
            table.Columns.Add("Name", typeof (string));
            table.Columns.Add("Value", typeof (TimeSpan));

            AddRow(table, "Average", ourStats.Mean);
            AddRow(table, "Median", ourStats.Median);
            AddRow(table, "Maximum", ourStats.Max);
            AddRow(table, "Standard Deviation", ourStats.Stdev);
            ourStats.Tables = new DataTable[] { table };

            // Return results
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            return ourStats;
        }

        private static void AddRow(DataTable table, string name, object value)
        {
            var newRow = table.NewRow();

            newRow[0] = name;
            // The Value column is typed TimeSpan, so each statistic passed in must be a TimeSpan
            // or DBNull.
            newRow[1] = value;

            table.Rows.Add(newRow);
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
            // Blank text keeps the current setting. Text that does not deserialize throws instead.
            if (string.IsNullOrWhiteSpace(text))
                return;

            var settings = JsonConvert.DeserializeObject<CalculatorCaseDurations>(text);

            if (settings == null)
            {
                throw new ArgumentException("Failed to deserialize CalculatorCaseDurations settings");
            }

            UseWorkingCalendar = settings.UseWorkingCalendar;
        }
    }
}
