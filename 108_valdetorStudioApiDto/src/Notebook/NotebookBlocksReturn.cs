using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
    /// <summary>
    /// Represents the return value when retrieving blocks for a notebook
    /// </summary>
    public record NotebookBlocksReturn
    {
        /// <summary>
        /// Because this constructor lacks SetsRequiredMembers, callers must still set NotebookId,
        /// Blocks and TotalCount in the object initializer, and System.Text.Json in .NET 8 rejects
        /// a payload missing any of them. Nothing here ties TotalCount to Blocks.Count, so whoever
        /// builds the record sets both.
        /// </summary>
        public NotebookBlocksReturn()
        {
            // Blocks is assigned again after this runs, by the object initializer or the
            // deserializer, so this empty list is what the record holds only during construction.
            Blocks = new List<BlockItemDto>();
        }
        /// <summary>
        /// Gets or sets the notebook ID
        /// </summary>
        [JsonPropertyName("notebookId")]
        public required Guid NotebookId { get; set; }

        /// <summary>
        /// Gets or sets the list of blocks in order
        /// </summary>
        [JsonPropertyName("blocks")]
        public required List<BlockItemDto> Blocks { get; set; }

        /// <summary>
        /// Gets or sets the total count of blocks in the notebook
        /// </summary>
        [JsonPropertyName("totalCount")]
        public required int TotalCount { get; set; }
    }

    /// <summary>
    /// Represents a single block/operator in a notebook
    /// </summary>
    public record BlockItemDto
    {
        /// <summary>
        /// Gets or sets the unique identifier of the block/operator
        /// </summary>
        [JsonPropertyName("blockId")]
        public required Guid BlockId { get; set; }

        /// <summary>
        /// Gets or sets the block type identifier
        /// </summary>
        [JsonPropertyName("blockType")]
        public required string BlockType { get; set; }

        /// <summary>
        /// Gets or sets the operator name if this is an operator block
        /// </summary>
        [JsonPropertyName("operatorName")]
        public string? OperatorName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the block
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the block
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Gets or sets the parent block ID for hierarchical relationships
        /// </summary>
        [JsonPropertyName("parentId")]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Gets or sets the execution order within the notebook
        /// </summary>
        [JsonPropertyName("order")]
        public required decimal Order { get; set; }

        /// <summary>
        /// Gets or sets the JSON configuration for the block
        /// </summary>
        [JsonPropertyName("configuration")]
        public string? Configuration { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the block was created
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the user ID who created the block
        /// </summary>
        [JsonPropertyName("createdBy")]
        public Guid? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the date and time when the block was last modified
        /// </summary>
        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// Gets or sets whether the block is active
        /// </summary>
        [JsonPropertyName("isActive")]
        public required bool IsActive { get; set; }
    }
}
