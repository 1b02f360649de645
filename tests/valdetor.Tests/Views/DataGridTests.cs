using Bunit;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Studio.ShowDataGrid.SuperCase;
using valdetor.Studio.ShowDataGrid.SuperEvent;
using valdetor.Super.Components;
using valdetor.Tests.Actions;

namespace valdetor.Tests.Views;

/// <summary>
/// The show-data case grid over a small log: its rows, a click on a column header to sort, and
/// the search box's text filter.
/// </summary>
public sealed class DataGridTests : BunitContext
{
    public DataGridTests()
    {
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        Services.AddLogging();
        AddAuthorization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private static string[] CaseIds(IRenderedComponent<SuperCaseGrid> grid) =>
        grid.FindAll("tbody tr.tw-group").Select(r => r.TextContent).Select(t => new[] { "C1", "C2", "C3" }.First(t.Contains)).Distinct().ToArray();

    [Fact]
    public async Task The_case_grid_shows_sorts_and_filters_the_cases_of_a_log()
    {
        var log = SmallLogs.ThreeCases();
        var grid = Render<SuperCaseGrid>(p => p.Add(x => x.CaseView, new SuperCaseView(log.CaseTable, log.CaseView.Rows)));
        Assert.Equal(new[] { "C1", "C2", "C3" }, CaseIds(grid));

        await grid.FindAll("thead div.tw-cursor-pointer")[0].ClickAsync(new());
        Assert.Equal(new[] { "C3", "C2", "C1" }, CaseIds(grid));

        grid.Instance.SearchText = "c2";
        await grid.InvokeAsync(grid.Instance.SearchGrid);
        Assert.Equal(new[] { "C2" }, CaseIds(grid));

        grid.Instance.SearchText = " ";
        await grid.InvokeAsync(grid.Instance.SearchGrid);
        Assert.Equal(3, CaseIds(grid).Length);
    }

    [Fact]
    public void An_event_grid_header_draws_the_calculated_icon_paths_inside_its_svg()
    {
        var column = new SuperColumn { ColumnName = "~calc~X", ColumnType = SuperColumnType.Calculated };
        var header = Render<SuperEventGridHeaderTemplate>(p => p.Add(x => x.Column, column).Add(x => x.ColumnName, "X"));
        Assert.Equal(10, header.FindAll("svg path").Count);
    }
}
