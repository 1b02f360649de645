using System.Linq.Expressions;
using Bunit;
using Microsoft.AspNetCore.Components;
using valdetor.Super.Components.Grid;

namespace valdetor.Tests.Components;

public class SuperDataGridTests : BunitContext
{
    public record Row(string Name, int Count);

    private static readonly List<Row> Rows = new() { new("beta", 2), new("alpha", 1), new("gamma", 3) };

    public SuperDataGridTests()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private static RenderFragment Columns => b =>
    {
        b.OpenComponent<SuperDataGridColumn<Row>>(0);
        b.AddAttribute(1, "Expression", (Expression<Func<Row, object>>)(r => r.Name));
        b.CloseComponent();
        b.OpenComponent<SuperDataGridColumn<Row>>(2);
        b.AddAttribute(3, "Expression", (Expression<Func<Row, object>>)(r => r.Count));
        b.AddAttribute(4, "Title", "Cases");
        b.CloseComponent();
    };

    private IRenderedComponent<SuperDataGrid<Row>> RenderGrid(Action<ComponentParameterCollectionBuilder<SuperDataGrid<Row>>> more)
    {
        return Render<SuperDataGrid<Row>>(p =>
        {
            p.Add(x => x.Items, Rows).Add(x => x.GridDataType, ESuperDataGridType.Object).Add(x => x.ChildContent, Columns);
            more(p);
        });
    }

    private static List<string> FirstColumn(IRenderedComponent<SuperDataGrid<Row>> cut) =>
        cut.FindAll("tbody tr").Select(tr => tr.QuerySelector("td")!.TextContent).ToList();

    [Fact]
    public void Renders_headers_and_one_row_per_item_and_raises_OnCellClicked()
    {
        CellSelectionResult<Row>? clicked = null;
        var cut = RenderGrid(p => p
            .Add(x => x.AllowCellSelection, true)
            .Add(x => x.GridSelectionMode, ESuperDataGridSelectionMode.Cell)
            .Add(x => x.OnCellClicked, (CellSelectionResult<Row> r) => clicked = r));

        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
        Assert.Equal(new[] { "Name", "Cases" }, cut.FindAll("thead th").Select(th => th.TextContent.Trim()));
        Assert.Equal(new[] { "beta", "alpha", "gamma" }, FirstColumn(cut));

        cut.FindAll("tbody tr")[1].QuerySelectorAll("td")[1].Click();
        Assert.NotNull(clicked);
        Assert.Equal(Rows[1], clicked!.RowData);
        Assert.Equal(1, clicked.Value);
        Assert.Equal("Count", clicked.ColumnName);
    }

    [Fact]
    public void Row_mode_raises_OnRowClicked_and_not_OnCellClicked()
    {
        Row? row = null;
        var cellClicks = 0;
        var cut = RenderGrid(p => p
            .Add(x => x.AllowCellSelection, true)
            .Add(x => x.GridSelectionMode, ESuperDataGridSelectionMode.Row)
            .Add(x => x.OnRowClicked, (RowSelectionResult<Row> r) => row = r.RowData)
            .Add(x => x.OnCellClicked, (CellSelectionResult<Row> _) => cellClicks++));

        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
        cut.FindAll("tbody tr")[2].QuerySelector("td")!.Click();
        Assert.Equal(Rows[2], row);
        Assert.Equal(0, cellClicks);
    }

    [Fact]
    public void Header_click_sorts_ascending_then_descending_and_reports_the_order()
    {
        var orders = new List<ESuperDataGridSortOrder>();
        var cut = RenderGrid(p => p
            .Add(x => x.AllowSorting, true)
            .Add(x => x.OnSortColumnClicked, ((string, ESuperDataGridSortOrder, Guid) a) => orders.Add(a.Item2)));

        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tbody tr").Count));
        cut.FindAll("thead th")[0].Click();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "alpha", "beta", "gamma" }, FirstColumn(cut)));
        cut.FindAll("thead th")[0].Click();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "gamma", "beta", "alpha" }, FirstColumn(cut)));
        Assert.Equal(new[] { ESuperDataGridSortOrder.Ascending, ESuperDataGridSortOrder.Descending }, orders);
    }

    [Fact]
    public void Items_loaded_after_the_first_render_are_shown()
    {
        var cut = Render<SuperDataGrid<Row>>(p => p.Add(x => x.GridDataType, ESuperDataGridType.Object).Add(x => x.ChildContent, Columns));
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("table")));

        cut.Render(p => p.Add(x => x.Items, Rows));

        cut.WaitForAssertion(() => Assert.Equal(new[] { "beta", "alpha", "gamma" }, FirstColumn(cut)));
    }
}
