using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.CalculatorViews.WhatIf.WorkingCapital;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.WhatIf;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Super.Components;

namespace valdetor.Tests.CalculatorViews;

public sealed class CalculatorWhatIfWorkingCapitalDisplayTests : BunitContext
{
    public CalculatorWhatIfWorkingCapitalDisplayTests()
    {
        Services.AddSingleton<ISessionBus>(new ComponentBus.ComponentBus());
        Services.AddSingleton(new MessageService(NullLogger<MessageService>.Instance));
        Services.AddSingleton(new SharedComponentData());
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // One accounts payable invoice, paid five days late.
    private static SuperLog InvoiceLog()
    {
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
        caseRow.SetValue("DueDate", new DateTime(2024, 2, 10));
        caseRow.SetValue("InvoicePaidDate", new DateTime(2024, 2, 15));
        caseRow.SetValue("PaymentTimeliness", 5);
        caseRow.SetValue("Amount", 100.0);
        var eventRow = log.GetNextEventRowForACase(caseRow);
        eventRow.SetValue("Activity", "VendorInvoice");
        eventRow.SetValue("Time", new DateTime(2024, 2, 1));
        log.FinishTables();
        return log;
    }

    [Fact]
    public void Panel_leaves_the_loading_view_after_its_block_runs_again()
    {
        var investigation = new ValdetorInvestigation("Invoices", InvoiceLog());
        var block = new CalculatorBlock("Working capital", new CalculatorWhatIfWorkingCapital
        {
            DueDateAttribute = "DueDate", InvoicePaidDateAttribute = "InvoicePaidDate", PaymentTimelinessAttribute = "PaymentTimeliness", TotalAmountValueBaseAttribute = "Amount"
        });
        investigation.AddBlock(block, false);
        investigation.MainNotebook.ExecuteAll();

        var cut = Render<CalculatorWhatIfWorkingCapitalDisplay>(p => p.Add(x => x.ExistingBlock, block));
        cut.WaitForAssertion(() => Assert.Contains("Working Capital Statistics", cut.Markup));

        investigation.MainNotebook.ExecuteAll();
        cut.Render();

        cut.WaitForAssertion(() => Assert.Contains("Working Capital Statistics", cut.Markup), TimeSpan.FromSeconds(5));
        Assert.DoesNotContain("Loading...", cut.Markup);
    }
}
