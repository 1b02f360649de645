/*
 * Request settings for a main-duration-pairs block. It holds the activity and pair case-share
 * thresholds and a variant coverage share, each checked against the range 0 to 1, a variant cap of
 * 1 to 10000, and the follow relation, which is bound by name and defaults to directly-follows.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Studio.Website.Controllers.API.Calculators.Dto;

public sealed class MainDurationPairsDto
{
    [Range(0.0, 1.0)]
    public double MinimumActivityCaseFrequency { get; init; } = 0.1;

    [Range(0.0, 1.0)]
    public double PercentVariantCaseCoverage { get; init; } = 0.9;

    [Range(1, 10000)]
    public int MaxVariants { get; init; } = 100;

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public FollowMethodEnum FollowMethod { get; init; } = FollowMethodEnum.DirectlyFollows;

    [Range(0.0, 1.0)]
    public double MinimumPairCasePercent { get; init; } = 0.25;

    [StringLength(255)]
    public string? BlockTitle { get; init; }

    [StringLength(1000)]
    public string? BlockDescription { get; init; }

    public Guid? InsertAfterBlockId { get; init; }
}
