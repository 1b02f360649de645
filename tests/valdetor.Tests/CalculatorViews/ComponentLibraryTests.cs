using System.Data;
using Bunit;
using Microsoft.AspNetCore.Components;
using valdetor.AMCharts.Components;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.AlertOperators;
using valdetor.Shared.Models;
using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ActivitySelection;
using valdetor.Studio.Blazor.Grid.DataTable;
using valdetor.SuperCharts;
using valdetor.Tests.Actions;

namespace valdetor.Tests.CalculatorViews;

public class ComponentLibraryTests : BunitContext
{
    public ComponentLibraryTests() => JSInterop.Mode = JSRuntimeMode.Loose;

    // The alert list's rows, as AlertListComponent builds them: one AlertBlockView per alert block.
    private static DataTable AlertTable(params AlertBlockView[] alerts)
    {
        var table = new DataTable();
        table.Columns.Add("AlertTitle", typeof(string));
        table.Columns.Add("Triggered", typeof(string)).ExtendedProperties.Add("ColumnTemplate", true);
        table.Columns.Add("GoToBlock", typeof(string));
        table.Columns.Add("BlockId", typeof(string)).ExtendedProperties.Add("Hidden", true);
        foreach (var a in alerts)
            table.Rows.Add(a.AlertTitle, a.Triggered, "Show Me", a.BlockId);
        return table;
    }

    private static AlertBlockView Alert(string title, bool? triggered)
    {
        var block = new AlertBlock { Title = title };
        if (triggered != null)
            block.Output = new AlertOutput { AlertTriggered = triggered.Value, AlertTrigerredDateTime = new DateTime(2024, 3, 2), AlertSystemText = "over 2" };
        return new AlertBlockView(block);
    }

    [Fact]
    public void Alert_view_takes_the_last_run_of_its_block()
    {
        var fired = Alert("Too many", true);
        var never = Alert("Not run", null);

        Assert.True(fired.Triggered);
        Assert.Equal(new DateTime(2024, 3, 2), fired.TriggeredDate);
        Assert.Equal("over 2", fired.AlertSystemText);
        Assert.False(never.Triggered);
        Assert.Null(never.TriggeredDate);
    }

    [Fact]
    public void Data_table_grid_lists_alerts_hides_flagged_columns_and_reports_link_and_sort()
    {
        var a = Alert("B alert", true);
        var b = Alert("A alert", false);
        (DataColumn, DataRow)? clicked = null;
        (string, bool, DataTable)? sorted = null;
        var cut = Render<ValdetorDataTableGrid>(p => p
            .Add(x => x.GridData, AlertTable(a, b))
            .Add(x => x.LinkColumn, new List<string> { "GoToBlock" })
            .Add(x => x.DisableFilter, true)
            .Add(x => x.OnLinkClicked, v => clicked = v)
            .Add(x => x.Sorted, v => sorted = v)
            .Add(x => x.ColumnTemplate, ctx => b2 => b2.AddContent(0, $"[{ctx.Item1[ctx.Item2]}]")));

        Assert.Equal(new[] { "AlertTitle", "Triggered", "GoToBlock" }, cut.Instance.DisplayedColumnNames);
        Assert.DoesNotContain(a.BlockId, cut.Markup);
        Assert.Contains("[True]", cut.Markup);

        cut.FindAll("tbody span")[1].Click();
        Assert.Equal(b.BlockId, clicked!.Value.Item2["BlockId"]);

        cut.FindAll("th span")[0].Click();
        Assert.Equal(("AlertTitle", true), (sorted!.Value.Item1, sorted.Value.Item2));
        Assert.Equal("A alert", sorted.Value.Item3.Rows[0]["AlertTitle"]);
        cut.FindAll("th span")[0].Click();
        Assert.False(sorted.Value.Item2);
        Assert.Equal("B alert", cut.FindAll("tbody td")[0].TextContent);
    }

    private static DataTable Counts()
    {
        var table = new DataTable();
        table.Columns.Add("Category", typeof(string));
        table.Columns.Add("Value", typeof(int));
        table.Rows.Add("Create", 3);
        table.Rows.Add("Pay", 2);
        table.Rows.Add("Approve", 5);
        return table;
    }

