using valdetor.AMCharts.Components.Interfaces;
using Newtonsoft.Json;
using System.Data;

namespace valdetor.AMCharts.Components
{
    /// <summary>
    /// One class serves every data-field interface. Each chart type reads only the fields it needs.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class DataFields : IComponentDataFields, ITreeMapDataFields, ISeriesDataFields, IXYSeriesDataFields, IPercentSeriesDataFields, ICategoryAxisDataFields,
                                    IPieSeriesDataFields, IColumnSeriesDataFields
    {
        /// <summary>
        /// Used for creating the graph. Accepts the data table to be used for the component.
        /// For certain charts (such as tree maps), the data table must follow the established requirements for the data to be loaded into the chart
        /// </summary>
        [JsonProperty("data", NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
        public DataTable? Data { get; set; }

        public Title? Title { get; set; }
        public string? Id { get; set; }
        /// <summary>
        /// The X and Y field properties hold column names in the data source, not values.
        /// </summary>
        public string? CategoryX { get; set; }
        public string? CategoryY { get; set; }
        public string? CustomValue { get; set; }
        public string? DateX { get; set; }
        public string? DateY { get; set; }
        public string? OpenCategoryX { get; set; }
        public string? OpenCategoryY { get; set; }
        public string? OpenDateX { get; set; }
        public string? OpenDateY { get; set; }
        public string? OpenValueX { get; set; }
        public string? OpenValueY { get; set; }
        public string? OpenValueXShow { get; set; }
        public string? OpenValueYShow { get; set; }


        /// <summary>
        /// ValueX and ValueY name the columns holding numeric values. The Show variants are
        /// separate names.
        /// </summary>
        public string? ValueX { get; set; }
        public string? ValueY { get; set; }
        public string? ValueXShow { get; set; }
        public string? ValueYShow { get; set; }

        /// <summary>
        /// Hidden is a plain bool and defaults to false. HiddenInLegend is a string field name.
        /// </summary>
        public bool Hidden { get; set; }
        public string? Value { get; set; }
        public string? Category { get; set; }
        public string? HiddenInLegend { get; set; }

        public string? RadiusValue { get; set; }

        public string? Width {  get; set; }

        /// <summary>
        /// Children, Name and Color serve hierarchical data, such as tree maps, as the summary
        /// above says.
        /// </summary>
        public string? Children { get; set; }
        public string? Name { get; set; }
        public string? Color {  get; set; }


    }
}
