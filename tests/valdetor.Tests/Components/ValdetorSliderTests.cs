using System.Globalization;
using Bunit;
using Microsoft.AspNetCore.Components;
using valdetor.Shared.Components.Slider;

namespace valdetor.Tests.Components;

public class ValdetorSliderTests : BunitContext
{
    [Fact]
    public void A_fractional_value_committed_by_the_browser_reaches_the_parent_under_a_comma_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            double committed = 0;
            var slider = Render<ValdetorSlider>(p => p.Add(x => x.MaxValue, 3d).Add(x => x.Step, 0.5d)
                .Add(x => x.ValueChanged, EventCallback.Factory.Create<double>(this, v => committed = v)));

            // The browser sends range values as invariant text.
            slider.Find("input").Change("2.5");

            Assert.Equal(2.5, committed);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