    [Fact]
    public void Single_series_chart_sorts_by_value_and_turns_bars_on_their_side()
    {
        var cut = Render<SingleSeriesChart>(p => p
            .Add(x => x.Data, Counts())
            .Add(x => x.CategoryColumnName, "Category")
            .Add(x => x.ValueColumnName, "Value")
            .Add(x => x.ChartType, ValdetorChartType.Bar)
            .Add(x => x.SortBy, SortBy.Value)
            .Add(x => x.SortOrder, SortOrder.Descending)
            .Add(x => x.ChartColors, new Colors { List = new List<string> { "#000000" } }));

        var chart = cut.FindComponent<AmXYChart>().Instance;
        Assert.Equal(new[] { "Approve", "Create", "Pay" }, chart.Data.Rows.Cast<DataRow>().Select(r => (string)r["Category"]));
        var series = Assert.Single(chart.Series);
        Assert.Equal("Value", series.DataFields!.ValueX);
        Assert.Equal("Category", series.DataFields.CategoryY);
    }

    [Fact]
    public void Single_series_chart_reports_a_missing_or_non_numeric_value_column()
    {
        var errors = new List<string>();
        var table = Counts();
        var cut = Render<SingleSeriesChart>(p => p
            .Add(x => x.Data, table)
            .Add(x => x.CategoryColumnName, "Category")
            .Add(x => x.ValueColumnName, "Category")
            .Add(x => x.OnLoadError, e => errors.Add(e)));
        cut.Render(p => p.Add(x => x.ValueColumnName, "Missing"));

        Assert.Equal(new[] { "Unsupported Value axis column type.", "Invalid data." }, errors);
        Assert.Empty(cut.FindComponents<AmXYChart>());
    }

    [Fact]
    public void Multi_series_chart_draws_one_series_per_existing_value_column()
    {
        var table = Counts();
        table.Columns.Add("Other", typeof(double));
        var cut = Render<MultiSeriesChart>(p => p
            .Add(x => x.Data, table)
            .Add(x => x.CategoryColumnName, "Category")
            .Add(x => x.ValueColumnNames, new List<string> { "Value", "Other", "Gone" })
            .Add(x => x.SortColumnDescending, true)
            .Add(x => x.ChartType, ValdetorChartType.StackedColumn)
            .Add(x => x.ChartColors, new Colors { List = new List<string> { "#000000" } }));

        var chart = cut.FindComponent<AmXYChart>().Instance;
        Assert.Equal(new[] { "Value", "Other" }, chart.Series.Select(s => s.DataFields!.ValueY));
        Assert.All(chart.Series, s => Assert.True(s.Stacked));
        Assert.Equal("Pay", chart.Data.Rows[0]["Category"]);
    }

    [Fact]
    public async Task Activity_selector_offers_the_logs_activities_and_reports_the_choice()
    {
        string? chosen = null;
        var cut = Render<ActivitySelector>(p => p
            .Add(x => x.CaseView, SmallLogs.ThreeCases().CaseView)
            .Add(x => x.SelectedActivityChanged, v => chosen = v));

        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("option").Count));
        Assert.Equal(new[] { "Approve", "Create", "Pay", "Reject" }, cut.FindAll("option").Select(o => o.GetAttribute("value")).Order());
        var select = cut.FindComponent<valdetor.Super.Components.Select.SuperSelect<string>>();
        await cut.InvokeAsync(() => select.Instance.ValueChanged.InvokeAsync("Pay"));
        Assert.Equal("Pay", chosen);
    }

    [Fact]
    public async Task Selects_hand_their_script_the_items_a_search_finds()
    {
        var data = new List<string> { "Approve", "Pay" };
        Func<string, Task<List<string>>> search = text => Task.FromResult(data.Where(a => a.StartsWith(text)).ToList());
        var single = Render<valdetor.Super.Components.Select.SuperSelect<string>>(p => p.Add(x => x.Data, data).Add(x => x.SearchFunction, search));
        var multiple = Render<valdetor.Super.Components.Select.SuperMultiSelect<string>>(p => p.Add(x => x.Data, data).Add(x => x.SearchFunction, search));

        Assert.Equal("[\"Pay\"]", await single.Instance.LoadData("Pa"));
        Assert.Equal("[\"Pay\"]", await multiple.Instance.LoadData("Pa"));
    }
}
