using valdetor.Engine.Enrichment.MlStudio;

namespace valdetor.Tests.Enrichment;

public class MlStudioModelScorerTests
{
    // The label is "Late" when the delay is above 0.5 and the region is not "Quiet", with noise;
    // a multi-class table labels a delay below 0.3 "Early".
    private static MlStudioDataset Table(int rows, int seed, MlStudioTaskType task = MlStudioTaskType.Binary)
    {
        var random = new Random(seed);
        var list = new List<MlStudioRow>();
        for (int i = 0; i < rows; i++)
        {
            var x = random.NextDouble();
            var region = (i % 3) switch { 0 => "North", 1 => "South", _ => "Quiet" };
            list.Add(new MlStudioRow
            {
                Numeric = [x],
                Categorical = [region],
                Label = region != "Quiet" && x + (random.NextDouble() - 0.5) * 0.2 > 0.5 ? "Late" : task == MlStudioTaskType.MultiClass && x < 0.3 ? "Early" : "OnTime",
            });
        }
        return new MlStudioDataset
        {
            Task = task,
            TargetName = "Outcome",
            NumericColumns = [new MlStudioFeatureColumn { Name = "Delay", IsNumeric = true }],
            CategoricalColumns = [new MlStudioFeatureColumn { Name = "Region", IsNumeric = false }],
            Rows = list,
        };
    }

    private static MlStudioResult Train(MlStudioTaskType task = MlStudioTaskType.Binary) => MlStudioAutoMl.Run(Table(120, 3, task),
        new MlStudioOptions { TimeBudget = TimeSpan.FromSeconds(1), PerFamilyTimeBudget = TimeSpan.FromSeconds(1), CvFolds = 2, GridIterations = 10, CheckpointLadder = [10] },
        null, CancellationToken.None);

    [Fact]
    public void TrainedModelScoresNewRowsWithItsOwnFeaturization()
    {
        var trained = Train();
        Assert.True(trained.Success, trained.ErrorMessage);
        var fresh = Table(60, 11);

        var scored = MlStudioModelScorer.Score(MlStudioTaskType.Binary,
            MlStudioModelPackage.Unpack(MlStudioModelPackage.Pack(trained.ModelBytes!)), trained.FeaturizationSpec!, fresh);

        Assert.Equal(60, scored.Length);
        var hits = scored.Zip(fresh.Rows).Count(p => p.First.PredictedLabel == p.Second.Label);
        Assert.True(hits >= 48, $"{hits} of 60 predicted right");
        Assert.All(scored, s => Assert.InRange(s.Confidence, 0.0, 1.0));
    }

    [Fact]
    public void MultiClassModelPredictsTheClassesOfItsRows()
    {
        var trained = Train(MlStudioTaskType.MultiClass);
        Assert.True(trained.Success, trained.ErrorMessage);

        var fresh = Table(60, 11, MlStudioTaskType.MultiClass);

        var scored = MlStudioModelScorer.Score(MlStudioTaskType.MultiClass, trained.ModelBytes!, trained.FeaturizationSpec!, fresh);

        Assert.Equal(["Early", "Late", "OnTime"], scored.Select(s => s.PredictedLabel).Distinct().Order());
        var hits = scored.Zip(fresh.Rows).Count(p => p.First.PredictedLabel == p.Second.Label);
        Assert.True(hits >= 48, $"{hits} of 60 predicted right");
    }

    [Fact]
    public void UnreadableModelOrMismatchedSpecIsRefused()
    {
        var spec = new MlStudioFeaturizationSpec { NumericColumnNames = ["Delay"], NumericMeans = [0], NumericStdDevs = [1], TotalWidth = 1 };
        Assert.Throws<InvalidOperationException>(() =>
            MlStudioModelScorer.Score(MlStudioTaskType.Binary, [1, 2, 3], spec, Table(5, 1)));

        spec.TotalWidth = 4;
        var error = Assert.Throws<InvalidOperationException>(() =>
            MlStudioModelScorer.Score(MlStudioTaskType.Binary, [1, 2, 3], spec, Table(5, 1)));
        Assert.Contains("describes 1 features but the model expects 4", error.Message);
    }
}
