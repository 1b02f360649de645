/*
 * Describes the columns a build should produce, as a flat list where each column says whether it
 * belongs to the case table or the event table. It searches by name and source and converts to and
 * from JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.TranformData
{
    public class DesiredEventLogSchema
    {
        public List<EventLogColumnDefinition> Columns { get; set; } = new List<EventLogColumnDefinition>();


        /// <summary>
        /// Converts the enum to its string form and reuses the string search; any other enum value
        /// throws ArgumentException.
        /// </summary>
        public EventLogColumnDefinition FindColumn(string columnName, EventLogColumnSourceEnum eventLogColumnSource)
        {
            if (eventLogColumnSource == EventLogColumnSourceEnum.CaseColumn)
            {
                return FindColumnUsingString(columnName, EventLogColumnDefinition.CaseColumn);
            }
            else if (eventLogColumnSource == EventLogColumnSourceEnum.EventColumn)
            {
                return FindColumnUsingString(columnName, EventLogColumnDefinition.EventColumn);
            }
            else
                throw new ArgumentException($"Invalid column source: {eventLogColumnSource}");
        }

        /// <summary>
        /// Matching is exact and case-sensitive on both name and source, and the first match wins
        /// when duplicates exist. A null Columns list, which JSON can produce, gives null rather
        /// than an exception.
        /// </summary>
        public EventLogColumnDefinition FindColumnUsingString(string columnName, string source)
        {
            if (Columns == null)
                return null;

            return Columns.Where(c => c.ColumnName == columnName && c.Source == source).FirstOrDefault();
        }

        public string ToJson()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public static DesiredEventLogSchema FromJson(string schemaJson)
        {
            return JsonConvert.DeserializeObject<DesiredEventLogSchema>(schemaJson);
        }

        /// <summary>
        /// Builds a three-column sample: CaseId as a string case column, plus ActivityName (string)
        /// and ActivityTime (DateTime) as event columns.
        /// </summary>
        public static DesiredEventLogSchema CreateSampleSchema()
        {
            var desiredEventLogSchema = new DesiredEventLogSchema();

            System.ArgumentNullException.ThrowIfNull(desiredEventLogSchema.Columns);

            desiredEventLogSchema.Columns.Add(EventLogColumnDefinition.CreateColumnDefinition("CaseId", typeof(string), EventLogColumnSourceEnum.CaseColumn));
            desiredEventLogSchema.Columns.Add(EventLogColumnDefinition.CreateColumnDefinition("ActivityName", typeof(string), EventLogColumnSourceEnum.EventColumn));
            desiredEventLogSchema.Columns.Add(EventLogColumnDefinition.CreateColumnDefinition("ActivityTime", typeof(DateTime), EventLogColumnSourceEnum.EventColumn));

            return desiredEventLogSchema;
        }

    }
}
