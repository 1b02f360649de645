using valdetor.Engine.Model.Follows;

namespace valdetor.Engine.Model.ProcessMining;

public class TopologicalSorter
{
    private readonly CycleDetector _cycleDetector = new CycleDetector();

    /// <summary>
    /// Performs topological sort using Kahn's algorithm.
    /// Returns activities sorted so that for any edge A→B, A appears before B.
    /// </summary>
    /// <param name="matrix">The follows matrix to sort</param>
    /// <returns>Dictionary mapping activity name to its position in the topological order (0 = first)</returns>
    public Dictionary<string, int> GetTopologicalOrder(SuperFollowsMatrix matrix)
    {
        // Get edges to remove for cycle breaking
        var cycleEdges = new List<(string, string)>();
        // Cycles are broken first because Kahn's algorithm never emits a node that still sits on a
        // cycle.
        if (_cycleDetector.HasCycle(matrix))
        {
            cycleEdges = _cycleDetector.GetEdgesToRemoveForCycleBreaking(matrix);
        }

        // Build adjacency list and in-degree map, excluding cycle-causing edges
        var adjacencyList = new Dictionary<string, List<string>>();
        var inDegree = new Dictionary<string, int>();
        var allActivities = new HashSet<string>();

        var followPairs = matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return new Dictionary<string, int>();
        }
        foreach (var followPair in followPairs)
        {
            // Skip cycle-causing edges
            if (cycleEdges.Contains((followPair.Activity1, followPair.Activity2)))
            {
                continue;
            }

            // Activities are registered only from kept pairs, so an activity whose every pair is
            // skipped never appears in the result.
            allActivities.Add(followPair.Activity1);
            allActivities.Add(followPair.Activity2);

            if (!adjacencyList.ContainsKey(followPair.Activity1))
            {
                adjacencyList[followPair.Activity1] = new List<string>();
            }
            adjacencyList[followPair.Activity1].Add(followPair.Activity2);
        }

        // Initialize in-degree to 0 for all activities
        foreach (var activity in allActivities)
        {
            // Every activity starts at 0 so the increments below never hit a missing key.
            inDegree[activity] = 0;
        }

        // Calculate in-degree for each activity
        foreach (var targets in adjacencyList.Values)
        {
            foreach (var target in targets)
            {
                inDegree[target]++;
            }
        }

        // Kahn's algorithm: build topological order
        var queue = new Queue<string>();
        var topologicalOrder = new List<string>();

        // Add all nodes with in-degree 0 to queue
        foreach (var activity in allActivities)
        {
            if (inDegree[activity] == 0)
            {
                queue.Enqueue(activity);
            }
        }

        // Process nodes in order
        while (queue.Count > 0)
        {
            // The queue is FIFO. Among nodes ready at the same time, the order follows HashSet
            // enumeration, not names.
            var current = queue.Dequeue();
            topologicalOrder.Add(current);

            if (adjacencyList.TryGetValue(current, out var neighbors))
            {
                foreach (var neighbor in neighbors)
                {
                    inDegree[neighbor]--;
                    if (inDegree[neighbor] == 0)
                    {
                        queue.Enqueue(neighbor);
                    }
                }
            }
        }

        // Return as dictionary mapping name to index
        var result = new Dictionary<string, int>();
        // Any node still on a cycle never reaches in-degree 0 and is missing from this map.
        for (int i = 0; i < topologicalOrder.Count; i++)
        {
            result[topologicalOrder[i]] = i;
        }

        return result;
    }

    /// <summary>
    /// Finds the optimal position to insert a new activity in an existing order.
    /// Places it after all its predecessors and before all its successors according to SFM.
    /// </summary>
    /// <param name="matrix">The follows matrix containing activity relationships</param>
    /// <param name="existingOrder">The current ordered list of activities</param>
    /// <param name="newActivity">The activity to insert</param>
    /// <returns>The optimal index position (0-based) where the activity should be inserted</returns>
    public int FindOptimalInsertPosition(SuperFollowsMatrix matrix, List<string> existingOrder, string newActivity)
    {
        // Find predecessors and successors of the new activity
        var followPairs = matrix.GetFollowPairs();
        if (followPairs == null)
        {
            // With no pairs there are no constraints, so the activity goes at the end.
            return existingOrder.Count; // Default to end
        }
        var predecessors = followPairs
            .Where(p => p.Activity2 == newActivity)
            .Select(p => p.Activity1)
            .ToHashSet();

        var successors = followPairs
            .Where(p => p.Activity1 == newActivity)
            .Select(p => p.Activity2)
            .ToHashSet();

        // Find the position of the last predecessor in the current order
        int lastPredecessorIndex = -1;
        // The last predecessor is used so the new activity comes after all of them.
        for (int i = 0; i < existingOrder.Count; i++)
        {
            if (predecessors.Contains(existingOrder[i]))
            {
                lastPredecessorIndex = i;
            }
        }

        // Find the position of the first successor in the current order
        int firstSuccessorIndex = existingOrder.Count;
        // The first successor is used so the new activity comes before all of them.
        for (int i = 0; i < existingOrder.Count; i++)
        {
            if (successors.Contains(existingOrder[i]))
            {
                firstSuccessorIndex = i;
                break;
            }
        }

        // Insert after last predecessor, but before first successor
        int idealPosition = lastPredecessorIndex + 1;

        // Ensure ideal position doesn't place it after any successor
        if (idealPosition > firstSuccessorIndex)
        {
            idealPosition = firstSuccessorIndex;
        }

        return idealPosition;
    }
}
