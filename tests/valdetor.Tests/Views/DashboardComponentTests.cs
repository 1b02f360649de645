using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Studio.DashboardComponents.Display.SingleNumber;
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
}
