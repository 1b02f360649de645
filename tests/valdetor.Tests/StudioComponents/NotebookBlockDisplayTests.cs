using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter.Case;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.StudioComponents;

/// <summary>
/// A notebook's block display shows what state the block of a small log is in: pending until
/// the notebook runs, its error when the run fails.
/// </summary>
public sealed class NotebookBlockDisplayTests : BunitContext
{
    public NotebookBlockDisplayTests()
    {
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        JSInterop.Mode = JSRuntimeMode.Loose;
        AddAuthorization();
    }

    [Fact]
    public void A_block_shows_pending_until_its_notebook_runs()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var filter = new FilterBlock("Three events", new FilterEventCountPerCase(3, 3));
        investigation.AddBlock(filter, false);

        var cut = Render<NotebookBlockDisplay>(p => p.Add(x => x.Block, filter));

        Assert.Contains("Pending Execution", cut.Markup);
    }

    [Fact]
    public void A_filter_on_a_column_the_log_lacks_shows_its_error_after_the_run()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var filter = new FilterBlock("Region", new FilterCaseAttribute("Region", "North"));
        investigation.AddBlock(filter, false);
        var cut = Render<NotebookBlockDisplay>(p => p.Add(x => x.Block, filter));

        investigation.MainNotebook.ExecuteAll();

        cut.WaitForAssertion(() => Assert.DoesNotContain("Pending Execution", cut.Markup));
        Assert.True(filter.HasError);
        // The message itself is shown only under the exception-view policy; the panel says Error.
        Assert.Contains(">Error<", cut.Markup);
    }
}
