using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Model.ProcessMining;

/// <summary>
/// Calculates the most natural ordering of activities based on how often they appear
/// before one another across process instances (based on cases).
/// </summary>
/// <remarks>
/// This class implements the expected order algorithm which determines a "natural"
/// ordering of activities by analyzing pairwise relationships. For each pair of activities,
/// it counts how often one appears before the other across all cases. The activities
/// are then ordered by their average win ratio - activities that consistently appear
/// before other activities in the pairwise comparisons receive higher scores.
/// </remarks>
public static class ExpectedOrderCalculator
{
    /// <summary>
    /// Computes the expected (most natural) ordering of activities based on how often
    /// they appear before one another across process instances.
    /// </summary>
    /// <param name="caseView">SuperCaseView containing all cases</param>
    /// <returns>Array of activity names sorted in expected order, or empty array if no activities</returns>
    /// <exception cref="ArgumentNullException">Thrown when caseView is null</exception>
    public static string[] ComputeExpectedOrder(SuperCaseView caseView)
    {
        ArgumentNullException.ThrowIfNull(caseView);

        // Get all distinct activities
        var allActivities = caseView.GetAllActivities();
        if (allActivities == null || allActivities.Length == 0)
        {
            return Array.Empty<string>();
        }

        // Extract case sequences from all cases
        var caseSequences = new List<List<string>>();
        // Cases with no events add no order information, so they are skipped.
        foreach (var caseRow in caseView.Rows)
        {
            var events = caseRow.Events;
            if (events.Length > 0)
            {
                var sequence = new List<string>(events.Length);
                for (int i = 0; i < events.Length; i++)
                {
                    // Only the activity name is kept, and sequence order is the event order in the
                    // row.
                    sequence.Add(events[i].Activity);
                }
                caseSequences.Add(sequence);
            }
        }

        // Call the core algorithm with extracted sequences
        return ComputeExpectedOrder(caseSequences);
    }

    /// <summary>
    /// Computes the expected (most natural) ordering of activities based on how often
    /// they appear before one another across process instances.
    /// </summary>
    /// <param name="cases">List of case sequences, where each case is a list of activity names in chronological order</param>
    /// <returns>Array of activity names sorted in expected order, or empty array if no activities</returns>
    /// <exception cref="ArgumentNullException">Thrown when cases is null</exception>
    public static string[] ComputeExpectedOrder(List<List<string>> cases)
    {
        ArgumentNullException.ThrowIfNull(cases);

        if (cases.Count == 0)
        {
            return Array.Empty<string>();
        }

        // Get all distinct activities from all cases
        var activities = new HashSet<string>();
        foreach (var caseSequence in cases)
        {
            foreach (var activity in caseSequence)
            {
                activities.Add(activity);
            }
        }

        if (activities.Count == 0)
        {
            return Array.Empty<string>();
        }

        // A single activity has nothing to be compared with.
        if (activities.Count == 1)
        {
            return activities.ToArray();
        }

        // Initialize wins tracking: wins[A][B] = how many cases A appears before B
        var wins = new Dictionary<string, Dictionary<string, int>>();
        foreach (var actA in activities)
        {
            wins[actA] = new Dictionary<string, int>();
            foreach (var actB in activities)
            {
                if (actA != actB)
                {
                    wins[actA][actB] = 0;
                }
            }
        }

        // Analyze each case to count pairwise wins
        foreach (var caseSequence in cases)
        {
            // Get first occurrence position of each activity in this case
            var firstPositions = new Dictionary<string, int>();
            // Only the first occurrence counts, so repeats and loops within a case add no extra
            // wins. For example, A,B,A gives A before B once and never B before A.
            for (int i = 0; i < caseSequence.Count; i++)
            {
                var activity = caseSequence[i];
                if (!firstPositions.ContainsKey(activity))
                {
                    firstPositions[activity] = i;
                }
            }

            // For each pair of activities, check their relative order
            foreach (var entryA in firstPositions)
            {
                foreach (var entryB in firstPositions)
                {
                    // First positions are distinct, so each pair present in a case adds exactly
                    // one win to exactly one side.
                    if (entryA.Key != entryB.Key && entryA.Value < entryB.Value)
                    {
                        // actA appears before actB in this case
                        wins[entryA.Key][entryB.Key]++;
                    }
                }
            }
        }

        // Calculate winRatio for each activity: average of (wins_A_before_B / total_comparisons)
        var scores = new Dictionary<string, double>();
        foreach (var actA in activities)
        {
            double totalRatio = 0;
            int comparisons = 0;

            foreach (var actB in activities)
            {
                if (actA != actB)
                {
                    var winsA = wins[actA][actB];
                    var winsB = wins[actB][actA];
                    var total = winsA + winsB;

                    // Pairs never seen together in any case are left out of the average rather
                    // than counted as losses.
                    if (total > 0)
                    {
                        totalRatio += (double)winsA / total;
                        comparisons++;
                    }
                }
            }

            // Example: A precedes B in 3 of 4 cases and C in 2 of 2, so its score is (0.75 + 1.0)
            // / 2 = 0.875. An activity with no comparable partner scores 0.
            scores[actA] = comparisons > 0 ? totalRatio / comparisons : 0;
        }

        // Sort by descending score, then alphabetically for ties
        var sortedActivities = scores
            .OrderByDescending(kvp => kvp.Value)
            .ThenBy(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase)
            .Select(kvp => kvp.Key)
            .ToArray();

        return sortedActivities;
    }

