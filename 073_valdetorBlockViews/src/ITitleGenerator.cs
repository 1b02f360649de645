/*
 * Contract for any type that can produce a title string.
 */
namespace valdetor.BlockViews
{
    public interface ITitleGenerator
    {
        string GenerateTitle();
    }
}
