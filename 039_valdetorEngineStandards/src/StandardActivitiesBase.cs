/*
 * Gives each standard's activity class reflection-based access to its public static
 * ValdetorActivity fields: it lists them, finds one by Name, and reads its ExpectedOrder.
 * Subclasses implement the instance GetActivityByName; the two shown do so by passing their type
 * to the static overload, and GetExpectedOrder builds on that.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace valdetor.Engine.Standards
{
    public abstract class StandardActivitiesBase
    {
        /// <summary>
        /// Collects every public static ValdetorActivity field of the given type by reflection, in
        /// the order GetFields returns them, which is not guaranteed to be declaration order.
        /// </summary>
        public static ValdetorActivity[] GetAllActivities (System.Type type)
        {
            var props = from prop in type.GetFields()
                        where prop.FieldType == typeof(ValdetorActivity)
                        select prop;
            var result = new List<ValdetorActivity>();
            foreach (FieldInfo propInfo in props )
            {
                // For a static field the target object is ignored, so the "" argument has no
                // effect.
                var activity = propInfo.GetValue("") as ValdetorActivity;
                if (activity != null)
                {
                    result.Add(activity);
                }
            }

            return result.ToArray();
        }

        public static ValdetorActivity GetActivityByName(System.Type type, string activityName)
        {
            var props = from prop in type.GetFields()
                        where prop.FieldType == typeof(ValdetorActivity)
                        select prop;
            foreach (FieldInfo propInfo in props )
            {
                var activity = propInfo.GetValue("") as ValdetorActivity;
                if (activity != null)
                {
                    // The comparison is exact and case-sensitive; the first matching field in
                    // reflection order wins.
                    if (activity.Name == activityName)
                    {
                        return activity;
                    }
                }
            }

            // A miss returns a placeholder with the requested Name, no DisplayName and
            // ExpectedOrder 0, never null.
            return new ValdetorActivity { Name = activityName, ExpectedOrder = 0 };
        }

        public abstract ValdetorActivity GetActivityByName(string activityName);

        /// <summary>
        /// Returns 0 for any name the subclass does not declare, by way of that placeholder.
        /// </summary>
        public int GetExpectedOrder(string activityName)
        {
            return GetActivityByName(activityName).ExpectedOrder;
        }
    }
}
