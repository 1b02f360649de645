using Accord.Statistics.Filters;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using DataTable = System.Data.DataTable;

namespace valdetor.Engine.Algorithm.Causality
{
    /// <summary>
    /// Builds a tree over the columns of a table. Each pair of columns is linked by mutual
    /// information, and the links are oriented away from the outcome column.
    /// </summary>
    public class BayesianNetworkAnalysis
    {
        /// <summary>
        /// Column 0 must be the string outcome, followed by at least one predictor. Every
        /// non-missing cell must convert to Int32 after codification. The result holds one
        /// parent-to-child edge for each column other than the outcome.
        /// </summary>
        public DirectedEdge[] CalculateCausality(System.Data.DataTable dataTable)
        {
            if (dataTable.Columns.Count < 2)
            {
                throw new ArgumentException("DataTable must have at least two columns: Outcome and at least one predictor.");
            }

            if (dataTable.Columns[0].DataType != typeof(string))
            {
                throw new ArgumentException("The first column must be the Outcome and of type string.");
            }

            int n_rows = dataTable.Rows.Count;
            int n_columns = dataTable.Columns.Count;

            // Create a Codification for the DataTable
            var codification = new Codification(dataTable);

            // Apply the codification transformation (to the whole DataTable)
            System.Data.DataTable newDataTable = codification.Apply(dataTable);

            // Sizes are read again from the codified table, which is the one used below.
            n_rows = newDataTable.Rows.Count;
            n_columns = newDataTable.Columns.Count;

            // Convert the DataTable into a 2D integer array for MI calculations, handling missing values by using -1
            int[][] symbol = new int[n_rows][];

            for (int i = 0; i < n_rows; i++)
            {
                symbol[i] = new int[n_columns];
                for (int j = 0; j < n_columns; j++)
                {
                    object value = newDataTable.Rows[i][j];
                    if (value == DBNull.Value)
                    {
                        symbol[i][j] = -1; // Representing missing values with -1
                    }
                    else
                    {
                        symbol[i][j] = Convert.ToInt32(value); // Convert the value to an integer
                    }
                }
            }


            // Step 3: Compute the Mutual Information Ma,b (weights) for each edge (a, b) in the graph
            List<Edge> edges = new List<Edge>();
            // Every pair of columns gets an edge, so the graph is complete. For example, 5 columns
            // give 10 edges, and the tree below always spans all 5 columns with 4 of them.
            for (int i = 0; i < n_columns; i++)
            {
                var column1 = symbol.Select(row => row[i]).ToArray();
                for (int j = i + 1; j < n_columns; j++)
                {
                    var column2 = symbol.Select(row => row[j]).ToArray();
                    double weight = ComputeMutualInformation(column1, column2);

                    // Add the edge and its weight to the list (consider only one direction)
                    edges.Add(new Edge
                    {
                        Node1 = i,
                        Node2 = j,
                        Weight = weight
                    });
                }
            }

            // Step 4: Sort the edges by weight in descending order
            edges.Sort((e1, e2) => e2.Weight.CompareTo(e1.Weight));

            // Step 5: Apply Kruskal's algorithm to find the Maximum Weight Spanning Tree
            UnionFind uf = new UnionFind(n_columns);
            List<Edge> maximumSpanningTreeEdges = new List<Edge>();
            // Edges arrive in falling weight, so the first edge to join two components is the
            // heaviest one that can. Equal weights keep no guaranteed order, because List.Sort is
            // not stable.
            foreach (var edge in edges)
            {
                int u = uf.Find(edge.Node1);
                int v = uf.Find(edge.Node2);

                if (u != v) // Adding the edge does not form a cycle
                {
                    maximumSpanningTreeEdges.Add(edge);
                    // u and v are already roots at this point.
                    uf.Union(u, v);
                }
            }

            // Step 6: Root the tree at outcome (index 0 corresponds to the outcome attribute)
            int root = 0;
            HashSet<int> visited = new HashSet<int>();
            Queue<int> bfsQueue = new Queue<int>();
            List<Tuple<int, int>> directedEdges = new List<Tuple<int, int>>();

            // Create an adjacency list for easier BFS traversal
            Dictionary<int, List<int>> adjList = new Dictionary<int, List<int>>();
            foreach (var edge in maximumSpanningTreeEdges)
            {
                if (!adjList.ContainsKey(edge.Node1))
                {
                    adjList[edge.Node1] = new List<int>();
                }
                adjList[edge.Node1].Add(edge.Node2);

                if (!adjList.ContainsKey(edge.Node2))
                {
                    adjList[edge.Node2] = new List<int>();
                }
                adjList[edge.Node2].Add(edge.Node1);
            }

            // BFS to assign parent to child relations
            visited.Add(root);
            // Walking out from the outcome makes it the parent on every edge it touches and never
            // a child. Each other column gets exactly one parent.
            bfsQueue.Enqueue(root);

            while (bfsQueue.Count > 0)
            {
                int current = bfsQueue.Dequeue();
                if (adjList.ContainsKey(current))
                {
                    foreach (var neighbor in adjList[current])
                    {
                        if (!visited.Contains(neighbor))
                        {
                            directedEdges.Add(Tuple.Create(current, neighbor)); // Parent -> Child
                            visited.Add(neighbor);
                            bfsQueue.Enqueue(neighbor);
                        }
                    }
                }
            }

            // Step 7: Translate the directed edges into the DirectedEdge[] format
            List<DirectedEdge> directedEdgesArray = new List<DirectedEdge>();

            foreach (var edge in directedEdges) 
            {
                int parentIndex = edge.Item1;
                int childIndex = edge.Item2;
                // Names are looked up by index in the codification, so its column order must match
                // the order of the symbol columns.
                string parent = codification.Columns[parentIndex].ColumnName;
                string child = codification.Columns[childIndex].ColumnName;
                directedEdgesArray.Add(new DirectedEdge { Parent = parent, Child = child});
            }

            return directedEdgesArray.ToArray();
        }

