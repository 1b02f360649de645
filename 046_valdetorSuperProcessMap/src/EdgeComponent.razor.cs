using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Super.ProcessMap
{
    public partial class EdgeComponent : ComponentBase
    {
        /// <summary>
        /// Every member reads ProcessMap through null checks, so the component still renders
        /// without a cascaded map.
        /// </summary>
        [CascadingParameter]
        public ProcessMiningMapV303 ProcessMap { get; set; }
        [Parameter]
        public MergedEdge MergedEdge { get; set; }

        /// <summary>
        /// EdgeColor is what the markup strokes the path and fills the arrowheads with. Color holds
        /// the edge's own color, and UpdateEdgeColor overrides only EdgeColor.
        /// </summary>
        public string EdgeColor { get; private set; }
        public string HoverColor { get; private set; }

        public Guid InstanceId { get; set; }
        public Guid ArrowOneId { get; set; }
        public Guid ArrowTwoId { get; set; }

        public String Color { get; private set; }

        /// <summary>
        /// The defaults 3 and 15 match the first bucket of SetEdgeWidth.
        /// </summary>
        public String StrokeWidth { get; private set; } = "3";
        public double ArrowSize { get; set; } = 15;
        public string StyleText { get; private set; }
        public int ZIndex { get; set; } = 20;

        /// <summary>
        /// Gets a value indicating whether this edge is hidden (not rendered in the map)
        /// </summary>
        public bool EdgeHidden { get; private set; } = false;

        // Flow Animation Parameters
        /// <summary>
        /// Parameter: Recording mode for video capture
        /// </summary>
        [Parameter]
        public bool IsRecordingMode { get; set; }

        /// <summary>
        /// Parameter: Recording progress (0.0 to 1.0) for deterministic particle positions
        /// </summary>
        [Parameter]
        public double? RecordingProgress { get; set; }

        [Inject]
        public ILogger<EdgeComponent> Log { get; set; }

        /// <summary>
        /// Gets the number of inactivity cases waiting at the end of this edge.
        /// </summary>
        public int WaitingCaseCount { get; private set; } = 0;

        // Flow Animation Constants
        private const int MaxFlowDotCount = 5;           // Safety cap
        private const int FlowDotRadiusMin = 15;         // Min radius for very short edges
        private const int FlowDotRadiusMax = 40;         // Max radius for very long edges
        private const string FlowDotColor = "#f59e0b";   // amber-500

        // Waiting Indicator Constants
        private const int QueueIndicatorSizeMin = 28;    // Min ellipse width for single-digit count
        private const int QueueIndicatorSizeMax = 90;    // Max ellipse width for large counts
        private const string QueueIndicatorColor = "#f59e0b";  // amber-500

        /// <summary>
        /// Gets the edge case frequency (number of cases passing through this edge).
        /// </summary>
        public int EdgeCaseFrequency => MergedEdge?.Edge?.CaseCount ?? 0;

        /// <summary>
        /// Number of flow dots based on logarithmic case frequency.
        /// - 10 cases → 1 dot
        /// - 100 cases → 2 dots
        /// - 1,000 cases → 3 dots
        /// - 10,000 cases → 4 dots
        /// - 100,000 cases → 5 dots
        /// Each dot represents 10x more cases.
        /// </summary>
        public int DynamicFlowDotCount
        {
            get
            {
                var maxFreq = ProcessMap?.FlowMaxEdgeCaseCount ?? 1;
                var edgeFreq = EdgeCaseFrequency;

                // Zero means no dots, and FlowAnimationCycleDuration checks for it to fall back to
                // the per-dot duration.
                if (maxFreq <= 0 || edgeFreq <= 0)
                {
                    return 0;
                }

                // Logarithmic scaling: each 10x increase in cases = 1 more dot
                // Formula: ceil(log10(edgeFreq) / log10(maxFreq) * MaxFlowDotCount)
                // Examples with MaxFlowDotCount=5:
                //   maxFreq=100,000 (5 dots possible):
                //     edgeFreq=10 → ceil(1/5*5) = ceil(1) = 1 dot
                //     edgeFreq=100 → ceil(2/5*5) = ceil(2) = 2 dots
                //     edgeFreq=1,000 → ceil(3/5*5) = ceil(3) = 3 dots
                //     edgeFreq=10,000 → ceil(4/5*5) = ceil(4) = 4 dots
                //     edgeFreq=100,000 → ceil(5/5*5) = ceil(5) = 5 dots
                var logMax = Math.Log10(Math.Max(1, maxFreq));
                // The dot count is the edge's share of the largest edge's orders of magnitude,
                // scaled to MaxFlowDotCount. Example: maxFreq 1,000 and edgeFreq 50 give
                // ceil(1.699 / 3 × 5) = ceil(2.83) = 3 dots.
                var calculated = (int)Math.Ceiling(Math.Log10(Math.Max(1, edgeFreq)) / logMax * MaxFlowDotCount);
                // An edge with a single case gives log10(1) = 0 and so 0 here. The floor of 1
                // keeps every edge with traffic showing at least one dot.
                return Math.Max(1, Math.Min(MaxFlowDotCount, calculated));
            }
        }

        /// <summary>
        /// Determines if flow dots should be shown for this edge.
        /// Show dots if this edge has any traffic.
        /// </summary>
        public bool ShouldShowFlowDots => EdgeCaseFrequency > 0;

        /// <summary>
        /// Calculate flow dot radius based on edge duration relative to total process duration.
        /// Edges that take longer (and thus should be slower) have larger radius for visibility.
        /// </summary>
        public double FlowDotRadius
        {
            get
            {
                var edgeDuration = GetEdgeDuration();
                var totalDuration = ProcessMap?.FlowTotalProcessDuration ?? TimeSpan.Zero;

                if (totalDuration.Ticks <= 0 || edgeDuration.Ticks <= 0)
                {
                    return FlowDotRadiusMin; // Default to minimum
                }

                // Ratio of edge duration to total duration (0 to 1+)
                var durationRatio = (double)edgeDuration.Ticks / totalDuration.Ticks;

                // Scale radius: sqrt for perceptual scaling, then map to radius range
                // Elongated edges (high ratio) → larger dots
                // Short edges (low ratio) → smaller dots
                var scaledRadius = FlowDotRadiusMin + (Math.Sqrt(durationRatio) * (FlowDotRadiusMax - FlowDotRadiusMin));
                // The ratio is not capped at 1, so an edge longer than the whole process would
                // exceed the maximum without this clamp. Example: ratio 0.25 gives 15 + 0.5 × 25 =
                // 27.5.
                return Math.Max(FlowDotRadiusMin, Math.Min(FlowDotRadiusMax, scaledRadius));
            }
        }

        /// <summary>
        /// Calculate animation duration based on edge duration relative to total process duration.
        /// Slower visual speed for edges with longer actual durations.
        /// Accepts short edges directly - they simply play faster.
        /// </summary>
        public double FlowAnimationDuration
        {
            get
            {
                var edgeDuration = GetEdgeDuration();
                var totalDuration = ProcessMap?.FlowTotalProcessDuration ?? TimeSpan.Zero;
                var simDuration = ProcessMap?.FlowSimulationDurationSeconds ?? 60.0;

                if (totalDuration.Ticks <= 0 || edgeDuration.Ticks <= 0)
                {
                    return 3.0; // Default animation duration
                }

                // Animation duration proportional to edge duration
                // Minimum 2s (never faster), maximum 60s
                var durationRatio = (double)edgeDuration.Ticks / totalDuration.Ticks;
                var animationDuration = durationRatio * simDuration;
                // Example: ratio 0.1 of a 60 s simulation gives 6 s. Ratio 0.01 gives 0.6 s, which
                // is raised to 2 s.
                return Math.Max(2, Math.Min(60.0, animationDuration));
            }
        }

        /// <summary>
        /// Calculate the total particle cycle duration based on Order Count.
        /// Ensures total particle throughput matches the Order Count within simulation time.
        /// Formula: CycleDuration = SimulationDuration * (DotCount / OrderCount)
        /// </summary>
        public double FlowAnimationCycleDuration
        {
            get
            {
                var simDuration = ProcessMap?.FlowSimulationDurationSeconds ?? 120.0;
                var caseFrequency = EdgeCaseFrequency;
                var dotCount = DynamicFlowDotCount;

                if (caseFrequency <= 0 || dotCount <= 0)
                {
                    return FlowAnimationDuration; // Default to per-dot duration
                }

                // Cycle Duration = Simulation Duration × (Dot Count / Order Count)
                // Ensures dotCount particles complete caseFrequency times in simDuration seconds
                // Example: 60 orders, 5 dots, 120s sim → 120 × (5/60) = 10s cycle
                //   This means 1 order completes every 10s, 5 orders every 2s
                var ratio = (double)dotCount / caseFrequency;
                // FlowAnimationDuration is never above 60, so the result always lies between it
                // and 60 seconds. A dot's cycle is never shorter than its traversal time.
                var cycleDuration = simDuration * ratio;

                // Clamp between per-dot duration and 60 seconds
                return Math.Max(FlowAnimationDuration, Math.Min(60.0, cycleDuration));
            }
        }

        /// <summary>
        /// Returns the case duration from the connection, or 1 second as fallback.
        /// Duration determines traversal speed: shorter duration = faster dot.
        /// </summary>
        private TimeSpan GetEdgeDuration()
        {
            // Use connection duration (avg case duration). If duration is unavailable, use 1s fallback.
            return MergedEdge?.Edge?.Duration ?? TimeSpan.FromSeconds(1);
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                StyleText = $"z-index:{ZIndex};";
                // Each instance gets fresh ids so its marker and path ids stay unique across the
                // SVG. The markup refers to them through url(#...) and the mpath href.
                InstanceId = Guid.NewGuid();
                ArrowOneId = Guid.NewGuid();
                ArrowTwoId = Guid.NewGuid();
                Color = MergedEdge?.Edge?.Color;
                HoverColor = MergedEdge?.EdgeSegments?.FirstOrDefault()?.Edge?.HoverColor;

                EdgeColor = Color;
            }
            catch ( Exception e)
            {
                // Without a cascaded map the exception is swallowed here.
                if (ProcessMap != null)
                    await ProcessMap.ThrowErrorException( e);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if ( firstRender && ProcessMap != null)
            {
                // Registration runs only once, after the first render. StateHasChanged then queues
                // one more render.
                await ProcessMap.AddRenderedEdge( this);
                StateHasChanged();
            }
        }

        private string SetStrokeWidth(double width)
        {
            // Fixed en-US formatting keeps a dot as the decimal separator, so a comma-decimal UI
            // culture cannot produce an invalid stroke-width value.
            return width.ToString( new System.Globalization.CultureInfo("en-US"));
        }

        public void SetEdgeWidth(double strokeWidth)
        {
            StrokeWidth = SetStrokeWidth( strokeWidth);

            var width = strokeWidth;
            // Widths map to arrowheads in steps of 10, e.g. 5 → 25 and 12 → 45. NaN matches none
            // of the ranges and falls to the default 15.
            ArrowSize = width switch
            {
                <= 3 => 15,
                > 3 and <= 7 => 25,
                > 7 and <= 11 => 35,
                > 11 and <= 15 => 45,
                > 15 => 55,
                _ => 15
            };

            StateHasChanged();
        }

        /// <summary>
        /// Sets the visibility state of the edge and refreshes the UI.
        /// </summary>
        public void SetEdgeVisiblity(bool isHidden)
        {
            EdgeHidden = isHidden;
            StateHasChanged();
        }

        public void UpdateEdgeColor(string color, int? zIndex)
        {
            EdgeColor = color;

            // A null zIndex restores the component's own ZIndex.
            if (zIndex == null)
                StyleText = $"z-index:{ZIndex};";
            else
                StyleText = $"z-index:{zIndex};";

            StateHasChanged();
        }

        public void SetColor(string color)
        {
            Color = color;
            EdgeColor = color;
            StateHasChanged();
        }

        /// <summary>
        /// Updates the waiting case count for this edge based on simulation progress.
        /// Cases waiting at the END of this edge = cases arrived so far minus cases that have already completed the edge.
        /// </summary>
        /// <param name="simulationProgress">Current simulation progress (0-1)</param>
        /// <param name="simulationDurationSeconds">Total simulation duration in seconds</param>
        public void UpdateWaitingCount(double simulationProgress, double simulationDurationSeconds)
        {
            // No waiting for edges with no traffic
            if (EdgeCaseFrequency == 0 || simulationDurationSeconds <= 0)
            {
                // Resetting to zero stops the indicator, since the markup shows it only for counts
                // above zero.
                WaitingCaseCount = 0;
                return;
            }

            // Calculate total cases that have arrived at the END of this edge by now
            // Cases arrive at END uniformly from the START of simulation
            var totalArrived = (int)(EdgeCaseFrequency * simulationProgress);

            // Calculate cases that completed the edge (past the END with room to leave)
            // They left the END to move to next activity, so they're no longer "waiting at END"
            var animationDuration = FlowAnimationDuration;
            var edgeDurationProgress = animationDuration / simulationDurationSeconds;
            var completedEdgeProgress = Math.Max(0, simulationProgress - edgeDurationProgress);
            // Example: 100 cases and a 6 s animation in a 60 s simulation give a 0.1 window. At
            // progress 0.5, 50 have arrived and 40 completed, so 10 wait. Past the window the
            // count stays near EdgeCaseFrequency × window.
            var caseCompleteted = (int)(EdgeCaseFrequency * completedEdgeProgress);

            // Waiting at the END of the edge = total arrived - cases that completed the edge
            WaitingCaseCount = Math.Max(0, totalArrived - caseCompleteted);
        }

        /// <summary>
        /// Calculates width and height for queue indicator ellipse based on case count.
        /// </summary>
        /// <param name="count">Number of cases to display</param>
        /// <returns>Tuple of (width, height) in pixels</returns>
        public (int width, int height) CalculateIndicatorDimensions(int count)
        {
            // This also catches negative counts, whose ToString would count the minus sign as a
            // digit.
            if (count <= 0)
                return (QueueIndicatorSizeMin, QueueIndicatorSizeMin);

            var digitCount = count.ToString().Length;
            var height = QueueIndicatorSizeMin;
            // Each extra digit adds half the height: 3 digits give 28 + 2 × 14 = 56 wide and 28
            // high.
            var width = height + ((digitCount - 1) * QueueIndicatorSizeMin / 2);  // Grow by digit
            return (width, height);
        }

        /// <summary>
        /// Gets the terminus point percentage (85%) for housing the Edge's traveling Order Icons.
        /// </summary>
        public (double x, double y) GetEdgeTerminusPoint()
        {
            // Without an edge the indicator sits at the origin.
            return MergedEdge?.GetPointAtPercentage(0.85)
                   ?? (0, 0);
        }

        /// <summary>
        /// Calculates particle position for this dot at given simulation progress.
        /// Uses modulo-based period shifting for continuous flow dots with gap-free spawning.
        /// Formula: dotStartTime = dotIndex × cycleDuration / dotCount
        /// </summary>
        public (double x, double y) GetDotPositionAtProgress(double simulationProgress, int dotIndex)
        {
            var simDuration = ProcessMap?.FlowSimulationDurationSeconds ?? 120.0;
            var cycleDuration = FlowAnimationCycleDuration;
            var dotCount = DynamicFlowDotCount;

            // FlowAnimationCycleDuration is clamped to at least 2 s, so a zero dot count is what
            // normally reaches this branch.
            if (dotCount <= 0 || cycleDuration <= 0)
            {
                return (0, 0);
            }

            // Calculate when this dot first spawns: spread evenly across cycle
            var dotStartTimeInCycle = (dotIndex * cycleDuration) / Math.Max(1, dotCount);
            // Example: with a 10 s cycle, 5 dots and a 120 s simulation, dot 2 starts at 4 s. At
            // progress 0.1 (12 s) its local time is 8 s, so it sits at 80% of the path.
            var dotLocalTimeInSimulation = (simulationProgress * simDuration) - dotStartTimeInCycle;

            // A dot in this state is not drawn, because IsDotVisibleAtProgress uses the same start
            // time and returns false.
            if (dotLocalTimeInSimulation < 0)
            {
                // Dot hasn't spawned yet
                var startPt = MergedEdge?.GetPointAtPercentage(0);
                return startPt ?? (0, 0);
            }

            // Progress within this dot's cycle: shifts continuously via modulo
            var progressInCycle = (dotLocalTimeInSimulation % cycleDuration) / cycleDuration;
            var point = MergedEdge?.GetPointAtPercentage(progressInCycle);
            return point ?? (0, 0);
        }

        /// <summary>
        /// Determines if a dot should be visible at the given simulation progress (0-1).
        /// </summary>
        public bool IsDotVisibleAtProgress(double simulationProgress, int dotIndex)
        {
            var simDuration = ProcessMap?.FlowSimulationDurationSeconds ?? 120.0;
            var cycleDuration = FlowAnimationCycleDuration;
            var dotCount = DynamicFlowDotCount;

            if (dotCount <= 0 || cycleDuration <= 0)
            {
                return false;
            }

            var dotStartTimeInCycle = (dotIndex * cycleDuration) / Math.Max(1, dotCount);
            var dotLocalTimeInSimulation = (simulationProgress * simDuration) - dotStartTimeInCycle;
            // This must use the same start-time formula as GetDotPositionAtProgress, or a dot
            // could be drawn at the start point before it spawns.
            return dotLocalTimeInSimulation >= 0;
        }
    }
}
