/*
 * Holds a SuperColumn paired with a URL string.
 */
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.CommonViews
{
    /// <summary>
    /// Record equality compares both properties, not the reference.
    /// </summary>
    public record ColumnUrlMapObject
    {
        public SuperColumn Column { get; set; }
        public string Url { get; set; }
    }
}
