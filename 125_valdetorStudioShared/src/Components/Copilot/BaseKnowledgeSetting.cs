/*
 * Holds the settings and measured stats of one knowledge entry, and turns its optional generation
 * time into a short text for display.
 */
using valdetor.Engine.FilterAndCalculator;
using System;

namespace valdetor.Studio.Shared.Components.Copilot
{
    public record BaseKnowledgeSetting
    {
        public bool Enabled { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public KnowledgeSegment Section { get; set; }
        public double Capacity { get; set; }
        public TimeSpan? GenerationTime { get; set; }
        public int EstimatedTokenCount { get; set; }

        public string GenerationTimeDisplay
        {
            get
            {
                // With no time recorded, the display value is null, not an empty string.
                if (!GenerationTime.HasValue)
                {
                    return null;
                }

                // Times under one second show whole milliseconds; longer ones show seconds to two
                // places. For example, 450.4 ms gives "450ms" and 1234 ms gives "1.23s".
                return GenerationTime?.TotalMilliseconds < 1000
                    ? $"{GenerationTime?.TotalMilliseconds:F0}ms"
                    : $"{GenerationTime?.TotalSeconds:F2}s";
            }
        }
    }
}
