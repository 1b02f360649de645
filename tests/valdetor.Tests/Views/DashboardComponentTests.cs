using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Pivot;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.Model;
using valdetor.Shared.Services;
using valdetor.Studio.DashboardComponents.Display.SingleNumber;
using valdetor.Studio.DashboardComponents.PivotSummaryGrid;
using valdetor.Tests.Actions;

namespace valdetor.Tests.Views;

/// <summary>
/// A dashboard display component shows the value a calculator computed on a small log.
/// </summary>
public sealed class DashboardComponentTests : BunitContext
{
    [Fact]
    public void A_single_number_shows_the_case_count_of_the_log()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var count = new CalculatorBlock("Cases", new CalculatorCaseCount());
        investigation.AddBlock(count, false);
        investigation.MainNotebook.ExecuteAll();

        var number = Render<DisplaySingleNumber>(p => p.Add(x => x.Data, (object)count.OutputData.SingleValue));

        Assert.Equal("3", number.Find("h1.single-stat-value").TextContent.Trim());
    }

    [Fact]
    public void A_pivot_summary_grid_shows_new_layers_again_in_the_same_order()
    {
        ComponentFactories.AddStub<ValdetorPivotLayeredRow>();
        var directions = new List<bool>();
        PivotLayer[] Layers() => [new PivotLayer { Category = "A" }, new PivotLayer { Category = "B" }];
        var grid = Render<ValdetorPivotSummaryGrid>(p => p.Add(x => x.PivotLayers, Layers()).Add(x => x.Sorted, a => directions.Add(a.isAsc)));

        grid.Render(p => p.Add(x => x.PivotLayers, Layers()));

        grid.WaitForAssertion(() => Assert.Single(grid.FindAll("table")));
        Assert.Equal(new[] { false, false }, directions);
    }

    [Fact]
    public void A_pivot_row_after_a_percent_category_shows_its_value_plainly()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        PivotLayer Layer(string category, double value) => new() { Category = category, CategoryType = TypeEnum.String, Value = value, ValueType = TypeEnum.Double };
        var rows = Render<ValdetorPivotLayeredRow>(p => p.Add(x => x.PivotLayers, [Layer("Percent late", 0.25), Layer("Cases", 2)]).Add(x => x.Layer, 1));

        // The rows render without their table, so the cells are read from their spans in order.
        var cells = rows.FindAll("span").Select(s => s.TextContent).ToList();
        Assert.Equal("2", cells[cells.IndexOf("Cases") + 1]);
    }
}
