/*
 * Treats a dynamic value as empty when it is null or an empty string; any other value, including
 * non-string types, counts as present.
 */
namespace valdetor.Engine.Helpers
{
    public class DynamicHelper
    {
        public static bool IsNullOrEmptyString(dynamic columnName)
        {
            if (columnName == null)
            {
                return true;
            }

            if (columnName.GetType() == typeof(string))
            {
                if (string.IsNullOrEmpty(columnName))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
