using valdetor.Engine.DatasetOperators;
using valdetor.Engine.DatasetOperators.Activity;
using valdetor.Engine.DatasetOperators.Attribute;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Apps;
using valdetor.Engine.Enrichment.Operators.Case.GroupByAttribute;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Tests.Enrichment;

public class DatasetOperatorTests
{
    private static SuperLog Run(SuperLog log, IEnrichmentOperator op) => op.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

    [Fact]
    public void NotebookAddsAnAttributeAndComputesTheDurationBetweenActivities()
    {
        var notebook = new ValdetorEnrichmentNotebook { Name = "Durations" };
        notebook.AddNewOperator(new OperatorCreateAttribute { NewAttributeName = "Region", Source = SourceEnum.Case, DataType = TypeEnum.String });
        notebook.AddNewOperator(new OperatorTimeDifferenceActivityToActivity
        {
            ActivityNameFirst = "Create", ActivityFirstType = EventSelectionType.First,
            ActivityNameSecond = "Pay", ActivitySecondType = EventSelectionType.Last,
            DurationType = TimeSpanDurationTypeEnum.Hour, NewAttributeName = "CreateToPay",
        });
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);

        var log = enrichment.Execute(EnrichmentNotebookTests.SmallLog(), new EnrichmentExecutionSettings());

