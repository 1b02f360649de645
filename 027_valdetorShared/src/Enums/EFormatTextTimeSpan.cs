/*
 * Time units, from day to year, used for formatting time spans.
 */
namespace valdetor.Shared.Enums
{
    public enum EFormatTextTimeSpan
    {
        Day,
        Month,
        Year
    }
}
