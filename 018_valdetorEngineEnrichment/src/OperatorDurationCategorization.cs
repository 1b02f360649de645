using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using System.Linq;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Adds a Case Attribute which contains one of 5 manual values distributed based off a duration attribute "Fast", "Normal", "Slow", "Extreme", or "Negative".
    /// This operator uses sorted durations to set it's threshold values, unless it is provided with it's own Duration thresholds.
    /// </summary>
    public class OperatorDurationCategorization : IEnrichmentOperator
    {
        #region IEnrichmentOperator Members

        /// <summary>
        /// This is the Duration Case Attribute we are going to categories into the 5 enum values.
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// This is the new Case Attribute that will be added which will hold our categorized values.
        /// </summary>
        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName { get => this.GetType().Name; }

        /// <summary>
        /// The boundary where a "Fast" duration will occur if the given duration is between 0 and this value.
        /// </summary>
        public TimeSpan FastDuration { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// The boundary where a "Normal" duration will occur if the given duration is between the FastDuration and this value.
        /// </summary>
        public TimeSpan NormalDuration { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// The boundary where a "Slow" duration will occur if the given duration is between the NormalDuration and this value.
        /// </summary>
        public TimeSpan SlowDuration { get; set; } = TimeSpan.Zero;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (AttributeName == null)
                throw new EnrichmentErrorException("CaseAttributeName == null");

            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName == null");

            // A missing or non-TimeSpan source column ends the step quietly with the log
            // unchanged, instead of failing.
            if (!log.HasColumn(AttributeName))
                return log;

            SuperColumn? column = log.GetColumn(AttributeName);
            ArgumentNullException.ThrowIfNull(column, "column");
            if (column.DataType != TypeEnum.TimeSpan)
                return log;

            // All three thresholds at zero means none were given, and they are then derived from
            // the data. The derived values are written back into the properties, so they are saved
            // and reused on the next run instead of being derived again.
            if (FastDuration == TimeSpan.Zero && NormalDuration == TimeSpan.Zero && SlowDuration == TimeSpan.Zero)
            {
                ArgumentNullException.ThrowIfNull(column.ColumnName, "column.ColumnName");
                (FastDuration, NormalDuration, SlowDuration) = CalculateDefaultDurations(log, column.ColumnName);
            }

            // The result column goes into the same table as the source, case or event, so each row
            // can hold its own category.
            if (column.Source == SourceEnum.Case)
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.ConformanceIssue, null, null, NewAttributeName, DisplayFormatEnum.Text);
            else
                log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.ConformanceIssue, null, null, NewAttributeName, DisplayFormatEnum.Text);

            ExecuteTimeSpan(log, column);

            return log;
        }

        private void ExecuteTimeSpan(SuperLog log, SuperColumn column)
        {
            if (column.ColumnName == null)
                return;

            if (NewAttributeName == null)
                return;

            if (column.Source == SourceEnum.Case)
            {
                foreach (var caseRow in log.CaseView.Rows)
                {
                    var duration = caseRow.GetValue(column.ColumnName) as TimeSpan?;
                    // Rows with no duration value get no category and keep an empty cell.
                    if (duration.HasValue)
                    {
                        var categoryText = CategoryText(duration.Value);
                        caseRow.SetValue(NewAttributeName, categoryText);
                    }
                }
            }
            else
            {
                foreach (var eventRow in log.CaseView.GetAllEvents())
                {
                    var duration = eventRow.GetValue(column.ColumnName) as TimeSpan?;
                    if (duration.HasValue)
                    {
                        var categoryText = CategoryText(duration.Value);
                        eventRow.SetValue(NewAttributeName, categoryText);
                    }
                }
            }
        }

        /// <summary>
        /// Tests run in order and each bound is inclusive. With Fast 2h, Normal 8h and Slow 12h, 2h
        /// gives Fast, 2h01m gives Normal and 13h gives Extreme. Thresholds that are out of order
        /// make the later categories unreachable.
        /// </summary>
        private string CategoryText(TimeSpan duration)
        {
            if (duration < TimeSpan.Zero)
                return "Negative";
            // A duration of exactly zero is Fast, since only values below zero are Negative.
            if (duration <= FastDuration)
                return "Fast";
            if (duration <= NormalDuration)
                return "Normal";
            if (duration <= SlowDuration)
                return "Slow";
            return "Extreme";
        }

        /// <summary>
        /// Only the case table is checked, so a result written to the event table is never reported
        /// as already calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log) => log.CaseTable.HasColumn(NewAttributeName);

        public static (TimeSpan fast, TimeSpan normal, TimeSpan slow) CalculateDefaultDurations(SuperLog log, string attributeName)
        {
            // Case and event columns both pass this check; a column missing from the log throws here.
            // Execute calls it only when no thresholds are set.
            if (!log.HasColumn(attributeName))
                throw new ArgumentException("Column: " + attributeName + " doesn't exist");

            var column = log.GetColumn(attributeName);
            if (column != null)
            {
                if (column.DataType != TypeEnum.TimeSpan)
                    throw new ArgumentException("Column: " + attributeName + " is not a TimeSpan column");
            }

            var caseView = log.CaseView;

            TimeSpan[]? durations = null;
            if (column != null && column.Source == SourceEnum.Case)
            {
                durations = (from c in caseView.Rows select new { Case = c, Duration = c.GetValue(attributeName) as TimeSpan? } into a where a.Duration.HasValue select a.Duration.Value).ToArray();
            }
            else
            {
                durations = (from e in caseView.GetAllEvents() select new { Event = e, Duration = e.GetValue(attributeName) as TimeSpan? } into a where a.Duration.HasValue select a.Duration.Value).ToArray();
            }

            return CalculateDefaultDurations(durations);
        }

        public static (TimeSpan fast, TimeSpan normal, TimeSpan slow) CalculateDefaultDurations(TimeSpan[]? durations)
        {
            TimeSpan fast = TimeSpan.Zero;
            TimeSpan normal = TimeSpan.Zero;
            TimeSpan slow = TimeSpan.Zero;

            if (durations != null)
            {
                // Negative durations are left out, so they cannot pull the thresholds down; they
                // are shown as Negative instead.
                var validDurations = (from p in durations where p >= TimeSpan.Zero select p).ToArray();
                // The 20th, 80th and 90th percentiles become the Fast, Normal and Slow bounds.
                // About 20% of the values fall in Fast, 60% in Normal, 10% in Slow and 10% in
                // Extreme.
                var fastValue = (TimeSpan?)SuperStatistics.Percentile(validDurations, 0.2);
                var normalValue = (TimeSpan?)SuperStatistics.Percentile(validDurations, 0.8);
                var slowValue = (TimeSpan?)SuperStatistics.Percentile(validDurations, 0.9);

                // If any percentile has no value, all three thresholds stay at zero. Then every
                // non-negative duration above zero is Extreme, and the next run tries to derive
                // them again.
                if (fastValue.HasValue && normalValue.HasValue && slowValue.HasValue)
                {
                    fast = fastValue.Value;
                    normal = normalValue.Value;
                    slow = slowValue.Value;
                }
            }

            return (fast, normal, slow);
        }

        public static SuperColumn[] GetValidColumns(SuperLog log) => (from column in log.GetAllColumns() where column.Hidden == false && column.DataType == TypeEnum.TimeSpan select column).ToArray();

        public void LoadSettingsFromText(string text)
        {
            var result = JsonConvert.DeserializeObject<OperatorDurationCategorization>(text);
            if (result != null)
            {
                AttributeName = result.AttributeName;
                NewAttributeName = result.NewAttributeName;
                FastDuration = result.FastDuration;
                NormalDuration = result.NormalDuration;
                SlowDuration = result.SlowDuration;
            }
        }

        /// <summary>
        /// The three thresholds are saved as well, including ones that were derived during Execute.
        /// </summary>
        public string SaveSettingsToString() => ValdetorJson.SerializeObject(this);

        #endregion
    }
}
