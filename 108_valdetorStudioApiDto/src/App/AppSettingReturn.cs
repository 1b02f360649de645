using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.App
{
    /// <summary>
    /// API response model for application setting
    /// </summary>
    public record AppSettingReturn
    {
        /// <summary>
        /// Setting key
        /// </summary>
        [JsonPropertyName("settingKey")]
        public required string SettingKey { get; set; }

        /// <summary>
        /// Setting name
        /// </summary>
        [JsonPropertyName("settingName")]
        public required string SettingName { get; set; }

        /// <summary>
        /// Setting description
        /// </summary>
        [JsonPropertyName("settingDescription")]
        public string SettingDescription { get; set; }

        /// <summary>
        /// Setting value
        /// </summary>
        [JsonPropertyName("settingValue")]
        public required string SettingValue { get; set; }

        /// <summary>
        /// Setting data type
        /// </summary>
        [JsonPropertyName("settingType")]
        public required string SettingType { get; set; }

        /// <summary>
        /// Setting category
        /// </summary>
        [JsonPropertyName("category")]
        public required string Category { get; set; }
    }
}
