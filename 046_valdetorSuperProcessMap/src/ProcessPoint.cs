/*
 * Holds a coordinate pair as text formatted in en-US culture, so the decimal separator is a dot
 * regardless of thread culture.
 */
using System.Globalization;

namespace valdetor.Super.ProcessMap;

public record ProcessPoint
{
    public ProcessPoint(double? x, double? y)
    {
        // A null input stays null; for example, 1.5 becomes "1.5".
        X = x is double xValue ? xValue.ToString(new CultureInfo("en-US")) : null;
        Y = y is double yValue ? yValue.ToString(new CultureInfo("en-US")) : null;
    }

    public string X { get; private set; }

    public string Y { get; private set; }
}
