using System;
using System.Globalization;

namespace valdetor.BlockViews.Visualization.Export
{
    /// <summary>
    /// Shared utility methods for SVG export generation.
    /// Used by all SVG export classes to ensure consistent behavior.
    /// </summary>
    public static class SvgExportHelpers
    {
        /// <summary>
        /// Determines whether text on top of a given background color should be black or white
        /// based on WCAG relative luminance.
        /// </summary>
        public static string GetContrastingTextColor(string backgroundColor)
        {
            // A null, empty or unparseable colour gets black text, the usual choice on light
            // backgrounds.
            var rgb = ParseHexColor(backgroundColor);
            if (rgb == null)
                return "#000000";

            // Linearize sRGB channels
            double r = rgb.Value.r / 255.0;
            double g = rgb.Value.g / 255.0;
            double b = rgb.Value.b / 255.0;

            // This linearizes each sRGB channel. Below the 0.03928 threshold the curve is linear.
            // Example: channel 128 gives 0.502, then ((0.502 + 0.055) / 1.055)^2.4 ≈ 0.216.
            r = r <= 0.03928 ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);
            g = g <= 0.03928 ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);
            b = b <= 0.03928 ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

            // Relative luminance (ITU-R BT.709)
            double luminance = 0.2126 * r + 0.7152 * g + 0.0722 * b;

            // The cut-off is 0.5. Mid-grey #808080 has luminance ≈ 0.216, so it gets white text.
            return luminance < 0.5 ? "#FFFFFF" : "#000000";
        }

        /// <summary>
        /// Parses a hex color string (e.g., "#FF0000" or "FF0000") to RGB values.
        /// </summary>
        public static (int r, int g, int b)? ParseHexColor(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return null;

            // TrimStart removes every leading '#', so "##F00" parses the same as "F00".
            hex = hex.TrimStart('#');

            // Convert.ToInt32 throws FormatException on non-hex digits, which is caught below and
            // yields null. Lengths other than 3 or 6, such as 8-digit ARGB, also return null.
            try
            {
                if (hex.Length == 3)
                {
                    // Short form: "F00" -> "FF0000"
                    int r = Convert.ToInt32(new string(hex[0], 2), 16);
                    int g = Convert.ToInt32(new string(hex[1], 2), 16);
                    int b = Convert.ToInt32(new string(hex[2], 2), 16);
                    return (r, g, b);
                }
                else if (hex.Length == 6)
                {
                    int r = Convert.ToInt32(hex.Substring(0, 2), 16);
                    int g = Convert.ToInt32(hex.Substring(2, 2), 16);
                    int b = Convert.ToInt32(hex.Substring(4, 2), 16);
                    return (r, g, b);
                }
            }
            catch
            {
                // Invalid hex color
            }

            return null;
        }

        /// <summary>
        /// Truncates text with ".." suffix if it exceeds maxLength.
        /// </summary>
        public static string TruncateLabel(string label, int maxLength)
        {
            if (string.IsNullOrEmpty(label))
                return "";

            if (label.Length <= maxLength)
                return label;

            // The two dots replace the last two kept characters, so the result is exactly
            // maxLength long. "Process discovery" with maxLength 10 becomes "Process ..".
            // maxLength must be at least 2 once the label is longer.
            return label.Substring(0, maxLength - 2) + "..";
        }

        /// <summary>
        /// Escapes special XML/SVG characters to prevent injection.
        /// </summary>
        public static string EscapeXml(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            // Use HttpUtility.HtmlEncode for proper XML escaping
            return System.Web.HttpUtility.HtmlEncode(text);
        }

        /// <summary>
        /// Formats a number for SVG with appropriate precision.
        /// </summary>
        public static string FormatNumber(double value, int precision = 2)
        {
            var format = $"F{precision}";
            var formatted = value.ToString(format, CultureInfo.InvariantCulture);
            // Trailing zeros are trimmed only when there are decimals, so 3.10 becomes "3.1" and
            // 5.00 becomes "5". With precision 0 the trim is skipped, so "10" is not cut to "1".
            return precision > 0 ? formatted.TrimEnd('0').TrimEnd('.') : formatted;
        }

        /// <summary>
        /// Creates SVG path data for a rounded rectangle.
        /// </summary>
        public static string CreateRoundedRectPath(double x, double y, double width, double height, double rx)
        {
            // The path starts just right of the top-left corner and runs clockwise. Each arc
            // (sweep flag 1) turns one corner with radius rx, so rx should not exceed half the
            // width or height.
            return FormattableString.Invariant($"M {x + rx},{y} ") +
                   FormattableString.Invariant($"L {x + width - rx},{y} ") +
                   FormattableString.Invariant($"A {rx},{rx} 0 0 1 {x + width},{y + rx} ") +
                   FormattableString.Invariant($"L {x + width},{y + height - rx} ") +
                   FormattableString.Invariant($"A {rx},{rx} 0 0 1 {x + width - rx},{y + height} ") +
                   FormattableString.Invariant($"L {x + rx},{y + height} ") +
                   FormattableString.Invariant($"A {rx},{rx} 0 0 1 {x},{y + height - rx} ") +
                   FormattableString.Invariant($"L {x},{y + rx} ") +
                   FormattableString.Invariant($"A {rx},{rx} 0 0 1 {x + rx},{y} Z");
        }

        /// <summary>
        /// Creates SVG path data for a bezier curve (used for BPMN connections).
        /// </summary>
        public static string CreateBezierPath(double x1, double y1, double x2, double y2)
        {
            // Both control points share midX, so the curve leaves and arrives horizontally.
            // Example: (0,0) to (100,50) uses controls (50,0) and (50,50).
            var midX = (x1 + x2) / 2;
            return FormattableString.Invariant($"M {x1},{y1} C {midX},{y1} {midX},{y2} {x2},{y2}");
        }
    }
}
