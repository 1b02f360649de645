/*
 * Compares sequences element by element, so equal traces match as keys in hash sets and
 * dictionaries.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Discovery.InductiveMiner;

public class SequenceEqualityComparer<T> : IEqualityComparer<IEnumerable<T>>
{
    public bool Equals(IEnumerable<T>? x, IEnumerable<T>? y)
    {
        // Two nulls are equal; a null and a non-null never are.
        if (x == null || y == null)
        {
            return ReferenceEquals(x, y);
        }

        return x.SequenceEqual(y);
    }

    public int GetHashCode(IEnumerable<T> obj)
    {
        // Order-sensitive hash: an empty sequence hashes to 19, and [x] to 19*31 plus the hash of
        // x.
        var hash = 19;
        foreach (var item in obj)
        {
            hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
        }

        return hash;
    }
}
