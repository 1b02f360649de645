/*
 * Declares the service-ticket standard's columns as public static ValdetorAttribute fields. It
 * answers display-name and mandatory-column queries by scanning those fields through
 * StandardAttributesHelper's reflection lookups. ServiceTicketCaseId is the one case-level
 * attribute, and the rest are event attributes. The case id, activity name and activity time are
 * the mandatory ones. StandardAttributesHelper maps the ServiceTickets process name to this type,
 * so its string-keyed lookups read these same fields.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using System.Linq;

namespace valdetor.Engine.Standards.ServiceTickets
{
    public class ServiceTicketsStandardAttributes : StandardAttributesBase
    {
        public static readonly ValdetorAttribute ServiceTicketCaseId = new ValdetorAttribute
        {
            Name = "ServiceTicketCaseId",
            DisplayName = "Case Id",
            Type = AttributeType.CaseAttribute,
            DataType = TypeEnum.String,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ActivityName = new ValdetorAttribute
        {
            Name = "ActivityName",
            DisplayName = "Activity Name",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ActivityTime = new ValdetorAttribute
        {
            Name = "ActivityTime",
            DisplayName = "Activity Time",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.DateTime,
            IsMandatory = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        /// <summary>
        /// This column is hidden and optional. Because IsDerived is left unset, the helper's
        /// GetRecommendedAttributes counts it as recommended, as it does ExtractionVersion and
        /// ProcessName.
        /// </summary>
        public static readonly ValdetorAttribute SystemNameVersion = new ValdetorAttribute
        {
            Name = "SystemNameVersion",
            DisplayName = "System Name Version",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ExtractionVersion = new ValdetorAttribute
        {
            Name = "ExtractionVersion",
            DisplayName = "Extraction Version",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = false,
            DisplayFormat = DisplayFormatEnum.Text
        };

        public static readonly ValdetorAttribute ProcessName = new ValdetorAttribute
        {
            Name = "ProcessName",
            DisplayName = "Process Name",
            Type = AttributeType.EventAttribute,
            DataType = TypeEnum.String,
            IsMandatory = false,
            IsHidden = true,
            DisplayFormat = DisplayFormatEnum.Text
        };

        /// <summary>
        /// Resolves a column first by attribute Name, then by EventName. For example,
        /// "ActivityTime_Activity" matches no Name, matches ActivityTime's EventName, and returns
        /// "Activity Time Activity". Any other unmatched string returns null.
        /// </summary>
        public override string GetColumnDisplayName(string columnName)
        {
            var attribute = StandardAttributesHelper.GetAttributeByName(GetType(), columnName);
            if (attribute != null)
            {
                return attribute.DisplayName;
            }

            var activity = StandardAttributesHelper.GetAttributeByEventName(GetType(), columnName);
            if (activity != null)
            {
                return activity.EventDisplayName;
            }

            return null;
        }

        /// <summary>
        /// Yields ServiceTicketCaseId, ActivityName and ActivityTime, in whatever order reflection
        /// lists the fields.
        /// </summary>
        public override ValdetorAttribute[] GetMandatoryAttributes()
        {
            return StandardAttributesHelper.GetAllAttributes(GetType()).Where(p => p.IsMandatory).ToArray();
        }
    }
}
