/*
 * Alert severity, with values rising from Disabled to Critical.
 */
namespace valdetor.Shared.Enums
{
    public enum AlertLevel
    {
        Disabled,
        Low,
        Normal,
        High,
        Critical
    }
}
