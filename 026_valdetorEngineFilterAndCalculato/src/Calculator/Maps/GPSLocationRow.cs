/*
 * Holds GPS location data in plain property classes: a dataset wraps a list of rows, each with
 * latitude, longitude, place names, an optional numeric value and a name.
 */
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Maps
{
    /// <summary>
    /// Contains a dataset with GPS locations
    /// </summary>
    public class GPSLocationDataset
    {
        /// <summary>
        /// The list starts empty rather than null, so rows can be added right away.
        /// </summary>
        public List<GPSLocationRow> DataList { get; set; } = new List<GPSLocationRow>();
    }


    public class GPSLocationRow
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public double? Value { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign Name.
        /// </summary>
        public string Name { get; internal set; }
    }
}
