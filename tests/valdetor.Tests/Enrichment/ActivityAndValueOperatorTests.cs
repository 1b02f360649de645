using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Types;
using valdetor.SemanticKernel.Enrichment.Context;
using valdetor.SemanticKernel.Enrichment.Plugins;

namespace valdetor.Tests.Enrichment;

public class ActivityAndValueOperatorTests
{
    [Fact]
    public void BuilderPluginRenameActivityAndReplaceValueBlocksChangeTheLog()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        var notebook = new ValdetorEnrichmentNotebook { Name = "Prepare" };
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);
        var context = new EnrichmentContext();
        context.Initialize(enrichment, notebook, log.CaseView, "Purchases");
        var plugin = new EnrichmentBuilderPlugin(context);

        plugin.AddRenameActivity("Approve", "Approved");
        plugin.AddReplaceValue("Vendor", "Globex Ltd", "Globex");
        plugin.AddReplaceValue("Vendor", "ACME", "Acme");
        log = enrichment.Execute(log, new EnrichmentExecutionSettings());

        Assert.True(enrichment.Success);
        Assert.Equal(new[] { "Create|Approved|Pay", "Create|Reject" }, log.CaseView.Rows.Select(c => c.VariantFullString));
        Assert.DoesNotContain(log.CaseView.GetAllEvents(), e => e.Activity == "Approve");
        Assert.Equal(new[] { "ACME Corp", "ACME Corp", "ACME Corp", "Globex", "Globex" },
            log.CaseView.GetAllEvents().Select(e => e.GetValue("Vendor")));
    }

    [Fact]
    public void MissingActivityNameFailsAndUnknownAttributeWarns()
    {
        var notebook = new ValdetorEnrichmentNotebook();
        notebook.AddNewOperator(new OperatorRenameActivity { ActivityName = "Approve" });
        notebook.AddNewOperator(new ReplaceAttributeValue { AttributeName = "Region", OriginalValue = "EU", NewValue = "Europe" });
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(notebook);

        var log = enrichment.Execute(EnrichmentNotebookTests.SmallLog(), new EnrichmentExecutionSettings());

        Assert.False(enrichment.ExecuteResults[0].Success);
        Assert.Equal("NewActivityName is empty", enrichment.ExecuteResults[0].ErrorText);
        Assert.Equal("!log.HasColumn(Region)", enrichment.ExecuteResults[1].WarningText);
        Assert.Contains(log.CaseView.GetAllEvents(), e => e.Activity == "Approve");
    }

    [Fact]
    public void RangeCategoriesLabelTheMedianNormalWhenMostValuesAreEqual()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.EventTable.AddColumnLater("Amount", TypeEnum.Double, false, SuperColumnType.Calculated, null, null, "Amount", DisplayFormatEnum.Number);
        var events = log.CaseView.GetAllEvents().ToList();
        double[] amounts = [5, 5, 5, 1, 9];
        for (int i = 0; i < events.Count; i++)
            events[i].SetValue("Amount", amounts[i]);

        new OperatorAttributeRangeCategories { AttributeName = "Amount", NewAttributeName = "Band" }.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal(new[] { "Normal", "Normal", "Normal", "Fast", "Extreme" }, events.Select(e => e.GetValue("Band")));
    }
}
