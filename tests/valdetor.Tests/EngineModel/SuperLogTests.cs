using System.IO;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.EngineModel;

public class SuperLogTests
{
    private static readonly DateTime Day = new(2024, 3, 1);

    // Rows of case id, activity and hours after Day; the events of C1 come out of time order.
    private static SuperLog BuildLog(params (string CaseId, string Activity, int Hour)[] rows)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");

        var cases = new Dictionary<string, SuperCaseRow>();
        foreach (var (caseId, activity, hour) in rows)
        {
            if (!cases.TryGetValue(caseId, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", caseId);
                cases.Add(caseId, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Time", Day.AddHours(hour));
        }
        log.FinishTables();
        return log;
    }

    private static SuperLog ThreeCaseLog() => BuildLog(
        ("C1", "Approve", 5), ("C1", "Create", 1), ("C1", "Pay", 9),
        ("C2", "Create", 2), ("C2", "Approve", 3), ("C2", "Pay", 30),
        ("C3", "Create", 4), ("C3", "Reject", 6));

    [Fact]
    public void LogBuiltFromRowsGivesItsCasesActivitiesAndVariants()
    {
        var log = ThreeCaseLog();

        Assert.Equal(new[] { "C1", "C2", "C3" }, log.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(new[] { "Approve", "Create", "Pay", "Reject" }, log.ActivityNames.OrderBy(a => a));
        Assert.Equal(8, log.CaseView.GetEventCount());
        // Events are put in time order per case, whatever order they were added in.
        Assert.Equal("Create|Approve|Pay", log.CaseView.Rows[0].VariantFullString);
        var variants = log.CaseView.GetVariantGroups(true).OrderByDescending(v => v.CaseCount).ToArray();
        Assert.Equal(2, variants.Length);
        Assert.Equal(2, variants[0].CaseCount);
        Assert.Equal("Create|Reject", variants[1].VariantFullString);
        Assert.Equal(TimeSpan.FromHours(28), log.CaseView.Rows[1].GetCaseDuration());
    }

    [Fact]
    public void LogWrittenWithSuperBinaryWriterReadsBackEqual()
    {
        var log = ThreeCaseLog();
        log.ProcessName = "Purchase to pay";
        log.FreezeCurrentDateTime = Day;

        using var stream = new MemoryStream();
        log.SaveToStream(stream);
        stream.Position = 0;
        var loaded = SuperLog.LoadFromStream(stream);

        Assert.Equal(stream.Length, stream.Position);
        Assert.Equal("Purchase to pay", loaded.ProcessName);
        Assert.Equal(Day, loaded.GetCompanyCurrentDateTime());
        Assert.Equal(log.CaseView.Rows.Select(c => c.CaseIdString), loaded.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(log.CaseView.Rows.Select(c => c.VariantFullString), loaded.CaseView.Rows.Select(c => c.VariantFullString));
        Assert.Equal(log.CaseView.GetAllEvents().Select(e => e.Time), loaded.CaseView.GetAllEvents().Select(e => e.Time));
    }

    [Fact]
    public void EventWithoutTimeIsRefusedWhenTablesAreChecked()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(1);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "C1");
        log.GetNextEventRowForACase(caseRow).SetValue("Activity", "Create");

        Assert.Throws<InvalidDataException>(() => log.FinishTables());
    }

    [Fact]
    public void NewLogFromCasesKeepsOnlyThoseCasesAndTheirEvents()
    {
        var log = ThreeCaseLog();

        var reduced = log.ReduceLogToNCases(2);

        Assert.Equal(new[] { "C1", "C2" }, reduced.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(6, reduced.EventTable.RowCount);
        Assert.Equal("Create|Approve|Pay", reduced.CaseView.Rows[1].VariantFullString);
        Assert.Same(log, log.ReduceLogToNCases(3));
    }

    [Fact]
    public void DeletedActivityLeavesTheVariantsOfItsCases()
    {
        var log = ThreeCaseLog();

        log.DeleteActivity("Approve");

        Assert.Equal(6, log.CaseView.GetEventCount());
        Assert.Equal(new[] { "Create|Pay", "Create|Pay", "Create|Reject" }, log.CaseView.Rows.Select(c => c.VariantFullString));
    }

    [Fact]
    public void EventAddedToTheTableJoinsItsCaseInTimeOrderWhenTheViewIsRegenerated()
    {
        var log = ThreeCaseLog();
        var c3 = log.CaseView.Rows[2];

        log.EventTable.AddActivity(c3, "Check", Day.AddHours(5));
        log.GenerateCaseView(false);

        Assert.Equal("Create|Check|Reject", log.CaseView.Rows[2].VariantFullString);
        Assert.Contains("Check", log.ActivityNames);
    }

    [Fact]
    public void Log_in_euros_converts_pounds_with_the_euro_rate_of_its_table()
    {
        var log = new SuperLog { BaseCurrency = "EUR" };

        Assert.Equal(11.61f, log.CurrencyPairs.CalculateCurrency(10, "GBP", "EUR"));
    }

    [Fact]
    public void Event_values_of_a_double_column_sum_and_average_into_the_case()
    {
        var log = ThreeCaseLog();
        log.EventTable.AddColumnLater("Amount", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Amount", valdetor.Engine.Types.DisplayFormatEnum.Number);
        var c1 = log.CaseView.Rows[0];
        c1.Events.Single(e => e.Activity == "Pay").SetValue("Amount", 2.5);

        Assert.Equal(2.5, c1.GetEventValueAsCaseValue("Amount", "Pay", EventSelectionType.Sum));
        Assert.Equal(2.5, c1.GetEventValueAsCaseValue("Amount", "Pay", EventSelectionType.Average));
    }

    [Fact]
    public void View_of_some_cases_lists_only_the_activities_of_those_cases()
    {
        var log = ThreeCaseLog();
        var view = new SuperCaseView(log.CaseTable, log.CaseView.Rows.Take(2));

        Assert.Equal(new[] { "Approve", "Create", "Pay" }, view.GetAllActivities().OrderBy(a => a));
    }

    [Fact]
    public void Run_length_variant_follows_the_case_after_an_activity_is_deleted()
    {
        var log = ThreeCaseLog();
        Assert.Equal("Create|Approve|Pay", log.CaseView.Rows[0].VariantRLE);

        log.DeleteActivity("Approve");

        Assert.Equal("Create|Pay", log.CaseView.Rows[0].VariantRLE);
    }
}
