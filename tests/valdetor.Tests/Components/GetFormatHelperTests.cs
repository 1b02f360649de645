using valdetor.Shared.Helpers;

namespace valdetor.Tests.Components;

public class GetFormatHelperTests
{
    [Fact]
    public void Auto_fixed_keeps_one_decimal_and_auto_currency_adds_the_symbol()
    {
        Assert.Equal("1.2k", GetFormatHelper.GetFormattedValue(1234d, "A1").Replace(',', '.'));
        Assert.Equal("$1k", GetFormatHelper.GetFormattedValue(1234d, "AC"));
    }

    [Fact]
    public void General_format_writes_a_value_that_is_not_a_number_instead_of_failing()
    {
        Assert.Equal(double.NaN.ToString(), GetFormatHelper.GetFormattedValue(double.NaN, "G"));
    }
}