    /// <summary>
    /// Computes detailed pairwise comparison results showing how often each pair
    /// of activities appears in natural order across process instances.
    /// </summary>
    /// <param name="cases">List of case sequences, where each case is a list of activity names in chronological order</param>
    /// <returns>List of pairwise comparison results, one for each pair of activities</returns>
    /// <exception cref="ArgumentNullException">Thrown when cases is null</exception>
    public static List<PairwiseResult> GetPairwiseDetails(List<List<string>> cases)
    {
        // An empty case list returns an empty result without an early exit. Wins entries are
        // created only when a win occurs, which is why the lookups further down use TryGetValue.
        ArgumentNullException.ThrowIfNull(cases);

        // Step 1: Collect all distinct activities from all cases
        var activitySet = new HashSet<string>();
        foreach (var caseSequence in cases)
        {
            foreach (var activity in caseSequence)
            {
                activitySet.Add(activity);
            }
        }

        // Step 2: Count wins for each pair
        // wins[A][B] = number of cases where A appears before B
        var wins = new Dictionary<string, Dictionary<string, int>>();
        foreach (var activity in activitySet)
        {
            wins[activity] = new Dictionary<string, int>();
        }

        // Analyze each case
        foreach (var caseSequence in cases)
        {
            // Get first occurrence position of each activity in this case
            var firstPositions = new Dictionary<string, int>();
            for (int i = 0; i < caseSequence.Count; i++)
            {
                if (!firstPositions.ContainsKey(caseSequence[i]))
                {
                    firstPositions[caseSequence[i]] = i;
                }
            }

            // Compare all pairs present in this case
            foreach (var actA in firstPositions)
            {
                foreach (var actB in firstPositions)
                {
                    if (actA.Key != actB.Key && actA.Value < actB.Value)
                    {
                        // actA appears before actB in this case
                        if (!wins[actA.Key].ContainsKey(actB.Key))
                        {
                            wins[actA.Key][actB.Key] = 0;
                        }
                        wins[actA.Key][actB.Key]++;
                    }
                }
            }
        }

        // Step 3: Generate all pairwise combinations
        var results = new List<PairwiseResult>();
        // Sorting case-insensitively and pairing i with j > i reports each unordered pair once. n
        // activities give n(n-1)/2 results.
        var activities = activitySet.OrderBy(a => a, StringComparer.OrdinalIgnoreCase).ToList();

        for (int i = 0; i < activities.Count; i++)
        {
            for (int j = i + 1; j < activities.Count; j++)
            {
                var actA = activities[i];
                var actB = activities[j];

                var winsA = wins.TryGetValue(actA, out var winsFromA) && winsFromA.TryGetValue(actB, out var countA) ? countA : 0;
                var winsB = wins.TryGetValue(actB, out var winsFromB) && winsFromB.TryGetValue(actA, out var countB) ? countB : 0;

                results.Add(new PairwiseResult(actA, actB, winsA, winsB));
            }
        }

        return results;
    }

    /// <summary>
    /// Computes the median of a list of integer values.
    /// </summary>
    /// <param name="values">List of integer values</param>
    /// <returns>The median value, or 0 if the list is empty</returns>
    public static double ComputeMedian(List<int> values)
    {
        if (values.Count == 0)
        {
            return 0.0;
        }

        // Sorts a copy, so the caller's list is left unchanged.
        var sorted = values.OrderBy(v => v).ToList();
        var count = sorted.Count;

        // Example: [1,3,5,9] has an even count, so the result is (3 + 5) / 2 = 4. [1,3,5] returns
        // 3.
        if (count % 2 == 1)
        {
            // Odd number of values - return middle value
            return sorted[count / 2];
        }
        else
        {
            // Even number of values - return average of two middle values
            return (sorted[(count / 2) - 1] + sorted[count / 2]) / 2.0;
        }
    }
}

/// <summary>
/// Result of a pairwise comparison between two activities.
/// Represents how often one activity appears before another across process instances.
/// </summary>
public sealed class PairwiseResult
{
    /// <summary>Gets the name of the first activity in the pair.</summary>
    public string ActivityA { get; }

    /// <summary>Gets the name of the second activity in the pair.</summary>
    public string ActivityB { get; }

    /// <summary>Gets the number of cases where ActivityA appears before ActivityB.</summary>
    public int WinsA { get; }

    /// <summary>Gets the number of cases where ActivityB appears before ActivityA.</summary>
    public int WinsB { get; }

    /// <summary>Gets the total number of cases where both activities were compared.</summary>
    public int TotalCases => WinsA + WinsB;

    /// <summary>
    /// Gets the win ratio for ActivityA (proportion of cases where A precedes B).
    /// Returns 0 if no cases compared both activities.
    /// </summary>
    public double WinRatioA => TotalCases > 0 ? (double)WinsA / TotalCases : 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="PairwiseResult"/> class.
    /// </summary>
    /// <param name="activityA">First activity name</param>
    /// <param name="activityB">Second activity name</param>
    /// <param name="winsA">Number of cases where A appears before B</param>
    /// <param name="winsB">Number of cases where B appears before A</param>
    public PairwiseResult(string activityA, string activityB, int winsA, int winsB)
    {
        ActivityA = activityA;
        ActivityB = activityB;
        WinsA = winsA;
        WinsB = winsB;
    }
}
