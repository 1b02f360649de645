namespace valdetor.Engine.Discovery.Common
{
    /// <summary>
    /// The discovery algorithm that produced a process model.
    /// </summary>
    public enum DiscoveryAlgorithm
    {
        InductiveMiner,
        InductiveMinerV2,
        HeuristicsMiner,
        AlphaMiner
    }
}
