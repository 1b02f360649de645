using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Model.Follows;

/// <summary>
/// Represents a pair of events.
/// </summary>
public class SuperEventPair
{
    /// <summary>
    /// Creates a new instance of SuperEventPair.
    /// </summary>
    /// <param name="first">The first event in the pair</param>
    /// <param name="second">The second event in the pair</param>
    public SuperEventPair(SuperEventRow first, SuperEventRow second)
    {
        // First may be null, and FirstNotNull then falls back to Second.
        First = first;
        Second = second;
    }

    /// <summary>
    /// The first event in the pair. May be null.
    /// </summary>
    public SuperEventRow First { get; }

    /// <summary>
    /// The second event in the pair.
    /// </summary>
    public SuperEventRow Second { get; }

    /// <summary>
    /// Returns First if not null, otherwise returns Second.
    /// </summary>
    public SuperEventRow FirstNotNull => First ?? Second;
}
