using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Shared.Services;
using valdetor.Studio.Dashboard.Panels.Recommendation;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.Views;

/// <summary>
/// A dashboard panel shows what its dashboard block selects from the calculator above it,
/// after the notebook has run on a small log.
/// </summary>
public sealed class DashboardPanelTests : BunitContext
{
    public DashboardPanelTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new ValdetorDbService());
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton(new SharedComponentData());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    [Fact]
    public void A_single_value_panel_shows_the_case_count_its_block_selected()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var count = new CalculatorBlock("Cases", new CalculatorCaseCount());
        var dashboard = new DashboardBlock { Title = "Cases", ParentBlock = count, DataSelector = new SelectorSingleValue { FormatText = "N0" } };
        investigation.AddBlock(new FilterBlock("Three events", new FilterEventCountPerCase(3, 3)), false);
        investigation.AddBlock(count, false);
        investigation.AddBlock(dashboard, false);
        investigation.MainNotebook.ExecuteAll();

        var panel = Render<SingleValueDashboardComponent>(p => p
            .Add(x => x.DashboardBlock, dashboard)
            .Add(x => x.DashboardPanel, new DashboardPanelSingleValue { Title = "Open cases" }));

        Assert.Equal("2", panel.Find("div.tw-text-3xl").TextContent.Trim());
        Assert.Contains("Open cases", panel.Markup);
    }

    [Fact]
    public async Task A_recommendation_panel_shows_its_summary_again_after_a_refresh()
    {
        var panel = Render<RecommendationDashboardComponent>(p => p
            .Add(x => x.DashboardPanel, new DashboardPanelRecommendation
            {
                Title = "Advice",
                SizeX = 2,
                SizeY = 1,
                ExtraOptions = new Dictionary<string, object> { ["ProjectId"] = Guid.NewGuid(), ["MaxCount"] = 5, ["SortAscending"] = true }
            }));
        panel.WaitForAssertion(() => Assert.Contains(panel.Instance.PanelInstanceId, panel.Markup));

        await panel.InvokeAsync(() => panel.Instance.RefreshPanel());

        Assert.Contains(panel.Instance.PanelInstanceId, panel.Markup);
    }

    [Fact]
    public void A_note_panel_whose_options_cannot_be_read_shows_an_error()
    {
        AddAuthorization();
        var panel = Render<valdetor.Studio.Dashboard.Panels.Note.DashboardNoteComponent>(p => p
            .Add(x => x.DashboardPanel, new valdetor.Studio.Dashboard.Panels.Note.DashboardPanelDashboardNote
            {
                Title = "Notes",
                ExtraOptions = new Dictionary<string, object> { ["PanelTextSize"] = "large" }
            }));

        Assert.True(panel.HasComponent<valdetor.Studio.Blazor.SimpleComponents.Error.GeneralErrorComponent>());
    }

    [Fact]
    public void A_new_panel_is_placed_beside_a_panel_below_its_first_row_not_over_it()
    {
        var dashboard = new ValdetorDashboard("Operations");
        var below = new DashboardPanelSingleValue { Row = 1, Column = 0, SizeX = 1, SizeY = 1 };
        dashboard.AddDashboardPanel(below);
        var added = new DashboardPanelSingleValue { SizeX = 2, SizeY = 2 };

        dashboard.AddDashboardPanel(added, true);

        Assert.Equal((1, 0), (added.Column, added.Row));
        Assert.Equal((1, 0), valdetor.Studio.Dashboard.DashboardHelper.FindEmptySpace([below], 2, 2));
    }

    [Fact]
    public void A_column_chart_panel_set_to_descending_hands_its_chart_a_descending_sort()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var frequency = new CalculatorBlock("Activities", new valdetor.Engine.FilterAndCalculator.Calculators.CalculatorActivityFrequency());
        var selector = new SelectorMultiColumns { ColumnNames = ["Activity", "Count"], SortColumnName = "Count", SortAscending = false, MaxRows = 10 };
        var dashboard = new DashboardBlock { Title = "Activities", ParentBlock = frequency, DataSelector = selector };
        investigation.AddBlock(frequency, false);
        investigation.AddBlock(dashboard, false);
        investigation.MainNotebook.ExecuteAll();

        // The settings reach the panel as the dashboard hands them over: the selector's saved JSON.
        var panel = Render<valdetor.Studio.Dashboard.Panels.ColumnChart.ColumnChartDashboardComponent>(p => p
            .Add(x => x.DashboardBlock, dashboard)
            .Add(x => x.BlockSettings, Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(selector.SaveSettingsToString()))
            .Add(x => x.DashboardPanel, new valdetor.Studio.Dashboard.Panels.ColumnChart.DashboardPanelBarChart { Title = "Activities" }));

        Assert.Equal(valdetor.SuperCharts.SortOrder.Descending, panel.FindComponent<valdetor.SuperCharts.SingleSeriesChart>().Instance.SortOrder);
    }
}
