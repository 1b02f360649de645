using System.Data;
using System.Data.SQLite;
using System.Globalization;
using ClosedXML.Excel;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.IO.Excel;
using valdetor.Engine.IO.SQLite;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ScriptEngine;
using valdetor.IO.Binary;

namespace valdetor.Tests.EventLogIO;

// Event logs imported from a CSV file, an Excel workbook and a SQLite table by the importers'
// own code; each ends in cases built with new SuperCaseRow and CaseView.Rows.Add.
public class ImportTests : IDisposable
{
    private const string Csv = "Case,Activity,Time,Amount\nB2,Create,2024-04-13 10:00,7\nA1,Approve,2024-04-05 09:30,10\nA1,Create,2024-04-03 08:00,10\n";
    private readonly string dir = Directory.CreateTempSubdirectory("h15imp").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private static void AssertLog(SuperLog log)
    {
        Assert.Equal(new[] { "A1", "B2" }, log.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(new[] { "Create", "Approve" }, log.CaseView.Rows[0].Events.Select(e => e.Activity));
        Assert.Equal(new DateTime(2024, 4, 5, 9, 30, 0), log.CaseView.Rows[0].Events[1].TimeRaw);
        Assert.Equal(new[] { "Create" }, log.CaseView.Rows[1].Events.Select(e => e.Activity));
    }

    private string WriteCsv()
    {
        string file = Path.Combine(dir, "orders.csv");
        File.WriteAllText(file, Csv);
        return file;
    }

    [Fact]
    public void CsvFileBecomesALogWithItsCasesAndEvents()
    {
        string file = WriteCsv();
        var settings = new CsvFileSettings(CsvHelper.DetectEncodingEtc(file))
        {
            CaseIdColumnName = "Case", ActivityColumnName = "Activity", ActivityTimeColumnName = "Time"
        };

        var result = new CsvHelper().ConvertCsvFileToEventLog(file, settings, CancellationToken.None);

        Assert.True(result.Success, string.Join(";", result.ErrorMessageList));
        AssertLog(result.EventLog);
    }

    [Fact]
    public void CsvStreamWithOneTimestampColumnForTimeAndStartBecomesALog()
    {
        // As the API's CSV upload reads it, with the start column the time column.
        using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Csv));
        var result = new CsvHelper().ConvertStreamToLog(stream, System.Text.Encoding.UTF8, ",", CultureInfo.InvariantCulture, "Case", "Activity", "Time", "", "Time", "", false);

        Assert.False(result.HasError, result.ErrorMessage);
        AssertLog(result.Log);
        Assert.Equal(SuperLog.StandardTimeColumnName, result.Log.EventTable.StartTimeColumnName);
    }

    [Fact]
    public void VerifiedColumnCountsABadDateOnceAndABlankAsEmpty()
    {
        var table = new DataTable();
        table.Columns.Add("Time");
        table.Rows.Add("2024-01-05");
        table.Rows.Add("soon");
        table.Rows.Add("  ");
        var info = new ColumnInfo { DesiredColumnType = valdetor.Engine.Model.TypeEnum.DateTime, ColumnFormat = "yyyy-MM-dd" };

        CsvHelper.VerifyColumnTypes(table, new[] { info }, CultureInfo.InvariantCulture);

        Assert.Equal((1, 1), (info.ErrorCount, info.NullCount));
    }

    [Fact]
    public void RowWithoutACaseIdMakesNoCaseWhenOrderedByAnExpectedOrder()
    {
        var table = new DataTable();
        table.Columns.Add("Case");
        table.Columns.Add("Time", typeof(DateTime));
        table.Columns.Add("Activity");
        table.Columns.Add("Order", typeof(int));
        table.Rows.Add("A1", new DateTime(2024, 4, 3, 8, 0, 0), "Create", 1);
        table.Rows.Add(DBNull.Value, new DateTime(2024, 4, 4), "Stray", 1);
        table.Rows.Add("A1", new DateTime(2024, 4, 5, 9, 30, 0), "Approve", 2);

        var log = new CsvHelper().ConvertLogDataToSuperLog(table, "Case", "Time", "Activity", "", "", "Order", false);

        Assert.Equal(new[] { "A1" }, log.CaseView.Rows.Select(c => c.CaseIdString));
    }

    [Fact]
    public void CsvLoadedAsAStringTableKeepsItsHeaderAndRows()
    {
        var table = new CsvHelper().LoadCsvToStringSuperTable(WriteCsv());

        Assert.Equal(new[] { "Case", "Activity", "Time", "Amount" }, table.GetColumnNames());
        Assert.Equal(3, table.RowCount);
    }

    [Fact]
    public void DateColumnWithOneBadValueWithinTheToleranceIsADate()
    {
        var table = new DataTable();
        table.Columns.Add("Time");
        table.Rows.Add("n/a");
        for (int d = 1; d < 20; d++)
            table.Rows.Add($"2024-01-{d:00}");

        var info = DataTypeDetectorV2.DetectColumnType(table, table.Columns[0], DataTypeDetectorV2.GenerateAllIndexes(20), CultureInfo.InvariantCulture);

        Assert.Equal(valdetor.Engine.Model.TypeEnum.DateTime, info.DetectedColumnType);
    }

    [Fact]
    public void ExcelWorkbookBecomesALog()
    {
        string file = Path.Combine(dir, "orders.xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Log");
            var rows = Csv.Trim().Split('\n').Select(l => l.Split(',')).ToArray();
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    sheet.Cell(r + 1, c + 1).Value = r > 0 && c == 2 ? DateTime.Parse(rows[r][c]) : rows[r][c];
            workbook.SaveAs(file);
        }

        DataTable table = new ExcelReader().ReadExcelFileToStringTable(file);
        var helper = new CsvHelper();
        var typed = helper.ConvertStringTableToTypedLogTable(table, helper.DetectColumnTypesWithoutVerification(table, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        var log = helper.ConvertLogDataToSuperLog(typed.TypedLogTable, "Case", "Time", "Activity", "", "", "", false);

        AssertLog(log);
    }

    [Fact]
    public void SqliteTableBecomesALog()
    {
        string db = Path.Combine(dir, "log.db");
        using (var helper = new SqLiteDatabaseHelper(db))
        {
            helper.OpenOrCreateDatabase();
            Assert.True(helper.ImportCsvFile(WriteCsv()).Success);
        }
        var table = new DataTable();
        using (var adapter = new SQLiteDataAdapter("SELECT * FROM [orders]", SqLiteDatabaseHelper.CreateConnectionString(db)))
            adapter.Fill(table);

        var log = new CsvHelper().ConvertLogDataToSuperLog(table, "case", "time", "activity", "", "", "", false);

        AssertLog(log);
    }

    [Fact]
    public void CachedLoadsOfSameNamedFilesInTwoFoldersEachReadTheirOwnFile()
    {
        DataIO.CacheDir = Path.Combine(dir, "Cache");
        var (key, iv) = (BinaryHelper.GetRandomKey(), BinaryHelper.GetRandomIv());
        SuperLog Load(string folder, string csv)
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(dir, folder)).FullName, "orders.csv");
            File.WriteAllText(file, csv);
            return DataIO.LoadData(file, true, "Case", "Time", "Activity", "", "", "", key: key, iv: iv);
        }

        Load("a", Csv);
        Assert.Equal(new[] { "C9" }, Load("b", "Case,Activity,Time\nC9,Create,2024-04-13 10:00\n").CaseView.Rows.Select(c => c.CaseIdString));
    }
}
