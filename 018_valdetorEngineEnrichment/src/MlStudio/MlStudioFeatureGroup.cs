namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// One feature group on the shortlist.
    /// </summary>
    public sealed class MlStudioFeatureGroup
    {
        public required string Name { get; init; }
        public required int Count { get; init; }
        public required string Description { get; init; }
    }
}
