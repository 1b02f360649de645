using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using model = valdetor.Engine.Model;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Count
{
    /// <summary>
    /// Counts the events of each activity per period (day by default): one row per period and
    /// activity with the event count, ordered by period and then activity.
    /// </summary>
    public class CalculatorActivityCountByPeriod : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>The length of a period; a unit that is not a calendar unit counts per day.</summary>
        public TimeSpanDurationTypeEnum TimeSpanDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

        public CalculatorResult IsCaseViewValid(model.Super.SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(model.Super.SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(model.Super.SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(model.Super.SuperCaseView caseView)
        {
            var table = new DataTable
            {
                Columns = { { "Date", typeof(DateTime) }, { "Activity", typeof(string) }, { "Count", typeof(long) } }
            };

            var counts = from event_ in caseView.GetAllEvents()
                         group event_ by new { Date = PeriodStart(event_.Time), event_.Activity } into grp
                         orderby grp.Key.Date, grp.Key.Activity
                         select new { grp.Key.Date, grp.Key.Activity, Count = (long)grp.Count() };

            foreach (var item in counts)
            {
                table.Rows.Add(item.Date, item.Activity, item.Count);
            }

            try { ProgressEvent?.Invoke(100); } catch (Exception error) { Log.Error(error, error.Message ?? ""); }

            return new CalculatorOutputBase(GetType().Name, null, table);
        }

        private DateTime PeriodStart(DateTime time)
        {
            switch (TimeSpanDurationType)
            {
                case TimeSpanDurationTypeEnum.Seconds: return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                case TimeSpanDurationTypeEnum.Minutes: return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0);
                case TimeSpanDurationTypeEnum.Hours: return new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0);
                case TimeSpanDurationTypeEnum.Weeks: return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                case TimeSpanDurationTypeEnum.Months: return new DateTime(time.Year, time.Month, 1);
                case TimeSpanDurationTypeEnum.Years: return new DateTime(time.Year, 1, 1);
                default: return time.Date;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<CalculatorActivityCountByPeriod>(text);
            if (settings != null)
            {
                TimeSpanDurationType = settings.TimeSpanDurationType;
            }
        }
    }
}