        /// <summary>
        /// Computes mutual information in bits over the rows where neither value is -1. Both arrays
        /// must have the same length. For example, x = {0,0,1,1} with y = {0,0,1,1} gives 1 bit,
        /// and with y = {0,1,0,1} gives 0.
        /// </summary>
        public static double ComputeMutualInformation(int[] x, int[] y)
        {
            // Mutual Information computation based on counts and probabilities
            Dictionary<Tuple<int, int>, int> jointCounts = new Dictionary<Tuple<int, int>, int>();
            Dictionary<int, int> countsX = new Dictionary<int, int>();
            Dictionary<int, int> countsY = new Dictionary<int, int>();

            int n = x.Length;
            int validSamples = 0;  // Track valid samples (skip missing values)

            for (int i = 0; i < n; i++)
            {
                int xi = x[i];
                int yi = y[i];

                // Skip the pair if either value is missing (-1)
                if (xi == -1 || yi == -1) continue;

                validSamples++;
                var pair = Tuple.Create(xi, yi);
                if (!jointCounts.ContainsKey(pair)) jointCounts[pair] = 0;
                jointCounts[pair]++;

                if (!countsX.ContainsKey(xi)) countsX[xi] = 0;
                countsX[xi]++;

                if (!countsY.ContainsKey(yi)) countsY[yi] = 0;
                countsY[yi]++;
            }

            // If there are no valid samples, return 0
            if (validSamples == 0) return 0;

            // Calculate mutual information
            double mutualInfo = 0.0;

            // Only pairs that occur are summed, so pXY is never zero and the log stays finite.
            // Each call counts its own valid rows, so column pairs with different gaps are
            // measured on different rows.
            foreach (var pair in jointCounts)
            {
                int xi = pair.Key.Item1;
                int yi = pair.Key.Item2;
                double pXY = (double)pair.Value / validSamples;  // Joint probability P(X, Y)
                double pX = (double)countsX[xi] / validSamples;  // Marginal probability P(X)
                double pY = (double)countsY[yi] / validSamples;  // Marginal probability P(Y)

                // Mutual information contribution for this pair
                mutualInfo += pXY * Math.Log(pXY / (pX * pY), 2);  // Log base 2 for bits
            }

            return mutualInfo;
        }
    }

    public class DirectedEdge
    {
        public required string Parent { get; set; }
        public required string Child { get; set; }

        public static void PrintEdgeArray(DirectedEdge[] edges)
        {
            foreach (var edge in edges)
            {
                Console.WriteLine(edge.Parent + " -> " + edge.Child);
            }
        }
    }
}
