/*
 * Holds the ordered FilterSettings entries that SuperFilterList serializes to JSON and reads back.
 */
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    public class SuperFilterListSettings
    {
        public SuperFilterListSettings()
        {
            FilterSettingsList = new List<FilterSettings>();
        }

        public List<FilterSettings> FilterSettingsList { get; set; }
    }
}
