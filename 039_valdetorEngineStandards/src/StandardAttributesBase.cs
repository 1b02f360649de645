/*
 * Contract each standard's attribute class implements for mandatory columns and display names.
 */
namespace valdetor.Engine.Standards
{
    public abstract class StandardAttributesBase
    {
        public abstract ValdetorAttribute[] GetMandatoryAttributes();

        public abstract string GetColumnDisplayName(string columnName);
    }
}
