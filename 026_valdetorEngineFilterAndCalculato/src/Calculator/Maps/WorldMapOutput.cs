using System.Collections.Generic;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Maps
{
    /// <summary>
    /// Output of the world map calculator.  Carries categorized GPS location lists
    /// and the location dataset.
    /// </summary>
    public class WorldMapOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Locations with a country on them.
        /// </summary>
        public List<GPSLocationRow> CountryLocations { get; internal set; }

        /// <summary>
        /// Locations with a country and state
        /// </summary>
        public List<GPSLocationRow> StateLocations { get; internal set; }

        /// <summary>
        /// Locations with a country, state and city
        /// </summary>
        public List<GPSLocationRow> CityLocations { get; internal set; }

        /// <summary>
        /// Unique locations
        /// </summary>
        public List<GPSLocationRow> UniqueLocations { get; internal set; }

        /// <summary>
        /// The location dataset.
        /// </summary>
        public GPSLocationDataset Locations { get; set; }

        /// <summary>
        /// Pick the GPS location list for the requested MapLevelEnum.
        /// Returns null if the requested list is missing.  Throws
        /// CalculatorException if the list exceeds maxRows (max is *number of rows*,
        /// not number of categories).
        /// </summary>
        public List<GPSLocationRow> GetLocationForMap(MapLevelEnum mapLevel, int maxRows = 1000)
        {
            List<GPSLocationRow> rows = null;

            // Raw reads the dataset's own list; the other levels read the precomputed lists, and
            // an unmatched level leaves rows null.
            switch (mapLevel)
            {
                case MapLevelEnum.Raw:
                    rows = Locations?.DataList;
                    break;
                case MapLevelEnum.Unique:
                case MapLevelEnum.World:
                case MapLevelEnum.Region:
                    rows = UniqueLocations;
                    break;
                case MapLevelEnum.Country:
                    rows = CountryLocations;
                    break;
                case MapLevelEnum.State:
                    rows = StateLocations;
                    break;
                case MapLevelEnum.City:
                    rows = CityLocations;
                    break;
            }

            if (rows == null)
            {
                return null;
            }

            // A maxRows of zero or less turns the limit off; equal to maxRows is still allowed,
            // e.g. 1000 rows with the default passes and 1001 throws.
            if (maxRows > 0 && rows.Count > maxRows)
            {
                throw new CalculatorException($"To many rows for map {rows.Count} > {maxRows}");
            }

            return rows;
        }
    }
}
