/*
 * Looks up a standard's ValdetorAttribute definitions by reflection, either from a Type or from a
 * process name. GetTypeFromProcessName maps that name to one of five attribute classes. Each
 * string-keyed overload translates the name and delegates to its Type overload. Each Type overload
 * scans the type's public ValdetorAttribute fields afresh on every call, with no caching. The
 * mandatory, recommended and all-attribute lists filter that scan, and GetAttribute combines the
 * Name and EventName lookups.
 */
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.Standards.OrderToCash;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.Standards.ServiceTickets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace valdetor.Engine.Standards
{
    public abstract class StandardAttributesHelper
    {
        /// <summary>
        /// Only five standards are mapped here; every other name, including Generic, returns null,
        /// and the reflection lookups below then throw on the null type.
        /// </summary>
        public static Type GetTypeFromProcessName(string processname)
        {
            // A switch on a string is an exact, case-sensitive match, so "procuretopay" falls
            // through to default.
            switch (processname)
            {
                case StandardNames.AccountsPayable:
                    return typeof(AccountsPayableStandardAttributes);

                case StandardNames.AccountsReceivable:
                    return typeof(AccountsReceivableStandardAttributes);

                case StandardNames.ProcureToPay:
                    return typeof(ProcureToPayStandardAttributes);

                case StandardNames.OrderToCash:
                    return typeof(OrderToCashStandardAttributes);

                case StandardNames.ServiceTickets:
                    return typeof(ServiceTicketsStandardAttributes);

                default:
                    return null;
            }
        }

        public static ValdetorAttribute[] GetMandatoryAttributes(string processname)
        {
            return GetAllAttributes(GetTypeFromProcessName(processname)).Where(p => p.IsMandatory).ToArray();
        }

        /// <summary>
        /// Recommended means neither mandatory nor derived, hidden or not; for ServiceTickets that
        /// gives SystemNameVersion, ExtractionVersion and ProcessName.
        /// </summary>
        public static ValdetorAttribute[] GetRecommendedAttributes(string processname)
        {
            return GetAllAttributes(GetTypeFromProcessName(processname)).Where(p => !p.IsMandatory && !p.IsDerived).ToArray();
        }

        public static ValdetorAttribute[] GetAllAttributes(string processname)
        {

            return GetAllAttributes(GetTypeFromProcessName(processname));
        }

        /// <summary>
        /// Static public ValdetorAttribute fields only; null field values are dropped.
        /// </summary>
        public static ValdetorAttribute[] GetAllAttributes(System.Type type)
        {
            // Type.GetFields() with no binding flags returns public fields only, so private or
            // internal attribute fields are never seen.
            var props = from prop in type.GetFields()
                        where prop.FieldType == typeof(ValdetorAttribute)
                        select prop;
            var result = new List<ValdetorAttribute>();
            foreach (FieldInfo propInfo in props )
            {
                // Static fields ignore the target object passed to GetValue, so the "" here has no
                // effect.
                var attribute = propInfo.GetValue("") as ValdetorAttribute;
                if (attribute != null)
                {
                    result.Add(attribute);
                }
            }

            return result.ToArray();
        }

        public static ValdetorAttribute GetAttributeByName(string processname, string attributeName)
        {
            return GetAttributeByName(GetTypeFromProcessName(processname), attributeName);
        }

        public static ValdetorAttribute GetAttributeByName(System.Type type, string attributeName)
        {
            var props = from prop in type.GetFields()
                        where prop.FieldType == typeof(ValdetorAttribute)
                        select prop;
            foreach (FieldInfo propInfo in props )
            {
                var attribute = propInfo.GetValue("") as ValdetorAttribute;
                if (attribute != null)
                {
                    // The first field whose Name matches exactly wins, and null is returned after
                    // the loop when none does.
                    if (attribute.Name == attributeName)
                    {
                        return attribute;
                    }
                }
            }
            return null;
        }

        public static ValdetorAttribute GetAttributeByEventName(string processname, string attributeEventName)
        {
            return GetAttributeByEventName(GetTypeFromProcessName(processname), attributeEventName);
        }

        public static ValdetorAttribute GetAttributeByEventName(System.Type type, string attributeEventName)
        {
            var props = from prop in type.GetFields()
                        where prop.FieldType == typeof(ValdetorAttribute)
                        select prop;
            foreach (FieldInfo propInfo in props )
            {
                var attribute = propInfo.GetValue("") as ValdetorAttribute;
                if (attribute != null)
                {
                    // EventName is computed as Name plus "_Activity", so this matches only strings
                    // that carry that suffix, for example "ActivityName_Activity" for
                    // ActivityName.
                    if (attribute.EventName == attributeEventName)
                    {
                        return attribute;
                    }
                }
            }
            return null;
        }

        public static ValdetorAttribute GetAttribute(string processname, string attributeName, out bool isEventAttribute)
        {
            return GetAttribute(GetTypeFromProcessName(processname), attributeName, out isEventAttribute);
        }

        public static ValdetorAttribute GetAttribute(System.Type type, string attributeName, out bool isEventAttribute)
        {
            // Assigned before any lookup so the out parameter is set on every return path,
            // including the null one.
            isEventAttribute = false;
            // Name is tried first, so if one attribute's Name equalled another's EventName, the
            // Name match would be returned with isEventAttribute false.
            var result = GetAttributeByName(type, attributeName);
            if (result != null)
            {
                return result;
            }

            result = GetAttributeByEventName(type, attributeName);

            if (result != null)
            {
                // Reached only when no Name matched, so true means the caller passed an event
                // column such as "ActivityTime_Activity".
                isEventAttribute = true;
                return result;
            }

            return null;
        }
    }
}
