/*
 * Maps an ISO currency code to a specific culture by collecting one region per English name from
 * all specific cultures, picking a region that uses the code, then returning a culture for that
 * region; empty input or no match yields null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace valdetor.Helpers
{
    public class CultureInfoHelper
    {
        public static CultureInfo GetFromCurrencyCode(string currencyCode)
        {
            if (string.IsNullOrEmpty(currencyCode))
            {
                return null;
            }

            CultureInfo[] specificCultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            List<RegionInfo> regions = new List<RegionInfo>();
            Dictionary<RegionInfo, CultureInfo> cultureDictionary = new Dictionary<RegionInfo, CultureInfo>();

            // list all regions based on culture
            foreach (var culture in specificCultures)
            {
                RegionInfo region = new RegionInfo(culture.Name);
                // Regions are deduplicated by English name, so only the first culture seen for
                // each region name is kept.
                if (!regions.Any(x => x.EnglishName == region.EnglishName))
                {
                    // doesn't exist, so add it
                    regions.Add(region);
                    cultureDictionary.Add(region, culture);
                }
            }

            // order by english name
            regions = regions.OrderBy(x => x.EnglishName).ToList();

            // try getting the region
            var currentRegion = regions.FirstOrDefault(x => x.ISOCurrencySymbol == currencyCode);

            if (currentRegion != null)
            {
                // Matching is by name suffix; for example, a region code of FR matches "fr-FR".
                var locales = specificCultures.Where(x => x.Name.EndsWith("-" + currentRegion.TwoLetterISORegionName));
                if (locales.Any())
                {
                    return locales.First();
                }
            }

            return null;
        }
    }
}
