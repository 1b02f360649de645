using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Search
{
    /// <summary>
    /// One page of global search results, with the number of matches in all and per entity type.
    /// </summary>
    public record SearchResponse
    {
        [JsonPropertyName("results")]
        public List<SearchResultItem> Results { get; set; } = new List<SearchResultItem>();

        [JsonPropertyName("totalCount")]
        public int TotalCount { get; set; }

        [JsonPropertyName("page")]
        public int Page { get; set; }

        [JsonPropertyName("pageSize")]
        public int PageSize { get; set; }

        [JsonPropertyName("countsByType")]
        public Dictionary<string, int> CountsByType { get; set; } = new Dictionary<string, int>();

        [JsonPropertyName("query")]
        public string Query { get; set; }
    }

    /// <summary>
    /// One entity that matched a search: its type and id, where it lives, and which of its fields matched.
    /// </summary>
    public record SearchResultItem
    {
        [JsonPropertyName("entityType")]
        public string EntityType { get; set; }

        [JsonPropertyName("entityId")]
        public Guid EntityId { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("projectId")]
        public Guid? ProjectId { get; set; }

        [JsonPropertyName("projectName")]
        public string? ProjectName { get; set; }

        [JsonPropertyName("parentId")]
        public Guid? ParentId { get; set; }

        [JsonPropertyName("dateModified")]
        public DateTime? DateModified { get; set; }

        [JsonPropertyName("matchedFields")]
        public List<string> MatchedFields { get; set; } = new List<string>();
    }
}
