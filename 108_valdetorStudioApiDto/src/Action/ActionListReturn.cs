using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Action
{
    /// <summary>
    /// Data transfer object for returning action lists.
    /// </summary>
    public record ActionListReturn
    {
        /// <summary>
        /// Gets or sets the list of actions.
        /// </summary>
        [JsonPropertyName("actions")]
        public List<ActionReturn> Actions { get; set; } = new List<ActionReturn>();

        /// <summary>
        /// Gets or sets the total count of actions.
        /// </summary>
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }
    }
}
