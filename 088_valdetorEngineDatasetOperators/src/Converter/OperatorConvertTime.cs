/*
 * Converts a DateTime attribute in place from one time zone to another. The case table is checked
 * first: if it has the column, each case row is converted and the event table is ignored.
 * Otherwise, every event from CaseView.GetAllEvents is converted, provided the event table has the
 * column. If neither table has it, the log is returned unchanged.
 */
using valdetor.Engine.DatasetOperators;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Converter
{
    internal class OperatorConvertTime : IEnrichmentOperator
    {
        public string AttributeName { get; set; }

        /// <summary>
        /// Typically desired values could be that NET detuced from
        /// TimeZoneInfo.Local.Id:  "Eastern Standard Time";
        /// TimeZoneInfo.Utc.Id: "UTC";
        /// Note WINDOWS TimeZoneInfo.Id names, not IANA; StandardName is also a valid WINDOWS names.
        /// </summary>
        public TimeZoneInfo FromTimeZone { get; set; }

        public TimeZoneInfo ToTimeZone { get; set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }


        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (log.CaseTable.ColumnList.Where(p => p.ColumnName == AttributeName).FirstOrDefault() != null)
            {
                foreach (var row in log.CaseView.Rows)
                {
                    var val = row.GetValue(AttributeName);

                    // Null values are skipped, and so are values whose time of day is exactly
                    // midnight; a value at 00:00:00 keeps its stored time.
                    if (val != null && val.TimeOfDay != TimeSpan.Zero)
                    {
                        DateTime utc = (DateTime)val;

                        // TimeZoneInfo.ConvertTime throws ArgumentException when the value's
                        // DateTimeKind conflicts with FromTimeZone, for example Kind Utc with a
                        // non-UTC source zone. The result overwrites the stored value, so each run
                        // shifts it again.
                        DateTime estTime = TimeZoneInfo.ConvertTime(utc, FromTimeZone, ToTimeZone);

                        row.SetValue(AttributeName, estTime);
                    }
                }
            }
            else
            {
                // Reached only when the case table lacks the column.
                if (log.EventTable.ColumnList.Where(p => p.ColumnName == AttributeName).FirstOrDefault() != null)
                {
                    foreach (var rows in log.CaseView.GetAllEvents())
                    {
                        var val = rows.GetValue(AttributeName);

                        if (val != null && val.TimeOfDay != TimeSpan.Zero)
                        {
                            DateTime utc = (DateTime)val;

                            DateTime estTime = TimeZoneInfo.ConvertTime(utc, FromTimeZone, ToTimeZone);

                            rows.SetValue(AttributeName, estTime);
                        }
                    }
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // The two TimeZoneInfo settings are rebuilt by Newtonsoft.Json from the text and
            // assigned directly.
            var conversionClass = JsonConvert.DeserializeObject<OperatorConvertTime>(text);

            AttributeName = conversionClass.AttributeName;
            FromTimeZone = conversionClass.FromTimeZone;
            ToTimeZone = conversionClass.ToTimeZone;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
