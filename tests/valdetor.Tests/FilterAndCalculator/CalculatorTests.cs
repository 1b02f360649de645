using System.Data;
using valdetor.Engine.FilterAndCalculator.Calculator.AI;
using valdetor.Engine.FilterAndCalculator.Calculator.Advanced;
using valdetor.Engine.FilterAndCalculator.Calculator.Hospital.ChairUsage;
using valdetor.Engine.FilterAndCalculator.Calculator.Performance;
using valdetor.Engine.FilterAndCalculator.Calculator.ReWork;
using valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable;
using valdetor.Engine.FilterAndCalculator.Calculators.Durations;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.FilterAndCalculator;

public class CalculatorTests
{
    private static readonly DateTime Day = new(2024, 3, 1);

    // C1 takes 8 hours, C2 28 hours with Approve done twice, C3 2 hours; C1 and C2 share a variant
    // apart from C2's repeated Approve, so there are three variants.
    private static SuperCaseView View(bool c2RepeatsApprove = true)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");

        var rows = new List<(string, string, int)>
        {
            ("C1", "Create", 1), ("C1", "Approve", 5), ("C1", "Pay", 9),
            ("C2", "Create", 2), ("C2", "Approve", 3), ("C2", "Pay", 30),
            ("C3", "Create", 4), ("C3", "Reject", 6),
        };
        if (c2RepeatsApprove)
            rows.Add(("C2", "Approve", 10));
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
        return log.CaseView;
    }

    [Fact]
    public void PerformanceCalculatorGivesThroughputTimeStatistics()
    {
        var stats = new CalculatorCaseDurations().Calculate(View());

        Assert.Equal(3, stats.SamleCount);
        Assert.Equal(TimeSpan.FromHours(38.0 / 3), stats.Mean);
        Assert.Equal(TimeSpan.FromHours(8), stats.Median);
        Assert.Equal(TimeSpan.FromHours(28), stats.Max);
        Assert.Equal(TimeSpan.FromHours(28), (TimeSpan)stats.Tables[0].Rows[2]["Value"]);
    }

    [Fact]
    public void VariantCalculatorCountsCasesAndAveragesTheirDurationPerVariant()
    {
        var output = new CalculatorCaseFrequencyByVariant().Calculate(View(c2RepeatsApprove: false));

        var first = output.Variants[0];
        Assert.Equal(2, first.Count);
        Assert.Equal(2.0 / 3, first.Percent, 6);
        Assert.Equal(TimeSpan.FromHours(18), first.AverageDuration);
        Assert.Equal(1.0, (double)output.Tables[0].Rows[1]["CumulativePercent"], 6);
    }

    [Fact]
    public void ReworkCalculatorEstimatesTheTimeARepetitionAdds()
    {
        var output = new CalculatorReworkGeneric().Calculate(View());

        var approve = output.ReworkStatsList.Single(s => s.Activity == "Approve");
        Assert.Equal(1, approve.NumberOfCasesWithRepetitions);
        Assert.Equal(1.0, approve.AverageRepetitionsPerCase);
        Assert.Equal(TimeSpan.FromHours(20), approve.AverageAddedTimePerRepetition);
        Assert.Equal(new[] { "C2" }, approve.CaseView.Rows.Select(c => c.CaseIdString));
        Assert.Equal(0, output.ReworkStatsList.Single(s => s.Activity == "Pay").NumberOfCasesWithRepetitions);
        Assert.Single(output.Tables[0].Rows);
    }

    [Fact]
    public void SingleValueCalculatorCountsTheCases()
    {
        var output = new CalculatorCaseCount().Calculate(View());

        Assert.True(output.HasSingleValue());
        Assert.Equal(3, (int)output.SingleValue);
    }

    [Fact]
    public void CasesByCategoryOverTimeCountsTheEventsOfEachActivityInTheMonth()
    {
        var output = new CalculatorCasesByCategoryOverTime
        {
            CategoryColumnName = "Activity", DateAttributeName = "Time", DateActivityName = "Create", Function = valdetor.Engine.SuperMath.EnumAggregateFunction.Count
        }.Calculate(View());

        var march = output.Tables[0].Rows[0];
        Assert.Equal(new object[] { 3.0, 3.0, 2.0, 1.0 }, new[] { "Create", "Approve", "Pay", "Reject" }.Select(a => march[a]));
    }

    [Fact]
    public void ResourcePerformanceOfAnEventResourceAggregatesItsCases()
    {
        // Team is an event attribute: team A works on C1 (lead 2 days, two events) and C2 (lead 1 day).
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("Lead", TypeEnum.TimeSpan);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn("Team", TypeEnum.String);
        log.EventTable.FinishTableSetup(3);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, days, events) in new[] { ("C1", 2, 2), ("C2", 1, 1) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("Lead", TimeSpan.FromDays(days));
            for (var i = 0; i < events; i++)
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", "Book");
                eventRow.SetValue("Time", Day.AddHours(i));
                eventRow.SetValue("Team", "A");
            }
        }
        log.FinishTables();

        var output = new CalculatorResourcePerformanceVsConformance { ResourceColumnName = "Team", PerformanceColumnName = "Lead", MinimumCaseCount = 1 }.Calculate(log.CaseView);

        Assert.Equal(TimeSpan.FromDays(1.5), output.GroupInfos.Single().Performance);
    }

    [Fact]
    public void EarlyPaymentsAverageTheEarlyPaymentsThatHaveADueDate()
    {
        var output = new CalculatorEarlyPayments().Calculate(Payables());

        var values = output.Tables[0].Rows.Cast<DataRow>().ToDictionary(r => (string)r["Name"], r => r["Value"]);
        Assert.Equal(2, values["Total number of invoices paid early"]);
        Assert.Equal(TimeSpan.FromDays(3), values["Average number of days early"]);
    }

    // Invoices I1 paid 2 days late, I2 paid 3 days early, I3 paid early without a due date, I4 unpaid.
    private static SuperCaseView Payables()
    {
        var log = new SuperLog { ProcessName = "AccountsPayable" };
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("DueDate", TypeEnum.DateTime);
        log.CaseTable.AddColumn("InvoicePaidDate", TypeEnum.DateTime);
        log.CaseTable.AddColumn("PaymentTimeliness", TypeEnum.Int64);
        log.CaseTable.AddColumn("Vendor", TypeEnum.String);
        log.CaseTable.AddColumn("Currency", TypeEnum.String);
        log.CaseTable.FinishTableSetup(4);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(4);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, due, paid, timeliness) in new (string, int?, int?, long?)[] { ("I1", 10, 12, 2), ("I2", 10, 7, -3), ("I3", null, 5, -1), ("I4", 10, null, null) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("Vendor", "Acme");
            caseRow.SetValue("Currency", "EUR");
            if (due.HasValue) caseRow.SetValue("DueDate", Day.AddDays(due.Value));
            if (paid.HasValue) caseRow.SetValue("InvoicePaidDate", Day.AddDays(paid.Value));
            if (timeliness.HasValue) caseRow.SetValue("PaymentTimeliness", timeliness.Value);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "VendorInvoice");
            eventRow.SetValue("Time", Day);
        }
        log.FinishTables();
        return log.CaseView;
    }

    [Fact]
    public void LatenessCountsThePaidInvoices()
    {
        var output = new CalculatorLateness().Calculate(Payables());

        Assert.Equal(("Paid invoices", 3), ((string)output.Tables[0].Rows[0]["Name"], (int)output.Tables[0].Rows[0]["Value"]));
        Assert.Equal(3, output.PaidInvoicesCaseView.Rows.Count);
    }

    [Fact]
    public void ReworkWhatIfWithoutAnyReworkSavesNothing()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.AddColumn("Change", TypeEnum.Boolean);
        log.EventTable.FinishTableSetup(1);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "PO1");
        var eventRow = log.GetNextEventRowForACase(caseRow);
        eventRow.SetValue("Activity", "Order");
        eventRow.SetValue("Time", Day);
        eventRow.SetValue("Change", false);
        log.FinishTables();

        var output = new CalculatorWhatIfRework().Calculate(log.CaseView);

        Assert.Equal(0.0, output.AfterStats.EstimatedReworkCost);
        Assert.Equal(0.0, output.Savings);
    }

    [Fact]
    public void WorkingCapitalWhatIfCountsAnInvoicePaidEarlyThatIsDueAfterTheWindow()
    {
        // Invoice I1 is paid on 20 February 2024 and due on 10 March; the window ends on 1 March, so
        // its amount of 29 counts against the 10 days from 20 to 29 February.
        var log = new SuperLog { ProcessName = "AccountsPayable" };
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("DueDate", TypeEnum.DateTime);
        log.CaseTable.AddColumn("InvoicePaidDate", TypeEnum.DateTime);
        log.CaseTable.AddColumn("PaymentTimeliness", TypeEnum.Int32);
        log.CaseTable.AddColumn("Amount", TypeEnum.Double);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(1);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "I1");
        caseRow.SetValue("DueDate", new DateTime(2024, 3, 10));
        caseRow.SetValue("InvoicePaidDate", new DateTime(2024, 2, 20));
        caseRow.SetValue("PaymentTimeliness", -19);
        caseRow.SetValue("Amount", 29.0);
        var eventRow = log.GetNextEventRowForACase(caseRow);
        eventRow.SetValue("Activity", "VendorInvoice");
        eventRow.SetValue("Time", new DateTime(2024, 3, 5));
        log.FinishTables();

        var output = new CalculatorWhatIfWorkingCapital
        {
            DueDateAttribute = "DueDate", InvoicePaidDateAttribute = "InvoicePaidDate", PaymentTimelinessAttribute = "PaymentTimeliness", TotalAmountValueBaseAttribute = "Amount"
        }.Calculate(log.CaseView);

        var february = output.Tables[0].Rows[11];
        Assert.Equal(new DateTime(2024, 2, 1), february["Month"]);
        Assert.Equal(-10.0, (double)february["WorkingCapitalBefore"], 6);
    }

    [Fact]
    public void DecisionTreeCausalColumnsTakeTheOutcomeFromTheFilteredCases()
    {
        var log = new SuperLog();
        foreach (var name in new[] { "CaseId", "A", "B", "C" })
            log.CaseTable.AddColumn(name, TypeEnum.String);
        log.CaseTable.FinishTableSetup(6);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(6);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        // B decides the outcome; A and C only lean towards it.
        var rows = new[] { ("a1", "b1", "c1"), ("a1", "b1", "c2"), ("a2", "b1", "c1"), ("a2", "b2", "c2"), ("a2", "b2", "c2"), ("a1", "b2", "c2") };
        for (int i = 0; i < rows.Length; i++)
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", "C" + i);
            caseRow.SetValue("A", rows[i].Item1);
            caseRow.SetValue("B", rows[i].Item2);
            caseRow.SetValue("C", rows[i].Item3);
            var eventRow = log.GetNextEventRowForACase(caseRow);
            eventRow.SetValue("Activity", "Create");
            eventRow.SetValue("Time", Day.AddHours(i));
        }
        log.FinishTables();
        var calculator = new CalculatorDecisionTree();
        calculator.FilterList.Add(new FilterAttribute { ColumnName = "B", CompareMethod = CompareMethodEnum.Equal, CompareValue = "b1" });

        Assert.Contains("B", calculator.GetCausalColumnNames(log.CaseView));
    }

    // One visit of an hour, booked and treated at the same time.
    private static SuperCaseView ChairView(DateTime start)
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("APPOINTMENT_TIME", TypeEnum.DateTime);
        log.CaseTable.AddColumn("SCHEDULED_DURATION_MINUTES", TypeEnum.Int32);
        log.CaseTable.AddColumn("CHECKIN_TIME", TypeEnum.DateTime);
        log.CaseTable.AddColumn("CHECKOUT_TIME", TypeEnum.DateTime);
        log.CaseTable.FinishTableSetup(1);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(1);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var caseRow = log.GetNextCase();
        caseRow.SetValue("CaseId", "V1");
        caseRow.SetValue("APPOINTMENT_TIME", start);
        caseRow.SetValue("SCHEDULED_DURATION_MINUTES", 60);
        caseRow.SetValue("CHECKIN_TIME", start);
        caseRow.SetValue("CHECKOUT_TIME", start.AddHours(1));
        var eventRow = log.GetNextEventRowForACase(caseRow);
        eventRow.SetValue("Activity", "Treatment");
        eventRow.SetValue("Time", start);
        log.FinishTables();
        return log.CaseView;
    }

    [Fact]
    public void ChairUsageWithoutCapacityGroupsInfersThemAgainForEachCaseView()
    {
        var calculator = new CalculatorChairUsage();
        calculator.Calculate(ChairView(Day.AddHours(9)));

        var second = calculator.Calculate(ChairView(Day.AddDays(1).AddHours(13)));

        Assert.Equal(TimeSpan.FromHours(13), Assert.Single(second.CapacityGroups).StartTime);
        Assert.Null(calculator.CapacityGroups);
    }
}
