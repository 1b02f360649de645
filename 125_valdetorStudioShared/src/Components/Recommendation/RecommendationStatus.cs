namespace valdetor.Studio.Shared.Components.Recommendation
{
    /// <summary>
    /// The values of TblRecommendation.RecommendationStatus; a new recommendation is saved Active.
    /// </summary>
    public enum RecommendationStatus
    {
        Active = 1
    }
}
