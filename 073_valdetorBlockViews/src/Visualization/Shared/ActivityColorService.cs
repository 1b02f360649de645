using System.Collections.Generic;
using System.Drawing;

namespace valdetor.BlockViews.Visualization.Shared
{
    /// <summary>
    /// Service to assign and manage colors for activities.
    /// </summary>
    public class ActivityColorService
    {
        /// <summary>
        /// Colours are fixed the first time a name is seen, so the same activity keeps its colour
        /// across calls until Reset. The instance has no locking.
        /// </summary>
        private readonly Dictionary<string, Color> _colorCache = new Dictionary<string, Color>();
        private int _colorIndex = 0;

        // Default color palette for activities
        private static readonly Color[] Palette = new[]
        {
            Color.FromArgb(66, 133, 244),   // Blue
            Color.FromArgb(52, 168, 83),    // Green
            Color.FromArgb(251, 188, 4),    // Yellow
            Color.FromArgb(234, 67, 53),    // Red
            Color.FromArgb(154, 160, 166),  // Gray
            Color.FromArgb(156, 39, 176),   // Purple
            Color.FromArgb(0, 188, 212),    // Cyan
            Color.FromArgb(255, 152, 0),    // Orange
            Color.FromArgb(96, 125, 139),   // Blue Gray
            Color.FromArgb(233, 30, 99),    // Pink
            Color.FromArgb(0, 150, 136),    // Teal
            Color.FromArgb(121, 85, 72),    // Brown
            Color.FromArgb(63, 81, 181),    // Indigo
            Color.FromArgb(139, 195, 74),   // Light Green
            Color.FromArgb(255, 87, 34)     // Deep Orange
        };

        /// <summary>
        /// Gets a color for the specified activity name.
        /// </summary>
        public Color GetColor(string activityName)
        {
            // A null activity name throws here, because Dictionary rejects null keys.
            if (_colorCache.TryGetValue(activityName, out var cachedColor))
            {
                return cachedColor;
            }

            // Colours are handed out in order of first request and wrap after 15, so the 16th
            // activity reuses the first colour. The result therefore depends on the order names
            // arrive.
            var assignedColor = Palette[_colorIndex % Palette.Length];
            _colorIndex++;

            _colorCache[activityName] = assignedColor;
            return assignedColor;
        }

        /// <summary>
        /// Gets colors for multiple activity names.
        /// </summary>
        public Dictionary<string, Color> GetColors(IEnumerable<string> activityNames)
        {
            var result = new Dictionary<string, Color>();
            foreach (var name in activityNames)
            {
                // Duplicate names collapse to one entry with the same colour, and the index
                // advances only for new names.
                result[name] = GetColor(name);
            }
            return result;
        }

        /// <summary>
        /// Resets the color cache.
        /// </summary>
        public void Reset()
        {
            _colorCache.Clear();
            // After a reset, the next name requested gets the first palette colour again, so
            // colours from before the reset may not carry over.
            _colorIndex = 0;
        }

        /// <summary>
        /// Gets the current color dictionary.
        /// </summary>
        public Dictionary<string, Color> GetColorDictionary()
        {
            // A copy is returned, so changes made by the caller do not affect the cache.
            return new Dictionary<string, Color>(_colorCache);
        }
    }
}
