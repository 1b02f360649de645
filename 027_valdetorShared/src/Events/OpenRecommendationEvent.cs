/*
 * Event payload with a recommendation record, a notebook id and an OpenAddRecommendation flag.
 */
using valdetor.DatabaseRepository.Models;
using System;

namespace valdetor.Shared.Events;

public class OpenRecommendationEvent
{
    public bool OpenAddRecommendation { get; set; }
    public TblRecommendation Recommendation { get; set; }
    public Guid NotebookId { get; set; }
}
