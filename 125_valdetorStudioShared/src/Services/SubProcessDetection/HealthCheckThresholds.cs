using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using valdetor.Studio.Shared.Services.SubProcessDetection.EngineContract;

namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Centralised threshold definitions for the health check signal blocks.
    /// Changing a value here is the only place needed to adjust a signal's
    /// sensitivity.
    /// </summary>
    public static class HealthCheckThresholds
    {
        // Component count
        public const int ComponentCountYellow = 2;
        /// <summary>
        /// Severity ladder for components: a count below ComponentCountYellow yields no finding,
        /// exactly ComponentCountYellow is Yellow, and ComponentCountRed or more is Red. With 2 and
        /// 3, two components warn and three or more alert.
        /// </summary>
        public const int ComponentCountRed = 3;

        // Start-activity split
        public const int StartActivityMinDistinct = 3;
        /// <summary>
        /// Shares are fractions of cases (0.05 means 5%), not percentages. A start activity needs
        /// at least this share to count towards StartActivityMinDistinct.
        /// </summary>
        public const double StartActivityMinShare = 0.05;
        /// <summary>
        /// Red needs one more qualifying start activity than Yellow. With 3 and 4, three activities
        /// at 5% or more each warn, and four or more alert.
        /// </summary>
        public const int StartActivityMinDistinctRed = 4;

        // System-overlap
        public const double SystemMinCaseShare = 0.10;
        /// <summary>
        /// A system pair fires only when both sides carry at least SystemMinCaseShare of cases and
        /// their Jaccard is strictly below SystemJaccardMax. The check is a strict less-than, so a
        /// pair at exactly 0.10 does not fire.
        /// </summary>
        public const double SystemJaccardMax = 0.10;

        // Variant-explosion
        public const double VariantRatioYellow = 0.40;
        /// <summary>
        /// Variant ratios compare against fractions. A ratio of 0.45 gives Yellow, 0.60 or above
        /// gives Red, and below 0.40 gives no finding.
        /// </summary>
        public const double VariantRatioRed = 0.60;

        // Case-attribute mutual information
        public const double AttributeEntropyReductionYellow = 0.30;
        /// <summary>
        /// Compared against the top attribute row's VariantEntropyReduction as a fraction. A value
        /// of 0.30 up to below 0.60 gives Yellow, and 0.60 or above gives Red.
        /// </summary>
        public const double AttributeEntropyReductionRed = 0.60;

        /// <summary>
        /// Composes a complete <see cref="HealthReport"/> from the primitive signal
        /// outputs. Pure in-process function - no database calls. Each per-signal
        /// block is responsible for returning a <see cref="HealthFinding"/>
        /// (or null when the signal does not fire).
        /// </summary>
        public static HealthReport Compose(
            PrimitiveLogSummary logSummary,
            IReadOnlyList<PrimitiveComponentInfo> components,
            IReadOnlyList<PrimitiveStartActivityRow> startActivities,
            IReadOnlyList<PrimitiveJaccardRow> systemJaccards,
            double variantRatio,
            PrimitiveDurationDistribution durations,
            IReadOnlyList<PrimitiveAttributeScoreRow> attributeScores,
            double runtimeSeconds)
        {
            // variantRatio and runtimeSeconds are value types, so only the reference arguments
            // need null guards.
            ArgumentNullException.ThrowIfNull(logSummary);
            ArgumentNullException.ThrowIfNull(components);
            ArgumentNullException.ThrowIfNull(startActivities);
            ArgumentNullException.ThrowIfNull(systemJaccards);
            ArgumentNullException.ThrowIfNull(durations);
            ArgumentNullException.ThrowIfNull(attributeScores);

            // Findings are appended in a fixed signal order: components, start activity, source
            // system, variant ratio, attribute. Consumers see them in this order, not sorted by
            // severity.
            var findings = new List<HealthFinding>();

            var componentFinding = BuildDisconnectedComponentsFinding(components);
            if (componentFinding != null)
            {
                findings.Add(componentFinding);
            }

            var startFinding = BuildStartActivitySplitFinding(startActivities);
            if (startFinding != null)
            {
                findings.Add(startFinding);
            }

            var systemFinding = BuildSourceSystemFinding(systemJaccards);
            if (systemFinding != null)
            {
                findings.Add(systemFinding);
            }

            var variantFinding = BuildVariantRatioFinding(variantRatio, durations);
            if (variantFinding != null)
            {
                findings.Add(variantFinding);
            }

            var attributeFinding = BuildAttributeSeparationFinding(attributeScores);
            if (attributeFinding != null)
            {
                findings.Add(attributeFinding);
            }

            return new HealthReport
            {
                LogSummary = new LogSummary
                {
                    CaseCount = logSummary.CaseCount,
                    EventCount = logSummary.EventCount,
                    DistinctActivityCount = logSummary.DistinctActivityCount,
                    EarliestEvent = logSummary.EarliestEvent,
                    LatestEvent = logSummary.LatestEvent,
                },
                RuntimeSeconds = runtimeSeconds,
                Findings = findings,
            };
        }

        // -------------------------------------------------
        // Signal-specific finding builders.
        // -------------------------------------------------

        /// <summary>
        /// Two or more components in the directly-follows graph indicate that
        /// parts of the log never connect to one another via any case - a strong
        /// signal that those component groups are actually different process types.
        /// </summary>
        private static HealthFinding BuildDisconnectedComponentsFinding(IReadOnlyList<PrimitiveComponentInfo> components)
        {
            // An empty list, or a single component, means a connected graph, so there is nothing
            // to report.
            if (components.Count < ComponentCountYellow)
            {
                return null;
            }

            var severity = components.Count >= ComponentCountRed ? HealthFindingSeverity.Red : HealthFindingSeverity.Yellow;
            // Only the first four components appear in the text, to keep the detail short. The
            // Cohorts list below still includes every component that has cases.
            var cohortDescription = string.Join(", ",
                components.Take(4).Select(c => $"{c.CaseCount:N0} cases"));

            // Components with zero cases are dropped from Cohorts. An empty Activities list gives
            // a "{}" filter instead of indexing Activities[0].
            return new HealthFinding
            {
                SignalId = "disconnected_components",
                Severity = severity,
                Headline = $"Your log has {components.Count} disconnected process flows.",
                Detail =
                    $"The directly-follows graph has {components.Count} weakly-connected components " +
                    $"({cohortDescription}). Disconnected components mean activity sets that never share a case - " +
                    "these are almost certainly separate processes.",
                Action = new SuggestedAction
                {
                    Kind = SuggestedActionKind.SplitByComponent,
                    Axis = "component",
                    Cohorts = components
                        .Where(c => c.CaseCount > 0)
                        .Select(c => new CohortPreview
                        {
                            Name = $"Component {c.ComponentId}",
                            CaseCount = c.CaseCount,
                            CaseSharePercent = c.CaseShare,
                            TopActivities = c.Activities.Take(5).ToList(),
                            FilterOperatorName = "FilterStartsWith",
                            FilterConfiguration = c.Activities.Count > 0
                                ? "{\"activity\":" + JsonSerializer.Serialize(c.Activities[0]) + "}"
                                : "{}",
                        })
                        .ToList(),
                },
            };
        }

        /// <summary>
        /// Three or more distinct start activities that each own a meaningful
        /// share of cases is the classic multi-channel intake pattern (web form
        /// + paper forms + fax + controller code). Different start points
        /// almost always mean different process types.
        /// </summary>
        private static HealthFinding BuildStartActivitySplitFinding(IReadOnlyList<PrimitiveStartActivityRow> rows)
        {
            // Rows below the share threshold are excluded both from the count and from the
            // cohorts. With shares of 40%, 30%, 25% and 5%, all four qualify and give Red, while
            // 4% would drop one.
            var meaningful = rows.Where(r => r.CaseShare >= StartActivityMinShare).ToList();
            if (meaningful.Count < StartActivityMinDistinct)
            {
                return null;
            }

            var severity = meaningful.Count >= StartActivityMinDistinctRed
                ? HealthFindingSeverity.Red
                : HealthFindingSeverity.Yellow;

            // Shares are multiplied by 100 only for display. CaseSharePercent below still receives
            // the raw fraction.
            var sharesText = string.Join(", ", meaningful.Select(r => $"{r.CaseShare * 100:0}%"));
            return new HealthFinding
            {
                SignalId = "start_activity_split",
                Severity = severity,
                Headline = $"Your log has {meaningful.Count} start activities each accounting for more than {StartActivityMinShare * 100:0}% of cases.",
                Detail =
                    $"Cases start with {sharesText}. Multi-channel intake usually means distinct process types - " +
                    "cohorts split by start activity often have very different cycle times and success metrics.",
                Action = new SuggestedAction
                {
                    Kind = SuggestedActionKind.SplitByStartActivity,
                    Axis = "start_activity",
                    Cohorts = meaningful.Select(r => new CohortPreview
                    {
                        Name = r.Activity,
                        CaseCount = r.CaseCount,
                        CaseSharePercent = r.CaseShare,
                        TopActivities = new List<string> { r.Activity },
                        FilterOperatorName = "FilterStartsWith",
                        FilterConfiguration = "{\"activity\":" + JsonSerializer.Serialize(r.Activity) + "}",
                    }).ToList(),
                },
            };
        }

        /// <summary>
        /// If two source systems are each carrying a meaningful share of cases
        /// while their activity sets barely overlap, the log is almost certainly
        /// two distinct processes that happen to ride on the same case identifier.
        /// </summary>
        private static HealthFinding BuildSourceSystemFinding(IReadOnlyList<PrimitiveJaccardRow> jaccards)
        {
            // Every qualifying pair is gathered, but only the single lowest-overlap pair is
            // reported. This signal is always Red when it fires.
            var meaningful = jaccards
                .Where(j => j.CaseShareA >= SystemMinCaseShare && j.CaseShareB >= SystemMinCaseShare && j.Jaccard < SystemJaccardMax)
                .ToList();
            if (meaningful.Count == 0)
            {
                return null;
            }

            // OrderBy is stable, so ties in Jaccard keep the engine's row order, and First is safe
            // because the empty case returned above.
            var worst = meaningful.OrderBy(j => j.Jaccard).First();
            return new HealthFinding
            {
                SignalId = "source_system_overlap",
                Severity = HealthFindingSeverity.Red,
                Headline = $"Cases from '{worst.SystemA}' and '{worst.SystemB}' share only {worst.Jaccard * 100:0}% of activities.",
                Detail =
                    $"Two source channels each carry a meaningful share of cases " +
                    $"({worst.CaseShareA * 100:0}% and {worst.CaseShareB * 100:0}%) but their activity sets barely overlap. " +
                    "These are likely entirely separate processes that should be analysed independently.",
                Action = new SuggestedAction
                {
                    Kind = SuggestedActionKind.SplitBySource,
                    Axis = "source",
                    Cohorts = Array.Empty<CohortPreview>(),
                },
            };
        }

        /// <summary>
        /// High variant ratio combined with a wide duration distribution is a
        /// strong indicator of mixed process populations: every cohort behaves
        /// slightly differently and the overall distribution is dominated by
        /// whichever sub-process happens to be longest.
        /// </summary>
        private static HealthFinding BuildVariantRatioFinding(double variantRatio, PrimitiveDurationDistribution durations)
        {
            if (variantRatio < VariantRatioYellow)
            {
                return null;
            }

            var severity = variantRatio >= VariantRatioRed
                ? HealthFindingSeverity.Red
                : HealthFindingSeverity.Yellow;

            // The percentile sentence is omitted when there are no cases, so zeroed percentiles
            // are never shown as real durations.
            var durationNote = durations.CaseCount > 0
                ? $" Durations span from {FormatSeconds(durations.P10)} (10th pct) to {FormatSeconds(durations.P90)} (90th pct), median {FormatSeconds(durations.Median)}."
                : string.Empty;

            return new HealthFinding
            {
                SignalId = "variant_ratio_and_duration",
                Severity = severity,
                Headline = $"{variantRatio * 100:0}% of cases follow a unique path through the process.",
                Detail =
                    "A high variant ratio means cases rarely repeat the same sequence - " +
                    "typical of a log that mixes multiple sub-processes." +
                    durationNote +
                    " Consider splitting by start activity or case attribute.",
                Action = new SuggestedAction
                {
                    Kind = SuggestedActionKind.ReviewOnly,
                    Cohorts = Array.Empty<CohortPreview>(),
                },
            };
        }

        /// <summary>
        /// A non-trivial conditional entropy reduction for any case attribute is
        /// a direct statement that knowing the attribute value makes the
        /// variant much more predictable - i.e. a clean cohort-defining
        /// attribute has been found.
        /// </summary>
        private static HealthFinding BuildAttributeSeparationFinding(IReadOnlyList<PrimitiveAttributeScoreRow> scores)
        {
            // An empty score list means no attribute was scored, and scores[0] below would
            // otherwise throw.
            if (scores.Count == 0)
            {
                return null;
            }

            // Top of the list is already the highest variant-entropy-reduction row from the engine.
            var top = scores[0];
            // Only scores[0] is checked, so this relies on the engine ordering rows by reduction
            // descending. An unordered list could hide a stronger attribute.
            if (top.VariantEntropyReduction < AttributeEntropyReductionYellow)
            {
                return null;
            }

            var severity = top.VariantEntropyReduction >= AttributeEntropyReductionRed
                ? HealthFindingSeverity.Red
                : HealthFindingSeverity.Yellow;

            return new HealthFinding
            {
                SignalId = "attribute_mi",
                Severity = severity,
                Headline = $"Splitting by '{top.Attribute}' would reduce variant entropy by {top.VariantEntropyReduction * 100:0}%.",
                Detail =
                    $"The case attribute '{top.Attribute}' (with {top.DistinctValues} distinct values) cleanly " +
                    "separates the log into cohorts that each follow much simpler paths. This is the strongest single-attribute split signal in the data.",
                Action = new SuggestedAction
                {
                    Kind = SuggestedActionKind.SplitByAttribute,
                    Axis = top.Attribute,
                    Cohorts = Array.Empty<CohortPreview>(),
                },
            };
        }

        /// <summary>
        /// Picks the largest unit below its next boundary. For example, 90 gives "1.5m", 5400 gives
        /// "1.5h", 129600 gives "1.5d" and 45 gives "45s". Negative values fall into the seconds
        /// branch.
        /// </summary>
        private static string FormatSeconds(double seconds)
        {
            if (seconds < 60) return $"{seconds:0}s";
            if (seconds < 3600) return $"{seconds / 60:0.#}m";
            if (seconds < 86400) return $"{seconds / 3600:0.#}h";
            return $"{seconds / 86400:0.#}d";
        }
    }
}
