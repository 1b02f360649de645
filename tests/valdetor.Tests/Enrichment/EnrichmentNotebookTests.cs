using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.Enrichment;

public class EnrichmentNotebookTests
{
    private static readonly DateTime Day = new(2024, 5, 6);

    // Case C1: Create, Approve, Pay; case C2: Create, Reject. Every event carries a vendor.
    internal static SuperLog SmallLog()
    {
        var rows = new (string Case, string Activity, int Hour, string Vendor)[]
        {
            ("C1", "Create", 1, "ACME Corp"), ("C1", "Approve", 3, "ACME Corp"), ("C1", "Pay", 8, "ACME Corp"),
            ("C2", "Create", 2, "Globex Ltd"), ("C2", "Reject", 5, "Globex Ltd"),
        };
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn("Vendor", TypeEnum.String);
        log.EventTable.FinishTableSetup(rows.Length);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var cases = new Dictionary<string, SuperCaseRow>();
        foreach (var row in rows)
        {
            if (!cases.TryGetValue(row.Case, out var caseRow))
            {
                caseRow = log.GetNextCase();
                caseRow.SetValue("CaseId", row.Case);
                cases.Add(row.Case, caseRow);
            }
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", row.Activity);
            eventRow.SetValue("Time", Day.AddHours(row.Hour));
            eventRow.SetValue("Vendor", row.Vendor);
        }
        log.FinishTables();
        return log;
    }

    [Fact]
    public void NotebookRunsItsOperatorsInOrderOnTheLog()
    {
        var notebook = new ValdetorEnrichmentNotebook { Name = "Prepare" };
        notebook.AddNewOperator(new OperatorRenameAtribute("Vendor", "Supplier"));
        notebook.AddNewOperator(new OperatorRemoveActivities { RemoveActivities = ["Reject"] });
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);

        var log = enrichment.Execute(SmallLog(), new EnrichmentExecutionSettings());

        Assert.True(enrichment.Success);
        Assert.Equal(2, enrichment.ExecuteCount);
        Assert.True(log.HasColumn("Supplier"));
        Assert.False(log.HasColumn("Vendor"));
        Assert.Equal("Supplier", log.GetColumn("Supplier").DisplayName);
        Assert.Equal("Globex Ltd", log.CaseView.GetAllEvents().Last().GetValue("Supplier"));
        Assert.Equal(new[] { "Create|Approve|Pay", "Create" }, log.CaseView.Rows.Select(c => c.VariantFullString));
        Assert.Same(log, enrichment.LastExecutedLog);
    }

    [Fact]
    public void FailingBlockIsRecordedDisabledBlockSkippedAndTheRunGoesOn()
    {
        var notebook = new ValdetorEnrichmentNotebook(212) { Name = "Prepare" };
        notebook.AddNewOperator(new OperatorTextLeft { ColumnName = "Vendor", Length = 4 });
        notebook.AddNewOperator(new OperatorRemoveActivities { RemoveActivities = ["Reject"] }).IsDisabled = true;
        notebook.AddNewOperator(new OperatorRenameAtribute("Vendor", "Activity"));
        notebook.AddNewOperator(new OperatorRenameAtribute("Vendor", "Supplier"));
        var progress = new List<int>();
        notebook.ProgressEvent += e => progress.Add(e.ProgressPercentage);
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);

        var log = enrichment.Execute(SmallLog(), new EnrichmentExecutionSettings());

        Assert.Equal(new[] { false, false, true }, enrichment.ExecuteResults.Select(r => r.Success));
        Assert.Equal("NewAttributeName == null", enrichment.ExecuteResults[0].ErrorText);
        Assert.Contains("already has an attribute named 'Activity'", enrichment.GetErrorText());
        Assert.Equal("Prepare", enrichment.ExecuteResults[2].NotebookName);
        Assert.True(log.HasColumn("Supplier"));
        Assert.Contains(log.CaseView.GetAllEvents(), e => e.Activity == "Reject");
        Assert.Equal(new[] { 25, 75, 100 }, progress);
        Assert.Equal("212", log.DerivedAttributeVersion);
        Assert.False(enrichment.Success);
    }

    [Fact]
    public void RenamingTheActivityColumnMovesTheSpecialColumn()
    {
        var log = new OperatorRenameAtribute("Activity", "Step") { NewAttributeDisplayName = "Process step" }
            .Execute(SmallLog(), Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal("Step", log.EventTable.ActivityColumnName);
        Assert.Equal("Process step", log.GetColumn("Step").DisplayName);
        Assert.Equal("Create", log.CaseView.Rows[0].Events.First().Activity);
    }

    [Fact]
    public void BlocksAreOrderedConditionallyAddedAndReordered()
    {
        var log = SmallLog();
        var notebook = new ValdetorEnrichmentNotebook();
        var last = notebook.AddNewOperator(new HideAttribute { AttributeName = "Vendor" });
        var first = new EnrichmentBlock(new HideAttribute()) { Title = "first" };
        notebook.AddFirst(first);
        var middle = new EnrichmentBlock(new HideAttribute()) { Title = "middle" };
        notebook.InsertAfter(first, middle);

        Assert.Null(notebook.AddNewOperatorIfAttributeNotAlreadyThere(log, "Vendor", new HideAttribute()));
        Assert.NotNull(notebook.AddNewOperatorIfAttributeNotAlreadyThere(log, "Region", new HideAttribute()));
        Assert.Null(notebook.AddNewOperatorIfNotAlreadyThere(log, new OperatorRenameAtribute("Missing", "Vendor")));
        Assert.Equal(4, notebook.Blocks.Count);
        Assert.Equal(new[] { first, middle, last }, notebook.Blocks.Take(3));
        Assert.True(first.Order < middle.Order && middle.Order < last.Order);
        Assert.Same(middle, notebook.FindBlock("middle"));

        notebook.ReorderBlocks([last.EnrichmentBlockId!.Value, first.EnrichmentBlockId!.Value], false);
        Assert.Equal(new[] { last, first }, notebook.Blocks);
        Assert.True(last.Order < first.Order);
        Assert.Throws<ArgumentNullException>(() => notebook.ReorderBlocks([Guid.NewGuid()], false));
    }
}
