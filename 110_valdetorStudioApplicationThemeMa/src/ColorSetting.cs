/*
 * Holds one named theme colour as a System.Drawing Color, together with the CSS custom-property
 * text that declares it. Each constructor and both SetNewColor overloads set ColorObject first and
 * then rebuild CSSVariable from its channels, so the declaration keeps matching the stored colour.
 * The lowercased name is fixed at construction.
 */
using System;
using System.Drawing;

namespace valdetor.Studio.ApplicationThemeManager
{
    public record ColorSetting
    {
        public string Name { get; private set; }

        public string CSSVariableName { get; private set; }

        public Color ColorObject { get; private set; }

        public string CSSVariable { get; private set; }

        public ColorSetting(string name, byte r, byte g, byte b)
        {
            // Lowercasing gives CSSVariableName and the declaration the same name whatever the
            // input case, e.g. "Primary" becomes "primary" and "--primary".
            this.Name = name.ToLower();
            this.CSSVariableName = "--" + this.Name;
            this.ColorObject = Color.FromArgb(r, g, b);
            this.CSSVariable = GenerateCssVariable(this.Name, this.ColorObject.R, this.ColorObject.G, this.ColorObject.B);
        }

        public ColorSetting(string name, string hexColor)
        {
            this.Name = name.ToLower();
            this.CSSVariableName = "--" + this.Name;
            this.ColorObject = ColorTranslator.FromHtml(hexColor);
            this.CSSVariable = GenerateCssVariable(this.Name, this.ColorObject.R, this.ColorObject.G, this.ColorObject.B);
        }

        public static (int r, int g, int b) HexToRGB(string hexColor)
        {
            var color = ColorTranslator.FromHtml(hexColor);
            return (color.R, color.G, color.B);
        }

        public string GetHexColor()
        {
            return ColorTranslator.ToHtml(this.ColorObject);
        }

        private string GenerateCssVariable(string name, byte r, byte g, byte b)
        {
            // Channels are space-separated with no rgb() wrapper, e.g. "primary" with 255, 0, 0
            // gives "--primary: 255 0 0;".
            return $"--{name}: {r} {g} {b};";
        }

        internal void SetNewColor(byte r, byte g, byte b)
        {
            this.ColorObject = Color.FromArgb(r, g, b);
            // Rebuilding here keeps CSSVariable in step with the new colour, while Name and
            // CSSVariableName stay unchanged.
            this.CSSVariable = GenerateCssVariable(this.Name, this.ColorObject.R, this.ColorObject.G, this.ColorObject.B);
        }

        public void SetNewColor(string hexColor)
        {
            this.ColorObject = ColorTranslator.FromHtml(hexColor);
            this.CSSVariable = GenerateCssVariable(this.Name, this.ColorObject.R, this.ColorObject.G, this.ColorObject.B);
        }
    }
}
