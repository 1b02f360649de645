using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
    /// <summary>
    /// Request to move a block to a new parent or position
    /// </summary>
    public record MoveBlockRequest
    {
        /// <summary>
        /// Gets or sets the position to move the block
        /// Values: "NextTo" (sibling), "ChildOf" (as child), "Root" (to root level)
        /// </summary>
        [JsonPropertyName("position")]
        public string? Position { get; set; }

        /// <summary>
        /// Gets or sets the block ID to insert after (for NextTo or Root)
        /// </summary>
        [JsonPropertyName("insertAfterBlockId")]
        public Guid? InsertAfterBlockId { get; set; }
    }
}
