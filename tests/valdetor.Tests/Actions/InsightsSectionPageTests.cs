using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Studio.ActionSteps.Insights;

namespace valdetor.Tests.Actions;

/// <summary>
/// The section pages of the insights HTML report, laid out by the shipped section specifications
/// (Insights/Specifications beside the library) from the figures a section's notebook gives.
/// </summary>
public class InsightsSectionPageTests
{
    [Fact]
    public async Task AComputedSectionGetsItsPageFromItsSpecification_AndASkippedSectionNone()
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        investigation.AddBlock(new CalculatorBlock("Dataset Information", new CalculatorDataInformation()), false);
        investigation.MainNotebook.ExecuteAll();
        var notebook = new InsightsReportBuilder().ExtractNotebookResults(investigation.MainNotebook, true, "Basic Statistics", 1);
        var sections = InsightsSectionDefinition.GetEnabledSections(hasResource: false);
        var quality = new InsightsReportBuilder().BuildSectionResult(sections[0], Guid.NewGuid(), "x", new() { notebook }, 1);
        var resource = sections.Single(s => s.RuntimeSkipped);
        var skipped = InsightsSectionResult.CreateSkipped(resource, Guid.NewGuid(), "x", resource.RuntimeSkipReason!);

        var html = (await new InsightsReportGenerationService().GenerateReportAsync(new() { quality, skipped },
            new InsightsReportOptions { DatasetName = "Purchases", ProjectName = "Procurement", BaseUrl = "http://127.0.0.1" })).UserHtml!;

        Assert.Equal(12, SpecificationLoader.LoadAllSpecs().Count);
        Assert.Contains("id=\"section-1\"", html);
        var page = html[html.IndexOf("id=\"section-1\"")..html.IndexOf("<div class=\"data-sources-section\"")];
        Assert.Contains("<h2>Event Log Quality</h2>", page);
        // The spec's metrics, read from the Dataset Information block: 3 cases, 8 events.
        Assert.Matches(@"<h4>Total Cases</h4>\s*</div>\s*<div class=""metric-value"">3 ", page);
        Assert.Matches(@"<h4>Total Events</h4>\s*</div>\s*<div class=""metric-value"">8 ", page);
        Assert.DoesNotContain("id=\"section-9\"", html);
    }
}
