using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.Actions;
using valdetor.BlockViews.CommonViews.Process;
using valdetor.ComponentBus;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Conformance;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.Views;

/// <summary>
/// The process map a block view shows for a small log, and the token replay behind its
/// conformance overlay.
/// </summary>
public sealed class ProcessMapViewTests : BunitContext
{
    public ProcessMapViewTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddSingleton(new ActionLogScopedService());
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The map's debug control sits in an AuthorizeView, as the site's authorization serves it.
        AddAuthorization();
    }

    [Fact]
    public void The_map_of_a_small_log_shows_a_node_for_each_activity()
    {
        var cut = Render<ValdetorProcessMap>(p => p.Add(x => x.InputCaseView, SmallLogs.ThreeCases().CaseView));

        // Besides the start and end markers, one node per activity of the log.
        cut.WaitForAssertion(() =>
        {
            Assert.Equal(new[] { "Approve", "Create", "Pay", "Reject" },
                cut.FindComponents<ProcessMapNodeComponent>().Select(n => n.Instance.Node.Name).Where(n => !n.StartsWith('~')).Order());
            Assert.Contains("Reject", cut.Markup);
        });
    }

    [Fact]
    public void Token_replay_counts_the_cases_off_the_main_variant_as_missing_transitions()
    {
        // C1 and C2 follow Create, Approve, Pay; C3 leaves that path after Create.
        var output = new CalculatorTokenReplayConformance().Calculate(SmallLogs.ThreeCases().CaseView);

        Assert.Equal((3, 2), (output.TracesReplayed, output.PerfectFitTraces));
        Assert.Equal((8, 9, 2), (output.TotalProducedTokens, output.TotalConsumedTokens, output.TotalMissingTokens));
        Assert.Equal(1 - 2.0 / 17, output.Fitness, 6);
        Assert.Equal(new[] { ("Create", "Reject"), ("Reject", "~End") },
            output.TopMissingTransitions.Select(t => (t.FromActivity, t.ToActivity)).Order());
        Assert.False(output.TraceDetails.Single(t => t.CaseId == "C3").IsPerfectFit);
    }

    [Fact]
    public async Task The_variant_panel_keeps_its_variants_when_clearing_after_select_all()
    {
        var cut = Render<ValdetorProcessMapVariantSelectionPanel>(p => p.Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView));
        cut.WaitForAssertion(() => Assert.Same(cut.Instance.VariantItems, cut.Instance.FilteredVariantItems));
        await cut.InvokeAsync(cut.Instance.SelectAll);
        await cut.InvokeAsync(() => cut.Instance.ClearAll());
        Assert.Equal(2, cut.Instance.VariantItems.Count);
    }

    [Fact]
    public async Task A_shift_click_in_a_filtered_variant_list_selects_the_shown_range()
    {
        var cut = Render<ValdetorProcessMapVariantSelectionPanel>();
        cut.WaitForAssertion(() => Assert.Null(cut.Instance.FilteredVariantItems));
        VariantInfo a = new(), b = new(), c = new();
        (cut.Instance.VariantItems, cut.Instance.FilteredVariantItems) = ([a, b, c], [b, c]);
        await cut.InvokeAsync(() => cut.Instance.Select(new MouseEventArgs(), b));
        await cut.InvokeAsync(() => cut.Instance.Select(new MouseEventArgs { ShiftKey = true }, c));
        Assert.Equal(new[] { b, c }, cut.Instance.SelectedItems);
    }
}
