using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.MiscellaneousViews.Dashboard;
using valdetor.Shared.Services;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

/// <summary>
/// The single-value dashboard editor as the notebook opens it under a calculator block: inside
/// its editor wrapper, whose Create hands the new dashboard block to OnAdd.
/// </summary>
public sealed class DashboardEditorTests : BunitContext
{
    public DashboardEditorTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton<ClipboardService>();
        Services.AddLogging();
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void Single_value_dashboard_editor_adds_a_panel_block_over_its_calculator()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var count = new CalculatorBlock("Cases", new CalculatorCaseCount());
        investigation.AddBlock(count, false);
        investigation.MainNotebook.ExecuteAll();
        var added = new List<BaseBlock>();

        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(SingleValueDashboardBlockEditor))
            .Add(x => x.SettingsViewState, ESettingsViewState.Add)
            .Add(x => x.ParentBlock, count)
            .Add(x => x.OnAdd, b => added.Add(b)));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();
        cut.WaitForAssertion(() => Assert.Single(added));

        var dashboard = Assert.IsType<DashboardBlock>(added[0]);
        Assert.Same(count, dashboard.ParentBlock);
        var selector = Assert.IsType<SelectorSingleValue>(dashboard.DataSelector);
        Assert.False(string.IsNullOrEmpty(selector.DefaultPanelType));
        Assert.Equal(3, Convert.ToInt32(selector.Select(count).OutputValue));
    }
}
