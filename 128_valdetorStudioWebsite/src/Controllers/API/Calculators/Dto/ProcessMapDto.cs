/*
 * Request settings for a process-map block: a variant sort method, read and written as an enum
 * member name, plus the shared optional title, description and block to insert after.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.Algorithm;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class ProcessMapDto
{
    /// <summary>
    /// Bound by name; defaults to FrequencySimple.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public VariantSortMethodEnum VariantSortMethod { get; init; } = VariantSortMethodEnum.FrequencySimple;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
