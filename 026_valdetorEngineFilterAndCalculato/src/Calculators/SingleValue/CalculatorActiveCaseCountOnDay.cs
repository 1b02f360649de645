/*
 * Counts the cases that are open on a given day: a case counts when it has events, the first event
 * in its list falls on or before that day and the last one on or after it. The day comes from the
 * constructor or the Date property. Validation always succeeds and no settings are kept.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    /// <summary>
    /// CalculatorActiveCaseCountOnDay - which counts how many cases have events on or before this day and have events on or after this day, in other words counts open cases.
    /// </summary>
    public class CalculatorActiveCaseCountOnDay : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public CalculatorActiveCaseCountOnDay()
        {
        }

        public CalculatorActiveCaseCountOnDay(DateTime date)
        {
            Date = date;
        }

        /// <summary>
        /// Date - which day you want to calculate the case counts on
        /// </summary>
        public DateTime Date
        {
            get;
            set;
        }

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

        public CalculatorOutputBase Calculate(SuperCaseView logView)
        {
            // The delegate captures this local, and the Where query is lazy, so the filtering only
            // runs at Count() below, after progress has already been reported as 100.
            var actualDate = Date;

            var filteredView = logView.Rows.Where(
                delegate (SuperCaseRow c)
                {
                    if (c.EventCount > 0)
                    {
                        // Only event times are cut to their day while Date is used as given, so a
                        // Date later than midnight leaves out cases whose last event is on that
                        // same day. Example with Date at midnight of day 10: a case spanning days
                        // 3 to 12 counts, one spanning days 3 to 9 does not.
                        if (c.Events.First().Time.Date <= actualDate)
                        {
                            if (c.Events.Last().Time.Date >= actualDate)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                });

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                // A failing progress handler is only logged, so the count is still returned.
                Log.Error(ex, $"{ex.Message}");
            }

            return new CalculatorOutputBase("CalculatorActiveCaseCountOnDay", filteredView.Count());
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Date is not saved, so loading settings leaves Date unchanged.
        /// </summary>
        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
