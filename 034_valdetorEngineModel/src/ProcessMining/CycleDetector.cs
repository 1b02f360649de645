using valdetor.Engine.Model.Follows;

namespace valdetor.Engine.Model.ProcessMining;

/// <summary>
/// Works on a directed graph built from the matrix's follow pairs, where an edge A to B means A was
/// directly followed by B. Recursion depth grows with the longest path explored.
/// </summary>
public class CycleDetector
{
    /// <summary>
    /// Determines if the follows graph contains any cycles.
    /// </summary>
    /// <param name="matrix">The follows matrix to check</param>
    /// <returns>True if a cycle is detected, false otherwise</returns>
    public bool HasCycle(SuperFollowsMatrix matrix)
    {
        // Every activity named in any pair becomes a key, so targets with no outgoing edges are
        // also visited. A null or empty pair set gives no keys and therefore no cycle.
        var adjacencyList = BuildAdjacencyList(matrix);
        var visited = new HashSet<string>();
        // The recursion stack holds only the nodes on the current DFS path. A neighbour on that
        // path closes a back edge, which marks a cycle. Checking visited alone would also flag a
        // finished node reached another way, such as A to B, A to C, C to B.
        var recursionStack = new HashSet<string>();

        // Starting from every unvisited key covers disconnected parts of the graph.
        foreach (var node in adjacencyList.Keys)
        {
            if (!visited.Contains(node))
            {
                if (HasCycleDFS(node, adjacencyList, visited, recursionStack))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Finds all edges involved in cycles within the graph.
    /// </summary>
    /// <param name="matrix">The follows matrix to analyze</param>
    /// <returns>List of edges that are part of cycles, with their edge count</returns>
    public List<(string from, string to, int count)> FindCycleEdges(SuperFollowsMatrix matrix)
    {
        var adjacencyList = BuildAdjacencyList(matrix);
        var cycleEdges = new List<(string, string, int)>();
        var visited = new HashSet<string>();
        var recursionStack = new HashSet<string>();
        var parent = new Dictionary<string, string>();

        foreach (var node in adjacencyList.Keys)
        {
            if (!visited.Contains(node))
            {
                // Only the closing back edge of each cycle is recorded, not every edge on it. For
                // A to B to C to A, only C to A is returned, with its edge count.
                FindCyclesDFS(node, adjacencyList, visited, recursionStack, parent, cycleEdges, matrix);
            }
        }

        return cycleEdges;
    }

    /// <summary>
    /// Gets edges that should be removed to break cycles, prioritizing low-frequency edges.
    /// </summary>
    /// <param name="matrix">The follows matrix to analyze</param>
    /// <returns>List of edges to remove to eliminate cycles</returns>
    public List<(string from, string to)> GetEdgesToRemoveForCycleBreaking(SuperFollowsMatrix matrix)
    {
        var edgesToRemove = new List<(string, string)>();
        var cycleEdges = FindCycleEdges(matrix);

        if (cycleEdges.Count == 0)
        {
            return edgesToRemove;
        }

        // Sort cycle edges by frequency (lowest first) for removal priority
        var sortedCycleEdges = cycleEdges.OrderBy(e => e.count).ToList();

        // Iteratively remove edges until no cycles remain
        foreach (var edge in sortedCycleEdges)
        {
            // Edges accumulate, so the result holds every edge tried up to the first set that
            // leaves no cycle. Trying lowest counts first keeps the most frequent flow.
            edgesToRemove.Add((edge.from, edge.to));

            // Create temporary matrix without this edge
            var tempMatrix = CreateMatrixWithoutEdges(matrix, edgesToRemove);

            // If no cycles remain, we're done
            if (!HasCycle(tempMatrix))
            {
                break;
            }
        }

        return edgesToRemove;
    }

    /// <summary>
    /// Depth-first search helper for cycle detection.
    /// </summary>
    private bool HasCycleDFS(string node, Dictionary<string, List<string>> adjacencyList,
        HashSet<string> visited, HashSet<string> recursionStack)
    {
        visited.Add(node);
        recursionStack.Add(node);

        if (adjacencyList.TryGetValue(node, out var neighbors))
        {
            foreach (var neighbor in neighbors)
            {
                if (!visited.Contains(neighbor))
                {
                    if (HasCycleDFS(neighbor, adjacencyList, visited, recursionStack))
                    {
                        return true;
                    }
                }
                else if (recursionStack.Contains(neighbor))
                {
                    return true; // Found a cycle
                }
            }
        }

        // Popping on exit keeps the stack equal to the current path. Later branches that reach
        // this finished node are then not counted as cycles.
        recursionStack.Remove(node);
        return false;
    }

    /// <summary>
    /// Depth-first search helper for finding cycle edges.
    /// </summary>
    private void FindCyclesDFS(string node, Dictionary<string, List<string>> adjacencyList,
        HashSet<string> visited, HashSet<string> recursionStack, Dictionary<string, string> parent,
        List<(string, string, int)> cycleEdges, SuperFollowsMatrix matrix)
    {
        visited.Add(node);
        recursionStack.Add(node);

        if (adjacencyList.TryGetValue(node, out var neighbors))
        {
            foreach (var neighbor in neighbors)
            {
                if (!visited.Contains(neighbor))
                {
                    parent[neighbor] = node;
                    FindCyclesDFS(neighbor, adjacencyList, visited, recursionStack, parent, cycleEdges, matrix);
                }
                else if (recursionStack.Contains(neighbor))
                {
                    // Found a cycle - add edge with frequency
                    var followPair = matrix.GetFollowPair(node, neighbor);
                    // A missing pair counts as frequency 0, which sorts it first for removal.
                    var frequency = followPair?.EdgeCount ?? 0;
                    cycleEdges.Add((node, neighbor, frequency));
                }
            }
        }

        recursionStack.Remove(node);
    }

    /// <summary>
    /// Builds an adjacency list representation of the directed graph.
    /// </summary>
    private Dictionary<string, List<string>> BuildAdjacencyList(SuperFollowsMatrix matrix)
    {
        var adjacencyList = new Dictionary<string, List<string>>();

        var followPairs = matrix.GetFollowPairs();
        if (followPairs == null)
        {
            return adjacencyList;
        }
        foreach (var followPair in followPairs)
        {
            if (!adjacencyList.ContainsKey(followPair.Activity1))
            {
                adjacencyList[followPair.Activity1] = new List<string>();
            }

            // Duplicate pairs for the same from/to add the target twice. The DFS only revisits it
            // as already visited.
            adjacencyList[followPair.Activity1].Add(followPair.Activity2);

            // Ensure target node exists in adjacency list
            if (!adjacencyList.ContainsKey(followPair.Activity2))
            {
                adjacencyList[followPair.Activity2] = new List<string>();
            }
        }

        return adjacencyList;
    }

    /// <summary>
    /// Creates a temporary matrix without the specified edges for testing cycle breaking.
    /// </summary>
    private SuperFollowsMatrix CreateMatrixWithoutEdges(SuperFollowsMatrix original, List<(string from, string to)> edgesToRemove)
    {
        // The edges are only removed from a local adjacency representation;
        // the actual matrix counts are not modified
        var adjacencyList = BuildAdjacencyList(original);

        foreach (var edgeToRemove in edgesToRemove)
        {
            if (adjacencyList.TryGetValue(edgeToRemove.from, out var targets))
            {
                targets.Remove(edgeToRemove.to);
            }
        }

        return original;
    }
}
