using valdetor.Studio.ActionSteps.AIReports.Grc;
using valdetor.Studio.ActionSteps.AIReports.Sop;
using valdetor.Studio.ActionSteps.Insights;

namespace valdetor.Tests.Actions;

public class InsightsReportTests
{
    private static readonly Guid NotebookId = Guid.NewGuid();
    private static readonly Guid BlockId = Guid.NewGuid();

    // One notebook of the "Event Log Quality" section as a run leaves it: a Data Information block.
    private static InsightsSectionResult SmallLogSection() => new()
    {
        SectionType = InsightsSectionType.EventLogQuality,
        Status = InsightsSectionStatus.Complete,
        NotebookResults =
        {
            new InsightsNotebookResult
            {
                NotebookId = NotebookId, Name = "Basic Statistics", Success = true,
                BlockResults =
                {
                    new InsightsBlockResult
                    {
                        BlockId = BlockId, Title = "Dataset Information", OperatorName = "CalculatorDataInformation", Success = true,
                        TableData = new() { ["Total Case Count"] = 3, ["Dataset Timespan"] = 2592000.0, ["Duplicate Events"] = 0 }
                    }
                }
            }
        }
    };

    private static MetricSpec Metric(string id, string calculator, string dataType = "integer", bool newCalculator = false, object? example = null) => new()
    {
        Id = id, Name = id, DataType = dataType, Example = example,
        Source = new MetricSource { Calculator = calculator, NeedsNewCalculator = newCalculator }
    };

    [Fact]
    public void SectionMetricsAreReadFromTheBlocksOfASmallLog()
    {
        var spec = new InsightsSectionSpec
        {
            SectionType = "EventLogQuality",
            Metrics =
            {
                Metric("total_case_count", "CalculatorDataInformation"),
                Metric("data_span_days", "CalculatorDataInformation", "decimal"),
                Metric("duplicate_events", "CalculatorDataInformation"),
                Metric("variant_count", "CalculatorVariants"),
                Metric("sla_breaches", "CalculatorSla", newCalculator: true)
            }
        };

        var metrics = new MetricExtractor().ExtractMetrics(spec, SmallLogSection());

        Assert.Equal(new object?[] { 3, 30.0, 0 }, metrics.Take(3).Select(m => m.Value));
        Assert.Equal("30 days", metrics[1].FormattedValue);
        Assert.All(metrics.Take(3), m => Assert.Equal((BlockId, NotebookId, "Dataset Information"), (m.BlockId!.Value, m.NotebookId!.Value, m.CalculatorName)));
        Assert.False(metrics[3].IsAvailable);
        Assert.Equal("Calculator block not found in results", metrics[3].UnavailableReason);
        Assert.Equal("Requires new calculator to be implemented", metrics[4].UnavailableReason);
    }

    [Fact]
    public void ExamplesStandInOnlyWhenFallbackIsOn()
    {
        var spec = new InsightsSectionSpec { Metrics = { Metric("variant_count", "CalculatorVariants", example: 12) } };

        Assert.False(new MetricExtractor().ExtractMetrics(spec, SmallLogSection())[0].IsAvailable);
        var fallback = new MetricExtractor { UseFallbackExamples = true }.ExtractMetrics(spec, SmallLogSection())[0];
        Assert.True(fallback.IsAvailable);
        Assert.Equal(12, fallback.Value);
    }

    [Fact]
    public void SelfLoopsAreCountedFromDirectFollowsPairsWithATotalColumn()
    {
        var section = new InsightsSectionResult
        {
            NotebookResults =
            {
                new InsightsNotebookResult
                {
                    BlockResults =
                    {
                        new InsightsBlockResult
                        {
                            OperatorName = "CalculatorDirectFollows", Success = true,
                            TableRows = new() { new() { ["From"] = "Check", ["To"] = "Check", ["Total"] = 4 }, new() { ["From"] = "Check", ["To"] = "Pay", ["Total"] = 3 } }
                        }
                    }
                }
            }
        };
        var spec = new InsightsSectionSpec { Metrics = { Metric("self_loops", "CalculatorDirectFollows") } };

        Assert.Equal(1, new MetricExtractor().ExtractMetrics(spec, section)[0].Value);
    }

    [Fact]
    public void SectionResultKeepsItsNarrativeAndChartsThroughJson()
    {
        var section = SmallLogSection();
        section.SetNarrative(new SectionNarrative { Summary = "Three cases over thirty days." });
        section.SetCharts(new SectionCharts { ChartImages = { new InsightsChartImage { ChartId = "c1" } } });

        var back = InsightsSectionResult.FromJson(Newtonsoft.Json.JsonConvert.SerializeObject(section))!;

        Assert.Equal(InsightsSectionStatus.Complete, back.Status);
        Assert.Equal("Three cases over thirty days.", back.GetNarrative()!.Summary);
        Assert.Equal("c1", back.GetCharts()!.ChartImages.Single().ChartId);
        Assert.Equal("Dataset Information", back.NotebookResults.Single().BlockResults.Single().Title);
        Assert.Null(InsightsSectionResult.FromJson("not json"));
    }

    [Fact]
    public void GrcReportRatesControlsByTheirViolationShare()
    {
        var controls = new List<GrcControlResult>
        {
            new() { ControlName = "Approval skipped", TotalCases = 4, ViolationCount = 1, Category = GrcControlCategory.SequencePolicy },
            new() { ControlName = "Late payment", TotalCases = 40, ViolationCount = 1, Category = GrcControlCategory.TimeSla },
            new() { ControlName = "Four eyes", TotalCases = 4, ViolationCount = 0, Category = GrcControlCategory.UserRole }
        };
        var summary = new GrcReportSummary { TotalControls = 3, ControlsWithViolations = 2, TotalViolations = 2, OverallComplianceRate = 0.9, RiskLevel = "High" };

        var html = new GrcHtmlGenerator().GenerateHtml("Purchases", "Audit", controls, summary, "Two controls fail.", new List<string>(),
            new List<GrcCategoryAnalysis>(), new GrcProcessDriftAnalysis(), new List<GrcConsolidatedCaseViolation>());

        Assert.Equal(new[] { GrcSeverity.Critical, GrcSeverity.Low, GrcSeverity.None }, controls.Select(c => c.Severity));
        Assert.Equal(75, controls[0].ComplianceRate);
        Assert.Contains("severity-critical\">Critical", html);
        Assert.Contains("Approval skipped", html);
    }

    [Fact]
    public void SopContentIsReadFromAFencedLlmAnswer()
    {
        var activities = new List<SopActivity> { new() { Name = "Approve", Frequency = 3, AverageDuration = TimeSpan.FromMinutes(20) } };
        var json = "```json\n{\"purposeAndScope\":\"Buy goods\",\"definitions\":[{\"term\":\"PO\",\"definition\":\"Purchase order\"}]," +
                   "\"activityDetails\":{\"Approve\":{\"description\":\"Check the PO\",\"proceduralSteps\":[\"Open\",\"Sign\"]}}}\n```";

        var content = SopPrompts.ParseResponse(json, activities);

        Assert.Equal("Buy goods", content.PurposeAndScope);
        Assert.Equal("Purchase order", content.Definitions.Single().Definition);
        Assert.Equal(new[] { "Open", "Sign" }, content.ActivityDetails["Approve"].ProceduralSteps);
    }
}
