using System.Data;
using ClosedXML.Excel;
using valdetor.Engine.IO.Tables;
using valdetor.Engine.TranformData.Documentation;

namespace valdetor.Tests.EventLogIO;

public class TableExportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("h10io").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void TableToCsvQuotesFieldsAndUsesCaptions()
    {
        var table = new DataTable();
        table.Columns.Add("Case").Caption = "Case ID";
        table.Columns.Add("Note");
        table.Rows.Add("c1", "a, \"b\"");
        table.Rows.Add("c2", DBNull.Value);
        string file = Path.Combine(dir, "t.csv");

        var result = new DataTableCsvHelper().WriteToCsvFile(table, file);

        Assert.True(result.Success);
        Assert.Equal(new[] { "Case ID,Note", "c1,\"a, \"\"b\"\"\"", "c2," }, File.ReadAllLines(file));
    }

    [Fact]
    public void TableToCsvIntoMissingFolderReportsIt()
    {
        var table = new DataTable();
        table.Columns.Add("A");
        var result = new DataTableCsvHelper().WriteToCsvFile(table, Path.Combine(dir, "no", "t.csv"));

        Assert.False(result.Success);
        Assert.StartsWith("Directory not found", result.ErrorMessage);
    }

    [Fact]
    public void TableSavedAsXmlIsReadBackWithItsRows()
    {
        var table = new DataTable("Orders");
        table.Columns.Add("Case");
        table.Columns.Add("Amount", typeof(int));
        table.Rows.Add("c1", 7);
        string file = Path.Combine(dir, "t.xml");

        Assert.True(DataTableXmlHelper.WriteToXmlFile(table, file).Success);
        var read = DataTableXmlHelper.ReadFromXml(file);

        Assert.True(read.Success, read.ErrorMessage);
        Assert.Equal(new object[] { "c1", 7 }, read.Table.Rows[0].ItemArray);
    }

    [Fact]
    public void DocumentationToExcelHasASheetPerFileCaseAttributesFirst()
    {
        Directory.CreateDirectory(Path.Combine(dir, "CaseAttributes"));
        Directory.CreateDirectory(Path.Combine(dir, "Activities"));
        File.WriteAllText(Path.Combine(dir, "Activities", "Approve.json"), "[{\"ColumnName\":\"Amount\",\"Source\":\"PO\",\"Notes\":\"net\"}]");
        File.WriteAllText(Path.Combine(dir, "CaseAttributes", "Order.json"), "[{\"ColumnName\":\"OrderId\",\"Source\":\"SO\",\"Notes\":null}]");
        string file = Path.Combine(dir, "doc.xlsx");

        JsonToExcelConverterWithNanoXLSX.ConvertJsonFilesToExcel(dir, file);

        using var workbook = new XLWorkbook(file);
        Assert.Equal(new[] { "Order", "Approve" }, workbook.Worksheets.Select(w => w.Name));
        var sheet = workbook.Worksheet("Approve");
        Assert.Equal("ColumnName", sheet.Cell(1, 1).GetString());
        Assert.Equal("Notes", sheet.Cell(1, 3).GetString());
        Assert.Equal("Amount", sheet.Cell(2, 1).GetString());
        Assert.Equal("net", sheet.Cell(2, 3).GetString());
    }

    [Fact]
    public void DocumentationToExcelKeepsACaseAttributeAndAnActivityOfTheSameName()
    {
        Directory.CreateDirectory(Path.Combine(dir, "CaseAttributes"));
        Directory.CreateDirectory(Path.Combine(dir, "Activities"));
        File.WriteAllText(Path.Combine(dir, "CaseAttributes", "Order.json"), "[{\"ColumnName\":\"OrderId\",\"Source\":\"SO\",\"Notes\":null}]");
        File.WriteAllText(Path.Combine(dir, "Activities", "Order.json"), "[{\"ColumnName\":\"Amount\",\"Source\":\"PO\",\"Notes\":null}]");
        string file = Path.Combine(dir, "doc.xlsx");

        JsonToExcelConverterWithNanoXLSX.ConvertJsonFilesToExcel(dir, file);

        using var workbook = new XLWorkbook(file);
        Assert.Equal(new[] { "Order", "Order_1" }, workbook.Worksheets.Select(w => w.Name));
        Assert.Equal("Amount", workbook.Worksheet("Order_1").Cell(2, 1).GetString());
    }

    [Fact]
    public void DocumentationToCsvWritesOneRecordPerColumn()
    {
        string json = Path.Combine(dir, "Order.json");
        File.WriteAllText(json, "[{\"ColumnName\":\"OrderId\",\"Source\":\"SO, lines\",\"Notes\":\"key\"}]");

        JsonDocumentsToCsv.ConvertJsonToCsv(json);

        Assert.Equal(new[] { "ColumnName,Source,Notes", "OrderId,\"SO, lines\",key" }, File.ReadAllLines(Path.ChangeExtension(json, "csv")));
    }
}
