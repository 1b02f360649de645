/*
 * Defines the column schema for notebook execution logs. ExecutionId is the mandatory case column,
 * and the other mandatory fields sit at event or Both level. The catalogue reuses most
 * CyraNexSessions column names, but some types and formats differ, and it has no SessionId or
 * UserEmail column. Three derived columns follow ActionlogId: one event-level and two case-level.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System.Linq;

namespace valdetor.Engine.Standards.valdetorNotebookExecution
{
    /// <summary>
    /// Column catalogue for notebook execution logs. Each public static ValdetorAttribute field is
    /// one column, and GetMandatoryAttributes and GetColumnDisplayName find them through GetType().
    /// Adding or removing a field therefore changes the lookups with no other edit.
    /// </summary>
    public class ValdetorNotebookExecutionStandardAttributes : StandardAttributesBase
    {
        //Attributes (Columns)

        public static readonly ValdetorAttribute ExecutionId = new ValdetorAttribute()
        {
            Name = "ExecutionId",
            DisplayName = "Execution Id",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Shares Name and label with the CyraNexSessions field of the same name, but the two are
        /// separate objects, so editing one leaves the other unchanged.
        /// </summary>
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
        /// Uses DisplayFormat Unknown, where the CyraNexSessions catalogue uses DateAndTime for
        /// this column. Change both if the two must render alike.
        /// </summary>
        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute()
        {
            Name = "ActivityTime",
            DisplayName = "Activity Time",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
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
        /// Double rather than the Int32 used in CyraNexSessions, so fractional milliseconds fit and
        /// there is no 2,147,483,647 ms ceiling. A double holds whole numbers exactly up to 2^53,
        /// about 9.0e15 ms.
        /// </summary>
        public static readonly ValdetorAttribute DurationMilliseconds = new ValdetorAttribute()
        {
            Name = "DurationMilliseconds",
            DisplayName = "Duration in Milliseconds",
            DataType = TypeEnum.Double,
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

        /// <summary>
        /// CaseCount and EventCount are event-level Int32 columns with the Number format, unlike
        /// the case-level derived columns further down.
        /// </summary>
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
        /// TenantName, ApplicationLayer, ApplicationSource, MachineName, ProcessId,
        /// ServerProcessName and PrivateMemorySizeMb are Both-typed. Outcome, ActivityDetails and
        /// ErrorMessage, placed among them, are event-only.
        /// </summary>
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

        /// <summary>
        /// An Int32 shown with DisplayFormat Unknown. PrivateMemorySizeMb and ActionlogId follow
        /// the same pattern here, while CyraNexSessions formats all three as Number.
        /// </summary>
        public static readonly ValdetorAttribute ProcessId = new ValdetorAttribute()
        {
            Name = "ProcessId",
            DisplayName = "Process Id",
            DataType = TypeEnum.Int32,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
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

        public static readonly ValdetorAttribute PrivateMemorySizeMb = new ValdetorAttribute()
        {
            Name = "PrivateMemorySizeMb",
            DisplayName = "Memory Size",
            DataType = TypeEnum.Int32,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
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
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Identical in every setting to the CyraNexSessions field of this name, and the only
        /// event-level derived column in this catalogue.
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
        /// Exists only in this catalogue: a derived case-level Double, declared with the TimeSpan
        /// format like the other two derived columns.
        /// </summary>
        public static readonly ValdetorAttribute MaxDurationMilliseconds = new ValdetorAttribute()
        {
            Name = "MaxDurationMilliseconds",
            DisplayName = "Max Execution Duration in ms",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Double,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Identical in every setting to the CyraNexSessions field of the same name.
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
        /// DisplayName is not set, so GetColumnDisplayName returns whatever default
        /// ValdetorAttribute has for it. IsMandatory is also left unset, so this column is not
        /// required in the input.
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
        /// The fields that set IsMandatory = true run from ExecutionId to ActionlogId. The three
        /// derived columns and ExtractionVersion leave it unset.
        /// </summary>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            // The filter runs inside ToArray, and each call builds a new array. Callers may
            // reorder or replace its entries without affecting the static fields.
            return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// Returns null when neither lookup knows the column. Example: "MachineName", if matched by
        /// Name, gives "Server Name" rather than echoing the input.
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            var p = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
            // DisplayName is returned as found, even when unset. The event-name lookup is not
            // tried once a name match exists.
            if (p != null)
                return p.DisplayName;

            // Searched only after the name lookup returned null. No field here sets
            // EventDisplayName, so a match returns that property's default.
            var a = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
            if (a != null)
                return a.EventDisplayName;

            return null;
        }
    }
}
