using valdetor.Engine.Enrichment.MlStudio;

namespace valdetor.Tests.Enrichment;

public class MlStudioTests
{
    // A generated table: the label is mostly "Late" when the numeric feature is above 0.5; the
    // noise keeps the leakage guard from taking the feature for a copy of the label.
    private static MlStudioDataset Table(int rows, bool withFeatures = true)
    {
        var random = new Random(7);
        var list = new List<MlStudioRow>();
        for (int i = 0; i < rows; i++)
        {
            var x = random.NextDouble();
            list.Add(new MlStudioRow
            {
                Numeric = withFeatures ? [x] : [],
                Categorical = withFeatures ? [i % 2 == 0 ? "North" : "South"] : [],
                Label = x + (random.NextDouble() - 0.5) * 0.3 > 0.5 ? "Late" : "OnTime",
            });
        }
        return new MlStudioDataset
        {
            Task = MlStudioTaskType.Binary,
            TargetName = "Outcome",
            NumericColumns = withFeatures ? [new MlStudioFeatureColumn { Name = "Delay", IsNumeric = true }] : [],
            CategoricalColumns = withFeatures ? [new MlStudioFeatureColumn { Name = "Region", IsNumeric = false }] : [],
            Rows = list,
        };
    }

    [Fact]
    public void TrainingAndScoringOnAGeneratedTablePredictsTheLabels()
    {
        var dataset = Table(200);

        var scored = MlStudioScorer.ScoreAll(dataset, "FastTree");

        Assert.Equal(200, scored.Length);
        var hits = scored.Zip(dataset.Rows).Count(p => p.First.PredictedLabel == p.Second.Label);
        Assert.True(hits >= 170, $"{hits} of 200 predicted right");
        Assert.All(scored, s => Assert.InRange(s.Confidence, 0.0, 1.0));

        var evaluation = MlStudioAutoMl.EvaluateQuick(dataset, new MlStudioOptions(), CancellationToken.None);
        Assert.False(evaluation.Skipped, evaluation.SkipReason);
        Assert.Equal(200, evaluation.TrainRows + evaluation.TestRows);
        Assert.Equal(0, evaluation.LeakageExclusions);
        Assert.True(evaluation.PrimaryScore > 0.8, $"AUC {evaluation.PrimaryScore}");
        Assert.True(evaluation.Accuracy > evaluation.BaselineAccuracy);
    }

    [Fact]
    public void MultiClassScoringPredictsEachClassOfTheTable()
    {
        var table = Table(200);
        var dataset = new MlStudioDataset
        {
            Task = MlStudioTaskType.MultiClass,
            TargetName = table.TargetName,
            NumericColumns = table.NumericColumns,
            CategoricalColumns = table.CategoricalColumns,
            Rows = table.Rows.Select(r => new MlStudioRow { Numeric = r.Numeric, Categorical = r.Categorical, Label = r.Numeric[0] < 0.3 ? "Early" : r.Label }).ToList(),
        };

        var scored = MlStudioScorer.ScoreAll(dataset);

        Assert.Equal(["Early", "Late", "OnTime"], scored.Select(s => s.PredictedLabel).Distinct().Order());
        var hits = scored.Zip(dataset.Rows).Count(p => p.First.PredictedLabel == p.Second.Label);
        Assert.True(hits >= 170, $"{hits} of 200 predicted right");
    }

    [Fact]
    public void QuickEvaluationWithoutFeaturesIsSkippedWithItsReason()
    {
        var evaluation = MlStudioAutoMl.EvaluateQuick(Table(40, withFeatures: false), new MlStudioOptions(), CancellationToken.None);

        Assert.True(evaluation.Skipped);
        Assert.Equal("No feature columns are available at this step.", evaluation.SkipReason);
        Assert.Null(evaluation.PrimaryScore);
    }
}
