/*
 * Describes a named axis range at one numeric value, with optional grid settings.
 */
using Newtonsoft.Json;
using System;

namespace valdetor.AMCharts.Components
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class Range
    {
        /// <summary>
        /// Each construction gives the range a new Guid, which it keeps because the setter is
        /// private.
        /// </summary>
        public Range()
        {
            this.Id = Guid.NewGuid();
        }
        public Guid Id { get; private set; }

        public string? Name { get; set; }
        /// <summary>
        /// Value is a non-nullable double, so it is 0 unless it is set.
        /// </summary>
        public double Value { get; set; }

        public Grid? Grid { get; set; }
    }
}
