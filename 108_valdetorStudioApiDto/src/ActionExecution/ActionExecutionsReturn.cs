using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.ActionExecution
{
    /// <summary>
    /// Return DTO for action execution queries
    /// </summary>
    /// <remarks>
    /// Created: 2025-11-14
    /// Purpose: Serializes Core.ActionExecution for API response
    /// </remarks>
    public record ActionExecutionsReturn
    {
        /// <summary>
        /// Number of items returned
        /// </summary>
        [JsonPropertyName("count")]
        public int Count => Items.Length;

        /// <summary>
        /// Array of action execution objects
        /// </summary>
        [JsonPropertyName("items")]
        public required ActionExecutionItem[] Items { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ActionExecutionsReturn() { }

        /// <summary>
        /// Constructor from collection of items
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public ActionExecutionsReturn(IEnumerable<ActionExecutionItem> items)
        {
            // Copies the sequence into an array once, so Count is always Items.Length and
            // serializing never enumerates the source again. For example, three items give
            // "count": 3 in the JSON. Count has no setter, so an incoming "count" value is not
            // read back. A null sequence makes ToArray throw ArgumentNullException, and an empty
            // one gives Count 0.
            Items = items.ToArray();
        }
    }

    /// <summary>
    /// Action execution response item
    /// </summary>
    /// <remarks>
    /// Created: 2025-11-14
    /// Purpose: Serializes Core.ActionExecution entity
    /// </remarks>
    public record ActionExecutionItem
    {
        /// <summary>
        /// Action ID (links to analysis/ETL action)
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Action execution ID (instance of execution)
        /// </summary>
        public Guid ActionExecutionId { get; set; }

        /// <summary>
        /// Date execution started
        /// </summary>
        public DateTime? DateStarted { get; set; }

        /// <summary>
        /// Date execution completed (null if still running)
        /// </summary>
        public DateTime? DateEnded { get; set; }

        /// <summary>
        /// Execution status (e.g., "Running", "Completed", "Failed", "Cancelled")
        /// </summary>
        public string? Status { get; set; }

        /// <summary>
        /// Additional notes about execution
        /// </summary>
        public string? Notes { get; set; }
    }
}
