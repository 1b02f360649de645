/*
 * Ranks severity from Low to High; Unknown is zero, the default value.
 */
namespace valdetor.Engine.Types
{
    public enum SeverityEnum
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Unknown = 0
    }
}
