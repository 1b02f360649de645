/*
 * Event payload that carries a single TblRecommendation record to subscribers.
 */
using valdetor.DatabaseRepository.Models;

namespace valdetor.Shared.Events;

public class OpenRecommendationAddEvent
{
    public TblRecommendation Recommendation { get; set; }
}
