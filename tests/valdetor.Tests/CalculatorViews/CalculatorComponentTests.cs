using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.CalculatorViews.Pivot.PivotOneRow;
using valdetor.CalculatorViews.SingleValue;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.Model.Super;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public class CalculatorComponentTests : BunitContext
{
    public CalculatorComponentTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<SharedComponentData>();
    }

    [Fact]
    public void Single_value_display_shows_the_calculators_count_and_follows_a_new_result()
    {
        var view = SmallLogs.ThreeCases().CaseView;
        object cases = new CalculatorCaseCount().Calculate(view).SingleValue;
        object events = new CalculatorEventCount().Calculate(view).SingleValue;

        // As the case-count view passes it: the block's single value under a fixed title.
        var cut = Render<CommonSingleValueDisplay>(p => p
            .Add(x => x.Id, "block-display-1")
            .Add(x => x.Title, "Unique Count")
            .Add(x => x.Value, cases));
        Assert.Equal("3", cut.Find("#block-display-1 div div").TextContent.Trim());

        cut.Render(p => p.Add(x => x.Value, events));
        Assert.Equal("8", cut.Find("#block-display-1 div div").TextContent.Trim());

        cut.Render(p => p.Add(x => x.Value, (object?)null));
        Assert.Equal("N/A", cut.Find("#block-display-1 div div").TextContent.Trim());
    }

    [Fact]
    public void Pivot_category_list_moves_the_selected_column_and_stops_at_the_ends()
    {
        var columns = new List<SuperColumn> { new() { ColumnName = "Activity" }, new() { ColumnName = "Time" } };
        var changes = 0;
        var cut = Render<SelectedCategoriesContainer>(p => p
            .Add(x => x.Items, columns)
            .Add(x => x.OnChange, () => changes++));

        cut.FindAll("div.tw-divide-y > div")[1].Click();
        cut.FindAll("div.tw-flex-1.tw-cursor-pointer")[1].Click();
        Assert.Equal(new[] { "Time", "Activity" }, columns.Select(c => c.ColumnName));

        cut.FindAll("div.tw-flex-1.tw-cursor-pointer")[1].Click();
        Assert.Equal(new[] { "Time", "Activity" }, columns.Select(c => c.ColumnName));
        cut.FindAll("div.tw-flex-1.tw-cursor-pointer")[0].Click();
        Assert.Equal(new[] { "Activity", "Time" }, columns.Select(c => c.ColumnName));
        Assert.Equal(3, changes);
    }
}
