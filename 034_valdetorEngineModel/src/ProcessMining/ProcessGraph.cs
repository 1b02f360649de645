using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Model.ProcessMining;

/// <summary>
/// Query view over the case view's direct-follow matrix. Each query rereads the follow pairs, and
/// no results are cached.
/// </summary>
public class ProcessGraph
{
    private readonly SuperFollowsMatrix _matrix;
    private readonly SuperCaseView _caseView;
    private readonly TopologicalSorter _topologicalSorter;
    private readonly CycleDetector _cycleDetector;

    /// <summary>
    /// Initializes a new ProcessGraph from a SuperCaseView.
    /// Extracts the directed graph from the Follows Matrix.
    /// </summary>
    /// <param name="caseView">The enriched case view containing the follows matrix</param>
    /// <exception cref="ArgumentNullException">Thrown if caseView or caseView.DirectFollowMatrix is null</exception>
    public ProcessGraph(SuperCaseView caseView)
    {
        _caseView = caseView ?? throw new ArgumentNullException(nameof(caseView));
        // Both a null case view and a null matrix are reported under the caseView parameter name.
        _matrix = caseView.DirectFollowMatrix
                  ?? throw new ArgumentNullException(nameof(caseView), "DirectFollowMatrix is null");
        _topologicalSorter = new TopologicalSorter();
        _cycleDetector = new CycleDetector();
    }

    /// <summary>
    /// Gets all unique activity names in the graph.
    /// </summary>
    public string[] Activities => _matrix.ActivityNames;

    /// <summary>
    /// Gets the underlying follows matrix representing this graph.
    /// </summary>
    public SuperFollowsMatrix Matrix => _matrix;

    /// <summary>
    /// Gets the activities in topological order as an array.
    /// Returns activities sorted so that for any edge A→B, A appears before B.
    /// </summary>
    /// <returns>Array of activity names in topological order</returns>
    public string[] GetTopologicalOrder()
    {
        // Positions are turned into an array by sorting on index. Activities that appear in no
        // kept pair are absent, so the array can be shorter than Activities.
        return _topologicalSorter.GetTopologicalOrder(_matrix)
            .OrderBy(kvp => kvp.Value)
            .Select(kvp => kvp.Key)
            .ToArray();
    }

    /// <summary>
    /// Finds the optimal position to insert a new activity in an existing order.
    /// </summary>
    /// <param name="existingOrder">The current ordered list of activities</param>
    /// <param name="newActivity">The activity to insert</param>
    /// <returns>The optimal index position</returns>
    public int FindOptimalInsertPosition(string[] existingOrder, string newActivity)
    {
        return _topologicalSorter.FindOptimalInsertPosition(_matrix, existingOrder.ToList(), newActivity);
    }

