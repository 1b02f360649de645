using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// A log-engineered feature group: its kind, name, description and column count.
    /// </summary>
    public sealed class MlStudioEngineeredGroup
    {
        public required MlFeatureGroupKind Kind { get; init; }
        public required string Name { get; init; }
        public required string Description { get; init; }
        public required int Count { get; init; }

        /// <summary>Example labels of the group - empty when there are none.</summary>
        public string Examples { get; init; } = string.Empty;

        /// <summary>This group's columns, verbatim.</summary>
        public IReadOnlyList<string> Features { get; init; } = Array.Empty<string>();
    }
}
