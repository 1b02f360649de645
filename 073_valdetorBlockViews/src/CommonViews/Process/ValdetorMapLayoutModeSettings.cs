using valdetor.Engine.ProcessMap;
using valdetor.Engine.SuperMath;

namespace valdetor.BlockViews.CommonViews.Process
{
    /// <summary>
    /// The layout mode of a process map and the aggregate function its durations use, as the
    /// layout mode component reports them and the map settings keep them.
    /// </summary>
    public class ValdetorMapLayoutModeSettings
    {
        public ProcessMapLayoutMode? LayoutMode { get; set; }

        public EnumAggregateFunction? AggregateFunction { get; set; }
    }
}
