using System.Data;
using System.Globalization;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Super.Components;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Types.Formatters;

namespace valdetor.Tests.Components;

public class SuperDataTableCellTemplateTests : BunitContext
{
    private readonly DataTable table = new();

    public SuperDataTableCellTemplateTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        var shared = new SharedComponentData();
        shared.SetLocal("de-DE");
        Services.AddSingleton(shared);
        table.Columns.Add("Started", typeof(DateTime));
        table.Columns.Add("Rework percent", typeof(double));
        table.Columns.Add("Cost", typeof(double));
        table.Columns.Add("Closed", typeof(bool));
        table.Rows.Add(new DateTime(2024, 3, 7, 9, 5, 1), 0.256, 1234.56, true);
    }

    private string Cell(string column, SuperDataTableColumnFormatter? formatter = null) =>
        Render<SuperDataTableCellTemplate>(p => p
            .Add(x => x.Row, table.Rows[0])
            .Add(x => x.Column, table.Columns[column])
            .Add(x => x.ColumnFormatter, formatter)).Find("td div").TextContent;

    [Fact]
    public void A_cell_shows_its_value_in_the_format_of_its_type_and_column()
    {
        Assert.Equal("07.03.2024 09:05", Cell("Started"));
        Assert.Equal("25.6%", Cell("Rework percent"));
        Assert.Equal("1234.6", Cell("Cost"));
        Assert.Equal("True", Cell("Closed"));
    }

    [Fact]
    public void A_format_chosen_for_the_column_wins_over_the_type_default()
    {
        Assert.Equal("Yes", Cell("Closed", new SuperDataTableColumnFormatter { ColumnName = "Closed", Format = DisplayFormat.YesNo }));
    }
}
