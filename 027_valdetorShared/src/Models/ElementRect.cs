/*
 * Holds the same eight settable doubles as DOMRect; its edges are stored, not derived from
 * position and size.
 */
namespace valdetor.Shared.Models;

public class ElementRect
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
    public double Left { get; set; }
}
