/*
 * Declares the column schema for CyraNex session logs as public static ValdetorAttribute fields.
 * Each field sets a column's name, label, data type, case-or-event role and display format. The
 * two overrides do not list columns themselves. Both pass GetType() to StandardAttributesHelper,
 * which does the searching, and then filter or pick a label from what it returns. Because the
 * fields are static readonly, they are created once per type, so every instance of this class
 * reads the same ValdetorAttribute objects.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System.Linq;

namespace valdetor.Engine.Standards.CyraNexSessions
{
    /// <summary>
    /// Declares no instance fields, so every instance answers both lookups the same way, and the
    /// runtime type alone decides the result.
    /// </summary>
    public class CyraNexSessionsStandardAttributes : StandardAttributesBase
    {
        //Attributes (Columns)

        public static readonly ValdetorAttribute SessionId = new ValdetorAttribute()
        {
            Name = "SessionId",
            DisplayName = "Session Id",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ActivityName = new ValdetorAttribute()
        {
            Name = "ActivityName",
            DisplayName = "Activity Name",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The notebook-execution catalogue declares a column of the same name with DisplayFormat
        /// Unknown instead of DateAndTime, so the two schemas render this column differently.
        /// </summary>
        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute()
        {
            Name = "ActivityTime",
            DisplayName = "Activity Time",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime
        };

        /// <summary>
        /// AttributeType.Both, rather than CaseAttribute or EventAttribute, is set on these
        /// columns: UserEmail, TenantName, ApplicationLayer, ApplicationSource, MachineName,
        /// ProcessId, ServerProcessName and PrivateMemorySizeMb.
        /// </summary>
        public static readonly ValdetorAttribute UserEmail = new ValdetorAttribute()
        {
            Name = "UserEmail",
            DisplayName = "Email",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute TenantName = new ValdetorAttribute()
        {
            Name = "TenantName",
            DisplayName = "Tenant Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Int32 caps the value at 2,147,483,647 ms, which is about 24.86 days (2,147,483,647 /
        /// 86,400,000). The notebook-execution catalogue types the same column as Double.
        /// </summary>
        public static readonly ValdetorAttribute DurationMilliseconds = new ValdetorAttribute()
        {
            Name = "DurationMilliseconds",
            DisplayName = "Duration in Milliseconds",
            DataType = TypeEnum.Int32,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute EntityType = new ValdetorAttribute()
        {
            Name = "EntityType",
            DisplayName = "Entity Type",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute EntityName = new ValdetorAttribute()
        {
            Name = "EntityName",
            DisplayName = "Entity Name",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ParentEntityName = new ValdetorAttribute()
        {
            Name = "ParentEntityName",
            DisplayName = "Parent EntityName",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ApplicationLayer = new ValdetorAttribute()
        {
            Name = "ApplicationLayer",
            DisplayName = "Application Layer",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ApplicationSource = new ValdetorAttribute()
        {
            Name = "ApplicationSource",
            DisplayName = "Application Source",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The column name and label differ here, so a name match for MachineName yields the label
        /// Server Name.
        /// </summary>
        public static readonly ValdetorAttribute MachineName = new ValdetorAttribute()
        {
            Name = "MachineName",
            DisplayName = "Server Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute Outcome = new ValdetorAttribute()
        {
            Name = "Outcome",
            DisplayName = "Outcome",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ActivityDetails = new ValdetorAttribute()
        {
            Name = "ActivityDetails",
            DisplayName = "Activity Details",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ErrorMessage = new ValdetorAttribute()
        {
            Name = "ErrorMessage",
            DisplayName = "Error Message",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ProcessId = new ValdetorAttribute()
        {
            Name = "ProcessId",
            DisplayName = "Process Id",
            DataType = TypeEnum.Int32,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute ServerProcessName = new ValdetorAttribute()
        {
            Name = "ServerProcessName",
            DisplayName = "Server Process Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// The megabyte unit appears only in the Name. The label Memory Size carries no unit, so
        /// text built from GetColumnDisplayName shows none.
        /// </summary>
        public static readonly ValdetorAttribute PrivateMemorySizeMb = new ValdetorAttribute()
        {
            Name = "PrivateMemorySizeMb",
            DisplayName = "Memory Size",
            DataType = TypeEnum.Int32,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute InstanceId = new ValdetorAttribute()
        {
            Name = "InstanceId",
            DisplayName = "Instance Id",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ActionlogId = new ValdetorAttribute()
        {
            Name = "ActionlogId",
            DisplayName = "Actionlog Id",
            DataType = TypeEnum.Int32,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute CaseCount = new ValdetorAttribute()
        {
            Name = "CaseCount",
            DisplayName = "Case Count",
            DataType = TypeEnum.Int32,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute EventCount = new ValdetorAttribute()
        {
            Name = "EventCount",
            DisplayName = "Event Count",
            DataType = TypeEnum.Int32,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// Sets neither DisplayName nor IsMandatory, so its label and whether
        /// GetMandatoryAttributes returns it both depend on ValdetorAttribute's defaults. IsHidden
        /// is set to false explicitly.
        /// </summary>
        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute()
        {
            Name = "ExtractionVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// A case-level Int32 counter flagged IsDerived. Nothing in this class computes it; the
        /// flag only marks it.
        /// </summary>
        public static readonly ValdetorAttribute NumberOfErrors = new ValdetorAttribute()
        {
            Name = "NumberOfErrors",
            DisplayName = "Total Errors",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int32,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        /// <summary>
        /// The only event-level derived column here: a Double rendered with the TimeSpan format.
        /// </summary>
        public static readonly ValdetorAttribute Duration100KCases = new ValdetorAttribute()
        {
            Name = "Duration100KCases",
            DisplayName = "Duration in ms for 100K Cases",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Same Double type and TimeSpan format as Duration100KCases, but declared as a
        /// CaseAttribute instead of an EventAttribute.
        /// </summary>
        public static readonly ValdetorAttribute MaxDuration100KCases = new ValdetorAttribute()
        {
            Name = "MaxDuration100KCases",
            DisplayName = "Max Duration for 100K Cases in Notebook",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Each call builds a new array in the order the helper yields the attributes. If nothing
        /// is flagged, the result is empty rather than null. Every field from SessionId through
        /// EventCount sets IsMandatory = true and qualifies.
        /// </summary>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            // ToArray runs the filter immediately. Later changes to an attribute's IsMandatory
            // flag therefore do not add or remove entries in an array already returned.
            return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// Maps a column name to its label in two steps and returns null when neither step matches,
        /// so callers must handle null. Example: if the name lookup matches "SessionId", the result
        /// is "Session Id".
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            var p = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
            // A name match returns DisplayName even when it is unset, as on ExtractionVersion. The
            // event-name lookup runs only when this first lookup returns null.
            if (p != null)
                return p.DisplayName;

            // No field in this class sets EventDisplayName, so a match found only by event name
            // returns ValdetorAttribute's default for that property.
            var a = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
            if (a != null)
                return a.EventDisplayName;

            return null;
        }
    }
}
