using valdetor.SuperCharts;

namespace valdetor.Tests.Components;

public class ColorInterpolatorTests
{
    [Theory]
    [InlineData(0, 10, "#000000")]
    [InlineData(5, 10, "#804000")]
    [InlineData(10, 10, "#ff8000")]
    [InlineData(-3, 10, "#000000")]
    [InlineData(99, 10, "#ff8000")]
    [InlineData(7, 0, "#000000")]
    public void Heat_colour_mixes_linearly_between_min_and_max_and_clamps(int value, int max, string expected)
    {
        Assert.Equal(expected, ColorInterpolator.GetColor(value, 0, max, "#000000", "ff8000"));
    }
}