        Assert.True(enrichment.Success, enrichment.GetErrorText());
        Assert.Equal(SourceEnum.Case, log.GetColumn("Region").Source);
        Assert.Equal(TypeEnum.Single, log.GetColumn("CreateToPay").DataType);
        Assert.Equal(new object[] { 7f, null }, log.CaseView.Rows.Select(c => c.GetValue("CreateToPay")));
    }

    [Fact]
    public void AttributeWithoutSourceFailsItsBlockAndTheDurationStillRuns()
    {
        var notebook = new ValdetorEnrichmentNotebook();
        notebook.AddNewOperator(new OperatorCreateAttribute { NewAttributeName = "Region", DataType = TypeEnum.String });
        notebook.AddNewOperator(new OperatorTimeDifferenceActivityToActivity
        {
            ActivityNameFirst = "Create", ActivityFirstType = EventSelectionType.First,
            ActivityNameSecond = "Reject", ActivitySecondType = EventSelectionType.Last,
            DurationType = TimeSpanDurationTypeEnum.Minute, NewAttributeName = "CreateToReject",
        });
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);

        var log = enrichment.Execute(EnrichmentNotebookTests.SmallLog(), new EnrichmentExecutionSettings());

        Assert.Equal(new[] { false, true }, enrichment.ExecuteResults.Select(r => r.Success));
        Assert.Contains("Source is empty", enrichment.GetErrorText());
        Assert.False(log.HasColumn("Region"));
        Assert.Equal(new object[] { null, 180f }, log.CaseView.Rows.Select(c => c.GetValue("CreateToReject")));
    }

    [Fact]
    public void AttributeOperatorTrimsTextAndBlankTextBecomesNull()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        var events = log.CaseView.GetAllEvents().ToArray();
        events[0].SetValue("Vendor", "  ACME Corp ");
        events[3].SetValue("Vendor", "   ");

        Run(log, new OperatorTrimAllStringAttributes());

        Assert.Equal("ACME Corp", events[0].GetValue("Vendor"));
        Assert.Null(events[3].GetValue("Vendor"));
        Assert.Equal("Create", events[0].Activity);
    }

    [Fact]
    public void ActivityOperatorFlagsTheCasesThatContainTheActivity()
    {
        var log = Run(EnrichmentNotebookTests.SmallLog(), new OperatorContainsActivity { ActivityName = "Approve", NewAttributeName = "Approved" });

        Assert.Equal(new object[] { true, false }, log.CaseView.Rows.Select(c => c.GetValue("Approved")));
    }

    [Fact]
    public void CaseOperatorCountsTheCasesOfEachGroup()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Region", TypeEnum.String, false, SuperColumnType.Data, null, null, "Region", DisplayFormatEnum.Text);
        log.CaseView.Rows[0].SetValue("Region", "North");
        log.CaseView.Rows[1].SetValue("Region", "South");

        Run(log, new OperatorGroupCount { AttributeNames = ["Region", "Missing"], NewAttributeName = "CasesInRegion" });
        Assert.Equal(new object[] { 1L, 1L }, log.CaseView.Rows.Select(c => c.GetValue("CasesInRegion")));

        log.CaseView.Rows[1].SetValue("Region", "North");
        Run(log, new OperatorGroupCount { AttributeNames = ["Region"], NewAttributeName = "CasesInRegion2" });
        Assert.Equal(new object[] { 2L, 2L }, log.CaseView.Rows.Select(c => c.GetValue("CasesInRegion2")));
    }

    [Fact]
    public void CleanUpOperatorRemovesAnActivityFromEveryCase()
    {
        var log = Run(EnrichmentNotebookTests.SmallLog(), new OperatorRemoveActivity { ActitivityName = "Approve" });

        Assert.Equal(new[] { "Create|Pay", "Create|Reject" }, log.CaseView.Rows.Select(c => c.VariantFullString));
    }

    [Fact]
    public void AddTimeLoadedFromItsSettingsShiftsOnlyItsAttributes()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Due", TypeEnum.DateTime, false, SuperColumnType.Data, null, null, "Due", DisplayFormatEnum.DateAndTime);
        log.CaseView.Rows[0].SetValue("Due", new DateTime(2024, 6, 1));
        var times = log.CaseView.GetAllEvents().Select(e => e.GetValue("Time")).ToArray();
        var op = new OperatorAddTime();
        op.LoadSettingsFromText(new OperatorAddTime { AddValue = 2, AttributeNames = ["Due"] }.SaveSettingsToString());

        Run(log, op);

        Assert.Equal(new DateTime(2024, 6, 3), log.CaseView.Rows[0].GetValue("Due"));
        Assert.Equal(times, log.CaseView.GetAllEvents().Select(e => e.GetValue("Time")));
    }

    [Fact]
    public void ConvertToTextCopiesAnEventAttributeAsText()
    {
        var log = Run(EnrichmentNotebookTests.SmallLog(), new OperatorConvertToText { ColumnName = "Time", NewAttributeName = "TimeText" });

        Assert.Equal(SourceEnum.Event, log.GetColumn("TimeText").Source);
        Assert.Equal(new DateTime(2024, 5, 6, 1, 0, 0).ToString(), log.CaseView.GetAllEvents().First().GetValue("TimeText"));
    }

    [Fact]
    public void AccountsPayableStandardReportsWhatTheLogLacks()
    {
        var log = EnrichmentNotebookTests.SmallLog();

        var info = new StandardAccountsPayable().CheckForStandard(log.CaseView);

        Assert.False(info.StandardCheckOk);
        Assert.Contains("Doesn't contain InvoiceId", info.Issues);
        Assert.Contains("Doesn't contain ActivityName", info.Issues);
        Assert.Contains("Doesn't contain activity: VendorInvoice", info.Issues);
        Assert.DoesNotContain("Doesn't contain Vendor", info.Issues);
    }

    [Fact]
    public void GenericAccountsPayableLogReadsTimeAndActivityFromItsGenericColumns()
    {
        var log = CreateGenericLogV1.CreateLog();

        var first = log.CaseView.Rows[0].Events[0];
        Assert.Equal(new DateTime(2020, 1, 1), first.GetValue(log.EventTable.TimeColumnName));
        Assert.Equal(AccountsPayableStandardActivities.VendorInvoice.Name, first.GetValue(log.EventTable.ActivityColumnName));
    }

    [Fact]
    public void SimilarInvoiceNumbersFlagOnlyTheSimilarInvoicesOfTheBucket()
    {
        var log = valdetor.Tests.Actions.SmallLogs.ThreeCases();
        foreach (var (name, type) in new[] { ("Invoice", TypeEnum.String), ("Vendor", TypeEnum.String), ("Amount", TypeEnum.Double), ("Date", TypeEnum.DateTime) })
            log.CaseTable.AddColumnLater(name, type, false, SuperColumnType.Data, null, null, name, DisplayFormatEnum.Unknown);
        var invoices = new[] { "INV-1001", "INV-1002", "XYZ-9999" };
        for (var i = 0; i < 3; i++)
        {
            var c = log.CaseView.Rows[i];
            c.SetValue("Invoice", invoices[i]);
            c.SetValue("Vendor", "ACME Corp");
            c.SetValue("Amount", 100d);
            c.SetValue("Date", new DateTime(2024, 3, 1));
        }

        Run(log, new OperatorFindDuplicateInvoices { InvoiceNumberColumnName = "Invoice", VendorColumnName = "Vendor", InvoiceAmountColumnName = "Amount", InvoiceDateColumnName = "Date", UseSimilarInvoiceNumbers = true });

        Assert.Equal(new object[] { "Similar Invoice Number", "Similar Invoice Number", null }, log.CaseView.Rows.Select(c => c.GetValue("InvDup_MatchType")));
        Assert.Equal(2d, log.CaseView.Rows[0].GetValue("InvDup_GroupCount"));
    }

    [Fact]
    public void SumOfEventValuesKeepsEveryDigit()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Quantity", TypeEnum.Int64, false, SuperColumnType.Data, null, null, "Quantity", DisplayFormatEnum.Number);
        var events = log.CaseView.Rows[0].Events;
        events[0].SetValue("Quantity", 123456789L);
        events[1].SetValue("Quantity", 1L);

        Run(log, new valdetor.Engine.Enrichment.Operators.Case.Math.OperatorSumEventsAtribute { EventAttributeName = "Quantity", NewAttributeName = "Total" });

        Assert.Equal(123456790d, log.CaseView.Rows[0].GetValue("Total"));
    }

    [Fact]
    public void WhereTrueClonesTheEventWhoseOwnAttributeIsTrue()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Urgent", TypeEnum.Boolean, false, SuperColumnType.Data, null, null, "Urgent", DisplayFormatEnum.YesNo);
        log.CaseView.Rows[0].Events[1].SetValue("Urgent", true);

        log = Run(log, new OperatorAddActivityFromActivityAttributeWhereTrue { AttributeColumnName = "Urgent", AttributeActivityName = "Approve", NewActivityName = "Escalate" });

        Assert.Equal(new[] { 1, 0 }, log.CaseView.Rows.Select(c => c.Events.Count(e => e.Activity == "Escalate")));
    }

    [Fact]
    public void PurchaseOrderLineUpdateOfPriceAndQuantityShowsBothChangesInItsCase()
    {
        var (cost, quantity) = (ProcureToPayStandardAttributes.ItemCost.EventName, ProcureToPayStandardAttributes.Quantity.EventName);
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn(cost, TypeEnum.Double);
        log.EventTable.AddColumn(quantity, TypeEnum.Double);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "PO1");
        foreach (var (activity, hour, price) in new[] { (ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name, 1, 10d), (ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name, 2, 12d) })
        {
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", activity);
            eventRow.SetValue("Time", new DateTime(2024, 1, 1).AddHours(hour));
            eventRow.SetValue(cost, price);
            eventRow.SetValue(quantity, price / 2);
        }
        log.FinishTables();

        log = Run(log, new OperatorAddPurchaseOrderLineActivitiesForUpdates());

        var activities = log.CaseView.Rows[0].Events.Select(e => e.Activity).ToArray();
        Assert.Equal(3, activities.Length);
        Assert.Contains(ProcureToPayStandardActivities.UpdatePurchaseOrderPrice.Name, activities);
        Assert.Contains(ProcureToPayStandardActivities.UpdatePurchaseOrderQuantity.Name, activities);
    }

    [Fact]
    public void ThreeWayMatchTreatsValuesWithinTheThresholdAsEqual()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Amount", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Amount", DisplayFormatEnum.Number);
        var events = log.CaseView.Rows[0].Events;
        events[0].SetValue("Amount", 100.004);
        events[1].SetValue("Amount", 100d);
        events[2].SetValue("Amount", 100d);

        Run(log, new Operator3WayMatchAttributes
        {
            Activity1 = "Create", Activity2 = "Approve", Activity3 = "Pay", ValueAttributeName = "Amount",
            NewAttributeName1 = "Diff1", NewAttributeName2 = "Diff2", NewAttributeName3 = "Diff3", NewAttributeNameAll = "DiffAll", NewAttributeNameBool = "Mismatch",
        });

        Assert.Equal(false, log.CaseView.Rows[0].GetValue("Mismatch"));
    }

    [Fact]
    public void YieldLoadedFromItsSettingsSubtractsTheSummedRejections()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Ordered", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Ordered", DisplayFormatEnum.Number);
        log.EventTable.AddColumnLater("Rejected", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Rejected", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].SetValue("Ordered", 100d);
        log.CaseView.Rows[0].Events[1].SetValue("Rejected", 5d);
        log.CaseView.Rows[0].Events[2].SetValue("Rejected", 3d);
        var op = new OperatorManufactoringYield();
        op.LoadSettingsFromText("{ \"OrderedAttributeName\": \"Ordered\", \"RejectedAttribute1\": \"Rejected\", \"NewAttributeName\": \"Yield\" }");

        Run(log, op);

        Assert.Equal(new object[] { 0.92, null }, log.CaseView.Rows.Select(c => c.GetValue("Yield")));
    }

    [Fact]
    public void SubtractingTheSummedIntegerActivityValuesFromACaseValue()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Ordered", TypeEnum.Int32, false, SuperColumnType.Data, null, null, "Ordered", DisplayFormatEnum.Number);
        log.EventTable.AddColumnLater("Shipped", TypeEnum.Int32, false, SuperColumnType.Data, null, null, "Shipped", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].SetValue("Ordered", 10);
        log.CaseView.Rows[0].Events[2].SetValue("Shipped", 4);

        Run(log, new OperatorSubtractCaseAtributeSumActivity { ColumnName = "Ordered", MinusColumnName = "Shipped", MinusActivityName = "Pay", NewAttributeName = "Open" });

        Assert.Equal(new object[] { 6, null }, log.CaseView.Rows.Select(c => c.GetValue("Open")));
    }

    [Fact]
    public void SumOfActivityValuesLoadedFromItsSettingsKeepsItsDefault()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Quantity", TypeEnum.Int32, false, SuperColumnType.Data, null, null, "Quantity", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].Events[2].SetValue("Quantity", 4);
        var op = new OperatorSumActivityValues();
        op.LoadSettingsFromText(new OperatorSumActivityValues { ColumnName = "Quantity", ActivityName = "Pay", NewAttributeName = "Paid", DefaultValueIfActivityDoesNotExist = 7 }.SaveSettingsToString());

        Run(log, op);

        Assert.Equal(new object[] { 4, 7 }, log.CaseView.Rows.Select(c => c.GetValue("Paid")));
    }

    [Fact]
    public void SumOfDoubleActivityValuesIsRoundedToItsDecimals()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Price", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Price", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].Events[2].SetValue("Price", 1.234);

        Run(log, new OperatorSumActivityValues { ColumnName = "Price", ActivityName = "Pay", NewAttributeName = "Paid", NumberOfDecimals = 2 });

        Assert.Equal(1.23f, (object)log.CaseView.Rows[0].GetValue("Paid"));
    }

    [Fact]
    public void PercentOfAZeroNumeratorIsZero()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Received", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Received", DisplayFormatEnum.Number);
        log.CaseTable.AddColumnLater("Ordered", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Ordered", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].SetValue("Received", 0d);
        log.CaseView.Rows[0].SetValue("Ordered", 5d);

        Run(log, new OperatorCasePercentAttributes { NumeratorColumnName = "Received", DenominatorColumnName = "Ordered", NumberOfDecimals = 2, NewAttributeName = "ReceivedPercent" });

        Assert.Equal(0d, (object)log.CaseView.Rows[0].GetValue("ReceivedPercent"));
    }

    [Fact]
    public void DeadlineLatenessSetToFirstMeasuresFromTheFirstDeadline()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Due", TypeEnum.DateTime, false, SuperColumnType.Data, null, null, "Due", DisplayFormatEnum.DateAndTime);
        var events = log.CaseView.Rows[0].Events;
        events[0].SetValue("Due", events[2].TimeRaw.AddDays(-2));
        events[1].SetValue("Due", events[2].TimeRaw);

        Run(log, new OperatorDeadlineLatenessAttribute { DeadlineActivityFirstOrLast = FirstOrLastEnum.First, DeadlineActivityName = "Create", DeadlineActivityAttributeName = "Due", ExecutionActivityName = "Pay", NewAttributeName = "Late" });

        Assert.Equal(2d, Convert.ToDouble(log.CaseView.Rows[0].GetValue("Late")));
    }

    [Fact]
    public void ServiceTicketNotebookConvertsByTheServiceTicketAttributes()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Quantity", TypeEnum.String, false, SuperColumnType.Data, null, null, "Quantity", DisplayFormatEnum.Text);
        var notebook = new valdetor.Engine.DatasetOperators.Standards.DatasetOperatorNotebookGeneratorServiceTickets().GetNotebook(log);

        Run(log, notebook.Blocks.Single(b => b.Operator is OperatorConvertColumnsToProperDataTypeIfPossible).Operator);

        Assert.Equal(TypeEnum.String, log.GetColumn("Quantity").DataType);
    }
}
