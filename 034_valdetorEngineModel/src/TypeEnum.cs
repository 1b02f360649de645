/*
 * Lists value type codes with explicit numbers. No member uses 10, so the numbering is not
 * contiguous.
 */
namespace valdetor.Engine.Model
{
    public enum TypeEnum
    {
        String = 0,
        Int32 = 1,
        DateTime = 2,
        Boolean = 3,
        Single = 4,
        Int64 = 5,
        Double = 6,
        Unknown = 7,
        Guid = 8,
        TimeSpan = 9,
        Numeric = 11,
        BusinessCalendar = 12,
        Duration = 13,
        List = 14,
        Dictionary = 15,
        Number = 16,
        Currency = 17,
        Date = 18,
        Time = 19
    }
}
