/*
 * Lists the columns of data-extraction job logs as static ValdetorAttribute fields and answers two
 * questions about them through StandardAttributesHelper, using the runtime type.
 * GetMandatoryAttributes filters the helper's list by IsMandatory. GetColumnDisplayName tries a
 * lookup by Name, then by event name, and returns null if both miss. The first eleven fields,
 * JobDayId through ActivityId, set IsMandatory = true. The later ones leave it unset, and several
 * are marked IsHidden or IsDerived.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System.Linq;

namespace valdetor.Engine.Standards.ValdetorDataExtractions
{
    /// <summary>
    /// Holds no instance state. The same method bodies appear in the CyraNexSessions and
    /// notebook-execution catalogues, and each resolves against its own class through GetType().
    /// </summary>
    public class ValdetorDataExtractionsStandardAttributes : StandardAttributesBase
    {
        //Attributes (Columns)

        public static readonly ValdetorAttribute JobDayId = new ValdetorAttribute()
        {
            Name = "JobDayId",
            DisplayName = "Job Day Id",
            DataType = TypeEnum.String,
            Type = AttributeType.CaseAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// Unlike JobDayId, which is the case column, JobId is marked Both.
        /// </summary>
        public static readonly ValdetorAttribute JobId = new ValdetorAttribute()
        {
            Name = "JobId",
            DisplayName = "Job Id",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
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

        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute()
        {
            Name = "ActivityTime",
            DisplayName = "Activity Time",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime
        };

        /// <summary>
        /// TenantName and JobName are the only fields in these catalogues that set
        /// IsCaseRepresentative = true. Both are also Both-typed and mandatory.
        /// </summary>
        public static readonly ValdetorAttribute TenantName = new ValdetorAttribute()
        {
            Name = "TenantName",
            DisplayName = "Tenant Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute JobName = new ValdetorAttribute()
        {
            Name = "JobName",
            DisplayName = "Job Name",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            IsCaseRepresentative = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// An event-level DateTime, so together with ActivityTime each event carries two time
        /// columns.
        /// </summary>
        public static readonly ValdetorAttribute ActivityEndTime = new ValdetorAttribute()
        {
            Name = "ActivityEndTime",
            DisplayName = "End Time",
            DataType = TypeEnum.DateTime,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.DateAndTime
        };

        public static readonly ValdetorAttribute Source = new ValdetorAttribute()
        {
            Name = "Source",
            DisplayName = "Source",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute Notes = new ValdetorAttribute()
        {
            Name = "Notes",
            DisplayName = "Notes",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute Result = new ValdetorAttribute()
        {
            Name = "Result",
            DisplayName = "Result",
            DataType = TypeEnum.String,
            Type = AttributeType.EventAttribute,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ActivityId = new ValdetorAttribute()
        {
            Name = "ActivityId",
            DisplayName = "Activity Id",
            DataType = TypeEnum.String,
            Type = AttributeType.Both,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// IsHidden = true, with no DisplayName or IsMandatory. ProcessName below is set up the
        /// same way, whereas ExtractionVersion sets IsHidden = false.
        /// </summary>
        public static readonly ValdetorAttribute SystemNameVersion = new ValdetorAttribute()
        {
            Name = "SystemNameVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute()
        {
            Name = "ExtractionVersion",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ProcessName = new ValdetorAttribute()
        {
            Name = "ProcessName",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        /// <summary>
        /// From here through EarliestDate the columns are Both-typed with a label but no
        /// IsMandatory. GetMandatoryAttributes includes them only if ValdetorAttribute defaults
        /// that flag to true.
        /// </summary>
        public static readonly ValdetorAttribute JobCommand = new ValdetorAttribute()
        {
            Name = "JobCommand",
            DisplayName = "Job Command",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute SoftwareVersion = new ValdetorAttribute()
        {
            Name = "SoftwareVersion",
            DisplayName = "Software Version",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute ScheduleFrequency = new ValdetorAttribute()
        {
            Name = "ScheduleFrequency",
            DisplayName = "Schedule Frequency",
            Type = AttributeType.Both,
            DataType = TypeEnum.String,
            DisplayFormat = DisplayFormatEnum.Unknown
        };

        public static readonly ValdetorAttribute EarliestDate = new ValdetorAttribute()
        {
            Name = "EarliestDate",
            DisplayName = "Earliest Date",
            Type = AttributeType.Both,
            DataType = TypeEnum.DateTime,
            DisplayFormat = DisplayFormatEnum.DateAndTime
        };

        /// <summary>
        /// A derived case-level column declared as DateTime and displayed with TimeSpan.
        /// ExecutionDuration, at the end, is the event-level column with the same type, format and
        /// IsDerived flag.
        /// </summary>
        public static readonly ValdetorAttribute MaxExecutionDuration = new ValdetorAttribute()
        {
            Name = "MaxExecutionDuration",
            DisplayName = "Max Execution Duration",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.DateTime,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// NumberOfErrors and NumberOfExecutions are derived Int32 case counters. NumberOfErrors
        /// matches the CyraNexSessions field of the same name in every setting.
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

        public static readonly ValdetorAttribute NumberOfExecutions = new ValdetorAttribute()
        {
            Name = "NumberOfExecutions",
            DisplayName = "Total Executions",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.Int32,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.Number
        };

        public static readonly ValdetorAttribute ExecutionDuration = new ValdetorAttribute()
        {
            Name = "ExecutionDuration",
            DisplayName = "Execution Duration",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.DateTime,
            IsDerived = true,
            DisplayFormat = DisplayFormatEnum.TimeSpan
        };

        /// <summary>
        /// Each call returns a fresh array, empty rather than null when nothing is flagged, in the
        /// order the helper yields the attributes.
        /// </summary>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p => p.IsMandatory).ToArray();
        }

        public override string GetColumnDisplayName(string columnName)
        {
            var p = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
            // A name match wins even if its DisplayName is unset, and SystemNameVersion,
            // ProcessName and ExtractionVersion have none. In that case the event-name lookup is
            // skipped.
            if (p != null)
                return p.DisplayName;

            // No field here sets EventDisplayName either, so this branch yields
            // ValdetorAttribute's default for that property.
            var a = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
            if (a != null)
                return a.EventDisplayName;

            // An unknown column gets null back, not its own name, so callers must supply any
            // fallback label.
            return null;
        }
    }
}
