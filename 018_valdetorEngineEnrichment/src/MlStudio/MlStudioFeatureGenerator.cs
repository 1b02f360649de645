using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Generates a fixed, deterministic numeric and categorical feature matrix for the ML Studio context.
    /// </summary>
    public static class MlStudioFeatureGenerator
    {
        /// <summary>
        /// Upper bound on activity-count columns. Only the most frequent activities within the cut
        /// get a column; rarer ones still count toward flow features but have no slot of their own.
        /// </summary>
        private const int MaxActivities = 40;

        // Column counts per engineered group, numeric and categorical columns together.
        private const int FlowFeatureCount = 7;
        /// <summary>
        /// Four numeric plus one categorical column. The Timing names arrays and
        /// ComputeNumeric/ComputeCategorical must change together with this count.
        /// </summary>
        private const int TimingFeatureCount = 5;
        /// <summary>
        /// Two numeric plus one categorical column, matching ResourceNumericNames and
        /// ResourceCategoricalNames.
        /// </summary>
        private const int ResourceFeatureCount = 3;

        // Minimum share of the observed events a continuous hold-back keeps; see ContinuousFraction.
        private const double ContinuousMinFraction = 0.30;

        /// <summary>
        /// Order here is the column order. ComputeNumeric appends values in this same order, so
        /// reordering one without the other silently mislabels values.
        /// </summary>
        private static readonly string[] FlowNumericNames =
        {
            "Event count", "Distinct activities", "Rework count", "Rework ratio", "Self-loop count"
        };

        private static readonly string[] FlowCategoricalNames =
        {
            "Start activity", "Latest activity"
        };

        /// <summary>
        /// Parallel to the Timing block in ComputeNumeric: throughput, average gap, longest gap,
        /// start hour.
        /// </summary>
        private static readonly string[] TimingNumericNames =
        {
            "Throughput (seconds)", "Average step gap (seconds)", "Longest wait (seconds)", "Start hour"
        };

        private static readonly string[] TimingCategoricalNames =
        {
            "Start day of week"
        };

        private static readonly string[] ResourceNumericNames =
        {
            "Distinct resources", "Handoff count"
        };

        private static readonly string[] ResourceCategoricalNames =
        {
            "First resource"
        };

        /// <summary>
        /// The column name of the engineered activity frequency feature for one activity.
        /// </summary>
        private static string ActivityCountName(string activity) => "Activity count: " + activity;

        /// <summary>
        /// Generates the full feature matrix for one log and one prediction cut.
        /// </summary>
        /// <param name="log">The active super log.</param>
        /// <param name="cut">Where each case is cut off. Non-null.</param>
        /// <param name="selection">Which feature groups to include. Non-null.</param>
        /// <param name="fixedActivities">
        /// When non-null, the activity vocabulary to use instead of collecting the top
        /// <see cref="MaxActivities"/>. Passing the training vocabulary to a scoring run is what guarantees
        /// both runs write the same columns.
        /// </param>
        /// <param name="purpose">Whether this run feeds training or scoring.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="log"/>, <paramref name="cut"/> or <paramref name="selection"/> is null.
        /// </exception>
        public static GeneratedFeatures Generate(
            SuperLog log,
            MlPredictionCut cut,
            MlFeatureSelection selection,
            IReadOnlyList<string> fixedActivities = null,
            MlFeaturizationPurpose purpose = MlFeaturizationPurpose.Training)
        {
            ArgumentNullException.ThrowIfNull(log);
            ArgumentNullException.ThrowIfNull(cut);
            ArgumentNullException.ThrowIfNull(selection);

            var result = new GeneratedFeatures();

            // Only the column name is checked. Individual events may still carry a null or empty
            // resource, which ComputeNumeric treats as the empty string.
            bool hasResource = !string.IsNullOrEmpty(log.EventTable.ResourceColumnName);
            // A selection that asks for resources on a log without a resource column produces no resource
            // columns rather than a column of empty strings, which would be vocabulary of exactly one value.
            bool includeResources = selection.Resources && hasResource;

            List<string> activities;
            if (selection.ActivityPatterns)
            {
                // Copied into a new list so later changes to the caller's vocabulary cannot shift
                // this run's column positions.
                activities = fixedActivities != null
                    ? fixedActivities.ToList()
                    : CollectTopActivities(log, cut, purpose);
            }
            else
            {
                activities = new List<string>();
            }

            // Recorded even when empty so a scoring run can pass it back as fixedActivities.
            result.TopActivities.AddRange(activities);

            // Columns are defined before any case is computed. Per-case arrays are built
            // positionally against this list, so DefineColumns and
            // ComputeNumeric/ComputeCategorical must enable groups under identical conditions.
            DefineColumns(result, activities, selection, includeResources);

            // Maps each activity to its column slot. The vocabulary comes from a dictionary's keys
            // or a caller list; with duplicates in a caller list, the later position wins.
            var activityIndex = new Dictionary<string, int>(activities.Count);
            for (int a = 0; a < activities.Count; a++)
            {
                activityIndex[activities[a]] = a;
            }

            foreach (var caseRow in log.CaseView.Rows)
            {
                var events = caseRow.Events;
                string caseId = caseRow.CaseIdString;

                // Zero means the case is left out of both dictionaries entirely. It is not written
                // as an all-zero row.
                int prefixCount = CutCount(events, cut, caseId, purpose);
                if (prefixCount == 0)
                {
                    continue;
                }

                result.NumericByCase[caseId] = ComputeNumeric(events, prefixCount, activities.Count, activityIndex, selection, includeResources);
                result.CategoricalByCase[caseId] = ComputeCategorical(events, prefixCount, selection, includeResources);
            }

            // Exclusion runs after every row is built, so excluded columns are still computed and
            // then removed.
            ApplyGeneratedExclusions(result, selection.ExcludedGeneratedColumns);
            // Groups report the full group sizes even when exclusions removed some of their
            // columns.
            AddGroups(result, activities.Count, selection, includeResources);

            return result;
        }

        /// <summary>
        /// Removes the excluded columns from the generated matrix and from every per-case array, together, so the
        /// featurizer's positional expectation (a row array no longer than its column list) still holds.
        /// </summary>
        private static void ApplyGeneratedExclusions(GeneratedFeatures result, IReadOnlyCollection<string> excluded)
        {
            // An empty exclusion set leaves the matrix untouched.
            if (excluded.Count == 0)
            {
                return;
            }

            var keepNumeric = KeepIndices(result.NumericColumns, excluded);
            var keepCategorical = KeepIndices(result.CategoricalColumns, excluded);
            // Names that match no column do not count as a change; this lets the rewrite below be
            // skipped.
            bool changesNumeric = keepNumeric.Length != result.NumericColumns.Count;
            bool changesCategorical = keepCategorical.Length != result.CategoricalColumns.Count;
            if (!changesNumeric && !changesCategorical)
            {
                return;
            }

            if (changesNumeric)
            {
                var kept = keepNumeric.Select(index => result.NumericColumns[index]).ToList();
                result.NumericColumns.Clear();
                result.NumericColumns.AddRange(kept);

                // A snapshot of the keys, because the case dictionaries are being reassigned as they are walked.
                foreach (var caseId in result.NumericByCase.Keys.ToList())
                {
                    var values = result.NumericByCase[caseId];
                    // Each row is rebuilt from the kept indices in their original order. Example:
                    // keep [0, 2] turns {5, 7, 9} into {5, 9}.
                    result.NumericByCase[caseId] = keepNumeric.Select(index => values[index]).ToArray();
                }
            }

            if (changesCategorical)
            {
                var kept = keepCategorical.Select(index => result.CategoricalColumns[index]).ToList();
                result.CategoricalColumns.Clear();
                result.CategoricalColumns.AddRange(kept);

                foreach (var caseId in result.CategoricalByCase.Keys.ToList())
                {
                    var values = result.CategoricalByCase[caseId];
                    result.CategoricalByCase[caseId] = keepCategorical.Select(index => values[index]).ToArray();
                }
            }
        }

        /// <summary>
        /// Ascending indices of columns whose names are not excluded. Matching is exact, by
        /// whatever comparer the excluded collection uses.
        /// </summary>
        private static int[] KeepIndices(List<MlStudioFeatureColumn> columns, IReadOnlyCollection<string> excluded)
        {
            var keep = new List<int>(columns.Count);
            for (int index = 0; index < columns.Count; index++)
            {
                if (!excluded.Contains(columns[index].Name))
                {
                    keep.Add(index);
                }
            }
            return keep.ToArray();
        }

        /// <summary>
        /// Describes the engineered column groups for a log and cut, for the UI list and tooltip only.
        /// </summary>
        /// <remarks>
        /// This is deliberately separate from the per-case feature values. It answers "what <em>kinds</em> of
        /// signals exist" without computing per-case feature values, so the page can show the list and its
        /// tooltip without paying for a featurization pass. Counts and examples must match what
        /// <see cref="Generate"/> will emit.
        /// </remarks>
        public static IReadOnlyList<MlStudioEngineeredGroup> DescribeGroups(SuperLog log, MlPredictionCut cut)
        {
            ArgumentNullException.ThrowIfNull(log);
            ArgumentNullException.ThrowIfNull(cut);

            // Activities are collected regardless of the selection toggle so the tooltip can show what the
            // activity patterns group would contain.
            List<string> activities = CollectTopActivities(log, cut, MlFeaturizationPurpose.Training);

            // Must use the same test as Generate, or the UI would list a Resources group that
            // Generate never emits.
            bool hasResource = !string.IsNullOrEmpty(log.EventTable.ResourceColumnName);

            var groups = new List<MlStudioEngineeredGroup>
            {
                new MlStudioEngineeredGroup
                {
                    Kind = MlFeatureGroupKind.ActivityPatterns,
                    Name = "Activity patterns",
                    Description = "How often each step occurs in the case so far.",
                    Count = activities.Count,
                    Examples = BuildActivityExamples(activities),
                    Features = activities.Select(ActivityCountName).ToList()
                },
                new MlStudioEngineeredGroup
                {
                    Kind = MlFeatureGroupKind.FlowAndRework,
                    Name = "Flow & rework",
                    Description = "Path shape, repeats, loops, start/latest step.",
                    Count = FlowFeatureCount,
                    Examples = "distinct activities, self-loops",
                    // The column names themselves, so individual columns can be picked out by name.
                    Features = FlowNumericNames.Concat(FlowCategoricalNames).ToList()
                },
                new MlStudioEngineeredGroup
                {
                    Kind = MlFeatureGroupKind.Timing,
                    Name = "Timing",
                    Description = "Throughput, waiting between steps, time of day.",
                    Count = TimingFeatureCount,
                    Examples = "longest wait, start hour",
                    Features = TimingNumericNames.Concat(TimingCategoricalNames).ToList()
                }
            };

            // Resources are hidden when the log has none, exactly as they are omitted from the matrix.
            if (hasResource)
            {
                groups.Add(new MlStudioEngineeredGroup
                {
                    Kind = MlFeatureGroupKind.Resources,
                    Name = "Resources",
                    Description = "How many people touched it, handoff count.",
                    Count = ResourceFeatureCount,
                    Examples = "distinct resources, handoff count",
                    Features = ResourceNumericNames.Concat(ResourceCategoricalNames).ToList()
                });
            }

            return groups.AsReadOnly();
        }

        /// <summary>
        /// Whether any case contains the same activity more than once within its cut.
        /// </summary>
        public static bool HasAnyRepeatedActivity(SuperLog log, MlPredictionCut cut)
        {
            ArgumentNullException.ThrowIfNull(log);
            ArgumentNullException.ThrowIfNull(cut);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var events = caseRow.Events;
                // Training purpose is used so continuous cuts give the same deterministic prefix
                // as a training run.
                int count = CutCount(events, cut, caseRow.CaseIdString, MlFeaturizationPurpose.Training);
                var seen = new HashSet<string>();
                for (int index = 0; index < count; index++)
                {
                    // Null activities count as "Unknown", the same as in featurization, so two
                    // null steps count as a repeat.
                    if (!seen.Add(events[index].Activity ?? "Unknown"))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static string BuildActivityExamples(List<string> topActivities)
        {
            // No activities gives an empty example string rather than a dangling separator.
            if (topActivities.Count == 0)
            {
                return string.Empty;
            }

            var examples = topActivities.Take(2).Select(activity => "count: " + activity);
            return string.Join(", ", examples);
        }

        // ─── Cut logic ───────────────────────────────────────────────────────

        /// <summary>
        /// The number of leading events to include for a case under a cut, or 0 when the case cannot
        /// produce a featurizable row. This is the per-case answer to the cut question.
        /// </summary>
        private static int CutCount(SuperEventRow[] events, MlPredictionCut cut, string caseId, MlFeaturizationPurpose purpose)
        {
            // A case with no events can never be featurized; this also guarantees events[0] exists
            // for every nonzero result.
            int total = events.Length;
            if (total == 0)
            {
                return 0;
            }

            switch (cut.Kind)
            {
                case MlCutKind.AfterNSteps:
                    // A case shorter than the requested step count is excluded, not padded.
                    if (total < cut.AfterNSteps)
                    {
                        return 0;
                    }
                    // A step count of zero or below still yields one event. Example: AfterNSteps 0
                    // with total 4 gives 1.
                    return Math.Max(1, cut.AfterNSteps);

                case MlCutKind.Milestone:
                    for (int index = 0; index < total; index++)
                    {
                        // Ordinal and case-sensitive. The prefix ends at, and includes, the first
                        // occurrence; later occurrences are ignored.
                        if (string.Equals(events[index].Activity, cut.MilestoneActivity, StringComparison.Ordinal))
                        {
                            return index + 1;
                        }
                    }
                    // A case that never reaches the milestone is not an observation: there is no prefix to
                    // featurize and no outcome row to learn from, so it is excluded rather than invented.
                    return 0;

                case MlCutKind.Continuous:
                default:
                    // A MinimumSteps of zero or below disables the minimum-length filter.
                    if (cut.MinimumSteps > 0 && total < cut.MinimumSteps)
                    {
                        return 0;
                    }
                    // Scoring sees the whole observed case; otherwise a deterministic share of it is kept.
                    if (purpose == MlFeaturizationPurpose.Scoring)
                    {
                        return total;
                    }
                    // Per-case share between 0.30 and 1.00, keyed on the case id so it stays
                    // constant across runs.
                    double fraction = ContinuousFraction(caseId);
                    // Never fewer than one event or MinimumSteps, and never more than total: the
                    // fraction is at most 1, and the filter above ensures total >= MinimumSteps
                    // when MinimumSteps is positive. Example: total 10, fraction 0.30 gives
                    // ceil(3.0) = 3.
                    return Math.Max(Math.Max(1, (int)Math.Ceiling(total * fraction)), cut.MinimumSteps);
            }
        }

        /// <summary>
        /// How far into a continuous case to cut, as a fraction of its observed events. Deterministic (StableHash)
        /// rather than random, so the same log featurizes identically on every render.
        /// </summary>
        private static double ContinuousFraction(string caseId)
        {
            // Spread between the minimum share and the whole case.
            double unit = (StableHash(caseId) % 10000) / 9999.0;
            // unit lies in [0, 1], because the remainder is 0..9999 and is divided by 9999.
            // Example: remainder 9999 gives 0.30 + 0.70 = 1.00; remainder 0 gives 0.30.
            return ContinuousMinFraction + unit * 0.70;
        }

        /// <summary>
        /// 32-bit FNV-1a over UTF-16 chars. Unlike string.GetHashCode, which is randomized per
        /// process on .NET, this gives the same value on every run.
        /// </summary>
        private static uint StableHash(string text)
        {
            // Wraparound on multiply is intended and must not throw in a checked build.
            unchecked
            {
                // FNV offset basis. With 16777619, the FNV prime, it defines the hash; changing
                // either reshuffles every continuous cut.
                uint hash = 2166136261;
                foreach (char ch in text)
                {
                    hash ^= ch;
                    hash *= 16777619;
                }
                return hash;
            }
        }

        // ─── Column discovery ────────────────────────────────────────────────

        /// <summary>
        /// The <see cref="MaxActivities"/> most frequent activities across the cut, ordered by descending count.
        /// </summary>
        private static List<string> CollectTopActivities(SuperLog log, MlPredictionCut cut, MlFeaturizationPurpose purpose)
        {
            var counts = new Dictionary<string, int>();
            foreach (var caseRow in log.CaseView.Rows)
            {
                var events = caseRow.Events;
                // Counts use the same cut as featurization, so vocabulary reflects only events
                // that feed rows; excluded cases contribute nothing.
                int count = CutCount(events, cut, caseRow.CaseIdString, purpose);
                for (int index = 0; index < count; index++)
                {
                    string activity = events[index].Activity ?? "Unknown";
                    counts[activity] = counts.TryGetValue(activity, out int current) ? current + 1 : 1;
                }
            }

            // Order of equal counts is not fixed by this query. Only descending frequency and the
            // MaxActivities limit are guaranteed.
            return counts
                .OrderByDescending(pair => pair.Value)
                .Take(MaxActivities)
                .Select(pair => pair.Key)
                .ToList();
        }

        // ─── Column definition ───────────────────────────────────────────────

        private static void DefineColumns(
            GeneratedFeatures result,
            List<string> topActivities,
            MlFeatureSelection selection,
            bool includeResources)
        {
            // Activity columns come first, then flow, timing and resource numerics, then
            // categoricals. ComputeNumeric and ComputeCategorical append in this same order.
            if (selection.ActivityPatterns)
            {
                foreach (var activity in topActivities)
                {
                    result.NumericColumns.Add(Num(ActivityCountName(activity)));
                }
            }

            if (selection.FlowAndRework)
            {
                foreach (var name in FlowNumericNames) result.NumericColumns.Add(Num(name));
            }

            if (selection.Timing)
            {
                foreach (var name in TimingNumericNames) result.NumericColumns.Add(Num(name));
            }

            if (includeResources)
            {
                foreach (var name in ResourceNumericNames) result.NumericColumns.Add(Num(name));
            }

            if (selection.FlowAndRework)
            {
                foreach (var name in FlowCategoricalNames) result.CategoricalColumns.Add(Cat(name));
            }

            if (selection.Timing)
            {
                foreach (var name in TimingCategoricalNames) result.CategoricalColumns.Add(Cat(name));
            }

            if (includeResources)
            {
                foreach (var name in ResourceCategoricalNames) result.CategoricalColumns.Add(Cat(name));
            }
        }

        // ─── Per-case computation ────────────────────────────────────────────

        private static double[] ComputeNumeric(
            SuperEventRow[] events,
            int count,
            int activityCount,
            Dictionary<string, int> activityIndex,
            MlFeatureSelection selection,
            bool includeResources)
        {
            // Slot per vocabulary activity. Activities outside the vocabulary still count toward
            // distinct/rework/self-loop but land in no slot.
            var buffer = new double[activityCount];

            var distinct = new HashSet<string>();
            int reworkCount = 0;
            int selfLoopCount = 0;
            string previousActivity = null;

            // Participant count is unioned across every event; handoff count compares each event's resource with
            // the immediately preceding event's resource, which means a repeat of the same resource back to back
            // is NOT a handoff.
            var distinctResources = new HashSet<string>();
            int handoffCount = 0;
            string previousResource = null;

            var gaps = new List<double>();
            // prev starts at the first event's time, so the first gap is always 0 and is included
            // in the average. Example: events at 0 s, 60 s and 180 s give gaps 0, 60 and 120, an
            // average of 60, a longest of 120 and a throughput of 180.
            var prev = events[0].TimeRaw;
            var start = prev;
            for (int index = 0; index < count; index++)
            {
                var evt = events[index];
                string activity = evt.Activity ?? "Unknown";
                var current = evt.TimeRaw;
                if (activityIndex.TryGetValue(activity, out int slot))
                {
                    buffer[slot] += 1.0;
                }

                // Every occurrence after the first of an activity counts as rework. Example: A, B,
                // A, A gives rework 2 and self-loops 1.
                if (!distinct.Add(activity))
                {
                    reworkCount++;
                }

                if (previousActivity == activity)
                {
                    selfLoopCount++;
                }

                if (includeResources)
                {
                    string resource = evt.Resource ?? string.Empty;
                    // Empty resources are not counted as participants, but they still take part in
                    // handoff comparison below.
                    if (resource.Length > 0)
                    {
                        distinctResources.Add(resource);
                    }

                    // A change between a named resource and an empty one counts as a handoff.
                    if (previousResource != null && resource != previousResource)
                    {
                        handoffCount++;
                    }

                    previousResource = resource;
                }

                gaps.Add((current - prev).TotalSeconds);
                prev = current;
                previousActivity = activity;
            }

            // Prefix span from first to last included event. It is negative if timestamps run
            // backwards, since events are taken in array order.
            double matrixTotalSeconds = (prev - start).TotalSeconds;
            double averageGap = gaps.Count > 0 ? gaps.Average() : 0.0;
            double longestGap = gaps.Count > 0 ? gaps.Max() : 0.0;

            var layout = new List<double>(activityCount + FlowFeatureCount + TimingFeatureCount + ResourceFeatureCount);
            if (selection.ActivityPatterns)
            {
                layout.AddRange(buffer);
            }

            if (selection.FlowAndRework)
            {
                layout.Add(count);
                layout.Add(distinct.Count);
                layout.Add(reworkCount);
                // count is at least 1 whenever this is called, because Generate skips zero cuts;
                // the guard only avoids a division by zero.
                layout.Add(count > 0 ? (double)reworkCount / count : 0.0);
                layout.Add(selfLoopCount);
            }

            if (selection.Timing)
            {
                layout.Add(matrixTotalSeconds);
                layout.Add(averageGap);
                layout.Add(longestGap);
                // Hour component of the first event's TimeRaw as stored, with no time-zone
                // conversion.
                layout.Add(start.Hour);
            }

            if (includeResources)
            {
                layout.Add(distinctResources.Count);
                layout.Add(handoffCount);
            }

            return layout.ToArray();
        }

        private static string[] ComputeCategorical(
            SuperEventRow[] events,
            int count,
            MlFeatureSelection selection,
            bool includeResources)
        {
            var layout = new List<string>(4);

            if (selection.FlowAndRework)
            {
                // Start activity is events[0] and latest is the last event inside the cut, not the
                // last event of the case.
                layout.Add(events[0].Activity ?? "Unknown");
                layout.Add(events[count - 1].Activity ?? "Unknown");
            }

            if (selection.Timing)
            {
                layout.Add(events[0].TimeRaw.DayOfWeek.ToString());
            }

            if (includeResources)
            {
                // Null resource becomes the empty string, so it forms one shared category.
                layout.Add(events[0].Resource ?? string.Empty);
            }

            return layout.ToArray();
        }

        /// <summary>
        /// Group sizes are the constants, not counts of columns actually left after exclusions.
        /// </summary>
        private static void AddGroups(GeneratedFeatures result, int activityCount, MlFeatureSelection selection, bool includeResources)
        {
            if (selection.ActivityPatterns)
            {
                result.Groups.Add(new MlStudioFeatureGroup
                {
                    Name = "Activity patterns",
                    Count = activityCount,
                    Description = "How often each step occurs in the case so far"
                });
            }

            if (selection.FlowAndRework)
            {
                result.Groups.Add(new MlStudioFeatureGroup
                {
                    Name = "Flow & rework",
                    Count = FlowFeatureCount,
                    Description = "Path shape, repeated work, loops, start/latest step"
                });
            }

            if (selection.Timing)
            {
                result.Groups.Add(new MlStudioFeatureGroup
                {
                    Name = "Timing",
                    Count = TimingFeatureCount,
                    Description = "Throughput, waiting between steps, when it started"
                });
            }

            if (includeResources)
            {
                result.Groups.Add(new MlStudioFeatureGroup
                {
                    Name = "Resources",
                    Count = ResourceFeatureCount,
                    Description = "How many people touched it and how often it changed hands"
                });
            }
        }

        private static MlStudioFeatureColumn Num(string name) => new MlStudioFeatureColumn { Name = name, IsNumeric = true };

        private static MlStudioFeatureColumn Cat(string name) => new MlStudioFeatureColumn { Name = name, IsNumeric = false };
    }
}
