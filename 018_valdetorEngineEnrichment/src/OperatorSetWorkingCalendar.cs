using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Initializes the SuperLog working calendar — defines when the business is open
    /// and applies default calendar settings so all duration calculations respect
    /// business hours automatically.
    /// </summary>
    public class OperatorSetWorkingCalendar : IEnrichmentOperator
    {
        /// <summary>
        /// Name of this calendar, displayed in UI.
        /// </summary>
        public string CalendarName { get; set; } = "Standard Business Hours";

        /// <summary>
        /// Monday working hours start hour (0-23).
        /// </summary>
        public int MondayStart { get; set; } = 9;

        /// <summary>
        /// Monday working hours end hour (0-23).
        /// </summary>
        public int MondayEnd { get; set; } = 17;

        /// <summary>
        /// Whether Monday is a working day.
        /// </summary>
        public bool MondayIsWorkingDay { get; set; } = true;

        /// <summary>
        /// Tuesday working hours start hour (0-23).
        /// </summary>
        public int TuesdayStart { get; set; } = 9;

        /// <summary>
        /// Tuesday working hours end hour (0-23).
        /// </summary>
        public int TuesdayEnd { get; set; } = 17;

        /// <summary>
        /// Whether Tuesday is a working day.
        /// </summary>
        public bool TuesdayIsWorkingDay { get; set; } = true;

        /// <summary>
        /// Wednesday working hours start hour (0-23).
        /// </summary>
        public int WednesdayStart { get; set; } = 9;

        /// <summary>
        /// Wednesday working hours end hour (0-23).
        /// </summary>
        public int WednesdayEnd { get; set; } = 17;

        /// <summary>
        /// Whether Wednesday is a working day.
        /// </summary>
        public bool WednesdayIsWorkingDay { get; set; } = true;

        /// <summary>
        /// Thursday working hours start hour (0-23).
        /// </summary>
        public int ThursdayStart { get; set; } = 9;

        /// <summary>
        /// Thursday working hours end hour (0-23).
        /// </summary>
        public int ThursdayEnd { get; set; } = 17;

        /// <summary>
        /// Whether Thursday is a working day.
        /// </summary>
        public bool ThursdayIsWorkingDay { get; set; } = true;

        /// <summary>
        /// Friday working hours start hour (0-23).
        /// </summary>
        public int FridayStart { get; set; } = 9;

        /// <summary>
        /// Friday working hours end hour (0-23).
        /// </summary>
        public int FridayEnd { get; set; } = 17;

        /// <summary>
        /// Whether Friday is a working day.
        /// </summary>
        public bool FridayIsWorkingDay { get; set; } = true;

        /// <summary>
        /// Saturday working hours start hour (0-23).
        /// </summary>
        public int SaturdayStart { get; set; } = 0;

        /// <summary>
        /// Saturday working hours end hour (0-23).
        /// </summary>
        public int SaturdayEnd { get; set; } = 0;

        /// <summary>
        /// Whether Saturday is a working day.
        /// </summary>
        public bool SaturdayIsWorkingDay { get; set; } = false;

        /// <summary>
        /// Sunday working hours start hour (0-23).
        /// </summary>
        public int SundayStart { get; set; } = 0;

        /// <summary>
        /// Sunday working hours end hour (0-23).
        /// </summary>
        public int SundayEnd { get; set; } = 0;

        /// <summary>
        /// Whether Sunday is a working day.
        /// </summary>
        public bool SundayIsWorkingDay { get; set; } = false;

        /// <summary>
        /// Holidays and non-working dates.
        /// </summary>
        public List<NonWorkingDay> Holidays { get; set; } = new List<NonWorkingDay>();

        /// <summary>
        /// Whether the log should use the working calendar by default for all duration calculations.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Excluded from JSON because it is derived from the type name.
        /// </summary>
        [JsonIgnore]
        public string OperatorName { get { return GetType().Name; } }

        /// <summary>
        /// Executes the operator, this is where the column is added to the existing data table
        /// </summary>
        /// <param name="log">The existing log that contains the data table in the Model.</param>
        /// <param name="enrichmentBlockId">The unique Identifier for this enrichment block, used to make sure two enrichement operators with the same name can be ran on the same log.</param>
        /// <param name="executionSettings">The execution settings used to control the operator.</param>
        /// <returns>Returns the modified log date file.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // A disabled calendar leaves any calendar and default already on the log in place
            // instead of clearing them.
            if (!IsEnabled)
            {
                return log;
            }

            // A closed day's stored start and end hours are ignored; only the IsWorkingDay flag
            // decides whether a day has hours.
            var calendar = new WorkingCalendar
            {
                Name = CalendarName,
                WeekSchedule = new Dictionary<DayOfWeek, DaySchedule>
                {
                    { DayOfWeek.Sunday,    SundayIsWorkingDay    ? new DaySchedule(SundayStart, SundayEnd)    : DaySchedule.Closed() },
                    { DayOfWeek.Monday,    MondayIsWorkingDay    ? new DaySchedule(MondayStart, MondayEnd)    : DaySchedule.Closed() },
                    { DayOfWeek.Tuesday,   TuesdayIsWorkingDay   ? new DaySchedule(TuesdayStart, TuesdayEnd)   : DaySchedule.Closed() },
                    { DayOfWeek.Wednesday, WednesdayIsWorkingDay ? new DaySchedule(WednesdayStart, WednesdayEnd) : DaySchedule.Closed() },
                    { DayOfWeek.Thursday,  ThursdayIsWorkingDay  ? new DaySchedule(ThursdayStart, ThursdayEnd)  : DaySchedule.Closed() },
                    { DayOfWeek.Friday,    FridayIsWorkingDay    ? new DaySchedule(FridayStart, FridayEnd)    : DaySchedule.Closed() },
                    { DayOfWeek.Saturday,  SaturdayIsWorkingDay  ? new DaySchedule(SaturdayStart, SaturdayEnd)  : DaySchedule.Closed() },
                },
                NonWorkingDays = Holidays ?? new List<NonWorkingDay>()
            };

            // Set log-level defaults — all calculators inherit these unless overridden
            log.WorkingCalendar = calendar;
            // Always true when this step runs; IsEnabled above only decides whether the step runs
            // at all. Steps with UseWorkingCalendar left null pick this up, and explicit true or
            // false still overrides it.
            log.UseWorkingCalendarByDefault = true;

            // Running it again replaces the previous calendar, so the last enabled calendar step
            // before a duration step is the one applied.
            return log;
        }

        /// <summary>
        /// Determines if the enrichment is already in the log.
        /// ALWAYS false — this operator's purpose is to add the calendar config,
        /// so it must always run.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Returning false means the step is never skipped as already done, so the calendar is
            // set on every run.
            return false;
        }

        /// <summary>
        /// The method to load the settings from a string.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var loadedSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<OperatorSetWorkingCalendar>(text);
            if (loadedSettings != null)
            {
                this.CalendarName = loadedSettings.CalendarName;
                this.MondayStart = loadedSettings.MondayStart;
                this.MondayEnd = loadedSettings.MondayEnd;
                this.MondayIsWorkingDay = loadedSettings.MondayIsWorkingDay;
                this.TuesdayStart = loadedSettings.TuesdayStart;
                this.TuesdayEnd = loadedSettings.TuesdayEnd;
                this.TuesdayIsWorkingDay = loadedSettings.TuesdayIsWorkingDay;
                this.WednesdayStart = loadedSettings.WednesdayStart;
                this.WednesdayEnd = loadedSettings.WednesdayEnd;
                this.WednesdayIsWorkingDay = loadedSettings.WednesdayIsWorkingDay;
                this.ThursdayStart = loadedSettings.ThursdayStart;
                this.ThursdayEnd = loadedSettings.ThursdayEnd;
                this.ThursdayIsWorkingDay = loadedSettings.ThursdayIsWorkingDay;
                this.FridayStart = loadedSettings.FridayStart;
                this.FridayEnd = loadedSettings.FridayEnd;
                this.FridayIsWorkingDay = loadedSettings.FridayIsWorkingDay;
                this.SaturdayStart = loadedSettings.SaturdayStart;
                this.SaturdayEnd = loadedSettings.SaturdayEnd;
                this.SaturdayIsWorkingDay = loadedSettings.SaturdayIsWorkingDay;
                this.SundayStart = loadedSettings.SundayStart;
                this.SundayEnd = loadedSettings.SundayEnd;
                this.SundayIsWorkingDay = loadedSettings.SundayIsWorkingDay;
                // A null holiday list in the JSON becomes an empty list, so Execute never gets
                // null holidays from loaded settings.
                this.Holidays = loadedSettings.Holidays ?? new List<NonWorkingDay>();
                this.IsEnabled = loadedSettings.IsEnabled;
            }
        }

        /// <summary>
        /// The method to save the settings from the operator into string.
        /// </summary>
        public string SaveSettingsToString()
        {
            // All week settings and holidays are serialized directly; there are no nested filter
            // settings to refresh first.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
