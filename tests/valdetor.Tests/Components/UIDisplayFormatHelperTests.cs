using valdetor.Studio.Helpers;

namespace valdetor.Tests.Components;

public class UIDisplayFormatHelperTests
{
    [Fact]
    public void Each_value_type_gets_its_own_display_format_in_the_given_locale()
    {
        var when = new DateTime(2024, 3, 7, 9, 5, 1);

        Assert.Equal("07/03/2024 09:05", UIDisplayFormatHelper.ConvertDisplayText(when, "en-GB"));
        Assert.Equal("07.03.2024 09:05", UIDisplayFormatHelper.ConvertDisplayText(when, "de-DE"));
        Assert.Equal("01:02:03", UIDisplayFormatHelper.ConvertDisplayText(new TimeSpan(1, 2, 3), "en-US"));
        Assert.Equal("True", UIDisplayFormatHelper.ConvertDisplayText(true, "en-US"));
        Assert.Equal("12.3", UIDisplayFormatHelper.ConvertDisplayText(12.345m, "en-US").Replace(',', '.'));
        Assert.Equal("as typed", UIDisplayFormatHelper.ConvertDisplayText("as typed", "en-US"));
    }

    [Fact]
    public void Values_of_other_types_fall_back_to_their_text_and_null_to_empty()
    {
        var id = Guid.NewGuid();

        Assert.Equal(id.ToString(), UIDisplayFormatHelper.ConvertDisplayText(id, "en-US"));
        Assert.Equal(string.Empty, UIDisplayFormatHelper.ConvertDisplayText(null, "en-US"));
    }
}
