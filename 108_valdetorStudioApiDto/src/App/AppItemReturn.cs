using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API response model for application item
    /// </summary>
    public record AppItemReturn
    {
        /// <summary>
        /// Item identifier (GUID)
        /// </summary>
        [JsonPropertyName("appItemId")]
        public required Guid AppItemId { get; set; }

        /// <summary>
        /// Parent category identifier
        /// </summary>
        [JsonPropertyName("appItemCategoryId")]
        public Guid? AppItemCategoryId { get; set; }

        /// <summary>
        /// Item title
        /// </summary>
        [JsonPropertyName("title")]
        public required string Title { get; set; }

        /// <summary>
        /// Item description
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Entity type
        /// </summary>
        [JsonPropertyName("entityType")]
        public required byte EntityType { get; set; }

        /// <summary>
        /// Entity identifier
        /// </summary>
        [JsonPropertyName("entityId")]
        public Guid? EntityId { get; set; }

        /// <summary>
        /// Display order
        /// </summary>
        [JsonPropertyName("itemOrder")]
        public required decimal ItemOrder { get; set; }

        /// <summary>
        /// Creation timestamp
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; set; }
    }
}
