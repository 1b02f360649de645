using System.IO;
using valdetor.Engine.Enrichment.AutoML;

namespace valdetor.Tests.Enrichment;

public class AutoMLReportTests
{
    [Fact]
    public void SavedReportEncodesTheResultAndAFailedRunShowsItsError()
    {
        var result = new AutoMLTrainingResult
        {
            Success = true,
            TargetActivity = "Pay <late>",
            BestAlgorithmName = "FastTree",
            ClassificationF1 = 0.875,
            AlgorithmResults = [new AlgorithmComparisonResult { AlgorithmName = "FastTree", BestF1Score = 0.875, IsWinner = true }],
            TrainingTimestamp = new DateTime(2024, 5, 6, 9, 30, 0),
        };
        var path = Path.Combine(Path.GetTempPath(), AutoMLReportGenerator.GetDefaultFilename(result, "AutoML_Report"));
        try
        {
            result.SaveHtmlReport(path, "Invoices");

            Assert.EndsWith("AutoML_Report_Pay__late__20240506_093000.html", path);
            var html = File.ReadAllText(path);
            Assert.Equal(html, result.ReportHtml);
            Assert.Contains("Pay &lt;late&gt;", html);
            Assert.Contains("<tr class=\"winner\"><td>FastTree</td><td>87.5 %</td>", html);
        }
        finally { File.Delete(path); }

        Assert.Contains("Training failed: no cases", AutoMLTrainingResult.Fail("no cases").ToHtmlSummary());
    }
}
