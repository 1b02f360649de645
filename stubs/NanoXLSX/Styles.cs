// A stand-in for the package NanoXLSX (its NanoXLSX.Styles), which no registry serves: the members its
// callers use. A style holds a font, a fill, a frame, a vertical alignment and a number format.
namespace NanoXLSX.Styles
{
    /// <summary>The look of a cell; Append copies over what another style sets.</summary>
    public class Style
    {
        public CellXf CurrentCellXf { get; set; } = new CellXf();
        public NumberFormat CurrentNumberFormat { get; set; } = new NumberFormat();
        public Font CurrentFont { get; set; }
        public string FillColor { get; set; }
        public bool Framed { get; set; }

        public Style Append(Style other)
        {
            if (other == null)
                return this;
            if (other.CurrentFont != null)
                CurrentFont = other.CurrentFont;
            if (other.FillColor != null)
                FillColor = other.FillColor;
            if (other.Framed)
                Framed = true;
            if (other.CurrentCellXf.VerticalAlign != CellXf.VerticalAlignValue.none)
                CurrentCellXf.VerticalAlign = other.CurrentCellXf.VerticalAlign;
            if (other.CurrentNumberFormat.IsCustomFormat || other.CurrentNumberFormat.Number != NumberFormat.FormatNumber.none)
            {
                CurrentNumberFormat.Number = other.CurrentNumberFormat.Number;
                CurrentNumberFormat.CustomFormatID = other.CurrentNumberFormat.CustomFormatID;
                CurrentNumberFormat.CustomFormatCode = other.CurrentNumberFormat.CustomFormatCode;
            }
            return this;
        }
    }

    public class CellXf
    {
        public enum VerticalAlignValue { bottom, top, center, none }

        public VerticalAlignValue VerticalAlign { get; set; } = VerticalAlignValue.none;
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; }
        public bool Bold { get; set; }
    }

    public class NumberFormat
    {
        public enum FormatNumber { none, custom }

        public FormatNumber Number { get; set; } = FormatNumber.none;
        public int CustomFormatID { get; set; }
        public string CustomFormatCode { get; set; }

        public bool IsCustomFormat => Number == FormatNumber.custom;
    }

    /// <summary>Ready-made styles to append.</summary>
    public static class BasicStyles
    {
        /// <summary>A solid background of the colour given as RRGGBB.</summary>
        public static Style ColorizedBackground(string rgb) => new Style { FillColor = rgb };

        public static Style Font(string fontName, int fontSize, bool isBold) =>
            new Style { CurrentFont = new Font { Name = fontName, Size = fontSize, Bold = isBold } };

        /// <summary>A thin frame around the cell.</summary>
        public static Style BorderFrame => new Style { Framed = true };
    }
}
