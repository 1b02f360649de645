using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.CalculatorViews.Performance;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.Model;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public sealed class CalculatorPairPerformanceDisplayTests : BunitContext
{
    public CalculatorPairPerformanceDisplayTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Matrix_grid_saved_as_the_display_shows_its_durations_in_the_saved_format()
    {
        var investigation = new ValdetorInvestigation("Cases", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("Pairs", new CalculatorPairPerformance { CasePercentThreshold = 0 });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        block.DisplaySettings = "{\"DisplayType\":\"matrixgrid\"}";

        var cut = Render<CalculatorPairPerformanceDisplay>(p => p.Add(x => x.ExistingBlock, block));

        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("tbody tr")), TimeSpan.FromSeconds(5));
        var rows = cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray()).ToList();
        // Create->Approve took 4h (C1) and 1h (C2): the Sum statistic in the auto time format.
        Assert.Equal(new[] { "Create", "5 Hours" }, rows.Single(r => r[0] == "Create")[..2]);
    }
}
