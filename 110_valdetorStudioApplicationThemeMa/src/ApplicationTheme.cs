/*
 * Keeps the application's theme colors in shared static state: a list of named base colors, a
 * separate list of custom colors, and a list of chart color hex strings. The static constructor
 * fills the base list from GetDefaultColors before building the chart list, because the chart list
 * starts with the base list's primary color. Callers replace these lists through the Load, Update
 * and Set methods and read them back as arrays, name-to-hex dictionaries or single lookups, where
 * an unknown name yields hot pink. A JSON settings string can be turned into ColorSetting objects,
 * and IsDarkColor classifies a hex string by perceived brightness.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace valdetor.Studio.ApplicationThemeManager
{
    /// <summary>
    /// Every member is static, so all callers read and change the same three lists.
    /// </summary>
    public static class ApplicationTheme
    {
        #region Theme Names

        /// <summary>
        /// These names are the keys in GetDefaultColors and also the only keys
        /// UpdateApplicationColorList accepts.
        /// </summary>
        public const string PrimaryName = "primary";
        public const string SecondaryName = "secondary";

        public const string ContainerWrapperName = "containerwrapper";
        public const string ContainerWrapperAlternateName = "containerwrapper-alternate";

        public const string InfoName = "info";
        public const string DangerName = "danger";
        public const string SuccessName = "success";
        public const string WarningName = "warning";

        public const string BackgroundName = "background";

        public const string HeaderTextName = "headertext";
        public const string HeaderTextHoverName = "headertext-hover";
        public const string HeaderTextInactiveName = "headertext-inactive";
        public const string BodyTextName = "bodytext";

        public const string SiteBackgroundName = "sitebackground";

        public const string CSSVariablePrefix = "--site";

        #endregion

        /// <summary>
        /// GetDefaultChartColors appends all 100 entries, in this order, after the primary color.
        /// </summary>
        private static readonly string[] VisuallyDistinctColors = new string[] { // Used for graph creation.
            "#ff4f71",
            "#d7ffc0",
            "#ba6a00",
            "#5f5700",
            "#9600b8",
            "#ffcb13",
            "#1a0031",
            "#e4ff66",
            "#355500",
            "#7e0072",
            "#d9d2ff",
            "#01489a",
            "#db00d9",
            "#00f795",
            "#001fa5",
            "#758c00",
            "#003a0f",
            "#2da0ff",
            "#980068",
            "#ff9656",
            "#000026",
            "#582f00",
            "#ff28d1",
            "#b551ff",
            "#7d0049",
            "#ffdfed",
            "#33dbff",
            "#01c247",
            "#d9b1ff",
            "#de92ff",
            "#ff8978",
            "#928300",
            "#490011",
            "#cb00c6",
            "#f8fffb",
            "#b3cb00",
            "#ff95b7",
            "#01b0ba",
            "#fa54ff",
            "#813f00",
            "#7f5700",
            "#e15e00",
            "#8d0025",
            "#0163aa",
            "#00266f",
            "#02da7d",
            "#c378ff",
            "#d9003f",
            "#02f7ba",
            "#9effb0",
            "#001a29",
            "#6f63ff",
            "#0d6500",
            "#ffc275",
            "#190005",
            "#007a90",
            "#c400e1",
            "#99b3ff",
            "#40c300",
            "#ff7fc6",
            "#00c183",
            "#271500",
            "#74d9ff",
            "#fff08e",
            "#61ff87",
            "#00298d",
            "#8d94ff",
            "#c4ffdc",
            "#cbedff",
            "#540035",
            "#008e8e",
            "#ffc49c",
            "#8c0093",
            "#6bb2ff",
            "#0036ef",
            "#8eff26",
            "#009f4f",
            "#5effd0",
            "#4d0a00",
            "#a92bff",
            "#ab005a",
            "#1cfcff",
            "#fffb81",
            "#acff93",
            "#c000ad",
            "#87ffdb",
            "#252b00",
            "#1d007e",
            "#429300",
            "#8d0d00",
            "#003053",
            "#560074",
            "#bcff73",
            "#00302d",
            "#7fb900",
            "#ff62c0",
            "#ffa42d",
            "#ff28b6",
            "#ffeb0a",
            "#004e50",
        };

        /// <summary>
        /// Base theme colors that name lookups search. The Load and Update methods replace the list
        /// object, while SetOrAddColorUsingName edits entries in place or appends to it.
        /// </summary>
        private static List<ColorSetting> ApplicationColorList { get; set; } = new List<ColorSetting>();

        /// <summary>
        /// Custom colors are kept apart from the base list, and none of the lookup methods here
        /// search them.
        /// </summary>
        private static List<ColorSetting> CustomApplicationColorList { get; set; } = new List<ColorSetting>();

        /// <summary>
        /// SetChartColors stores the caller's list reference, and GetChartColors hands that same
        /// list back, so later changes made through either reference show up for everyone.
        /// </summary>
        private static List<string> ApplicationChartColorList { get; set; } = new List<string>();

        /// <summary>
        /// Order matters here: if chart colors were built first, GetHexColorFromName would find no
        /// primary color and put the hot pink error color at the front of the chart list.
        /// </summary>
        static ApplicationTheme()
        {
            LoadDefaultApplicationColors();
            LoadDefaultChartColors();
        }

        /// <summary>
        /// Names come from a fresh default list, not from the current base list, so names added
        /// later through SetOrAddColorUsingName are not included.
        /// </summary>
        public static IEnumerable<string> GetAllThemeColorNames()
        {
            return GetDefaultColors().Select(x => x.Name);
        }

        /// <summary>
        /// The array is new, but its ColorSetting elements are the objects held in the list, so
        /// changing an element changes the theme.
        /// </summary>
        public static ColorSetting[] ApplicationColors
        {
            get { return ApplicationColorList.ToArray(); }
        }

        public static ColorSetting[] CustomApplicationColors
        {
            get { return CustomApplicationColorList.ToArray(); }
        }

        /// <summary>
        /// ToDictionary throws if two entries share a name, which can happen after
        /// LoadApplicationColors is given an array with a repeated name.
        /// </summary>
        public static Dictionary<string, string> GetApplicationColors()
        {
            return ApplicationColorList.ToDictionary(key => key.Name, value => value.GetHexColor());
        }

        /// <summary>
        /// This is a linear, case-sensitive search where the first match wins. The hot pink
        /// fallback is not added to the list, so each miss creates a new object.
        /// </summary>
        public static ColorSetting GetColorFromName(string colorName)
        {
            var color = ApplicationColorList.FirstOrDefault(c => c.Name == colorName);

            if (color != null)
            {
                return color;
            }

            // If the color name is not found return an obvious error color.
            return new ColorSetting(colorName, Color.HotPink.R, Color.HotPink.G, Color.HotPink.B);
        }

        public static string GetHexColorFromName(string colorName)
        {
            var color = ApplicationColorList.FirstOrDefault(c => c.Name == colorName);

            if (color != null)
            {
                return color.GetHexColor();
            }
            // If the color name is not found return an obvious error color.
            return new ColorSetting(colorName, Color.HotPink.R, Color.HotPink.G, Color.HotPink.B).GetHexColor();
        }

        /// <summary>
        /// An existing entry is updated in place, so arrays returned earlier see the new value. On
        /// any exception the method returns a detached ColorSetting that is not added to the list.
        /// If the failure came from the constructor itself, the same call in the catch block can
        /// throw again, and that exception escapes.
        /// </summary>
        public static ColorSetting SetOrAddColorUsingName(string name, string hexColor)
        {
            try
            {
                var existingColor = ApplicationColorList.FirstOrDefault(x => x.Name == name);

                if (existingColor != null)
                {
                    existingColor.SetNewColor(hexColor);
                    return existingColor;
                }

                var newColor = new ColorSetting(name, hexColor);
                ApplicationColorList.Add(newColor);
                return newColor;
            }
            catch
            {
                return new ColorSetting(name, hexColor);
            }
        }

        /// <summary>
        /// Call this after changing the primary color so the first chart color follows it. The call
        /// also discards any list set through SetChartColors.
        /// </summary>
        public static void LoadDefaultChartColors()
        {
            ApplicationChartColorList = GetDefaultChartColors();
        }

        /// <summary>
        /// A null array leaves the current custom list untouched. The elements are stored by
        /// reference, not copied.
        /// </summary>
        public static void LoadCustomApplicationColors(ColorSetting[] colors)
        {
            if (colors != null)
            {
                CustomApplicationColorList = new List<ColorSetting>();

                foreach (var color in colors)
                {
                    CustomApplicationColorList.Add(color);
                }
            }
        }

        /// <summary>
        /// Unlike the array overload, this one has no null check: the list is reset to empty first,
        /// and then enumerating a null dictionary throws.
        /// </summary>
        public static void LoadCustomApplicationColors(Dictionary<string, string> customColors)
        {
            CustomApplicationColorList = new List<ColorSetting>();

            foreach (var color in customColors)
            {
                CustomApplicationColorList.Add(new ColorSetting(color.Key, color.Value));
            }
        }

        /// <summary>
        /// Returns a new dictionary on each call, so callers may change it freely. Its pairs are
        /// repeated literally in LoadDefaultCustomAppColors, so the two must be edited together.
        /// </summary>
        public static Dictionary<string, string> GetDefaultCustomAppColors()
        {
            return new Dictionary<string, string>
            {
                { "app-sidebar-background", "#002F49" },
                { "app-sidebar-item-background-active", "#8eb1c5" },
                { "app-sidebar-text", "#F5FCFF" },
                { "app-sidebar-text-hover", "#F5FCFF" },
                { "app-sidebar-border", "#1A4760" },
                { "app-header-background", "#FFFFFF" },
                { "app-header-text", "#002F49" },
                { "app-header-text-hover", "#00FFFF" },
                { "app-header-border", "#d4dbf2" },
            };
        }

        public static void LoadDefaultCustomAppColors()
        {
            LoadCustomApplicationColors(new Dictionary<string, string>
            {
                { "app-sidebar-background", "#002F49" },
                { "app-sidebar-item-background-active", "#8eb1c5" },
                { "app-sidebar-text", "#F5FCFF" },
                { "app-sidebar-text-hover", "#F5FCFF" },
                { "app-sidebar-border", "#1A4760" },
                { "app-header-background", "#FFFFFF" },
                { "app-header-text", "#002F49" },
                { "app-header-text-hover", "#00FFFF" },
                { "app-header-border", "#d4dbf2" },
            });
        }

        /// <summary>
        /// Expects a JSON object of string values. For example, {"primary":"#8676ff"} gives one
        /// ColorSetting. Blank input, the JSON literal null, malformed JSON, non-string values, or
        /// an exception from ColorSetting all return null instead of throwing.
        /// </summary>
        public static ColorSetting[] GetColorSettingsFromStringSettings(string jsonSettings)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(jsonSettings))
                {
                    var colorsDictionary = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonSettings);

                    if (colorsDictionary != null)
                    {
                        return colorsDictionary.Select(x => new ColorSetting(x.Key, x.Value)).ToArray();
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so callers that change it, such as
        /// LoadDefaultApplicationColors, never alter the template.
        /// </summary>
        public static List<ColorSetting> GetDefaultColors()
        {
            return new List<ColorSetting>
            {
                new ColorSetting(PrimaryName, 134, 118, 255),
                new ColorSetting(SecondaryName,  0, 47, 73),
                new ColorSetting(BackgroundName, 255, 255, 255),
                new ColorSetting(SiteBackgroundName, 243, 245, 251),
                new ColorSetting(ContainerWrapperName,  212, 219, 242),
                new ColorSetting(ContainerWrapperAlternateName, 238, 241, 250),
                new ColorSetting(HeaderTextName,  0, 47, 73),
                new ColorSetting(HeaderTextHoverName, 64, 99, 119),
                new ColorSetting(HeaderTextInactiveName, 127, 151, 164),
                new ColorSetting(BodyTextName,  0, 47, 73),
                new ColorSetting(InfoName,  59, 130, 246),
                new ColorSetting(DangerName, 220, 38, 38),
                new ColorSetting(SuccessName, 34, 197, 94),
                new ColorSetting(WarningName, 234, 179, 8),
            };
        }

        /// <summary>
        /// With the default theme the result has 101 entries: the primary hex plus the 100 distinct
        /// colors.
        /// </summary>
        public static List<string> GetDefaultChartColors()
        {
            // The primary color is always put first, followed by the VisuallyDistinctColors list.
            var colors = new List<string>();

            var primaryColor = GetHexColorFromName(PrimaryName);

            if (!string.IsNullOrWhiteSpace(primaryColor))
            {
                colors.Add(primaryColor);
            }

            colors.AddRange(VisuallyDistinctColors);

            return colors;
        }

        /// <summary>
        /// The old list object is replaced, not cleared, so arrays taken from it earlier keep the
        /// old ColorSetting objects.
        /// </summary>
        public static void LoadDefaultApplicationColors()
        {
            ApplicationColorList = GetDefaultColors();
        }

        /// <summary>
        /// A non-null dictionary rebuilds the list from scratch using only keys that match default
        /// theme names. For example, {"primary":"#000000","foo":"#fff"} leaves a list holding only
        /// primary, so every other default name then resolves to hot pink. An empty dictionary
        /// gives an empty list, while only null restores the defaults.
        /// </summary>
        public static void UpdateApplicationColorList(Dictionary<string, string> colorSettings)
        {
            ApplicationColorList = new List<ColorSetting>();

            if (colorSettings != null)
            {
                // The names are read once from a fresh default list, so keys already added to the
                // rebuilt list do not affect which keys are accepted.
                var defaultColorNames = GetAllThemeColorNames();

                foreach (var setting in colorSettings)
                {
                    if (defaultColorNames.Contains(setting.Key))
                    {
                        SetOrAddColorUsingName(setting.Key, setting.Value);
                    }
                }
            }
            else
            {
                LoadDefaultApplicationColors();
            }
        }

        /// <summary>
        /// A null array is ignored. The array is copied into a new list, but the ColorSetting
        /// elements are shared with the caller.
        /// </summary>
        public static void LoadApplicationColors(ColorSetting[] colors)
        {
            if (colors != null)
            {
                ApplicationColorList = new List<ColorSetting>(colors);
            }
        }

        public static List<string> GetChartColors() => ApplicationChartColorList;

        public static void SetChartColors(List<string> colors) => ApplicationChartColorList = colors;

        /// <summary>
        /// Only one leading '#' is removed. Characters that are not hex digits make int.Parse throw
        /// FormatException.
        /// </summary>
        public static bool IsDarkColor(string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
            {
                throw new ArgumentException("Color code cannot be null or empty.");
            }

            // Remove leading '#' if present.
            if (hexColor.StartsWith("#"))
            {
                hexColor = hexColor.Substring(1);
            }

            int r, g, b;

            // For example, "#3b82f6" gives r=59, g=130, b=246, so the brightness is
            // (17641+76310+28044)/1000 = 121.995, which is dark. The shorthand "#fff" expands each
            // digit to "ff" (255), which gives a brightness of 255 and is not dark. A brightness
            // of exactly 128 counts as not dark.
            if (hexColor.Length == 6)
            {
                // Parse the red, green, and blue components from the hex string.
                r = int.Parse(hexColor.Substring(0, 2), NumberStyles.HexNumber);
                g = int.Parse(hexColor.Substring(2, 2), NumberStyles.HexNumber);
                b = int.Parse(hexColor.Substring(4, 2), NumberStyles.HexNumber);
            }
            else if (hexColor.Length == 3)
            {
                // Parse the shorthand hex color format.
                r = int.Parse(new string(hexColor[0], 2), NumberStyles.HexNumber);
                g = int.Parse(new string(hexColor[1], 2), NumberStyles.HexNumber);
                b = int.Parse(new string(hexColor[2], 2), NumberStyles.HexNumber);
            }
            else
            {
                throw new ArgumentException("Invalid color code format. Use '#RRGGBB' or '#RGB'.");
            }

            // Calculate the perceived brightness using the luminance formula.
            double brightness = (299 * r + 587 * g + 114 * b) / 1000.0;

            // Determine if the color is dark based on the brightness threshold, which is usually around 128.
            return brightness < 128;
        }

    }
}
