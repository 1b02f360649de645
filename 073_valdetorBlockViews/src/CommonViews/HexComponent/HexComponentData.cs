/*
 * Wraps one item for a single hex cell and works out its color and triggered state from optional
 * selectors, returning "transparent" and false when a selector or the item is missing.
 */
using System.Linq.Expressions;

namespace valdetor.BlockViews.CommonViews.HexComponent
{
    public record HexComponentData<TItem>
    {
        public int Count { get; set; }

        public string Color { get; set; } = string.Empty;

        public TItem? Data { get; set; }

        public Expression<Func<TItem, string>>? ColorProperty { get; set; }
        public Predicate<TItem>? TriggerProperty { get; set; }

        public string GetColor()
        {
            if (ColorProperty != null)
            {
                // The expression is compiled on every call, and no compiled delegate is kept
                // between calls.
                var func = ColorProperty?.Compile();
                if (func != null && Data != null)
                {
                    return func(Data);
                }
            }
            return "transparent";
        }

        public bool IsTriggered()
        {
            if (TriggerProperty != null && Data != null)
            {
                return TriggerProperty(Data);
            }
            return false;
        }
    }
}
