/*
 * Labels each row of a log by where a numeric or duration attribute falls relative to the
 * attribute's median, and writes the label into a new string attribute. Execute first checks the
 * settings and the source column. It then registers the new column in the case or event table that
 * holds the source, and hands off to ExecuteDouble or ExecuteTimeSpan. Those gather the rows with
 * a usable value, build four named ranges from the median and MAD of those values, and write each
 * range's name into the rows whose value falls inside it. The two attribute names are the
 * operator's only settings, and they travel as JSON text.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    public class OperatorAttributeRangeCategories : IEnrichmentOperator
    {
        /// <summary>
        /// Name of the source attribute whose values are split into ranges.
        /// </summary>
        public string AttributeName { get; set; }
        /// <summary>
        /// Name of the string attribute that receives a range name for each row.
        /// </summary>
        public string NewAttributeName { get; set; }


        /// <summary>
        /// Gets the name of the operator
        /// </summary>
        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        public SuperLog Execute(SuperLog log,
                                Guid enrichmentBlockId,
                                EnrichmentExecutionSettings executionSettings)
        {
            // Missing settings are errors. A missing or unsuitable source column is not: those
            // cases return the log unchanged, and no new column is added.
            if (AttributeName == null)
            {
                throw new EnrichmentErrorException($"CaseAttributeName == null");
            }
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException($"NewAttributeName == null");
            }
            if (!log.HasColumn(AttributeName))
            {
                return log;
            }
            SuperColumn column = log.GetColumn(AttributeName);
            // A column that the log reports but returns as null is treated like an absent one.
            if (column == null)
            {
                return log;
            }
            // Only numeric and duration columns can be ranged, which matches the type set that
            // GetValidColumns offers.
            if (column.DataType == TypeEnum.Double ||
                column.DataType == TypeEnum.Double ||
                column.DataType == TypeEnum.Int32 ||
                column.DataType == TypeEnum.Int64 ||
                column.DataType == TypeEnum.TimeSpan)
            {
                // fine
            }
            else
            {
                return log;
            }

            // The new column goes into the same table as the source, so a case attribute gets a
            // case-level label and an event attribute gets an event-level one.
            if (column.Source == SourceEnum.Case)
            {
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated, null, null, NewAttributeName, DisplayFormatEnum.Text);
            }
            else
            {
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated, null, null, NewAttributeName, DisplayFormatEnum.Text);
            }
            // Int32 and Int64 columns take the double path together with Double.
            switch (column.DataType)
            {
                case TypeEnum.Double:
                case TypeEnum.Int32:
                case TypeEnum.Int64:
                    ExecuteDouble(log, column);
                    break;

                case TypeEnum.TimeSpan:
                    ExecuteTimeSpan(log, column);
                    break;
            }
            return log;
        }

        private void ExecuteDouble(SuperLog log, SuperColumn column)
        {
            if (column.ColumnName == null)
            {
                return;
            }
            if (NewAttributeName == null)
            {
                return;
            }
            if (column.Source == SourceEnum.Case)
            {
                // The rows themselves are kept, not just their values, so the loop below can write
                // the label back into them.
                var valueList = log.CaseView.Rows.Select(c => new { value = c.GetValue(column.ColumnName), c = c }).Where(p => p.value != null).Select(c => c.c).ToList();
                // Ranges come from the non-null values only, so rows without a value neither shift
                // the median nor receive a label.
                var rangeList = CalculateRanges(((List<SuperCaseRow>)valueList).Select(p => (double)p.GetValue(column.ColumnName)).ToArray());
                foreach (NamedRange <double> range in rangeList)
                {
                    // The list is rescanned once for each of the four ranges, and because the
                    // ranges are disjoint, each row is written at most once.
                    foreach (var row in ((List<SuperCaseRow>)valueList).Select(c => new { value = c.GetValue(column.ColumnName), c = c }).Where(p => p.value != null && p.value >= range.LowerRange && p.value < range.UpperRange).Select(c => c.c))
                    {
                        row.SetValue(NewAttributeName, range.Name);
                    }
                }
            }
            else
            {
                // Event values are taken from every event reached through CaseView.GetAllEvents,
                // and the ranges are computed over all of them together rather than per case.
                var valueList = log.CaseView.GetAllEvents().Select(e => new { e = e, value = e.GetValue(column.ColumnName) }).Where(p => p.value != null).Select(e => e.e).ToList();
                var rangeList = CalculateRanges(((List<SuperEventRow>)valueList).Select(p => (double)p.GetValue(column.ColumnName)).ToArray());
                foreach (NamedRange<double> range in rangeList)
                {
                    foreach (var row in ((List<SuperEventRow>)valueList).Select(e => new { value = e.GetValue(column.ColumnName), e = e }).Where(p => p.value != null && p.value >= range.LowerRange && p.value < range.UpperRange).Select(e => e.e))
                    {
                        row.SetValue(NewAttributeName, range.Name);
                    }
                }
            }
        }

        private void ExecuteTimeSpan(SuperLog log, SuperColumn column)
        {
            if (column.ColumnName == null)
            {
                return;
            }
            if (NewAttributeName == null)
            {
                return;
            }
            if (column.Source == SourceEnum.Case)
            {
                List<SuperCaseRow> valueList = null;

                    // The as TimeSpan? conversion yields null for values that are null or of
                    // another type, so those rows are dropped instead of reaching the cast below.
                    valueList = log.CaseView.Rows.Select(c => new { value = c.GetValue(column.ColumnName) as TimeSpan?, c = c }).Where(p => p.value.HasValue).Select(c => c.c).ToList();
                var rangeList = CalculateDurationRanges(((List<SuperCaseRow>)valueList).Select(p => (TimeSpan)p.GetValue(column.ColumnName)).ToArray());
                foreach (NamedRange<TimeSpan> range in rangeList)
                {
                    foreach (var row in ((List<SuperCaseRow>)valueList).Select(c => new { duration = c.GetValue(column.ColumnName) as TimeSpan?, c = c }).Where(p => p.duration >= range.LowerRange && p.duration < range.UpperRange).Select(c => c.c))
                    {
                        row.SetValue(NewAttributeName, range.Name);
                    }
                }
            }
            else
            {
                List<SuperEventRow> valueList = null;
                    // Same filtering as the case branch, applied across all events.
                    valueList = log.CaseView.GetAllEvents().Select(e => new { e = e, value = e.GetValue(column.ColumnName) as TimeSpan? }).Where(p => p.value.HasValue).Select(e => e.e).ToList();
                var rangeList = CalculateDurationRanges(((List<SuperEventRow>)valueList).Select(p => (TimeSpan)p.GetValue(column.ColumnName)).ToArray());
                foreach (NamedRange<TimeSpan> range in rangeList)
                {
                    foreach (var row in ((List<SuperEventRow>)valueList).Select(e => new { duration = e.GetValue(column.ColumnName) as TimeSpan?, e = e }).Where(p => p.duration >= range.LowerRange && p.duration < range.UpperRange).Select(e => e.e))
                    {
                        row.SetValue(NewAttributeName, range.Name);
                    }
                }
            }
        }


        private static List<NamedRange<TimeSpan>> CalculateDurationRanges(TimeSpan[] durationList)
        {
            // With a median of 10 minutes and a MAD of 2 minutes, Normal covers 8 up to 12
            // minutes, Fast anything below 8, Slow 12 up to 14, and Extreme 14 minutes and beyond.
            var med = SuperMath.SuperStatistics.Median(durationList);
            var mad = SuperMath.SuperStatistics.MAD(durationList);
            // A MAD of 0 would leave Normal empty; one tick keeps the median itself Normal.
            if (mad == TimeSpan.Zero) mad = TimeSpan.FromTicks(1);
            var result = new List<NamedRange<TimeSpan>>() { };
            // Each range includes its lower bound and excludes its upper bound, as the callers
            // test it, so the four ranges touch without overlap and a value exactly at median plus
            // MAD is Slow.
            NamedRange<TimeSpan> normal = new NamedRange<TimeSpan>("Normal", med - mad, med + mad);
            result.Add(normal);
            NamedRange<TimeSpan> fast = new NamedRange<TimeSpan>("Fast", -TimeSpan.MaxValue, med - mad);
            result.Add(fast);
            // Slow spans one more MAD above Normal, while everything below Normal is Fast, so
            // there is no band on the low side to mirror Extreme.
            NamedRange<TimeSpan> slow = new NamedRange<TimeSpan>("Slow", med + mad, med + 2 * mad);
            result.Add(slow);
            NamedRange<TimeSpan> extreme = new NamedRange<TimeSpan>("Extreme", med + 2 * mad, TimeSpan.MaxValue);
            result.Add(extreme);
            return result;
        }


        private static List<NamedRange<double>> CalculateRanges( double[] durationList)
        {
            // Same scheme as CalculateDurationRanges, applied to plain numbers.
            var med = SuperMath.SuperStatistics.Median(durationList);
            var mad = SuperMath.SuperStatistics.MAD(durationList);
            // A MAD of 0 would leave Normal empty; the smallest step above the median keeps the
            // median itself Normal.
            if (mad == 0) mad = Math.BitIncrement(med) - med;
            var result = new List<NamedRange<double>>() { };
            // With a median of 3 and a MAD of 1, the value 1.5 is Fast, 2 and 3.9 are Normal, 4 is
            // Slow, and 5 or more is Extreme.
            NamedRange<double> normal = new NamedRange<double>( "Normal", med - mad, med + mad );
            result.Add(normal);
            // double.MinValue is the most negative double, so this range reaches every value below
            // Normal.
            NamedRange<double> fast = new NamedRange<double>( "Fast", double.MinValue, med - mad);
            result.Add(fast);
            NamedRange<double> slow = new NamedRange<double>( "Slow", med + mad, med + 2 * mad);
            result.Add(slow);
            // When MAD is 0, values equal to the median are Normal and, in practice, every larger
            // value is Extreme.
            NamedRange<double> extreme = new NamedRange<double>( "Extreme", med  + 2 * mad, double.MaxValue);
            result.Add(extreme);
            return result;
        }


        /// <summary>
        /// Function is used to determine if the new attribute has already been added to the data set.
        /// </summary>
        /// <param name="log">The log that will be checked to see if the attribute already exists in it.</param>
        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            // The check looks at every table of the log, as the attribute may be a case or an event attribute.
            return log.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Lists the columns that Execute would accept. Hidden columns are left out here, although
        /// Execute itself does not check Hidden.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperLog log)
        {
            return log.GetAllColumns().Where(column => !column.Hidden &&
                 (column.DataType == TypeEnum.Double ||
                 column.DataType == TypeEnum.Double ||
                 column.DataType == TypeEnum.Int32 ||
                 column.DataType == TypeEnum.Int64 ||
                column.DataType == TypeEnum.TimeSpan)).ToArray();
        }

        /// <summary>
        /// Loads the settings for this operator from the provided text
        /// </summary>
        /// <param name="text">The text you wish to fill this oprator from.</param>
        public void LoadSettingsFromText(string text)
        {
            // A fresh instance is deserialized, and only the two names are copied over. If the
            // text deserializes to null, for example the JSON literal null, the current settings
            // stay as they are.
            var result = JsonConvert.DeserializeObject<OperatorAttributeRangeCategories>(text);
            if (result != null)
            {
                AttributeName = result.AttributeName;
                NewAttributeName = result.NewAttributeName;
            }
        }

        /// <summary>
        /// Saves the settings for this operator in a string for future use.
        /// </summary>
        public String SaveSettingsToString()
        {
            // LoadSettingsFromText reads only AttributeName and NewAttributeName back from the
            // text produced here.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
