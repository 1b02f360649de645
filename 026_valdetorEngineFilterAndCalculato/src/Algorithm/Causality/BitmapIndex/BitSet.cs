using System.Numerics;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.BitmapIndex;

/// <summary>
/// Fixed-length bit set over the rows of a BitmapCaseIndex, stored in 64-bit words
/// and counted with BitOperations.PopCount; And, PopCount, and AndNot are the
/// primitives the discovery loop runs on its hot path.
/// </summary>
public sealed class BitSet
{
    private const int BitsPerWord = 64;

    // One bit per row, 64 rows per word.
    private readonly ulong[] _words;

    /// <summary>Total number of bits addressable on this set (rows in the source index).</summary>
    public int Length
    {
        get;
    }

    /// <summary>
    /// Allocates an all-clear bit set of the given length.
    /// </summary>
    /// <param name="length">Number of addressable rows; must be non-negative.</param>
    /// <exception cref="ArgumentOutOfRangeException">Thrown when length is negative.</exception>
    public BitSet(int length)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(length);

        Length = length;

        // Each 64-bit word addresses 64 rows.
        var wordCount = (length + BitsPerWord - 1) / BitsPerWord;
        _words = new ulong[wordCount];
    }

    /// <summary>
    /// Takes ownership of the array without copying. Every caller passes a freshly allocated array.
    /// </summary>
    private BitSet(int length, ulong[] words)
    {
        Length = length;
        _words = words;
    }

    public void Set(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Length);

        // index >> 6 selects the word and index & 63 the bit within it. For example, index 130 is
        // bit 2 of word 2.
        _words[index >> 6] |= 1UL << (index & 63);
    }

    public void Clear(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Length);

        _words[index >> 6] &= ~(1UL << (index & 63));
    }

    public bool Get(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, Length);

        return (_words[index >> 6] & (1UL << (index & 63))) != 0;
    }

    /// <summary>
    /// Counts the number of bits set to 1 across all words.
    /// </summary>
    public int PopCount()
    {
        var total = 0;
        for (var i = 0; i < _words.Length; i++)
        {
            total += BitOperations.PopCount(_words[i]);
        }

        return total;
    }

    /// <summary>
    /// Allocate a new bit set where a bit at index <c>i</c> is set if it is "set" in both
    /// <c>this</c> bit set and <paramref name="other"/>.
    /// </summary>
    /// <param name="other">Second operand. Must have the exact same length as <c>this</c>.</param>
    /// <returns>A new <see cref="BitSet"/> with the same length as the two operands.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="other"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the two operands have different lengths.</exception>
    public BitSet And(BitSet other)
    {
        ArgumentNullException.ThrowIfNull(other);
        // Equal Length implies equal word count, so the loop below can index other._words with
        // this set's bounds.
        if (other.Length != Length)
        {
            throw new ArgumentException($"BitSet length mismatch: this={Length}, other={other.Length}", nameof(other));
        }

        var result = new ulong[_words.Length];
        for (var i = 0; i < _words.Length; i++)
        {
            result[i] = _words[i] & other._words[i];
        }

        return new BitSet(Length, result);
    }

    /// <summary>
    /// Allocate a new bit set where a bit at index <c>i</c> is set if it is "set" in <c>this</c>
    /// and not set in <paramref name="other"/> (logical difference).
    /// </summary>
    /// <param name="other">Second operand; bits set in <paramref name="other"/> are cleared in the result. Must have the same length as <c>this</c>.</param>
    /// <returns>A new <see cref="BitSet"/> with the same length as the two operands.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="other"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the two operands have different lengths.</exception>
    public BitSet AndNot(BitSet other)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (other.Length != Length)
        {
            throw new ArgumentException($"BitSet length mismatch: this={Length}, other={other.Length}", nameof(other));
        }

        var result = new ulong[_words.Length];
        for (var i = 0; i < _words.Length; i++)
        {
            // ~other sets the unused high bits, but this set's own unused bits are clear, so the
            // result's stay clear.
            result[i] = _words[i] & ~other._words[i];
        }

        return new BitSet(Length, result);
    }

    /// <summary>
    /// Computes <c>PopCount(this AND other)</c> without allocating an intermediate bit set.
    /// </summary>
    /// <param name="other">Second operand; same length as <c>this</c>.</param>
    /// <returns>Number of bits set in the hypothetical AND result.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="other"/> is null.</exception>
    /// <exception cref="ArgumentException">Thrown when the two operands have different lengths.</exception>
    public int PopCountAnd(BitSet other)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (other.Length != Length)
        {
            throw new ArgumentException($"BitSet length mismatch: this={Length}, other={other.Length}", nameof(other));
        }

        var total = 0;
        for (var i = 0; i < _words.Length; i++)
        {
            // Same count as And(other).PopCount() without allocating the intermediate array.
            total += BitOperations.PopCount(_words[i] & other._words[i]);
        }

        return total;
    }

    /// <summary>
    /// Allocates a copy of this bit set, so one copy can be mutated without disturbing the other.
    /// </summary>
    public BitSet Clone()
    {
        var clone = new ulong[_words.Length];
        // The word array is copied, so Set or Clear on the clone never affects this instance.
        Array.Copy(_words, clone, _words.Length);
        return new BitSet(Length, clone);
    }
}
