/*
 * Tracks disjoint sets of the indices 0 to size-1 in one parent array, where a root points to
 * itself. Find shortens paths as it climbs to the root. Union hangs j's root under i's root.
 */
namespace valdetor.Engine.Algorithm.Causality
{
    public class UnionFind
    {
        private readonly int[] parent;

        public UnionFind(int size)
        {
            parent = new int[size];
            for (int i = 0; i < size; i++)
            {
                parent[i] = i;
            }
        }

        public int Find(int i)
        {
            if (parent[i] != i)
            {
                parent[i] = Find(parent[i]);
            }
            return parent[i];
        }

        public void Union(int i, int j)
        {
            int rootI = Find(i);
            int rootJ = Find(j);
            parent[rootJ] = rootI;
        }
    }
}
