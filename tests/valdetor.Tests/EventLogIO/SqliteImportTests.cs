using System.Data;
using System.Data.SQLite;
using valdetor.Engine.IO.SQLite;

namespace valdetor.Tests.EventLogIO;

public class SqliteImportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("h10sql").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private DataTable Import(DateTimeFormatEnum timeFormat, out ImportCsvResult result)
    {
        string csv = Path.Combine(dir, "Order Events.csv");
        File.WriteAllText(csv, "Case Id,Activity,Time,Amount\nA1,Create,03/04/2024 08:00,10.5\nA1,Approve,05/04/2024 09:30,10.5\nB2,Create,13/04/2024 10:00,7\n");
        string db = Path.Combine(dir, "log.db");
        using (var helper = new SqLiteDatabaseHelper(db) { TimeFormat = timeFormat })
        {
            helper.OpenOrCreateDatabase();
            result = helper.ImportCsvFile(csv);
        }
        var table = new DataTable();
        using (var adapter = new SQLiteDataAdapter("SELECT * FROM [order_events]", SqLiteDatabaseHelper.CreateConnectionString(db)))
            adapter.Fill(table);
        return table;
    }

    [Fact]
    public void CsvImportsIntoATableNamedAfterTheFileWithTypedColumns()
    {
        var table = Import(DateTimeFormatEnum.DayFirst, out var result);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(new[] { "case_id", "activity", "time", "amount" }, result.LiteColumns.Select(c => c.ColumnName));
        Assert.Equal(new[] { "TEXT", "TEXT", "DATETIME", "REAL" }, result.LiteColumns.Select(c => c.DataType));
        Assert.Equal(3, table.Rows.Count);
        Assert.Equal(10.5, Convert.ToDouble(table.Rows[0]["amount"]));
        // 03/04 is read as 3 April.
        Assert.Equal(new DateTime(2024, 4, 3, 8, 0, 0), Convert.ToDateTime(table.Rows[0]["time"]));
    }

    [Fact]
    public void ImportIntoAClosedDatabaseIsRefused()
    {
        using var helper = new SqLiteDatabaseHelper(Path.Combine(dir, "x.db"));
        var result = helper.ImportCsvFile(Path.Combine(dir, "missing.csv"));

        Assert.False(result.Success);
        Assert.Contains("OpenOrCreateDatabase", result.ErrorMessage);
    }
}
