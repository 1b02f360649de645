/*
 * Describes one event log column: its name, its .NET data type, and whether it belongs to the case
 * table or the event table. JSON carries only the string forms DataTypeName and Source. Their
 * setters fill the JSON-ignored DataType and ColumnSource, so deserializing a definition converts
 * the strings at once. An unknown type or source string throws ArgumentException during
 * deserialization.
 */
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.TranformData
{
    public class EventLogColumnDefinition
    {
        /// <summary>
        /// Json serialized value for string type
        /// </summary>
        public const string String = "String";

        /// <summary>
        /// Json serialized value for datetime type
        /// </summary>
        public const string DateTime = "DateTime";

        /// <summary>
        /// Json serialized value for Int32 type
        /// </summary>
        public const string Int32 = "Int32";

        /// <summary>
        /// Json serialized value for Int64 type
        /// </summary>
        public const string Int64 = "Int64";

        /// <summary>
        /// Json serialized value for Single type
        /// </summary>
        public const string Single = "Single";

        /// <summary>
        /// Json serialized value for Double type
        /// </summary>
        public const string Double = "Double";

        /// <summary>
        /// Json serialized value for Boolean type
        /// </summary>
        public const string Boolean = "Boolean";

        /// <summary>
        /// Json serialized value for case column
        /// </summary>
        public const string CaseColumn = "CaseColumn";

        /// <summary>
        /// Json serialized value for event column
        /// </summary>
        public const string EventColumn = "EventColumn";

        public string ColumnName { get; set; }

        /// <summary>
        /// The getter returns Type.Name. For every type that GetDataType can produce, that name
        /// equals one of the constants above, so a written definition reads back to the same type.
        /// Setting null throws ArgumentNullException.
        /// </summary>
        public string DataTypeName
        {
            get => DataType?.Name;
            set => DataType = GetDataType(value);
        }

        /// <summary>
        /// Any value other than EventColumn, including a null ColumnSource, reads as CaseColumn, so
        /// a definition with no source set serializes as a case column.
        /// </summary>
        public string Source
        {
            get
            {
                if (ColumnSource == EventLogColumnSourceEnum.EventColumn)
                {
                    return EventColumn;
                }
                else
                    return CaseColumn;
            }
            set
            {
                ColumnSource = GetColumnSource(value);
            }
        }

        /// <summary>
        /// Convert JSON serialized type name into DotNet Native type
        /// </summary>
        [JsonIgnore] public Type DataType { get; set; }

        /// <summary>
        /// Stays null until Source is assigned; EventLogSchema.CreateFastLookup skips definitions
        /// where it is null.
        /// </summary>
        [JsonIgnore] public EventLogColumnSourceEnum? ColumnSource { get; set; }

        /// <summary>
        /// Any type not matched below, including null, string or decimal, becomes "String". Any
        /// source other than CaseColumn becomes an event column.
        /// </summary>
        public static EventLogColumnDefinition CreateColumnDefinition(string columnName, Type type, EventLogColumnSourceEnum eventLogColumn)
        {
            var result = new EventLogColumnDefinition
            {
                ColumnName = columnName
            };

            if (type == typeof(DateTime))
            {
                // Here DateTime is this class's string constant, while typeof(DateTime) above
                // still refers to System.DateTime because typeof looks up only types.
                result.DataTypeName = DateTime;
            }
            else if (type == typeof(int))
            {
                result.DataTypeName = Int32;
            }
            else if (type == typeof(long))
            {
                result.DataTypeName = Int64;
            }
            else if (type == typeof(float))
            {
                result.DataTypeName = Single;
            }
            else if (type == typeof(double))
            {
                result.DataTypeName = Double;
            }
            else if (type == typeof(bool))
            {
                result.DataTypeName = Boolean;
            }
            else
                result.DataTypeName = String;

            if (eventLogColumn == EventLogColumnSourceEnum.CaseColumn)
                result.Source = CaseColumn;
            else
                result.Source = EventColumn;

            return result;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "string" or "int" throws ArgumentException.
        /// Inside typeof the names resolve to System types, not to the constants of this class.
        /// </summary>
        public static Type GetDataType(string dataType)
        {
            System.ArgumentNullException.ThrowIfNull(dataType, "dataType");

            switch (dataType)
            {
                case String:
                    return typeof(string);
                case DateTime:
                    return typeof(DateTime);
                case Int32:
                    return typeof(int);
                case Int64:
                    return typeof(long);
                case Single:
                    return typeof(Single);
                case Double:
                    return typeof(double);
                case Boolean:
                    return typeof(bool);
                default:
                    throw new ArgumentException("Invalid type: " + dataType);
            }
        }

        /// <summary>
        /// Exact match only; null or any other text throws ArgumentException rather than
        /// ArgumentNullException.
        /// </summary>
        public static EventLogColumnSourceEnum GetColumnSource(string source)
        {
            if (source == CaseColumn)
                return EventLogColumnSourceEnum.CaseColumn;
            else if (source == EventColumn)
                return EventLogColumnSourceEnum.EventColumn;
            else
                throw new ArgumentException("Invalid source: " + source);
        }

    }
}
