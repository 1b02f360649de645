/*
 * Optional pixel offsets from each edge; any null side is left out of the popup's inline style.
 */
namespace valdetor.Super.Components.Popup
{
    public class PopupPosition
    {
        public double? Left { get; set; }

        public double? Top { get; set; }

        public double? Bottom { get; set; }

        public double? Right { get; set; }
    }
}