    /// <summary>
    /// Gets all direct successors (activities that directly follow the given activity).
    /// </summary>
    /// <param name="activity">The activity to find successors for</param>
    /// <returns>Array of activity names that directly follow the given activity</returns>
    public string[] GetSuccessors(string activity)
    {
        // Distinct collapses repeated pairs, so each successor appears once.
        var followPairs = _matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return Array.Empty<string>();
        }
        return followPairs
            .Where(p => p.Activity1 == activity)
            .Select(p => p.Activity2)
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Gets all direct predecessors (activities that directly precede the given activity).
    /// </summary>
    /// <param name="activity">The activity to find predecessors for</param>
    /// <returns>Array of activity names that directly precede the given activity</returns>
    public string[] GetPredecessors(string activity)
    {
        var followPairs = _matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return Array.Empty<string>();
        }
        return followPairs
            .Where(p => p.Activity2 == activity)
            .Select(p => p.Activity1)
            .Distinct()
            .ToArray();
    }

    /// <summary>
    /// Gets a dictionary of all activities mapped to their direct successors.
    /// </summary>
    /// <returns>Dictionary where each activity maps to its list of direct successors</returns>
    public Dictionary<string, List<string>> GetAllSuccessors()
    {
        // Lists here are not deduplicated, unlike GetSuccessors, so repeated pairs repeat targets.
        var result = new Dictionary<string, List<string>>();

        var followPairs = _matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return result;
        }
        foreach (var pair in followPairs)
        {
            if (!result.ContainsKey(pair.Activity1))
            {
                result[pair.Activity1] = new List<string>();
            }
            result[pair.Activity1].Add(pair.Activity2);
        }

        return result;
    }

    /// <summary>
    /// Gets a dictionary of all activities mapped to their direct predecessors.
    /// </summary>
    /// <returns>Dictionary where each activity maps to its list of direct predecessors</returns>
    public Dictionary<string, List<string>> GetAllPredecessors()
    {
        // Lists here are not deduplicated, unlike GetPredecessors, so repeated pairs repeat
        // sources.
        var result = new Dictionary<string, List<string>>();

        var followPairs = _matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return result;
        }
        foreach (var pair in followPairs)
        {
            if (!result.ContainsKey(pair.Activity2))
            {
                result[pair.Activity2] = new List<string>();
            }
            result[pair.Activity2].Add(pair.Activity1);
        }

        return result;
    }

    /// <summary>
    /// Checks if the graph contains any cycles (violates DAG property).
    /// </summary>
    public bool HasCycle()
    {
        return _cycleDetector.HasCycle(_matrix);
    }

    /// <summary>
    /// Gets the frequency (edge count) for a directed edge from one activity to another.
    /// </summary>
    /// <param name="fromActivity">Source activity</param>
    /// <param name="toActivity">Destination activity</param>
    /// <returns>Edge count (number of times fromActivity directly preceded toActivity)</returns>
    public int GetEdgeFrequency(string fromActivity, string toActivity)
    {
        var followPair = _matrix.GetFollowPair(fromActivity, toActivity);
        return followPair?.EdgeCount ?? 0;
    }

    /// <summary>
    /// Gets the probability that fromActivity is followed by toActivity compared to all outgoing edges.
    /// </summary>
    /// <param name="fromActivity">Source activity</param>
    /// <param name="toActivity">Destination activity</param>
    /// <returns>Probability (0.0 to 1.0) calculated as edge frequency / total outgoing frequency</returns>
    public double GetEdgeProbability(string fromActivity, string toActivity)
    {
        var edgeFrequency = GetEdgeFrequency(fromActivity, toActivity);
        // An absent edge returns 0 before summing all outgoing counts.
        if (edgeFrequency == 0)
        {
            return 0.0;
        }

        // Calculate total frequency of all outgoing edges from fromActivity
        var successors = GetSuccessors(fromActivity);
        // Example: A to B counts 3 and A to C counts 1, so the probability of A to B is 3 / 4 =
        // 0.75.
        var totalFrequency = successors.Sum(s => GetEdgeFrequency(fromActivity, s));

        if (totalFrequency == 0)
        {
            return 0.0;
        }

        return (double)edgeFrequency / totalFrequency;
    }

    /// <summary>
    /// Gets all directed edges in the graph.
    /// </summary>
    /// <param name="includeSelfLoops">Whether to include self-loops (A→A edges)</param>
    /// <returns>List of edges as (fromActivity, toActivity, edgeCount) tuples</returns>
    public List<(string from, string to, int count)> GetAllEdges(bool includeSelfLoops = false)
    {
        var edges = new List<(string, string, int)>();

        var followPairs = _matrix.GetFollowPairs(includeSelfLoops);
        if (followPairs == null)
        {
            return edges;
        }
        foreach (var pair in followPairs)
        {
            edges.Add((pair.Activity1, pair.Activity2, pair.EdgeCount));
        }

        return edges;
    }

    /// <summary>
    /// Gets the start activities of the process.
    /// </summary>
    public string[] GetStartActivities()
    {
        return _matrix.StartNodes;
    }

    /// <summary>
    /// Gets the end activities of the process.
    /// </summary>
    public string[] GetEndActivities()
    {
        return _matrix.EndNodes;
    }
}
