using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.JSInterop;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews;
using valdetor.CalculatorViews.Advanced.CasesByCategoryOverTime;
using valdetor.CalculatorViews.Advanced.DuplicateCases;
using valdetor.CalculatorViews.Hospital.ChairUsage;
using valdetor.CalculatorViews.Info;
using valdetor.CalculatorViews.Process.ProcessStandardsChecker;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.CalculatorViews.Rework.Generic;
using valdetor.CalculatorViews.SingleValue;
using valdetor.CalculatorViews.Statistics.Histogram;
using valdetor.Engine.FilterAndCalculator.Calculators.Statistics;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Engine.FilterAndCalculator.Calculator.Process;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Filter.Event;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Shared.Services;
using valdetor.Super.Components;

namespace valdetor.Tests.CalculatorViews;

/// <summary>
/// Calculator views as a notebook shows them: the block has run in its investigation and the view
/// is handed that block.
/// </summary>
public sealed class CalculatorViewTests : BunitContext
{
    public CalculatorViewTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // C1 repeats Check once, C3 twice; C2 has no rework. Events are an hour apart.
    private static SuperLog ReworkLog()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, activities) in new[] {
            ("C1", new[] { "Create", "Check", "Check", "Pay" }),
            ("C2", new[] { "Create", "Check", "Pay" }),
            ("C3", new[] { "Create", "Check", "Check", "Check", "Pay" }) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            for (var i = 0; i < activities.Length; i++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activities[i]);
                eventRow.SetValue("Time", new DateTime(2024, 3, 1).AddHours(i));
            }
        }
        log.FinishTables();
        return log;
    }

    private static string[] RowOf(IRenderedComponent<CalculatorReworkGenericDisplay> cut, string activity) =>
        cut.FindAll("tbody tr").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray())
            .Single(cells => cells.Contains(activity));

    [Fact]
    public void Rework_view_lists_the_repeated_activities_and_follows_a_rerun_of_its_notebook()
    {
        var investigation = new ValdetorInvestigation("Rework", ReworkLog());
        var filter = new FilterEventCountPerCase(0, 10);
        var rework = new CalculatorBlock("Rework", new CalculatorReworkGeneric());
        investigation.AddBlock(new FilterBlock("Event count", filter), false);
        investigation.AddBlock(rework, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorReworkGenericDisplay>(p => p.Add(x => x.ExistingBlock, rework));

        // Only the repeated activity gets a row: Check, repeated in two of the three cases.
        Assert.Single(cut.FindAll("tbody tr"));
        Assert.Equal("2", RowOf(cut, "Check")[1]);

        // The filter above now drops C3; the view takes the new result when the notebook redraws it.
        filter.MaxCount = 4;
        investigation.MainNotebook.ExecuteAll();
        cut.Render();
        Assert.Equal("1", RowOf(cut, "Check")[1]);
    }

    [Fact]
    public void Dataset_information_shows_the_average_activities_per_case_as_a_number()
    {
        var investigation = new ValdetorInvestigation("Orders", valdetor.Tests.Actions.SmallLogs.ThreeCases());
        var information = new CalculatorBlock("Information", new CalculatorDataInformation());
        investigation.AddBlock(information, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorDataInformationDisplay>(p => p.Add(x => x.ExistingBlock, information).Add(x => x.TenantId, Guid.NewGuid()));

        // Eight events over three cases, fixed-point in the tenant's culture (en-US where it sets none).
        Assert.Contains((8.0 / 3).ToString("F", System.Globalization.CultureInfo.GetCultureInfo("en-US")), cut.FindAll("tbody tr").Single(r => r.TextContent.Contains("Average activities per case")).TextContent);
    }

    // Six invoices: A/10 three times, B/20 twice, C/5 once.
    private static SuperLog InvoiceLog((string, string)[]? invoices = null)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Vendor", TypeEnum.String);
        log.CaseTable.AddColumn("Amount", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var i = 0;
        foreach (var (vendor, amount) in invoices ?? new[] { ("A", "10"), ("A", "10"), ("B", "20"), ("A", "10"), ("B", "20"), ("C", "5") })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", $"I{++i}");
            caseRow.SetValue("Vendor", vendor);
            caseRow.SetValue("Amount", amount);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Book");
            eventRow.SetValue("Time", new DateTime(2024, 3, i));
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void Duplicate_cases_editor_saves_a_new_row_limit_into_the_block_and_the_rerun_follows_it()
    {
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        this.AddAuthorization();
        var investigation = new ValdetorInvestigation("Invoices", InvoiceLog());
        var block = new CalculatorBlock("Duplicates", new CalculatorDuplicateCases { ColumnNames = ["Vendor", "Amount"], MaxRows = 10 });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();
        Assert.Equal(new[] { 3, 2 }, ((OutputDuplicateCases)block.OutputData).FilteredRows!.Select(g => g.CaseCount));

        BaseBlock? updated = null;
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(CalculatorDuplicateCasesEditor))
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, block)
            .Add(x => x.CaseView, investigation.MainNotebook.StartBlock.OutputCaseView)
            .Add(x => x.OnUpdate, b => updated = b));

        // The editor starts from the block's own settings.
        Assert.Equal("10", cut.Find("input[type=number]").GetAttribute("value"));
        cut.Find("input[type=number]").Change("1");
        cut.FindAll("button").Single(b => b.TextContent.Contains("Update")).Click();

        cut.WaitForAssertion(() => Assert.Same(block, updated));
        Assert.Equal(1, ((CalculatorDuplicateCases)block.Calculator).MaxRows);
        investigation.MainNotebook.ExecuteAll();
        Assert.Equal(new[] { 3 }, ((OutputDuplicateCases)block.OutputData).FilteredRows!.Select(g => g.CaseCount));
    }

    [Fact]
    public void Cases_by_category_over_time_editor_takes_a_case_count_without_a_value_column()
    {
        var block = new CalculatorBlock("Vendors", new CalculatorCasesByCategoryOverTime
        {
            CategoryColumnName = "Vendor", DateAttributeName = "Time", DateActivityName = "Book", Function = EnumAggregateFunction.CaseCount
        });

        var investigation = UpdateInItsEditor(block, typeof(CalculatorCasesByCategoryOverTimeEditor));
        investigation.MainNotebook.ExecuteAll();
        var march = block.OutputData.Tables[0].Rows[0];
        Assert.Equal(new object[] { 3.0, 2.0, 1.0 }, new[] { "A", "B", "C" }.Select(v => march[v]));
    }

    [Fact]
    public void Cases_by_category_over_time_editor_starts_new_settings_with_a_category_limit_its_input_offers()
    {
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        this.AddAuthorization();
        var investigation = new ValdetorInvestigation("Invoices", InvoiceLog());

        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(CalculatorCasesByCategoryOverTimeEditor))
            .Add(x => x.SettingsViewState, ESettingsViewState.Add)
            .Add(x => x.CaseView, investigation.MainNotebook.StartBlock.OutputCaseView));

        // The Max Categories input offers 1 to 20; new settings start at the calculator's own limit.
        cut.WaitForAssertion(() => Assert.Equal("10", cut.Find("input[max='20']").GetAttribute("value")));
    }

    [Fact]
    public void Chair_usage_editor_offers_the_zones_of_the_saved_zone_column()
    {
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        this.AddAuthorization();
        var investigation = new ValdetorInvestigation("Invoices", InvoiceLog());
        // The invoice log has no scheduled-time column; its vendors stand in for the zones.
        var block = new CalculatorBlock("Chairs", new CalculatorChairUsage { ZoneColumnName = "Vendor", SelectedZone = "B", ScheduledTimeColumnName = null });
        investigation.AddBlock(block, false);

        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, typeof(CalculatorChairUsageEditor))
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, block)
            .Add(x => x.CaseView, investigation.MainNotebook.StartBlock.OutputCaseView));

        Assert.Equal(new[] { "A", "B", "C" }, cut.FindComponent<CalculatorChairUsageEditor>().Instance.ValidZones.OrderBy(z => z));
    }

    [Fact]
    public void Histogram_editor_takes_the_default_function_without_a_value_column()
    {
        UpdateInItsEditor(new CalculatorBlock("Durations", new CalculatorHistogram { ColumnName = "~calc~CaseDuration" }), typeof(CalculatorHistogramEditor));
    }

    // Adds the block to an investigation of the invoice log, opens it in its editor and presses
    // Update; the editor must hand the block on.
    private ValdetorInvestigation UpdateInItsEditor(CalculatorBlock block, Type editorType)
    {
        Services.AddSingleton(new ValdetorViewFactory(Array.Empty<IValdetorViewMapperList>()));
        Services.AddSingleton(sp => new ClipboardService(sp.GetRequiredService<IJSRuntime>()));
        this.AddAuthorization();
        var investigation = new ValdetorInvestigation("Invoices", InvoiceLog());
        investigation.AddBlock(block, false);

        BaseBlock? updated = null;
        var cut = Render<EditorWrapper>(p => p
            .Add(x => x.EditorType, editorType)
            .Add(x => x.SettingsViewState, ESettingsViewState.Edit)
            .Add(x => x.ExistingBlock, block)
            .Add(x => x.CaseView, investigation.MainNotebook.StartBlock.OutputCaseView)
            .Add(x => x.OnUpdate, b => updated = b));
        cut.FindAll("button").Single(b => b.TextContent.Contains("Update")).Click();

        cut.WaitForAssertion(() => Assert.Same(block, updated));
        return investigation;
    }

    [Fact]
    public void Duplicate_cases_are_not_made_of_values_that_only_run_together_as_text()
    {
        var output = new CalculatorDuplicateCases { ColumnNames = ["Vendor", "Amount"] }.Calculate(InvoiceLog([("A1", "23"), ("A", "123"), ("A", "123")]).CaseView);

        Assert.Equal(new[] { 2 }, output.FilteredRows!.Select(g => g.CaseCount));
    }

    [Fact]
    public void Standard_checker_view_of_a_block_that_has_not_run_shows_no_data_beside_one_that_has()
    {
        var investigation = new ValdetorInvestigation("Orders", valdetor.Tests.Actions.SmallLogs.ThreeCases());
        var checkedBlock = new CalculatorBlock("Standards", new CalculatorStandardChecker());
        investigation.AddBlock(checkedBlock, false);
        investigation.MainNotebook.ExecuteAll();

        var checkedView = Render<CalculatorStandardCheckerDisplay>(p => p.Add(x => x.ExistingBlock, checkedBlock));
        var otherView = Render<CalculatorStandardCheckerDisplay>(p => p.Add(x => x.ExistingBlock, new CalculatorBlock("Standards", new CalculatorStandardChecker())));

        Assert.Contains("Calculator Standard Output", checkedView.Markup);
        Assert.Equal("<div>No data</div>", otherView.Markup.Trim());
    }

    [Fact]
    public void Standard_checker_view_of_a_purchase_log_shows_the_vendor_change_is_calculated_from_the_vendor_column()
    {
        var log = valdetor.Tests.Actions.SmallLogs.ThreeCases();
        log.ProcessName = "ProcureToPay";
        var investigation = new ValdetorInvestigation("Orders", log);
        var block = new CalculatorBlock("Standards", new CalculatorStandardChecker());
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorStandardCheckerDisplay>(p => p.Add(x => x.ExistingBlock, block));

        Assert.Contains("Name: UpdatePurchaseOrderVendor: Calculated based on [Vendor_Activity]", cut.Markup);
    }

    [Fact]
    public void Case_duration_max_view_of_a_block_that_has_not_run_leaves_out_the_value()
    {
        var block = new CalculatorBlock("Longest case", new CalculatorCaseDurationMax());

        var cut = Render<CalculatorCaseDurationMaxDisplay>(p => p.Add(x => x.ExistingBlock, block));

        Assert.Empty(cut.FindAll($"#block-display-{block.BlockId}"));
    }

    [Fact]
    public void Case_duration_mean_view_of_a_block_that_has_not_run_still_renders_its_tile()
    {
        var block = new CalculatorBlock("Average case", new CalculatorCaseDurationMean());

        var cut = Render<CalculatorCaseDurationMeanDisplay>(p => p.Add(x => x.ExistingBlock, block));

        Assert.Single(cut.FindAll($"#block-display-{block.BlockId}"));
    }
}
