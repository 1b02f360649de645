using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.Lookup;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Types;

namespace valdetor.Tests.Enrichment;

public class LookupAndMclTests
{
    [Fact]
    public void RangeCategoryLabelsEachCaseWithTheFirstRangeThatHoldsItsValue()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Amount", TypeEnum.Double, false, SuperColumnType.Data, null, null, "Amount", DisplayFormatEnum.Number);
        log.CaseView.Rows[0].SetValue("Amount", 7.0);
        log.CaseView.Rows[1].SetValue("Amount", 500.0);
        var op = new OperatorCaseRangeCategory
        {
            AttributeName = "Amount",
            NewAttributeName = "Size",
            CategoryList =
            [
                new CategoryRangeItem { Name = "Low", CompareMethod1 = CompareMethodEnum.LessThan, Value1 = 10 },
                // 7 also lies in Mid, but Low comes first; 500 passes Mid's first bound only.
                new CategoryRangeItem { Name = "Mid", CompareMethod1 = CompareMethodEnum.GreaterThanOrEqual, Value1 = 5, CompareMethod2 = CompareMethodEnum.LessThan, Value2 = 100 },
                new CategoryRangeItem { Name = "High", CompareMethod1 = CompareMethodEnum.GreaterThanOrEqual, Value1 = 100 },
            ],
        };

        op.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal(new object[] { "Low", "High" }, log.CaseView.Rows.Select(c => c.GetValue("Size")));
    }

    [Fact]
    public void RangeCategoryLabelsADateTimeAttributeByItsTicks()
    {
        var log = EnrichmentNotebookTests.SmallLog();
        log.CaseTable.AddColumnLater("Due", TypeEnum.DateTime, false, SuperColumnType.Data, null, null, "Due", DisplayFormatEnum.ShortDate);
        log.CaseView.Rows[0].SetValue("Due", new DateTime(2024, 1, 10));
        log.CaseView.Rows[1].SetValue("Due", new DateTime(2024, 3, 10));
        var op = new OperatorCaseRangeCategory
        {
            AttributeName = "Due",
            NewAttributeName = "Quarter part",
            CategoryList =
            [
                new CategoryRangeItem { Name = "Early", CompareMethod1 = CompareMethodEnum.LessThan, Value1 = new DateTime(2024, 2, 1).Ticks },
                new CategoryRangeItem { Name = "Late", CompareMethod1 = CompareMethodEnum.GreaterThanOrEqual, Value1 = new DateTime(2024, 2, 1).Ticks },
            ],
        };

        op.Execute(log, Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal(new object[] { "Early", "Late" }, log.CaseView.Rows.Select(c => c.GetValue("Quarter part")));
    }

    [Fact]
    public void EnrichmentNotebookWrittenAsMclIsReadBackAndRun()
    {
        var notebook = new ValdetorEnrichmentNotebook { Name = "Prepare" };
        notebook.AddNewOperator(new OperatorRenameAtribute("Vendor", "Supplier"));
        notebook.AddNewOperator(new OperatorRemoveActivities { RemoveActivities = ["Reject"] });
        var mcl = MclWriter.SaveEnrichmentNotebook(notebook);

        var read = Assert.Single(new MclReader().CreateEnrichmentNotebooksFromMcl(mcl));
        var enrichment = new ValdetorEnrichment("Enrichment");
        enrichment.AddNotebook(read);
        var log = enrichment.Execute(EnrichmentNotebookTests.SmallLog(), new EnrichmentExecutionSettings());

        Assert.Equal("Prepare", read.Name);
        Assert.True(enrichment.Success);
        Assert.True(log.HasColumn("Supplier"));
        Assert.Equal(new[] { "Create|Approve|Pay", "Create" }, log.CaseView.Rows.Select(c => c.VariantFullString));
    }

    [Fact]
    public void FullDashboardMclCarriesTheInvestigationsPassedIn()
    {
        var investigation = new valdetor.Engine.Blocks.ValdetorInvestigation("Purchases", EnrichmentNotebookTests.SmallLog());

        var mcl = MclWriter.SaveDashboardFull(new valdetor.Engine.Blocks.ValdetorDashboard("Overview"), new[] { investigation });

        var config = Newtonsoft.Json.JsonConvert.DeserializeObject<MclConfiguration>(mcl)!;
        Assert.Equal("Purchases", Assert.Single(config.Investigations).Name);
    }

    [Fact]
    public void MclOfAnotherContentTypeIsRefusedAsAnEnrichmentNotebook()
    {
        var mcl = MclWriter.SaveToText(new MclConfiguration(MclContentType.Notebook));

        var error = Assert.Throws<ValdetorEngineException>(() => new MclReader().CreateEnrichmentNotebooksFromMcl(mcl));
        Assert.Contains("ContentType: Notebook", error.Message);
    }
}

public class ConformanceOperatorTests
{
    [Fact]
    public void ActivityOrderRuleFlagsTheCasesWhereTheSecondActivityDirectlyFollowsTheFirst()
    {
        var log = new OperatorConformanceActivityOrder { ActivityName1 = "Create", ActivityName2 = "Reject", RuleName = "Rejected at once" }
            .Execute(EnrichmentNotebookTests.SmallLog(), Guid.Empty, new EnrichmentExecutionSettings());

        Assert.Equal(new object[] { false, true }, log.CaseView.Rows.Select(c => c.GetValue("Rejected at once")));
        Assert.Equal(new object[] { false, true }, log.CaseView.Rows.Select(c => c.GetValue("Activity Order Issue")));
        Assert.True(log.GetColumn("Rejected at once").ConformanceIssue);
        var issue = log.ConformanceIssueList.GetByNames("Rejected at once", "Activity Order Issue");
        Assert.Equal((ConformanceIssueSourceEnum.Rule, SeverityEnum.Medium), (issue.Source, issue.Severity));
    }
}
