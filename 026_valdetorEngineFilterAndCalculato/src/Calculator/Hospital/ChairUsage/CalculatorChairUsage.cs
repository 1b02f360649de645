using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage
{
    /// <summary>
    /// Calculates chair usage for a hospital based on the provided scheduled, start, and finish dates.
    /// </summary>
    public class CalculatorChairUsage : CalculatorBase, ICalculator<CalculatorChairUsageOutput>
    {

        /// <summary>
        /// The column name containing the appointment date.
        /// </summary>
        /// <default value="APPOINTMENT_TIME"/>
        public string AppointmentDateTimeColumnName { get; set; } = "APPOINTMENT_TIME";

        /// <summary>
        /// The column name containing the scheduled time. Must be of DataType Number or TimeSpan.
        /// </summary>
        /// <default value="SCHEDULED_DURATION_MINUTES"/>
        public string ScheduledTimeColumnName { get; set; } = "SCHEDULED_DURATION_MINUTES";

        /// <summary>
        /// The data type of the scheduled time column (only used when the data type of the column is a Number) 
        /// </summary>
        /// <default value="Minutes"/>
        public TimeSpanDurationTypeEnum? ScheduledTimeDataType { get; set; } = TimeSpanDurationTypeEnum.Minutes;

        /// <summary>
        /// The column name containing the treatment start date.
        /// </summary>
        /// <default value="CHECKIN_TIME"/>
        public string TreatmentStartDateTimeColumnName { get; set; } = "CHECKIN_TIME";

        /// <summary>
        /// The column name containing the treatment end date.
        /// </summary>
        /// <default value="CHECKOUT_TIME"/>
        public string TreatmentEndDateTimeColumnName { get; set; } = "CHECKOUT_TIME";

        /// <summary>
        /// The size of the x-axis bin. Default is 15 minutes.
        /// </summary>
        /// <default value="15 minutes"/>
        public TimeSpan BinSize { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// The column name containing the zone. Used to filter the case view by zone.
        /// </summary>
        /// <default value="ZONE"/>
        public string ZoneColumnName { get; set; } = "ZONE";

        /// <summary>
        /// The selected zone value to filter the case view. Only cases with this zone value will be included in the analysis.
        /// </summary>
        /// <remarks>
        /// If null, no zone filtering is applied.
        /// </remarks>
        public string SelectedZone { get; set; } = "Inf Treatment, Adult Zone 1";

        /// <summary>
        /// The filter list used to filter the case view before the chair usage calculation is performed.
        /// </summary>
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        /// <summary>
        /// This is a list of CapacityGroups that represents the number of available chairs that are used to calculate
        /// the chair capacity usage during the day
        /// </summary>
        /// <remarks>
        /// if this is null, then the capacity groups are calculated inside this code.
        /// </remarks>
        public List<CapacityGroup>? CapacityGroups { get; set; }

        /// <summary>
        /// Use to select a day within the case view to analyze. If null, the entire case view will be used.
        /// </summary>
        public DateTime? SelectedDay { get; set; }

        /// <summary>
        /// This is used to control if the ouput is a demo mode
        /// </summary>
        public bool DemoMode { get; set; }

        /// <summary>
        /// This is a string containing the filter list settings
        /// </summary>
        public string FilterListSettings { get; set; }

        /// <summary>
        /// Converts the current chair usage calculator settings into a human-readable English description.
        /// </summary>
        /// <remarks>
        /// This is a placeholder method that is not yet implemented and always returns null.
        /// </remarks>
        /// <param name="caseView">The case view context used to resolve column and filter information.</param>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validates the current configuration against the provided case view and suggests corrections if issues are found.
        /// </summary>
        /// <remarks>
        /// This is a placeholder method that is not yet implemented and always returns <see cref="ValidationAndSuggestionResultEnum.NotImplemented"/>.
        /// </remarks>
        /// <param name="caseView">The case view to validate the configuration against.</param>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Calculates chair usage statistics from the provided case view using the configured column mappings and bin size.
        /// </summary>
        /// <param name="caseView">The case view containing appointment and treatment date/time data.</param>
        public CalculatorChairUsageOutput Calculate(SuperCaseView caseView)
        {
            // Demo mode returns before any column check and never reads caseView, so it works with
            // unset column names. It replaces CapacityGroups on the instance with the demo group.
            if (DemoMode)
            {
                return FillDemoMode();
            }

            CalculatorChairUsageOutput output = new CalculatorChairUsageOutput();

            if (AppointmentDateTimeColumnName == null)
                throw new ArgumentNullException("AppointmentDateTimeColumnName");
            else if (ScheduledTimeColumnName == null)
                throw new ArgumentNullException("ScheduledTimeColumnName");
            else if (ScheduledTimeDataType == null)
                throw new ArgumentNullException("ScheduledTimeDataType");
            else if (TreatmentStartDateTimeColumnName == null)
                throw new ArgumentNullException("TreatmentStartDateTimeColumnName");
            else if (TreatmentEndDateTimeColumnName == null)
                throw new ArgumentNullException("TreatmentEndDateTimeColumnName");

            var slotColumn = caseView.CaseTable.GetColumn(ScheduledTimeColumnName);
            // A missing column gives a failed result with a warning, but a column of the wrong
            // type throws below.
            if (slotColumn == null)
            {
                output.Result = new CalculatorResult(false);
                output.Result.AddWarningMessage("Column name: " + ScheduledTimeColumnName + " is not a case attribute");
                return output;
            }

            if (slotColumn.DataType != TypeEnum.TimeSpan
                && slotColumn.DataType != TypeEnum.Double
                && slotColumn.DataType != TypeEnum.Int32
                && slotColumn.DataType != TypeEnum.Double
                && slotColumn.DataType != TypeEnum.Int64
                && slotColumn.DataType != TypeEnum.TimeSpan)
            {
                throw new ArgumentException("Column " + ScheduledTimeColumnName + " is not of type TimeSpan or Number");
            }

            // A TimeSpan column forces the unit to TimeSpan so that GetScheduledTimespan returns
            // the raw value. This overwrites the configured unit on the instance, so a later
            // SaveSettingsToString records TimeSpan rather than the original unit.
            if (slotColumn.DataType == TypeEnum.TimeSpan)
            {
                ScheduledTimeDataType = TimeSpanDurationTypeEnum.TimeSpan;
            }
            else
            {
                // Numeric columns accept only Minutes or Hours here, even though
                // GetScheduledTimespan can convert more units.
                if (ScheduledTimeDataType == null)
                {
                    throw new ArgumentException("ScheduledTimeDataType must be set when ScheduledTimeColumnName is of type Int");
                }
                else if (ScheduledTimeDataType != TimeSpanDurationTypeEnum.Minutes && ScheduledTimeDataType != TimeSpanDurationTypeEnum.Hours)
                {
                    throw new ArgumentException("ScheduledTimeDataType must be set to a valid TimeSpanDurationTypeEnum when ScheduledTimeColumnName is of type Int");
                }
            }


            // FilterList runs before the zone and day filters, so they narrow an already filtered
            // view.
            if (FilterList != null)
            {
                caseView = this.FilterList.Execute(caseView);
            }


            // The zone and day filters apply only together. If any of the three values is null,
            // neither filter is applied. The day filter tests only the appointment column, so
            // treatment times on another date can still reach the multi-day check below and make
            // it throw.
            if (ZoneColumnName != null && SelectedZone != null && SelectedDay != null)
            {

                FilterAttribute filterAttribute = new FilterAttribute()
                {
                    ColumnName = ZoneColumnName,
                    CompareMethod = CompareMethodEnum.Equal,
                    CompareValue = SelectedZone
                };

                caseView = filterAttribute.Filter(caseView);
                var dayFilterAttribute = new FilterAttribute()
                {
                    ColumnName = AppointmentDateTimeColumnName,
                    CompareMethod = CompareMethodEnum.DayEqual,
                    CompareValue = SelectedDay
                };

                caseView = dayFilterAttribute.Filter(caseView);

            }

            var scheduledVisits = new List<ChairVisit>();
            var treatedVisits = new List<ChairVisit>();

            foreach (var row in caseView.Rows)
            {
                // The "as" cast yields null for values that are not DateTime, so such rows are
                // skipped rather than failing. A row can add a scheduled visit, an actual visit,
                // both or neither, so the two counts can differ.
                var appointmentTime = row.GetValue(AppointmentDateTimeColumnName) as DateTime?;
                var duration = GetScheduledTimespan(row);

                if (appointmentTime.HasValue && duration.HasValue)
                {
                    var visit = new ChairVisit
                    {
                        StartTime = appointmentTime.Value,
                        Duration = duration.Value
                    };

                    scheduledVisits.Add(visit);
                }

                var treatmentStart = row.GetValue(TreatmentStartDateTimeColumnName) as DateTime?;
                var treatmentEnd = row.GetValue(TreatmentEndDateTimeColumnName) as DateTime?;

                if (treatmentStart.HasValue && treatmentEnd.HasValue)
                {
                    var visit = new ChairVisit
                    {
                        StartTime = treatmentStart.Value,
                        Duration = treatmentEnd.Value - treatmentStart.Value
                    };

                    treatedVisits.Add(visit);
                }
            }

            if (!scheduledVisits.Any() && !treatedVisits.Any())
            {
                output.ChairBins = new UtilizationBins();
                // Table 0 is always present, so consumers can index it without checking the
                // length.
                output.Tables = new DataTable[] { new DataTable() }; // Always return Table 0, even if empty
                ProgressEvent?.Invoke(100);

                return output;
            }

            // Bin offsets are measured from midnight of a single day, so visits starting on
            // different dates would be placed in the wrong bins. Only start dates are compared. A
            // visit that starts on the day and ends after midnight passes this check and pushes
            // the range past 24:00.
            var distinctDays = scheduledVisits
                .Select(v => v.StartTime.Date)
                .Concat(treatedVisits.Select(v => v.StartTime.Date))
                .Distinct()
                .ToList();

            if (distinctDays.Count > 1)
            {
                throw new InvalidOperationException("Visits span multiple days, but only one day is allowed.");
            }

            // Every visit falls on the same date, so either list gives the same day.
            var start = scheduledVisits.Any()
                ? scheduledVisits.Min(v => v.StartTime)
                : treatedVisits.Min(v => v.StartTime);

            DateTime day = start.Date;

            bool autoChairCountInSingleGroup = false;

            List<CapacityGroup> capacityGroups = CapacityGroups;

            if (capacityGroups == null)
            {
                // If no capacity groups are provided, we create a single group covering the whole day
                DateTime scheduledStartMin = scheduledVisits.Any() ? scheduledVisits.Min(x => x.StartTime) : DateTime.MaxValue;
                DateTime treatedStartMin = treatedVisits.Any() ? treatedVisits.Min(x => x.StartTime) : DateTime.MaxValue;
                DateTime groupStart = scheduledStartMin < treatedStartMin ? scheduledStartMin : treatedStartMin;

                DateTime scheduledEndMax = scheduledVisits.Any() ? scheduledVisits.Max(x => x.StartTime + x.Duration) : DateTime.MinValue;
                DateTime treatedEndMax = treatedVisits.Any() ? treatedVisits.Max(x => x.StartTime + x.Duration) : DateTime.MinValue;
                DateTime groupEnd = scheduledEndMax > treatedEndMax ? scheduledEndMax : treatedEndMax;

                CapacityGroup wholeDayCapacity = new CapacityGroup()
                {
                    StartTime = AlignToBinBoundary(groupStart - day, BinSize, true),
                    EndTime = AlignToBinBoundary(groupEnd - day, BinSize, false),
                    NumberOfChairs = 0
                };

                // The inferred group is kept in the local, not on the property, so a second
                // Calculate on the same instance infers its own range and chair count, and
                // SaveSettingsToString does not write it out.
                capacityGroups = [wholeDayCapacity];
                autoChairCountInSingleGroup = true;
            }

            // Initialize the bins
            var chairBins = new UtilizationBins();
            chairBins.Initialize(BinSize, capacityGroups.Min(g => g.StartTime), capacityGroups.Max(g => g.EndTime));

            foreach (var visit in scheduledVisits)
            {
                // Visits are passed as offsets from midnight, the same basis as the CapacityGroup
                // times.
                chairBins.AddVisit(visit.StartTime - day, visit.Duration, true);   // true = scheduled
            }

            foreach (var visit in treatedVisits)
            {
                chairBins.AddVisit(visit.StartTime - day, visit.Duration, false);   // false = actual
            }

            if (autoChairCountInSingleGroup)
            {
                // With no configured groups, the chair count is the peak number of scheduled
                // visits in any bin. For example, if at most 7 scheduled visits overlap one bin,
                // capacity is 7 and actual use may exceed it. This must run after the scheduled
                // visits are added and before FillCapacity.
                var inferredMax = chairBins.Bins.Max(b => b.Scheduled);
                capacityGroups[0].NumberOfChairs = inferredMax;
            }

            if (autoChairCountInSingleGroup)
                capacityGroups[0].NumberOfChairs = chairBins.Bins.Max(b => b.Scheduled);

            chairBins.FillCapacity(capacityGroups);

            output.ChairBins = chairBins;
            output.CapacityGroups = capacityGroups;

            output.ScheduledUtilization = chairBins.CalculateScheduledUtilization();
            output.ActualUtilization = chairBins.CalculateActualUtilization();

            var dataTable = ConvertToTable(chairBins);
            output.Tables = new DataTable[] { dataTable };
            output.ScheduledVisitCount = scheduledVisits.Count;
            output.ActualVisitCount = treatedVisits.Count;

            output.Result = new CalculatorResult(true);

            ProgressEvent?.Invoke(100);

            return output;
        }

        /// <summary>
        /// Fills the output with demonstration data for visualizing chair usage without requiring actual input data.
        /// </summary>
        /// <returns>A <see cref="CalculatorChairUsageOutput"/> containing randomly generated capacity and utilization data.</returns>
        private CalculatorChairUsageOutput FillDemoMode()
        {
            CalculatorChairUsageOutput output = new CalculatorChairUsageOutput();

            var demoStart = new TimeSpan(8, 30, 0);
            var demoEnd = new TimeSpan(18, 30, 0);

            CapacityGroup demoCapacity = new CapacityGroup()
            {
                StartTime = demoStart,
                EndTime = demoEnd,
                NumberOfChairs = 10
            };

            CapacityGroups = [demoCapacity];
            output.CapacityGroups = CapacityGroups;

            // The seed comes from the clock, so each demo run produces different actual values.
            var random = new Random((int)DateTime.Now.Ticks);

            var chairBins = new UtilizationBins();
            // The demo always uses 15 minute bins, whatever BinSize is set to.
            chairBins.Initialize(TimeSpan.FromMinutes(15), demoStart, demoEnd);

            for (int i = 0; i < chairBins.Bins.Length; i++)
            {
                // This is a sine arc over the bins. The first bin gets 1, and the middle bin,
                // where the sine reaches 1, gets 11, one above the demo capacity of 10. Actual is
                // scheduled times a factor between 0.8 and 1.2, truncated. For example, 11 times
                // 1.2 gives 13.
                chairBins.Bins[i].Scheduled = (int)(10 * Math.Sin(Math.PI * i / chairBins.Bins.Length) + 1);
                chairBins.Bins[i].Actual = (int)(chairBins.Bins[i].Scheduled * (0.8 + 0.4 * random.NextDouble()));
            }

            chairBins.FillCapacity(CapacityGroups);


            DataTable dataTable = ConvertToTable(chairBins);
            output.Tables = new DataTable[] { dataTable };
            // These counts are fixed and are not derived from the bins.
            output.ScheduledVisitCount = 100;
            output.ActualVisitCount = 80;
            output.ScheduledUtilization = chairBins.CalculateScheduledUtilization();
            output.ActualUtilization = chairBins.CalculateActualUtilization();

            output.ChairBins = chairBins;
            return output;
        }

        /// <summary>
        /// Converts the chair utilization bins into a DataTable with columns for time, scheduled usage, actual usage, and capacity.
        /// </summary>
        /// <param name="chairBins">The utilization bins to convert.</param>
        /// <returns>A <see cref="DataTable"/> containing the chair utilization data.</returns>
        private DataTable ConvertToTable(UtilizationBins chairBins)
        {
            DataTable dataTable = new DataTable();

            // Add columns to the DataTable
            dataTable.Columns.Add("Time", typeof(string));
            dataTable.Columns.Add("Scheduled", typeof(int));
            dataTable.Columns.Add("Actual", typeof(int));
            dataTable.Columns.Add("Capacity", typeof(int));

            // Add rows to the DataTable
            var totalBins = chairBins.Bins.Length;
            for (int i = 0; i < totalBins; i++)
            {
                var timeSpan = chairBins.Bins[i].Time;
                // The "hh" format shows only the hours component and drops whole days. A bin at an
                // offset of 24:15 therefore prints as 00:15:00.
                var time = timeSpan.ToString(@"hh\:mm\:ss"); // Convert time span to string
                var scheduled = chairBins.Bins[i].Scheduled;
                var actual = chairBins.Bins[i].Actual;
                var capacity = chairBins.Bins[i].Capacity;

                dataTable.Rows.Add(time, scheduled, actual, capacity);
            }

            return dataTable;
        }

        /// <summary>
        /// Aligns a time value to the nearest bin boundary, rounding down or up to the nearest bin size.
        /// </summary>
        /// <param name="time">The time value to align.</param>
        /// <param name="binSize">The bin size to align to.</param>
        /// <param name="roundDown">When true, rounds down to the nearest bin boundary; when false, rounds up.</param>
        /// <returns>The aligned <see cref="TimeSpan"/>.</returns>
        private static TimeSpan AlignToBinBoundary(TimeSpan time, TimeSpan binSize, bool roundDown)
        {
            long binSizeTicks = binSize.Ticks;
            // Time offsets here are non-negative, so the remainder is the overshoot past the last
            // boundary. With 15 minute bins, 08:07 rounds down to 08:00, 16:50 rounds up to 17:00,
            // and an exact 09:15 stays unchanged either way. A zero BinSize throws
            // DivideByZeroException.
            long remainder = time.Ticks % binSizeTicks;
            if (roundDown)
            {
                return time.Subtract(TimeSpan.FromTicks(remainder));
            }
            else
            {
                return remainder == 0 ? time : time.Add(TimeSpan.FromTicks(binSizeTicks - remainder));
            }
        }

        /// <summary>
        /// Sends progress updates to the progress event log
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Determines whether the provided case view is valid for chair usage analysis.
        /// </summary>
        /// <param name="caseView">The case view to validate.</param>
        /// <returns>A <see cref="CalculatorResult"/> indicating whether the case view is valid.</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Retrieves all non-hidden columns from the case view that are valid for representing a scheduled time as a duration.
        /// </summary>
        /// <param name="caseView">The case view to inspect.</param>
        /// <returns>An array of <see cref="SuperColumn"/> objects with TimeSpan or numeric data types.</returns>
        public static SuperColumn[] GetValidScheduledTimeColumns(SuperCaseView caseView)
        {
            // The type list matches what Calculate accepts. Hidden columns are left out here,
            // although Calculate itself does not check Hidden.
            return caseView.CaseTable.ColumnList.Where(column => !column.Hidden
            && (column.DataType == TypeEnum.TimeSpan
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Int32
            || column.DataType == TypeEnum.Double
            || column.DataType == TypeEnum.Int64))
                .ToArray();
        }

        /// <summary>
        /// Returns the distinct non-null string values found in the specified zone column across all case view rows.
        /// </summary>
        /// <param name="caseView">The case view to inspect.</param>
        /// <param name="zoneColumnName">The name of the column containing zone identifiers.</param>
        /// <returns>An array of distinct zone name strings.</returns>
        public static string[] GetValidZoneNames(SuperCaseView caseView, string zoneColumnName)
        {
            // Non-string values drop out through the "as" cast. Distinct uses default string
            // equality, so zone names that differ only in case stay separate.
            return caseView.Rows.Select(row => new
            {
                row,
                zoneName = row.GetValue(zoneColumnName) as string
            })
                        .Where(a => a.zoneName != null)
                        .Select(a => a.zoneName)
                        .Distinct()
                        .ToArray();
        }

        /// <summary>
        /// Returns the valid <see cref="TimeSpanDurationTypeEnum"/> options for the specified scheduled time column.
        /// </summary>
        /// <param name="caseView">The case view containing the column.</param>
        /// <param name="scheduledTimeColumnName">The name of the column to inspect.</param>
        /// <returns>An array of valid duration type options for the column.</returns>
        public static TimeSpanDurationTypeEnum[] GetValidScheduledTimeDataType(SuperCaseView caseView, string scheduledTimeColumnName)
        {
            var column = caseView.CaseTable.GetColumn(scheduledTimeColumnName);

            // TimeSpan columns offer only TimeSpan, and numeric columns offer only the two units
            // that Calculate accepts.
            if (column == null)
                return Array.Empty<TimeSpanDurationTypeEnum>();

            if (column.DataType == TypeEnum.TimeSpan)
            {
                return new TimeSpanDurationTypeEnum[]
                {
            TimeSpanDurationTypeEnum.TimeSpan
                };
            }

            return new TimeSpanDurationTypeEnum[]
            {
        TimeSpanDurationTypeEnum.Minutes,
        TimeSpanDurationTypeEnum.Hours
            };
        }

        /// <summary>
        /// Retrieves all non-hidden columns from the case view that are valid for use as appointment or treatment date/time columns.
        /// </summary>
        /// <param name="caseView">The case view to inspect.</param>
        /// <returns>An array of <see cref="SuperColumn"/> objects with DateTime data type.</returns>
        public static SuperColumn[] GetValidAppointmentAndTreatmentColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => !column.Hidden
            && (column.DataType == TypeEnum.DateTime)
            )
                .ToArray();
        }

        /// <summary>
        /// Loads settings for calculator chair usage from a JSON string. This can be efficient for storing and loading calculator settings.
        /// </summary>
        /// <param name="text">The JSON string containing the settings.</param>
        public void LoadSettingsFromText(string text)
        {
            // Fields are copied one by one so that the existing FilterList object is kept. Its
            // settings are reloaded only when the saved text has them; otherwise the current
            // filters stay as they are.
            CalculatorChairUsage settings = ValdetorJson.DeserializeObject<CalculatorChairUsage>(text);
            if (settings != null)
            {
                AppointmentDateTimeColumnName = settings.AppointmentDateTimeColumnName;
                ScheduledTimeColumnName = settings.ScheduledTimeColumnName;
                ScheduledTimeDataType = settings.ScheduledTimeDataType;
                TreatmentStartDateTimeColumnName = settings.TreatmentStartDateTimeColumnName;
                TreatmentEndDateTimeColumnName = settings.TreatmentEndDateTimeColumnName;
                BinSize = settings.BinSize;
                ZoneColumnName = settings.ZoneColumnName;
                SelectedZone = settings.SelectedZone;
                SelectedDay = settings.SelectedDay;
                CapacityGroups = settings.CapacityGroups;
                DemoMode = settings.DemoMode;
                if (settings.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(settings.FilterListSettings);
            }
        }

        /// <summary>
        /// Saves the current settings of the calculator chair usage to a JSON string.  This can be efficient for storing and loading calculator settings.
        /// </summary>
        /// <returns>A JSON string representing the current settings.</returns>
        public string SaveSettingsToString()
        {
            // FilterList is excluded from JSON, so its state has to be copied into
            // FilterListSettings before serializing. This changes FilterListSettings on the
            // instance.
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Extracts the scheduled duration from a case row, converting it to a <see cref="TimeSpan"/> based on its recorded data type and time unit.
        /// </summary>
        /// <param name="caseRow">The case row to extract the duration from.</param>
        /// <returns>The scheduled duration as a <see cref="TimeSpan"/>, or null if the value is missing or cannot be converted.</returns>
        private TimeSpan? GetScheduledTimespan(SuperCaseRow caseRow)
        {
            // The value is dynamic so that TimeSpan.FromMinutes and the related calls bind at run
            // time to whatever numeric type the column holds. For example, 90 with Minutes gives
            // 01:30:00. Week, Month and Year use fixed 7, 30 and 365 day lengths.
            dynamic durationValue = caseRow.GetValue(ScheduledTimeColumnName);
            if (durationValue == null)
                return null;

            if (ScheduledTimeDataType == null)
                throw new ArgumentNullException(nameof(ScheduledTimeDataType));

            return ScheduledTimeDataType switch
            {
                TimeSpanDurationTypeEnum.Seconds => TimeSpan.FromSeconds(durationValue),
                TimeSpanDurationTypeEnum.Minutes => TimeSpan.FromMinutes(durationValue),
                TimeSpanDurationTypeEnum.Hours => TimeSpan.FromHours(durationValue),
                TimeSpanDurationTypeEnum.Days => TimeSpan.FromDays(durationValue),
                TimeSpanDurationTypeEnum.Week => TimeSpan.FromDays(durationValue * 7),
                TimeSpanDurationTypeEnum.Month => TimeSpan.FromDays(durationValue * 30),
                TimeSpanDurationTypeEnum.Year => TimeSpan.FromDays(durationValue * 365),
                TimeSpanDurationTypeEnum.TimeSpan => durationValue,
                _ => throw new ValdetorEngineException($"ScheduledTimeDataType {ScheduledTimeDataType} not implemented"),
            };
        }
    }
}
