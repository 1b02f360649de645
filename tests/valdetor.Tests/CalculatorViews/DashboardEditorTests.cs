using System.Data;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.Blazor.SimpleComponents.Dropdown.Generic;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.MiscellaneousViews.Dashboard;
using valdetor.Shared.Services;
using valdetor.Studio.Dashboard.Panels.SingleValue;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

/// <summary>
/// The dashboard editors as the notebook opens them under a calculator block: inside their editor
/// wrapper, whose Create hands the new dashboard block to OnAdd and whose Update writes the edit
/// back onto the existing block; and a dashboard panel's view of its block.
/// </summary>
public sealed class DashboardEditorTests : BunitContext
{
    public DashboardEditorTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton<ClipboardService>();
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new SharedComponentData());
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

    private static CalculatorBlock Executed(object calculator)
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        var block = new CalculatorBlock("Output", calculator);
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        return block;
    }

    private void Update(Type editorType, DashboardBlock existing)
    {
        var updated = new List<BaseBlock>();
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, editorType)
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, existing)
            .Add(x => x.OnUpdate, b => updated.Add(b)));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Update").Click();
        cut.WaitForAssertion(() => Assert.Same(existing, Assert.Single(updated)));
    }

    [Fact]
    public void Datatable_dashboard_editor_keeps_the_label_selector_of_a_block_it_updates()
    {
        var existing = new DashboardBlock
        {
            ParentBlock = Executed(new CalculatorActivityFrequency()),
            DataSelector = new SelectorSingleValueFromLabel { LabelColumnName = "Activity", LabelName = "Pay", ValueColumnName = "Count" },
            Title = "Paid"
        };

        Update(typeof(DatatableDashboardBlockEditor), existing);

        Assert.Equal("Pay", Assert.IsType<SelectorSingleValueFromLabel>(existing.DataSelector).LabelName);
    }

    [Fact]
    public async Task Multi_value_dashboard_editor_sorts_a_new_block_by_the_first_column_picked()
    {
        var frequency = Executed(new CalculatorActivityFrequency());
        var added = new List<BaseBlock>();
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(MultiValueDatatableDashboardBlockEditor))
            .Add(x => x.SettingsViewState, ESettingsViewState.Add)
            .Add(x => x.ParentBlock, frequency)
            .Add(x => x.CaseView, frequency.OutputCaseView)
            .Add(x => x.OnAdd, b => added.Add(b)));

        // The table's first column is Activity; only Count and Percent are picked.
        cut.WaitForState(() => cut.FindComponents<ValdetorDropdownObjectMulti<DataColumn>>().Count == 1);
        var columns = cut.FindComponent<ValdetorDropdownObjectMulti<DataColumn>>();
        var table = frequency.OutputData.GetFirstTable();
        await cut.InvokeAsync(() => columns.Instance.OnSelectedItemsChanged.InvokeAsync([table.Columns["Count"]!, table.Columns["Percent"]!]));
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Create").Click();
        cut.WaitForAssertion(() => Assert.Single(added));

        Assert.Equal("Count", Assert.IsType<SelectorMultiColumns>(Assert.IsType<DashboardBlock>(added[0]).DataSelector).SortColumnName);
    }

    [Fact]
    public void Process_map_dashboard_panel_with_a_selector_does_not_say_it_no_longer_exists()
    {
        var cut = Render<ProcessMapDashboardBlockDisplay>(p => p
            .Add(x => x.ExistingBlock, new DashboardBlock { DataSelector = new SelectorCaseView(), Title = "Flow" }));

        Assert.DoesNotContain("This panel no longer exists.", cut.Markup);
        Assert.Contains("Flow", cut.Markup);
    }

    [Fact]
    public void Single_value_dashboard_editor_keeps_the_absolute_value_option_of_a_block_it_updates()
    {
        var existing = new DashboardBlock
        {
            ParentBlock = Executed(new CalculatorCaseCount()),
            DataSelector = new SelectorSingleValue { FormatText = "A" },
            DisplaySettings = "{\"CalculateAbsoluteValue\":true}",
            Title = "Cases"
        };

        Update(typeof(SingleValueDashboardBlockEditor), existing);

        Assert.True(System.Text.Json.JsonSerializer.Deserialize<SingleValuePanelDisplaySettings>(existing.DisplaySettings)!.CalculateAbsoluteValue);
    }
}
