using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
    /// <summary>
    /// Response containing details about a moved block
    /// </summary>
    public record MoveBlockResponse
    {
        /// <summary>
        /// Gets or sets the block ID
        /// </summary>
        [JsonPropertyName("blockId")]
        public Guid BlockId { get; set; }

        /// <summary>
        /// Gets or sets the notebook ID
        /// </summary>
        [JsonPropertyName("notebookId")]
        public Guid NotebookId { get; set; }

        /// <summary>
        /// Gets or sets the new parent ID
        /// </summary>
        [JsonPropertyName("newParentId")]
        public Guid NewParentId { get; set; }

        /// <summary>
        /// Gets or sets the previous parent ID
        /// </summary>
        [JsonPropertyName("previousParentId")]
        public Guid PreviousParentId { get; set; }

        /// <summary>
        /// Gets or sets the new position index within the parent
        /// </summary>
        [JsonPropertyName("newPosition")]
        public int NewPosition { get; set; }
    }
}
