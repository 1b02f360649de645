using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.BlockViews;
using valdetor.CalculatorViews.Info;
using valdetor.CalculatorViews.Performance.CaseStage;
using valdetor.CalculatorViews.Pivot.PivotOneRow;
using valdetor.CalculatorViews.SingleValue;
using valdetor.CalculatorViews.WhatIf;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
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

    [Fact]
    public void Column_format_dialog_edits_stay_off_the_block_settings_until_saved()
    {
        var existing = new DataColumnDisplaySettings();
        existing.DataColumnSettings.Add(new SuperDataTableColumnFormatter { ColumnName = "Amount", DisplayName = "Amount" });
        var cut = Render<CalculatorDataColumnFormatDialog>(p => p
            .Add(x => x.ExistingDisplaySettings, existing)
            .Add(x => x.ColumnMap, new Dictionary<string, Type> { ["Amount"] = typeof(double) }));

        // The row is removed in the dialog, and Save is never pressed.
        cut.Find("i.fa-trash").Click();
        Assert.Empty(cut.FindAll("i.fa-trash"));

        Assert.Equal("Amount", Assert.Single(existing.DataColumnSettings).ColumnName);
    }

    [Fact]
    public void Case_stage_message_template_dialog_opens_and_inserts_a_template_variable()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        string? sent = null;
        var cut = Render<CaseStageMessageTemplateDialog>(p => p
            .Add(x => x.Calculator, new CalculatorCaseStage { MessageTemplate = "Case closed" })
            .Add(x => x.OnSubmit, t => sent = t));

        cut.FindAll("div.tw-cursor-pointer").Single(d => d.TextContent == "UserName").Click();
        cut.FindAll("button").Single(b => b.TextContent.Contains("Send")).Click();

        Assert.Equal("[UserName]Case closed", sent);
    }

    [Fact]
    public void What_if_input_passes_on_numbers_and_skips_a_cleared_field()
    {
        var values = new List<double>();
        var cut = Render<WhatIfInput>(p => p
            .Add(x => x.Value, 12.5)
            .Add(x => x.ValueChanged, v => values.Add(v)));

        cut.Find("input").Change("");
        cut.Find("input").Change("20");

        Assert.Equal(new[] { 20.0 }, values);
    }
}
