using valdetor.Engine.FilterAndCalculator.Calculators.Procurement;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Tests.FilterAndCalculator;

public class ThreeWayMatchTests
{
    // P1 matches on value and quantity; P2 is invoiced 120 for an order and receipt of 100; P3 has
    // no invoice. Events carry Quantity_Activity and TotalLineValue_Activity unless left out.
    internal static SuperCaseView View(bool withValueColumns = true)
    {
        var rows = new (string Case, string Activity, double Quantity, double Value)[]
        {
            ("P1", "CreatePurchaseOrderLine", 5, 100), ("P1", "ReceivePurchaseOrderLine", 5, 100), ("P1", "PostInvoiceLine", 5, 100),
            ("P2", "CreatePurchaseOrderLine", 5, 100), ("P2", "ReceivePurchaseOrderLine", 5, 100), ("P2", "PostInvoiceLine", 5, 120),
            ("P3", "CreatePurchaseOrderLine", 1, 50), ("P3", "ReceivePurchaseOrderLine", 1, 50),
        };
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.FinishTableSetup(3);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        if (withValueColumns)
        {
            log.EventTable.AddColumn("Quantity_Activity", TypeEnum.Double);
            log.EventTable.AddColumn("TotalLineValue_Activity", TypeEnum.Double);
        }
        log.EventTable.FinishTableSetup(rows.Length);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        var cases = new Dictionary<string, SuperCaseRow>();
        int hour = 0;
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
            eventRow.SetValue("Time", new DateTime(2024, 4, 1).AddHours(hour++));
            if (withValueColumns)
            {
                eventRow.SetValue("Quantity_Activity", row.Quantity);
                eventRow.SetValue("TotalLineValue_Activity", row.Value);
            }
        }
        log.FinishTables();
        return log.CaseView;
    }

    [Fact]
    public void ThreeWayMatchFindsTheInvoiceThatDiffersFromOrderAndReceipt()
    {
        var result = new CalculatorPurchaseOrder3WayMatch().Calculate(View());

        Assert.True(result.Result.IsOk);
        var wrong = Assert.Single(result.WrongValues);
        Assert.Equal("P2", wrong.CaseRow.CaseIdString);
        Assert.Equal(ThreeWayCompareEnum.ActivityWrong3, wrong.WrongIndex);
        Assert.Equal(20, wrong.WrongValue);
        Assert.Empty(result.WrongQuantities);
        var summary = result.SummaryValues[(int)ThreeWayCompareEnum.ActivityWrong3];
        Assert.Equal((1, 120.0), (summary.Count, summary.AbsSummaryInvoice));
        Assert.Equal("Wrong PostInvoiceLine", result.Tables[0].Rows[2][0]);
    }

    [Fact]
    public void ThreeWayMatchWithoutTheValueColumnsReturnsItsValidationMessage()
    {
        var result = new CalculatorPurchaseOrder3WayMatch().Calculate(View(withValueColumns: false));

        Assert.False(result.Result.IsOk);
        Assert.Contains("No activity attribute called: Quantity_Activity", result.Result.MessageList);
        Assert.Contains("No activity attribute called: TotalLineValue_Activity", result.Result.MessageList);
        Assert.Null(result.WrongValues);
    }
}
