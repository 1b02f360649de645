using System.Data;
using Parquet;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.IO.Excel;
using valdetor.Engine.IO.Parquet;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.IO.Binary;
using valdetor.IO.Excel;

namespace valdetor.Tests.EventLogIO;

public class EventLogExportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("h10log").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    // Two cases, three events; Amount is a case attribute.
    private static SuperLog BuildLog()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Amount", TypeEnum.Double);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(3);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (caseId, amount, events) in new[] { ("A1", 10.5, new[] { ("Create", 8), ("Approve", 9) }), ("B2", 7.0, new[] { ("Create", 10) }) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", caseId);
            caseRow.SetValue("Amount", amount);
            foreach (var (activity, hour) in events)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activity);
                eventRow.SetValue("Time", new DateTime(2024, 1, 2, hour, 30, 0));
            }
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void LogToCsvWritesARowPerEventWithItsCaseValues()
    {
        string file = Path.Combine(dir, "log.csv");
        new CsvHelper().WriteToCsvFile(BuildLog().CaseView, file);

        DataTable table = new CsvHelper().LoadCsvToStringDataTable(file);
        Assert.Equal(new[] { "CaseId", "Amount", "Activity", "Time" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { "A1|10.5|Create|2024-01-02 08:30:00", "A1|10.5|Approve|2024-01-02 09:30:00", "B2|7|Create|2024-01-02 10:30:00" },
            table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
    }

    [Fact]
    public void LogToExcelReadsBackOneRowPerEvent()
    {
        string file = Path.Combine(dir, "log.xlsx");
        ExcelWriter.WriteToFile(BuildLog().CaseView, file);

        DataTable table = new ExcelReader().ReadExcelFile(file);
        Assert.Equal("CaseId", table.Columns[0].ColumnName);
        Assert.Equal(new object[] { "A1", "Approve", new DateTime(2024, 1, 2, 9, 30, 0) }, new[] { table.Rows[1][0], table.Rows[1][1], table.Rows[1][2] });
        Assert.Equal(3, table.Rows.Count);
    }

    [Fact]
    public async Task LogToParquetHasARowPerCaseAndPerEvent()
    {
        string cases = Path.Combine(dir, "cases.parquet"), events = Path.Combine(dir, "events.parquet");

        var result = await SuperParquetHelper.WriteParquetTables(BuildLog().CaseView, new[] { "CaseId", "Amount", "Activity", "Time" }, cases, events);

        Assert.True(result.Success);
        await using (var reader = await ParquetReader.CreateAsync(File.OpenRead(cases)))
            Assert.Equal(2, reader.OpenRowGroupReader(0).RowCount);
        await using (var reader = await ParquetReader.CreateAsync(File.OpenRead(events)))
            Assert.Equal(3, reader.OpenRowGroupReader(0).RowCount);
    }

    [Fact]
    public void PackedLogLoadsOnlyWithItsKey()
    {
        byte[] key = BinaryHelper.GetRandomKey(), iv = BinaryHelper.GetRandomIv();

        byte[] packed = BinaryHelper.SaveToPackedArray(BuildLog(), key, iv);

        var log = BinaryHelper.LoadFromPackedArray(packed, key, iv);
        Assert.Equal(new[] { "A1", "B2" }, log.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(3, log.CaseView.GetEventCount());
        Assert.ThrowsAny<Exception>(() => BinaryHelper.LoadFromPackedArray(packed, BinaryHelper.GetRandomKey(), iv));
    }
}
