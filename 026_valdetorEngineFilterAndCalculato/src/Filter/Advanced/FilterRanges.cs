using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Filter.Advanced
{
    public class FilterRanges : IFilter
    {
        /// <summary>
        /// Allows definition of a lower bound for a filter range
        /// </summary>
        public double LowerRangePercent { get; set; }

        /// <summary>
        /// Allows definition of an upper bound for a filter range
        /// </summary>
        public double UpperRangePercent { get; set; }

        public ERangeType ERangeType { get; set; }

        public event FilterProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// This filter includes a subrage of cases based on its exclusive position in the log
        /// </summary>
        /// <param name="lowerRangePercent">A percent between 0 and 1 that defines a lower bound for a range of cases</param>
        /// <param name="upperRangePercent">A percent between 0 and 1 that defines an upper bound for a range of cases</param>
        /// <param name="eRangeType">Defines the method the cases are ordered for the range</param>
        public FilterRanges(double lowerRangePercent, double upperRangePercent, ERangeType eRangeType)
        {
            if (lowerRangePercent < 0.0 || lowerRangePercent > 1.0)
                throw new ArgumentOutOfRangeException("lowerRangePercent", "lowerRangePercent must be between 0.0 - 1.0");
            if (upperRangePercent < 0.0 || upperRangePercent > 1.0)
                throw new ArgumentOutOfRangeException("upperRangePercent", "upperRangePercent must be between 0.0 - 1.0");
            // An equal lower and upper bound is rejected, so a constructed filter always spans a
            // non-empty percentage range.
            if (lowerRangePercent >= upperRangePercent)
                throw new ArgumentException("upperRangePercent must be greater than lowerRangePercent");
            LowerRangePercent = lowerRangePercent;
            UpperRangePercent = upperRangePercent;
            ERangeType = eRangeType;
        }

        /// <summary>
        /// This constructor serves JSON deserialization and leaves both bounds at zero, which the
        /// other constructor would reject. The bounds are not checked again before filtering.
        /// </summary>
        public FilterRanges()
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
            SuperCaseView result;
            switch (ERangeType)
            {
                case ERangeType.Duration:
                    result = FilterByDuration(sourceView);
                    break;
                case ERangeType.EventCount:
                    result = FilterByEventCount(sourceView);
                    break;
                case ERangeType.Variant:
                    result = FilterByVariant(sourceView);
                    break;
                default:
                    // An enum value outside the three handled cases fails here rather than
                    // returning the source unchanged.
                    throw new ArgumentException("ERangeType");
            }
            return result;
        }

        private SuperCaseView FilterByEventCount(SuperCaseView sourceView)
        {
            RangesCalculate(sourceView, out var skipCount, out var takeCount);
            var source = from c in sourceView.Rows
                where c.Events.Any()
                orderby c.EventCount, c.Events.Last().Time - c.Events.First().Time
                select c;
            var superCaseView = new SuperCaseView(sourceView.CaseTable);
            superCaseView.Rows.AddRange(source.Skip(skipCount).Take(takeCount).ToArray());
            return superCaseView;
        }

        private SuperCaseView FilterByDuration(SuperCaseView sourceView)
        {
            RangesCalculate(sourceView, out var skipCount, out var takeCount);
            var source = from c in sourceView.Rows
                where c.Events.Any()
                orderby c.Events.Last().Time - c.Events.First().Time, c.EventCount
                select c;
            var superCaseView = new SuperCaseView(sourceView.CaseTable);
            superCaseView.Rows.AddRange(source.Skip(skipCount).Take(takeCount).ToArray());
            return superCaseView;
        }

        private SuperCaseView FilterByVariant(SuperCaseView sourceView)
        {
            RangesCalculate(sourceView, out var skipCount, out var takeCount);
            var calculator_CaseFrequencyByVariant = new Calculators.Unvarified.Calculator_CaseFrequencyByVariant();
            var variants = calculator_CaseFrequencyByVariant.Calculate(sourceView);
            var source = (from pair in (from a in (from c in sourceView.Rows
                                    join vari in variants on c.Variant equals vari.Variant
                                    select new
                                    {
                                        c = c,
                                        vari = vari
                                    }).Where(a => a.c.EventCount > 0)
                                orderby a.vari.Count descending, a.vari.Variant
                                select a)
                              select pair.c);
            var superCaseView = new SuperCaseView(sourceView.CaseTable);
            superCaseView.Rows.AddRange(source.Skip(skipCount).Take(takeCount).ToArray());
            return superCaseView;
        }

        private void RangesCalculate(SuperCaseView sourceView, out int skipCount, out int takeCount)
        {
            var caseCount = (from c in sourceView.Rows
                where c.Events.Any()
                select c.InternalCaseId).Count();
            // Only cases with at least one event are counted, matching the ranked sequences, which
            // also drop empty cases. Otherwise the percentages would not line up with the
            // positions being sliced.
            skipCount = (int)((double)caseCount * LowerRangePercent);
            // Last kept index is caseCount * UpperRangePercent minus one, truncated. With 10 cases
            // and a range of 0.2 to 0.5, skip is 2, last index is 4 and take is 3, so cases 2, 3
            // and 4 are kept.
            var lastIndex = (int)((double)caseCount * UpperRangePercent - 1.0);
            // Take can be zero when the range is narrow and the log is small, for example 3 cases
            // with 0.4 to 0.6 gives skip 1 and last index 0. Take then returns no rows rather than
            // throwing.
            takeCount = lastIndex - skipCount + 1;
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
            // Values are copied field by field so that this instance, together with its event
            // subscribers, stays the live filter. The loaded bounds skip the constructor's range
            // checks.
            var filterRanges = JsonConvert.DeserializeObject<FilterRanges>(text);
            if (filterRanges == null) throw new ValdetorEngineException("Failed to deserialize FilterRanges settings");
            ERangeType = filterRanges.ERangeType;
            LowerRangePercent = filterRanges.LowerRangePercent;
            UpperRangePercent = filterRanges.UpperRangePercent;
        }

        public void SafelyFireProgressEvent(int percent)
        {
            try
            {
                // The percentage is capped at 100 and only the upper end is clamped. Handler
                // exceptions are logged, so a failing subscriber never aborts the filter.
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
