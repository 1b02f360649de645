/*
 * Holds the case and event column definitions of a built event log in two lists and converts them
 * to and from JSON. FindColumnFast answers lookups from a dictionary keyed by lowercased name and
 * source, which is built on first use.
 */
using valdetor.Engine.TranformData.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using valdetor.Engine;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.TranformData
{
    public class EventLogSchema
    {
        public List<EventLogColumnDefinition> CaseColumns { get; set; } = new List<EventLogColumnDefinition>();

        public List<EventLogColumnDefinition> EventColumns { get; set; } = new List<EventLogColumnDefinition>();

        /// <summary>
        /// Key identifier of column and type
        /// </summary>
        private readonly Dictionary<(string, EventLogColumnSourceEnum), EventLogColumnDefinition> _fastLookup =
            new Dictionary<(string ColumnName, EventLogColumnSourceEnum ColumnSource), EventLogColumnDefinition>();

        /// <summary>
        /// Keys use each definition's own ColumnSource, not the list it sits in. Definitions that
        /// are null, or have a null name or source, are skipped. Add throws on duplicate keys, such
        /// as two case columns named "Id" and "id". Calling this again on a filled lookup throws,
        /// because nothing is cleared first.
        /// </summary>
        public void CreateFastLookup()
        {
            foreach (var eventDefinition in CaseColumns)
            {
                if (eventDefinition == null)
                    continue;

                var key = eventDefinition.ColumnName;
                var columnSource = eventDefinition.ColumnSource;

                if (key != null && columnSource != null)
                {
                    _fastLookup.Add((key.ToLower(), columnSource.Value), eventDefinition);
                }
            }

            foreach (var eventDefinition in EventColumns)
            {
                if (eventDefinition == null)
                    continue;

                var key = eventDefinition.ColumnName;
                var columnSource = eventDefinition.ColumnSource;

                if (key != null && columnSource != null)
                {
                    _fastLookup.Add((key.ToLower(), columnSource.Value), eventDefinition);
                }
            }
        }

        /// <summary>
        /// The lookup is built only while it is empty, so later changes to the lists are not picked
        /// up. Unlike DesiredEventLogSchema, a missing column throws KeyNotFoundException instead
        /// of returning null.
        /// </summary>
        public EventLogColumnDefinition FindColumnFast(string columnName, EventLogColumnSourceEnum source)
        {
            if (_fastLookup.Count == 0)
            {
                CreateFastLookup();
            }

            ArgumentNullException.ThrowIfNull(columnName);

            if (_fastLookup.TryGetValue((columnName.ToLower(), source), out var result))
            {
                return result;
            }
            else
                throw new KeyNotFoundException($"Column with name '{columnName}' and source '{source}' not found.");
        }

        /// <summary>
        /// The private lookup field is not serialized; its initializer leaves it empty after
        /// deserialization, ready for the first FindColumnFast.
        /// </summary>
        internal static EventLogSchema FromJson(string schemaJson)
        {
            return JsonConvert.DeserializeObject<EventLogSchema>(schemaJson);
        }

        internal string ToJson()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
