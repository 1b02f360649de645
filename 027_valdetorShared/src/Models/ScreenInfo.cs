/*
 * Holds real and plain dimensions plus zoom; as a record it compares by value.
 */
namespace valdetor.Shared.Models;

public record ScreenInfo
{
    public double RealWidth { get; set; }
    public double RealHeight { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double Zoom { get; set; }
}
