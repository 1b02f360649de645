using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Advanced
{
    public class FilterSmallEnds : IFilter
    {
        /// <summary>
        /// Allows definition of the percent of events a day needs to reach to be considered a PM start date
        /// </summary>
        public double StartFactor { get; set; }

        /// <summary>
        /// Allows definition of the percent of events a day needs to reach to be considered a PM end date
        /// </summary>
        public double EndFactor { get; set; }

        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// This filter fine tunes the date range of a log based on the count of events per day.
        /// </summary>
        /// <param name="startFactor">
        /// Used to determine the lower bound of a dataset.
        /// Calculated by taking the mean of event counts per day times the provided value in this feild.
        /// </param>
        /// <param name="endFactor">
        /// Used to determine the upper bound of a dataset.
        /// Calculated by taking the mean of event counts per day times the provided value in this feild.
        /// </param>
        public FilterSmallEnds(double startFactor, double endFactor)
        {
            StartFactor = startFactor;
            EndFactor = endFactor;
        }

        public FilterSmallEnds()
        {
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public SuperCaseView Filter(SuperCaseView sourceView)
        {
            var calculator_EventFrequencyByDay = new Calculators.Frequency.CalculatorEventFrequencyByDay();
            var calculatorOutput = calculator_EventFrequencyByDay.Calculate(sourceView);
            // With no per-day table the log is returned unfiltered instead of failing.
            if (calculatorOutput?.Tables?.Length == 0 || calculatorOutput?.Tables?[0] == null)
                return sourceView;

            EnumerableRowCollection<DataRow>
                enumerableRowCollection = calculatorOutput.Tables[0].AsEnumerable();
            var dailyCounts = enumerableRowCollection.Select(p => p.Field<long>("Count")).ToArray();
            if (dailyCounts.Length == 0)
                return sourceView;

            var mean = SuperStatistics.Mean(dailyCounts.Select(v => (double)v));
            // Both thresholds are multiples of the mean daily event count. With a mean of 200 and
            // a StartFactor of 0.1, the first day with more than 20 events becomes the start.
            var startThreshold = mean * StartFactor;
            var endThreshold = mean * EndFactor;
            // Rows are sorted by date so that First finds the earliest day above the start
            // threshold. First throws if no day exceeds it, for example when the factor is 1 or
            // more and every day has the same count.
            var date = enumerableRowCollection.OrderBy(p => p.Field<DateTime>("Date"))
                .First(p => p.Field<long>("Count") > startThreshold).Field<DateTime>("Date");
            // Last finds the latest day above the end threshold and throws when none does. If that
            // day lies before the start day, the date range runs backwards.
            var value = enumerableRowCollection.OrderBy(p => p.Field<DateTime>("Date"))
                .Last(p => p.Field<long>("Count") > endThreshold).Field<DateTime>("Date");
            // The end is moved forward one day so that events during the last qualifying day are
            // still contained in the range.
            var filterDateRange = new FilterDateRange(date, value.AddDays(1.0), ETimeFilterType.Contained);
            return filterDateRange.Filter(sourceView);
        }

        /// <summary>
        /// Will produce a string that contains all of the settings associated with this particular filter
        /// This allows the filters to be serialized and passed from one system to another
        /// </summary>
        /// <returns>A serialized string object</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Will read the provided text to load the seralized settings for this filter.
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            var filterSmallEnds = JsonConvert.DeserializeObject<FilterSmallEnds>(text);
            if (filterSmallEnds == null) throw new ValdetorEngineException("Failed to deserialize FilterSmallEnds settings");
            StartFactor = filterSmallEnds.StartFactor;
            EndFactor = filterSmallEnds.EndFactor;
        }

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
                Log.Error(ex, ex.Message ?? "");
            }
        }
    }
}
