using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API response model for application category
    /// </summary>
    public record AppCategoryReturn
    {
        /// <summary>
        /// Category identifier (GUID)
        /// </summary>
        [JsonPropertyName("appItemCategoryId")]
        public required Guid AppItemCategoryId { get; set; }

        /// <summary>
        /// Category title
        /// </summary>
        [JsonPropertyName("title")]
        public required string Title { get; set; }

        /// <summary>
        /// Category description
        /// </summary>
        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Display order
        /// </summary>
        [JsonPropertyName("categoryOrder")]
        public required decimal CategoryOrder { get; set; }

        /// <summary>
        /// Creation timestamp
        /// </summary>
        [JsonPropertyName("dateCreated")]
        public required DateTime DateCreated { get; set; }
    }
}
