/*
 * Turns the rows of a case view into map points and then summarises them at four levels. Calculate
 * reads latitude and longitude from each row and drops any row where either is missing or zero.
 * Each kept row becomes a GPSLocationRow with optional name, place and value fields. That list is
 * then grouped by exact coordinates, by country, by state and by city. Each group collapses to one
 * row whose Value comes from AggregateValue under the chosen Function and, above the coordinate
 * level, whose position is the median of its members. All five lists are also copied into
 * DataTables that share one column layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Maps
{
    /// <summary>
    /// Holds calculator settings as public properties that LoadSettingsFromText fills from JSON and
    /// SaveSettingsToString writes out; Calculate reads them on each call and keeps no other state
    /// between calls.
    /// </summary>
    public class CalculatorWorldMap : CalculatorBase, ICalculator<WorldMapOutput>
    {
        /// <summary>
        /// Column read for each point's label; when null, points keep a null name and only the
        /// coordinate-level summary invents one from the coordinates.
        /// </summary>
        public string NameAttribute { get; set; }
        /// <summary>
        /// Column whose numbers feed AggregateValue; if it is null or not found in the case table,
        /// every point gets the value 1.
        /// </summary>
        public string ValueAttribute { get; set; }
        /// <summary>
        /// Default Count gives each group its row count, so a map shows how many cases fall at each
        /// place without any value column.
        /// </summary>
        public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;
        /// <summary>
        /// Unit a TimeSpan value column is converted into before aggregation, for example Days or
        /// Hours.
        /// </summary>
        public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;
        /// <summary>
        /// Calculate does not read this level; it is only carried through settings loading and
        /// saving.
        /// </summary>
        public MapLevelEnum SelectedMapLevel { get; set; } = MapLevelEnum.State;
        /// <summary>
        /// Column holding each point's country text, also used as the key for the country-level
        /// grouping.
        /// </summary>
        public string CountryAttribute { get; set; }
        public string StateAttribute { get; set; }
        public string CityAttribute { get; set; }
        /// <summary>
        /// Latitude and longitude columns are required; Calculate throws at once while either is
        /// still null.
        /// </summary>
        public string LatitudeAttribute { get; set; } = null;
        public string LongitudeAttribute { get; set; } = null;

        /// <summary>
        /// Raised once, with 100, just before Calculate returns; there are no intermediate progress
        /// steps.
        /// </summary>
        public event valdetor.Engine.FilterAndCalculator.Calculators.CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Produce a partial english sentence for the calculator
        /// </summary>
        /// <param name="caseView">The superview that this calculator will be run against, with column names</param>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validate the settings of this calculator against a superView
        /// </summary>
        /// <param name="caseView">The super view that provides the metadata for the validation checks</param>
        /// <returns>A result object confirming validation success and possible suggestions</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Builds the full output in a fixed order: point list first, then the four groupings that
        /// all read that finished list, then the five tables.
        /// </summary>
        public WorldMapOutput Calculate(SuperCaseView caseView)
        {
            if (LatitudeAttribute == null)
            {
                throw new CalculatorException("LatitudeAttribute == null");
            }
            if (LongitudeAttribute == null)
            {
                throw new CalculatorException("LongitudeAttribute == null");
            }
            // Locations is created here because every later grouping reads Locations.DataList.
            var retVal = new WorldMapOutput();
            retVal.Locations = new GPSLocationDataset();
            SuperColumn valueColumn = null;
            // A value column that is named but absent from the table leaves valueColumn null,
            // which GetValue treats as the constant 1.
            if (ValueAttribute != null)
            {
                if (caseView.CaseTable.HasColumn(ValueAttribute))
                {
                    valueColumn = caseView.CaseTable.GetColumn(ValueAttribute);
                }
            }
            // Rows whose latitude or longitude is null or exactly zero are skipped, so a case
            // sitting on the equator or the prime meridian is left off the map as well as cases
            // with no position.
            var rows = caseView.Rows
                .Select(c => new { c, latitude = c.GetValue(LatitudeAttribute)})
                .Select(a => new { a, longitude = a.c.GetValue(LongitudeAttribute)})
                .Where(a => a.a.latitude != null && a.longitude != null && a.a.latitude != 0 && a.longitude != 0)
                .Select(a => new GPSLocationRow { Name = NameAttribute == null ? null : (string)(a.a.c.GetValue(NameAttribute)), Value = GetValue(valueColumn, a.a.c),
                    Country = CountryAttribute == null ? null : (string)(a.a.c.GetValue(CountryAttribute)),
                    State = StateAttribute == null ? null : (string)(a.a.c.GetValue(StateAttribute)),
                    City = CityAttribute == null ? null : (string)(a.a.c.GetValue(CityAttribute)),
                    Latitude = (double)a.a.latitude, Longitude = (double)a.longitude});
            // ToList runs the lazy query once, so each case row is read a single time even though
            // four groupings follow.
            retVal.Locations.DataList = rows.ToList();
            // Grouping on the exact double pair merges only points with identical coordinates;
            // 43.8977215 and 43.8977216 stay separate rows.
            var uniqueRows = retVal.Locations.DataList
                .GroupBy(location => new { location.Latitude, location.Longitude })
                .Select(grp => new { grp, uniqueRow = GetUniqueRow(grp.ToArray(), grp.Key.Latitude, grp.Key.Longitude) })
                .Where(a => a.uniqueRow != null)
                .Select(a => a.uniqueRow);
            retVal.UniqueLocations = uniqueRows.ToList();
            // A null Country is a valid GroupBy key, so rows without a country are gathered into
            // one group whose summary row has a null name.
            var countryRows = retVal.Locations.DataList
                .GroupBy(location => location.Country)
                .Select(grp => new { grp, stateRow = GetCountryRow(grp.ToArray(), grp.Key )})
                .Where(a => a.stateRow != null)
                .Select(a => a.stateRow);
            retVal.CountryLocations = countryRows.ToList();

            // Groups only on the state text, so equal state names from different countries fall
            // into the same group.
            var stateRows = retVal.Locations.DataList
                .GroupBy(location => location.State)
                .Select(grp => new { grp, stateRow = GetStateRow(grp.ToArray(), grp.Key) })
                .Where(a => a.stateRow != null)
                .Select(a => a.stateRow);
            retVal.StateLocations = stateRows.ToList();

            // Groups on the city text alone, so same-named cities in different states or countries
            // are merged into one row.
            var cityRows = retVal.Locations.DataList
                .GroupBy(location => location.City)
                .Select(grp => new { grp, stateRow = GetCityRow(grp.ToArray(), grp.Key) })
                .Where(a => a.stateRow != null)
                .Select(a => a.stateRow);
            retVal.CityLocations = cityRows.ToList();

            // Tables are stored in the order all points, unique coordinates, country, state, city;
            // callers that index Tables depend on this order.
            DataTable table1 = GetTable(retVal.Locations.DataList);
            DataTable table2 = GetUniqueTable(retVal.UniqueLocations);
            DataTable table3 = GetCountryTable(retVal.CountryLocations);            
            DataTable table4 = GetStateTable(retVal.StateLocations);
            DataTable table5 = GetCityTable(retVal.CityLocations);
            retVal.Tables = new DataTable[] { table1, table2, table3, table4, table5 };

            ProgressEvent?.Invoke(100);
            return retVal;
        }

        /// <summary>
        /// Gives one point's numeric value. With no value column it returns 1, which is why Sum
        /// over no column equals Count.
        /// </summary>
        private double? GetValue(SuperColumn valueColumn, SuperCaseRow caseRow)
        {
            if (valueColumn == null)
            {
                return 1;
            }

            // Only Double, Int32 and TimeSpan columns give real values, matching the types
            // GetValidValueColumns offers; any other type falls through to 1.
            switch (valueColumn.DataType)
            {
                case TypeEnum.Double:
                case TypeEnum.Int32:
                    // dynamic lets one cast to double serve both boxed int and boxed double
                    // values.
                    dynamic value = caseRow.GetValue(valueColumn.ColumnName);
                    if (value == null)
                        return new double?();
                    return new double?((double)value);                    
                case TypeEnum.TimeSpan:
                    // A stored value that is not a TimeSpan becomes null here and the point has no
                    // value.
                    TimeSpan? timespanValue = caseRow.GetValue(valueColumn.ColumnName) as TimeSpan?;
                    if (timespanValue == null) return null;
                    switch (this.TimespanAggregateDurationType)
                    {
                        case TimeSpanDurationTypeEnum.Seconds: return timespanValue.Value.TotalSeconds;
                        case TimeSpanDurationTypeEnum.Minutes: return timespanValue.Value.TotalMinutes;
                        case TimeSpanDurationTypeEnum.Hours: return timespanValue.Value.TotalHours;
                        // Days uses the whole-day part, so 1 day 20 hours gives 1, while Hours
                        // gives 44.
                        case TimeSpanDurationTypeEnum.Days: return timespanValue.Value.Days;
                        // Weeks divides whole days by 7.0, so 10 days gives about 1.43.
                        case TimeSpanDurationTypeEnum.Weeks: return timespanValue.Value.Days / 7.0;
                        // Months scales whole days by 12 over 365, so 30 days gives about 0.99.
                        case TimeSpanDurationTypeEnum.Months: return 12.0 * timespanValue.Value.Days / 365.0;
                        // Years divides whole days by 365.0, so 730 days gives 2.0.
                        case TimeSpanDurationTypeEnum.Years: return timespanValue.Value.Days / 365.0;

                    }
                    // Reached only for an unlisted duration type; the point then gets the fallback
                    // value 1.
                    break;
            }

            return 1;
        }

        /// <summary>
        /// Merges every point at one exact coordinate. Place fields take the first non-null value
        /// found in the group, so points with differing countries keep only the first one.
        /// </summary>
        private GPSLocationRow GetUniqueRow(GPSLocationRow[] gpsLocationRows, double latitude, double longitude)
        {
            if (gpsLocationRows.Length == 0) { return null; }
            // Obtain all non-null names
            string[] names = gpsLocationRows.Where(p => p.Name != (string)null).Select(p => p.Name).ToArray();            
            var result = new GPSLocationRow
            {
                // Name will be name that is not null, or default combination of latitude and longitude
                Name = (names.Length > 0) ? names[0] : $"{gpsLocationRows[0].Latitude:0.00}, {gpsLocationRows[0].Longitude:0.00}",
                Value = this.AggregateValue(gpsLocationRows),
                Country = gpsLocationRows.Where(p => p.Country != (string)null).FirstOrDefault()?.Country,
                State = gpsLocationRows.Where(p => p.State != (string)null).FirstOrDefault()?.State,
                City = gpsLocationRows.Where(p => p.City != (string)null).FirstOrDefault()?.City,
                Latitude = latitude,
                Longitude = longitude
            };
            return result;
        }

        /// <summary>
        /// Combines the Value of each row in a group under Function; Calculate calls it for every
        /// group at every level.
        /// </summary>
        private double? AggregateValue(GPSLocationRow[] gpsLocationRows)
        {
            // Apply count regardless of values being there or not
            if (this.Function == EnumAggregateFunction.Count) return gpsLocationRows.Length;
            
            // Rows with a null Value are dropped before the other functions run, so Sum over
            // values 2, null and 5 works on 2 and 5 only.
            var values = gpsLocationRows.Select(item => new { item, value = item.Value }).Where(a => a.value != null).Select(a => a.value.Value);
            if (values == null)
            {
                return null;
            }
            var items = values.ToArray();

            // Sum, Average, Maximum, Minimum and Median are handed to SuperStatistics; any other
            // function leaves the group's value null.
            switch (Function)
            {
                case EnumAggregateFunction.Sum:
                    return SuperStatistics.Sum(values);
                case EnumAggregateFunction.Average:
                    return SuperStatistics.Mean(values);
                case EnumAggregateFunction.Maximum:
                    return SuperStatistics.Max(values);
                case EnumAggregateFunction.Minimum:
                    return SuperStatistics.Min(values);
                case EnumAggregateFunction.Median:
                    return SuperStatistics.Median(values);

                default:
                    return null;                
            }
        }

        /// <summary>
        /// Builds one state-level summary. Name and State are the grouping key, City is left null,
        /// and Country is the first non-null country in the group.
        /// </summary>
        private GPSLocationRow GetStateRow(GPSLocationRow[] gpsLocationRows, string key)
        {
            if (gpsLocationRows.Length == 0) { return null; }
            var result = new GPSLocationRow
            {
                Name = key,
                Value = this.AggregateValue(gpsLocationRows),
                Country = gpsLocationRows.Where(p => p.Country != (string)null).FirstOrDefault()?.Country,
                State = key,
                City = (string)null
            };
            // The position is the separate median of latitudes and longitudes, so it need not
            // coincide with any one member point.
            GetAvgCoordinates(gpsLocationRows, out var latitude, out var longitude);
            result.Latitude = latitude;
            result.Longitude = longitude;
            return result;
        }

        /// <summary>
        /// Builds one city-level summary. Country and State come from the first member that has
        /// each, and the position is the median position of the group.
        /// </summary>
        private GPSLocationRow GetCityRow(GPSLocationRow[] gpsLocationRows, string key)
        {
            if (gpsLocationRows.Length == 0) { return null; }
            var result = new GPSLocationRow
            {
                Name = key,
                Value = this.AggregateValue(gpsLocationRows),
                Country = gpsLocationRows.Where(p => p.Country != (string)null).FirstOrDefault()?.Country,
                State = gpsLocationRows.Where(p => p.State != (string)null).FirstOrDefault()?.State,
                City = key
            };
            GetAvgCoordinates(gpsLocationRows, out var latitude, out var longitude);
            result.Latitude = latitude;
            result.Longitude = longitude;
            return result;
        }

        /// <summary>
        /// Builds one country-level summary from the rows that share a country key, placing it at
        /// the members' median position.
        /// </summary>
        private GPSLocationRow GetCountryRow(GPSLocationRow[] gpsLocationRows, string key)
        {
            if (gpsLocationRows.Length == 0) { return null; }
            var result = new GPSLocationRow
            {
                Name = key,
                Value = this.AggregateValue(gpsLocationRows),
                Country = key,
                State = (string)null,
                City = key
            };
            GetAvgCoordinates(gpsLocationRows, out var latitude, out var longitude);
            result.Latitude = latitude;
            result.Longitude = longitude;
            return result;
        }

        /// <summary>
        /// Returns 0,0 for an empty group. Groups from Calculate are never empty, because GroupBy
        /// creates a group only when at least one row has its key.
        /// </summary>
        private void GetAvgCoordinates(GPSLocationRow[] gpsLocationRows, out double latitude, out double longitude)
        {
            if (gpsLocationRows.Length == 0) { latitude = 0; longitude = 0; return; }
            // Latitudes and longitudes are collected separately so each median is taken on its own
            // axis.
            var latitudes = gpsLocationRows.Select(p => p.Latitude).ToArray();
            var longitudes = gpsLocationRows.Select(p => p.Longitude).ToArray();
            if (latitudes != null && longitudes != null)
            {
                latitude = SuperStatistics.Median(latitudes); //Using median to evade outliers
                longitude = SuperStatistics.Median(longitudes);
            }
            else
            {
                latitude = 0;
                longitude = 0;
            }
        }

        /// <summary>
        /// Every output table gets the same seven columns in this order. GetTable writes by
        /// position and relies on that order.
        /// </summary>
        private static DataTable CreateTable(string tableName)
        {
            var result = new DataTable(tableName)
            {
                Columns =
                {
                    {"Name", typeof (String)},
                    {"Value", typeof (double)},
                    {"Country", typeof (String)},
                    {"State", typeof (String)},
                    {"City", typeof (String)},
                    {"Latitude", typeof (double)},
                    {"Longitude", typeof (double)}}
            };
            return result;
        }

        /// <summary>
        /// Writes one row per kept case point. Null texts and values become DBNull so the typed
        /// columns accept them.
        /// </summary>
        private static DataTable GetTable(List<GPSLocationRow> dataList)
        {            
            var result = CreateTable("WorldMap");
            foreach (var item in dataList)
            {
                var row = result.NewRow();
                row[0] = item.Name == (string)null ? DBNull.Value : (object)item.Name;
                // Value is boxed as double to match the column type declared in CreateTable.
                row[1] = item.Value.HasValue ? (object)item.Value : DBNull.Value;
                row[2] = item.Country == (string)null ? DBNull.Value : (object)item.Country;
                row[3] = item.State == (string)null ? DBNull.Value : (object)item.State;
                row[4] = item.City == (string)null ? DBNull.Value : (object)item.City;
                row[5] = item.Latitude;
                row[6] = item.Longitude;
                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Country rows fill only name, value, country and position; State and City stay DBNull in
        /// this table.
        /// </summary>
        private static DataTable GetCountryTable(List<GPSLocationRow> dataList)
        {
            var result = CreateTable("WorldMap-Country");
            foreach (var item in dataList)
            {
                var row = result.NewRow();
                row["Name"] = item.Name == (string)null ? DBNull.Value : (object)item.Name;
                row["Value"] = item.Value.HasValue ? (object)item.Value : DBNull.Value;
                row["Country"] = item.Country == (string)null ? DBNull.Value : (object)item.Country;                
                row["Latitude"] = item.Latitude;
                row["Longitude"] = item.Longitude;

                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// State rows leave the City column as DBNull, since a state summary carries no city.
        /// </summary>
        private static DataTable GetStateTable(List<GPSLocationRow> dataList)
        {
            var result = CreateTable("WorldMap-State");
            foreach (var item in dataList)
            {
                var row = result.NewRow();
                row["Name"] = item.Name == (string)null ? DBNull.Value : (object)item.Name;
                row["Value"] = item.Value.HasValue ? (object)item.Value : DBNull.Value;
                row["Country"] = item.Country == (string)null ? DBNull.Value : (object)item.Country;
                row["State"] = item.State == (string)null ? DBNull.Value : (object)item.State;                
                row["Latitude"] = item.Latitude;
                row["Longitude"] = item.Longitude;

                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// City rows fill all seven columns, including the state and country taken from the group's
        /// first members that have them.
        /// </summary>
        private DataTable GetCityTable(List<GPSLocationRow> dataList)
        {
            var result = CreateTable("WorldMap-City");
            foreach (var item in dataList)
            {
                var row = result.NewRow();
                row["Name"] = item.Name == (string)null ? DBNull.Value : (object)item.Name;
                row["Value"] = item.Value.HasValue ? (object)item.Value : DBNull.Value;
                row["Country"] = item.Country == (string)null ? DBNull.Value : (object)item.Country;
                row["State"] = item.State == (string)null ? DBNull.Value : (object)item.State;
                row["City"] = item.City == (string)null ? DBNull.Value : (object)item.City;                
                row["Latitude"] = item.Latitude;
                row["Longitude"] = item.Longitude;

                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// One row per distinct coordinate pair, carrying the label chosen by GetUniqueRow.
        /// </summary>
        private DataTable GetUniqueTable(List<GPSLocationRow> dataList)
        {
            var result = CreateTable("WorldMap-Unique");
            foreach (var item in dataList)
            {
                var row = result.NewRow();
                row["Name"] = item.Name == (string)null ? DBNull.Value : (object)item.Name;
                row["Value"] = item.Value.HasValue ? (object)item.Value : DBNull.Value;
                row["Country"] = item.Country == (string)null ? DBNull.Value : (object)item.Country;
                row["State"] = item.State == (string)null ? DBNull.Value : (object)item.State;
                row["City"] = item.City == (string)null ? DBNull.Value : (object)item.City;
                row["Latitude"] = item.Latitude;
                row["Longitude"] = item.Longitude;
                result.Rows.Add(row);
            }
            return result;
        }

        private static void SampleData(WorldMapOutput retVal)
        {
            retVal.Locations?.DataList?.Add(new GPSLocationRow
            {
                Name = "Device200",
                Country = "Canada",
                State = "ON",
                City = "Oshawa",
                Latitude = 43.8977215,
                Longitude = -78.8617127,
                Value = (double?)1.0
            });
            retVal.Locations?.DataList?.Add(new GPSLocationRow
            {
                Name = "Device300",
                Country = "Canada",
                State = "BC",
                City = "West Vancouver",
                Latitude = 49.1739312,
                Longitude = -123.157013,
                Value = (double?)15.0
            });
            retVal.Locations?.DataList?.Add(new GPSLocationRow
            {
                Name = "Device400",
                Country = "USA",
                State = "TX",
                City = "",
                Latitude = 32.779167,
                Longitude = -96.808891,
                Value = (double?)5.0
            });
        }

        /// <summary>
        /// Candidate label columns are the visible String columns of the case table.
        /// </summary>
        public static string[] GetValidNameAttributes(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where column.DataType == TypeEnum.String && !column.Hidden select column.ColumnName).ToArray<string>();
        }

        public static SuperColumn[] GetValidNameAttributesSuperColumns(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where column.DataType == TypeEnum.String && !column.Hidden select column).ToArray<SuperColumn>();
        }

        /// <summary>
        /// Candidate latitude and longitude columns are the visible Double columns, which Calculate
        /// later casts to double.
        /// </summary>
        public static string[] GetValidGPSColumns(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) && !column.Hidden select column.ColumnName).ToArray<string>();
        }

        public static SuperColumn[] GetValidGPSSuperColumns(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) && !column.Hidden select column).ToArray<SuperColumn>();
        }

        /// <summary>
        /// Candidate value columns are the visible Int32, Double and TimeSpan columns, the same
        /// types GetValue turns into numbers.
        /// </summary>
        public static string[] GetValidValueColumns(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double 
                || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan) && !column.Hidden select column.ColumnName).ToArray<string>();
        }

        public static SuperColumn[] GetValidValueSuperColumns(SuperCaseView caseView)
        {
            return (from column in ((SuperTable)caseView.CaseTable).ColumnList where (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double
                || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.TimeSpan) && !column.Hidden select column).ToArray<SuperColumn>();
        }

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        /// <summary>
        /// Reads a whole calculator from JSON and then copies ten settings across. Text that
        /// deserializes to null leaves the current settings unchanged, and the event subscribers
        /// are never replaced.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var loaded = JsonConvert.DeserializeObject<CalculatorWorldMap>(text);
            if (loaded != null)
            {
                this.NameAttribute = loaded.NameAttribute;
                this.CountryAttribute = loaded.CountryAttribute;
                this.StateAttribute = loaded.StateAttribute;
                this.CityAttribute = loaded.CityAttribute;
                this.LatitudeAttribute = loaded.LatitudeAttribute;
                this.LongitudeAttribute = loaded.LongitudeAttribute;
                this.ValueAttribute = loaded.ValueAttribute;
                this.Function = loaded.Function;
                this.TimespanAggregateDurationType = loaded.TimespanAggregateDurationType;
                this.SelectedMapLevel = loaded.SelectedMapLevel;
            }
        }

        /// <summary>
        /// Saves the textual version of the class settings.
        /// </summary>
        /// <returns>The string that contains the settings.  The definition of the filter in a string format</returns>
        public string SaveSettingsToString()
        {
            // The JSON written here has the property layout that LoadSettingsFromText reads back.
            return ValdetorJson.SerializeObject(this);
        }
    }
}
