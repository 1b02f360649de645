/*
 * Describes a bullet marker on a series, with fill, stroke, size, position, tooltip and label
 * settings, serialized with camel-case names.
 */
using Newtonsoft.Json;
using System;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Bullet
    {
        /// <summary>
        /// A nested column shape that carries its own corner radii and fill.
        /// </summary>
        public Column Column { get; set; }
        public string? Type { get; set; }
        public string TooltipText { get; set; }
        public string TooltipPosition { get; set; }
        public string? Fill { get; set; }
        public string? Stroke { get; set; }
        public double? StrokeOpacity { get; set; }
        public double? Radius { get; set; }
        public double? StrokeWidth { get; set; }
        public double? FillOpacity { get; set; }
        /// <summary>
        /// A plain bool, so it is false unless it is set and is never left unset.
        /// </summary>
        public bool Visible { get; set; }
        public string? Text { get; set; }
        public string? Html { get; set; }
        /// <summary>
        /// A nested Label with its own text, position and offset settings.
        /// </summary>
        public Label Label { get; set; }
        /// <summary>
        /// The LocationX and LocationY offsets are nullable, so they can be left unset.
        /// </summary>
        public double? LocationX { get; set; }
        public double? LocationY { get; set; }
        public string? HorizontalCenter { get; set; }
        public string? VerticalCenter { get; set; }
    }
}
