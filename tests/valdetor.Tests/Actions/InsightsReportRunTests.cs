using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.Info;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Studio.ActionSteps.Insights;

namespace valdetor.Tests.Actions;

public class InsightsReportRunTests
{
    private static readonly InsightsSectionDefinition Quality = new()
    {
        SectionType = InsightsSectionType.EventLogQuality, Name = "EventLogQuality", DisplayName = "Event Log Quality", TemplateNames = { "Basic Statistics" }
    };

    private static InsightsNotebookResult Run(params CalculatorBlock[] blocks)
    {
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        foreach (var block in blocks)
        {
            investigation.AddBlock(block, false);
        }
        investigation.MainNotebook.ExecuteAll();
        return new InsightsReportBuilder().ExtractNotebookResults(investigation.MainNotebook, true, "Basic Statistics", 12);
    }

    [Fact]
    public async Task AnInsightsReportOnASmallLogGivesItsSectionsAndMetricsAndRendersToHtmlAndPdf()
    {
        // The PDF is printed by Debian's chromium (installed by .ci/run), found on the PATH.
        PlaywrightLaunch.ChromiumExecutablePath ??= Environment.GetEnvironmentVariable("PATH")!.Split(':').Select(d => Path.Combine(d, "chromium")).FirstOrDefault(File.Exists);
        var notebook = Run(new CalculatorBlock("Dataset Information", new CalculatorDataInformation()), new CalculatorBlock("Cases", new CalculatorCaseCount()));
        var section = new InsightsReportBuilder().BuildSectionResult(Quality, Guid.NewGuid(), "Purchases - AI Insights", new() { notebook }, 40);
        var skipped = InsightsSectionResult.CreateSkipped(Quality, Guid.NewGuid(), "x", "no resource");

        var output = await new InsightsReportGenerationService().GenerateReportAsync(new() { section, skipped },
            new InsightsReportOptions { DatasetName = "Purchases", ProjectName = "Procurement", BaseUrl = "http://127.0.0.1", GeneratePowerPoint = true, GeneratePdf = true });

        Assert.Equal(InsightsSectionStatus.Complete, section.Status);
        Assert.Equal(new[] { "CalculatorDataInformation", "CalculatorCaseCount" }, notebook.BlockResults.Select(b => b.OperatorName));
        Assert.Equal(3, section.KeyMetrics["Total Case Count"]);
        Assert.Equal(8, section.KeyMetrics["Total Activity Count"]);
        Assert.Equal(29 * 3600.0, section.KeyMetrics["Dataset Timespan"]);
        Assert.Equal(3, section.KeyMetrics["Cases"]);
        // The executive summary reads the section's figures: 3 cases, 8 events, mean case time (8h + 28h + 2h) / 3.
        var html = output.UserHtml!;
        Assert.Matches(@">3</div>\s*<div class=""metric-label"">Total Cases<", html);
        Assert.Contains("each case takes 12h 40m to complete", html);
        Assert.Contains($"http://127.0.0.1/analysis/{notebook.NotebookId}/block/{notebook.BlockResults[0].BlockId}", html);
        // The deck: title, overview, one slide per completed section, recommendations.
        using var deck = DocumentFormat.OpenXml.Packaging.PresentationDocument.Open(new MemoryStream(output.PowerPointBytes!), false);
        var slides = deck.PresentationPart!.SlideParts.Select(s => s.Slide.InnerText).ToList();
        Assert.Equal(4, slides.Count);
        Assert.Contains(slides, s => s.StartsWith("Event Log Quality"));
        Assert.Contains(slides, s => s.Contains("1 of 2 sections complete"));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(output.PdfBytes!, 0, 4));
    }

    [Fact]
    public void AFailedBlockMakesTheSectionPartialAndNamesTheNotebook()
    {
        var good = Run(new CalculatorBlock("Cases", new CalculatorCaseCount()));
        var bad = Run(new CalculatorBlock { Title = "Nothing" });
        bad.TemplateName = "Rework";

        var partial = new InsightsReportBuilder().BuildSectionResult(Quality, Guid.NewGuid(), "x", new() { good, bad }, 1);
        var failed = new InsightsReportBuilder().BuildSectionResult(Quality, Guid.NewGuid(), "x", new() { bad }, 1);

        Assert.False(bad.Success);
        Assert.Equal(InsightsSectionStatus.Partial, partial.Status);
        Assert.StartsWith("Rework: ", partial.ErrorMessage);
        Assert.Equal(InsightsSectionStatus.Error, failed.Status);
        Assert.False(failed.KeyMetrics.ContainsKey("Nothing"));
    }
}
