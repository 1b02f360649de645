/*
 * Immutable record carrying one bed's name, status, type, display color and size.
 */
namespace valdetor.Engine.FilterAndCalculator.Calculator.Hospital.BedStatus
{
    public record BedStatusItem(string BedName, string BedStatus, string BedType, string hexColor, string size);
}
