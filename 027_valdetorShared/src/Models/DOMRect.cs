/*
 * Holds a rectangle's position, size and four edges as separate settable doubles that are stored,
 * not computed.
 */
namespace valdetor.Shared.Models;

public class DOMRect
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
