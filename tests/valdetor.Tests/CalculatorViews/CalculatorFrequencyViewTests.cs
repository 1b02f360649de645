using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.CalculatorViews.Frequency.ActivityFrequency;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

/// <summary>
/// The activity frequency view as a notebook and an export show it for a block that has run.
/// </summary>
public sealed class CalculatorFrequencyViewTests : BunitContext
{
    public CalculatorFrequencyViewTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Activity_frequency_view_lists_the_activities_and_an_export_leaves_out_the_description()
    {
        var investigation = new ValdetorInvestigation("Frequency", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("Activities", new CalculatorActivityFrequency()) { Description = "Counts per activity" };
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var notebook = Render<CalculatorActivityFrequencyDisplay>(p => p.Add(x => x.ExistingBlock, block).Add(x => x.ViewMode, EBlockViewMode.Notebook));
        var export = Render<CalculatorActivityFrequencyDisplay>(p => p.Add(x => x.ExistingBlock, block).Add(x => x.ViewMode, EBlockViewMode.ExportChart));

        notebook.WaitForAssertion(() => Assert.Contains("Counts per activity", notebook.Markup));
        Assert.Empty(export.FindComponents<BlockDescription>());
        foreach (var activity in new[] { "Create", "Approve", "Pay", "Reject" })
            Assert.Contains(activity, export.Markup);
    }
}
