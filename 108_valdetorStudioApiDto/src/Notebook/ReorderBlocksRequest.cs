using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Request Dto for reordering all blocks in a notebook in a single atomic operation
    /// </summary>
    public record ReorderBlocksRequest
    {
        /// <summary>
        /// Complete list of block IDs in the new desired order
        /// </summary>
        [JsonPropertyName("blockIds")]
        [Required(ErrorMessage = "BlockIds is required")]
        [MinLength(1, ErrorMessage = "At least one block ID is required")]
        public required List<Guid> BlockIds { get; set; }

        /// <summary>
        /// Whether to execute the notebook after reordering is complete (default: false)
        /// </summary>
        [JsonPropertyName("executeAfterReorder")]
        public bool ExecuteAfterReorder { get; set; } = false;
    }
}
