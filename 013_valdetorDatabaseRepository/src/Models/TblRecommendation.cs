/*
 * Holds one recommendation for a project: its dates, integer status, type and priority codes, text
 * fields, and optional alert-block and task ids, with no navigation properties to follow.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblRecommendation
{
    public Guid RecommendationId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid ProjectId { get; set; }

    /// <summary>
    /// DateOnly stores a calendar day with no time of day, unlike DateCreated.
    /// </summary>
    public DateOnly RecommendationDate { get; set; }

    public int RecommendationStatus { get; set; }

    public int RecommendationType { get; set; }

    public Guid? AlertBlockId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public int Priority { get; set; }

    public string FindingsUrl { get; set; }

    public string RecommendationSource { get; set; }

    public string DescriptionDetails { get; set; }

    public Guid? TaskId { get; set; }
}
