using System.IO;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.AutoML;
using valdetor.Engine.Enrichment.AutoML.Algorithms;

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

    // The label follows the second activity's flag, so the classes separate cleanly.
    private static List<ActivityPredictionSample> Samples(int count, int start) => Enumerable.Range(start, count).Select(i => new ActivityPredictionSample
    {
        ElapsedTimeSeconds = i * 60, EventCount = 1 + i % 3, HourOfDay = i % 24, DayOfWeek = i % 7,
        ActivityOneHot = [1, i % 2, 0], ActivityCounts = [1, i % 2, 0], TimeSinceFirstOccurrence = [i * 60, 0, 0],
        NumericCaseFeatures = [i % 5], CategoricalCaseFeatures = [0],
        ClassificationLabel = i % 2 == 1, TimeUntilTargetSeconds = i % 2 == 1 ? 600 + i * 10 : 0,
    }).ToList();

    [Fact]
    public void FastForestTrainsAndScoresItsTestSamples()
    {
        var predictor = new FastForestPredictor();

        var result = predictor.Train(Samples(60, 0), Samples(20, 60), ["Create", "Approve", "Pay"], predictor.GetDefaultConfig(), 1, 1);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.True(result.ClassificationAccuracy > 0.9, $"accuracy {result.ClassificationAccuracy}");
    }
}
