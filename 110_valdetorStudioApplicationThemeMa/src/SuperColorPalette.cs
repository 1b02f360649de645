/*
 * Names a list of SuperColor entries, and the constructor starts Colors empty rather than null.
 */
using System.Collections.Generic;

namespace valdetor.Studio.ApplicationThemeManager
{
    public record SuperColorPalette
    {
        public string Name { get; set; }

        public List<SuperColor> Colors { get; set; }

        public SuperColorPalette()
        {
            this.Colors = new List<SuperColor>();
        }
    }
}
