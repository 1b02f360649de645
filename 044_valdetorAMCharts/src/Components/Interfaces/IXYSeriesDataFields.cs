/*
 * Declares string fields for the X and Y axes in parallel pairs. Category, date and value each
 * come with an open counterpart, the value fields also have show variants, and one custom value is
 * added.
 */
namespace valdetor.AMCharts.Components.Interfaces
{
    public interface IXYSeriesDataFields
    {
        string CategoryX { get; set; }

        string CategoryY { get; set; }

        string DateX { get; set; }

        string DateY { get; set; }

        string OpenCategoryX { get; set; }

        string OpenCategoryY { get; set; }

        string OpenDateX { get; set; }

        string OpenDateY { get; set; }

        string OpenValueX { get; set; }

        string OpenValueY { get; set; }

        string OpenValueXShow { get; set; }

        string OpenValueYShow { get; set; }

        string ValueX { get; set; }

        string ValueY { get; set; }

        string ValueXShow { get; set; }

        string ValueYShow { get; set; }

        string CustomValue { get; set; }
    }
}
