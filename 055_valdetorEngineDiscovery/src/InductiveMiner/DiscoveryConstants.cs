/*
 * Holds the reserved labels for the silent (tau) activity and inactive nodes.
 */
namespace valdetor.Engine.Discovery.InductiveMiner
{
    public class DiscoveryConstants
    {
        public const string tau = "~tau~";
        public const string InactiveNode = "~inactive~";
    }
}
