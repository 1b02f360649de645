/*
 * Searches for the best ML.NET model for a binary, multi-class or regression target over a tabular
 * dataset, and also offers a one-model quick estimate. Rows are split into train and hold-out,
 * passed through a leakage guard, projected onto up to four provenance-based feature sets,
 * standardised and one-hot encoded from training statistics, and loaded into ML.NET views. The
 * nested GridSearch cross-validates a seeded sample of hyperparameter settings per trainer family:
 * first one setting for every family and feature set, then the rest while the run-wide and
 * per-family time budgets last. Scores feed a family leaderboard, a grid of cells and an overall
 * best, which is refit on all training rows, scored on the hold-out, serialised and explained by
 * correlation-based drivers. Each newly scored configuration is appended to a checkpoint that can
 * be handed back to resume the search.
 */
using System.Globalization;
using Microsoft.ML;
using Microsoft.ML.Calibrators;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers;
using Microsoft.ML.Trainers.FastTree;
using Microsoft.ML.Trainers.LightGbm;
using Serilog;

namespace valdetor.Engine.Enrichment.MlStudio
{
	public static class MlStudioAutoMl
	{
		/// <summary>
		/// One ML.NET input row. SchemaDefinition.Create reads these property names as the column
		/// names Features, BinaryLabel, MultiLabel and FloatLabel that every trainer and evaluator
		/// in this file refers to by string. All three label columns exist in every view, but each
		/// task fills and reads only its own and leaves the others at their defaults.
		/// </summary>
		private class MlRow
		{
			/// <summary>
			/// Holds FeatureEncoding.TotalWidth floats; the Build*Schema methods pin the column to
			/// that length, because an array property alone gives ML.NET no fixed vector size.
			/// </summary>
			public float[] Features { get; set; } = Array.Empty<float>();

			public bool BinaryLabel { get; set; }

			public uint MultiLabel { get; set; }

			public float FloatLabel { get; set; }
		}

		/// <summary>
		/// Statistics fitted on training rows that turn a row into a float vector: per numeric
		/// column a mean, used both to fill NaN and to centre, and a standard deviation used for
		/// scaling; per categorical column its most frequent values. TotalWidth is the numeric
		/// count plus each vocabulary length plus one overflow slot per categorical column.
		/// </summary>
		private class FeatureEncoding
		{
			public required double[] NumericMeans { get; init; }
			public required double[] NumericStdDevs { get; init; }
			public required List<string[]> CategoricalVocabs { get; init; }
			public required int TotalWidth { get; init; }
		}

		/// <summary>
		/// Outcome of one fit at one iteration count: the task's primary score on the train and
		/// test views, a loss of one minus that score (clamped for regression), the test-side
		/// metric dictionary and the fitted model.
		/// </summary>
		private class EvalResult
		{
			public required double TrainScore { get; init; }
			public required double TestScore { get; init; }
			public required double TrainLoss { get; init; }
			public required double TestLoss { get; init; }
			public required Dictionary<string, double> Metrics { get; init; }
			public required ITransformer Model { get; init; }
		}

		/// <summary>
		/// Signature shared by EvalBinaryAt, EvalMultiClassAt and EvalRegressionAt, so the search
		/// can fit and score any task through TaskViews.Eval without switching on the task again.
		/// </summary>
		private delegate EvalResult EvalDelegate(MLContext ctx, IDataView trainView, IDataView testView, int iters, FitFactory factory);

		/// <summary>
		/// Builds and fits one trainer on a view. The int is the iteration count the caller asks
		/// for, which lets the same setting be refit at different rungs of the learning curve;
		/// factories for trainers without an iteration parameter ignore it.
		/// </summary>
		private delegate ITransformer FitFactory(MLContext ctx, IDataView trainView, int iters);

		/// <summary>
		/// One candidate setting. Label is shown in results and is also part of the checkpoint key,
		/// so two settings of one family sharing a label would be treated as one when restoring.
		/// Iterations null means the search uses MlStudioOptions.GridIterations; Capacity stays 0
		/// for settings without a tree or iteration grid and drives the order Sample produces.
		/// </summary>
		private sealed class HyperSetting
		{
			public required string Label { get; init; }
			public required FitFactory Factory { get; init; }
			public int? Iterations { get; init; }
			public int Capacity { get; init; }
		}

		/// <summary>
		/// A trainer family: its display name, whether its factory honours the iteration argument
		/// (FitWinnerModel and BuildWinnerCurve use the winning count when it does and 100 when it
		/// does not), and its settings after sampling and ordering.
		/// </summary>
		private sealed class TrainerDef
		{
			public required string Name { get; init; }
			public required bool HasIterKnob { get; init; }
			public required IReadOnlyList<HyperSetting> Hyper { get; init; }
		}

		/// <summary>
		/// A feature subset as positions into the full dataset's NumericColumns and
		/// CategoricalColumns, in the ascending order SelectIndices produces.
		/// </summary>
		private sealed class FeatureSetDef
		{
			public required string Name { get; init; }
			public required int[] NumericIndices { get; init; }
			public required int[] CategoricalIndices { get; init; }
		}

		/// <summary>
		/// Full train and hold-out views for one feature set, encoded with that set's encoding over
		/// all its training rows, plus the task's evaluator. The views serve only the winner's
		/// refit and learning curve, while Eval is also what cross-validation calls on per-fold
		/// views.
		/// </summary>
		private sealed class TaskViews
		{
			public required IDataView TrainView { get; init; }
			public required IDataView TestView { get; init; }
			public required EvalDelegate Eval { get; init; }
		}

		/// <summary>
		/// Aggregate of a cross-validated configuration: mean and sample standard deviation of the
		/// fold test scores, mean fold train score, per-metric fold averages and the number of
		/// folds that produced a result.
		/// </summary>
		private sealed class CvScore
		{
			public required double Mean { get; init; }
			public required double Std { get; init; }
			public required double TrainMean { get; init; }
			public required Dictionary<string, double> Metrics { get; init; }
			public required int FoldsUsed { get; init; }
		}

		/// <summary>
		/// Everything computed once per feature set before the search starts, so the many
		/// configurations scored on it reuse the same projection, encoding and views.
		/// </summary>
		private sealed class PreparedFeatureSet
		{
			public required FeatureSetDef FeatureSet { get; init; }
			public required MlStudioDataset SubDataset { get; init; }
			public required List<MlStudioRow> SubTrain { get; init; }
			public required List<MlStudioRow> SubTest { get; init; }
			public required FeatureEncoding Encoding { get; init; }
			public required TaskViews Views { get; init; }
		}

		/// <summary>
		/// Running state of the best configuration across all families and feature sets. Score
		/// starts at double.MinValue so any real first score replaces it; Model and HoldoutEval
		/// stay null until FitWinnerModel refits the winner at the end of the search.
		/// </summary>
		private sealed class OverallBest
		{
			public double Score { get; set; } = double.MinValue;

			public double Std { get; set; }

			public string Family { get; set; } = string.Empty;

			public FeatureSetDef? FeatureSet { get; set; }

			public FitFactory? Factory { get; set; }

			public EvalDelegate? Eval { get; set; }

			public bool HasIterKnob { get; set; }

			public int Iterations { get; set; }

			public TaskViews? Views { get; set; }

			public FeatureEncoding? Encoding { get; set; }

			public MlStudioDataset? SubDataset { get; set; }

			public List<MlStudioRow>? SubTrainRows { get; set; }

			public ITransformer? Model { get; set; }

			public int FoldsUsed { get; set; }

			public EvalResult? HoldoutEval { get; set; }
		}

		/// <summary>
		/// Iteration, leaf and learning-rate grids whose Cartesian products form the tree families'
		/// full setting lists before Sample cuts them down; binary LightGbm, for example, crosses 3
		/// × 3 × 3 × 2 = 54 settings and keeps 15.
		/// </summary>
		private static readonly int[] TreeIterations = [100, 300, 500];
		private static readonly int[] TreeLeaves = [20, 40, 80];
		private static readonly int[] GbmLeaves = [20, 31, 63];
		private static readonly double[] LearningRates = [0.05, 0.1, 0.2];
		private static readonly int[] MinChildLeaf = [5, 20];
		/// <summary>
		/// Regularisation strengths for the linear trainers; L2Grid crossed with L1Grid gives the 8
		/// Lbfgs settings, of which 4 are sampled.
		/// </summary>
		private static readonly double[] L2Grid = [1e-4, 1e-3, 1e-2, 1e-1];
		private static readonly float[] L1Grid = [0f, 0.001f];
		/// <summary>
		/// Each categorical column keeps at most its 30 most frequent training values as one-hot
		/// slots; rarer and unseen values share one extra slot.
		/// </summary>
		private const int CategoricalCardinalityCap = 30;
		/// <summary>
		/// ComputeTopDrivers returns at most this many features.
		/// </summary>
		private const int TopDriverCount = 8;
		private const int SingleCheckpointIterations = 100;
		/// <summary>
		/// Fixed iteration count for the single LightGbm fit EvaluateQuick runs.
		/// </summary>
		private const int QuickEvaluationIterations = 100;

		/// <summary>
		/// Entry point for a fresh search with no checkpoint to resume and no per-configuration
		/// callback.
		/// </summary>
		public static MlStudioResult Run(
			MlStudioDataset dataset,
			MlStudioOptions options,
			Action<MlStudioProgress>? onProgress,
			CancellationToken cancellationToken)
		{
			return Run(dataset, options, onProgress, cancellationToken, null, null, 0);
		}

		/// <summary>
		/// Full entry point. Any exception escaping the search is logged and turned into a failed
		/// MlStudioResult carrying the exception message, so callers receive a result object
		/// instead of a throw. elapsedOffsetSeconds is added to the run clock so a resumed run
		/// keeps charging time already spent against the same budget.
		/// </summary>
		public static MlStudioResult Run(
			MlStudioDataset dataset,
			MlStudioOptions options,
			Action<MlStudioProgress>? onProgress,
			CancellationToken cancellationToken,
			MlStudioSearchCheckpoint? resumeFrom,
			Action<MlStudioSearchCheckpoint>? onConfigurationScored,
			double elapsedOffsetSeconds = 0)
		{
			try
			{
				return RunCore(dataset, options, onProgress, cancellationToken, resumeFrom, onConfigurationScored, elapsedOffsetSeconds);
			}
			catch (Exception exception)
			{
				Log.Warning(exception, "MlStudio: unhandled exception in Run");
				return MlStudioResult.Failure(exception.Message);
			}
		}

		private static MlStudioResult RunCore(
			MlStudioDataset dataset,
			MlStudioOptions options,
			Action<MlStudioProgress>? onProgress,
			CancellationToken cancellationToken,
			MlStudioSearchCheckpoint? resumeFrom,
			Action<MlStudioSearchCheckpoint>? onConfigurationScored,
			double elapsedOffsetSeconds)
		{
			// Checked before splitting so an empty feature list fails at once with a clear
			// message.
			if (dataset.NumericColumns.Count == 0 && dataset.CategoricalColumns.Count == 0)
			{
				return MlStudioResult.Failure("No feature columns provided.");
			}

			// Splitting comes before the leakage guard, so the guard is handed the already
			// separated train and hold-out rows.
			var (trainRows, testRows) = SplitRows(dataset, options);
			// Checked on the raw split, before any label filtering; ResolveLabels applies a second
			// 10-row minimum after blank or unparseable labels are dropped.
			if (trainRows.Count < 10)
			{
				return MlStudioResult.Failure($"Too few training rows after split ({trainRows.Count}). Need at least 10.");
			}

			// The guard may return a narrower dataset and replacement row lists; all later steps
			// must use these returned values, hence the reassignment.
			var (guardedDataset, guardedTrain, guardedTest, leakageReport) = MlStudioLeakageGuard.ApplyAfterSplit(dataset, trainRows, testRows);
			dataset = guardedDataset;
			trainRows = guardedTrain;
			testRows = guardedTest;
			// If the guard removed every column, the failure lists each removed feature from the
			// report.
			if (dataset.NumericColumns.Count == 0 && dataset.CategoricalColumns.Count == 0)
			{
				return MlStudioResult.Failure("Every candidate feature was removed as likely leakage - there is nothing left to train on. Removed: " +
					string.Join(", ", leakageReport.Removed.Select(finding => finding.Feature)) + ".");
			}

			// Feature sets are built from the guarded columns, so a removed column cannot appear
			// in any set.
			var featureSets = BuildFeatureSets(dataset);
			if (featureSets.Count == 0)
			{
				return MlStudioResult.Failure("No usable feature-sets could be built from the columns.");
			}

			// The run clock starts only here, so splitting and leakage screening are not charged
			// against the time budget.
			var runStart = DateTime.UtcNow;
			var search = new GridSearch(dataset, options, featureSets, onProgress, cancellationToken, runStart, resumeFrom, onConfigurationScored, elapsedOffsetSeconds, leakageReport);
			return search.Execute(trainRows, testRows);
		}

		/// <summary>
		/// Builds up to four nested views of the columns by provenance. A definition is skipped
		/// when it selects no column or when its index lists match an earlier set exactly; with
		/// only Process columns, for example, '+ Enrichments' and 'Everything' both equal 'Process
		/// features', so only that one set survives and every kept set differs from the others.
		/// </summary>
		private static List<FeatureSetDef> BuildFeatureSets(MlStudioDataset dataset)
		{
			var definitions = new[]
			{
				("Process features", new Func<MlStudioFeatureProvenance, bool>(p => p == MlStudioFeatureProvenance.Process)),
				("+ Enrichments", new Func<MlStudioFeatureProvenance, bool>(p => p == MlStudioFeatureProvenance.Process || p == MlStudioFeatureProvenance.Enrichment)),
				("Raw attributes", new Func<MlStudioFeatureProvenance, bool>(p => p == MlStudioFeatureProvenance.Raw)),
				("Everything", new Func<MlStudioFeatureProvenance, bool>(_ => true)),
			};

			var result = new List<FeatureSetDef>();
			var seenSignatures = new HashSet<string>(StringComparer.Ordinal);
			foreach (var (name, include) in definitions)
			{
				var numIndices = SelectIndices(dataset.NumericColumns, include);
				var catIndices = SelectIndices(dataset.CategoricalColumns, include);
				if (numIndices.Length == 0 && catIndices.Length == 0)
					continue;

				// Because SelectIndices returns ascending positions, identical selections always
				// produce identical signatures.
				var signature = "N:" + string.Join(',', numIndices) + "|C:" + string.Join(',', catIndices);
				if (!seenSignatures.Add(signature))
					continue;

				result.Add(new FeatureSetDef
				{
					Name = name,
					NumericIndices = numIndices,
					CategoricalIndices = catIndices,
				});
			}

			return result;
		}

		/// <summary>
		/// Returns positions in ascending order; an empty array means no column of that kind passed
		/// the filter.
		/// </summary>
		private static int[] SelectIndices(IReadOnlyList<MlStudioFeatureColumn> columns, Func<MlStudioFeatureProvenance, bool> include)
		{
			var indices = new List<int>(columns.Count);
			for (var i = 0; i < columns.Count; i++)
			{
				if (include(columns[i].Provenance))
					indices.Add(i);
			}
			return indices.ToArray();
		}

		/// <summary>
		/// Trains a single gradient-boosting model on the given split (100 iterations) and reports its
		/// quality together with a do-nothing comparison point. This is the "just looking" pass the
		/// builder runs after each featurization step, so the work owner sees an estimate before
		/// committing a batch of training time.
		/// </summary>
		public static MlStudioQuickEvaluation EvaluateQuick(
			MlStudioDataset dataset,
			MlStudioOptions options,
			CancellationToken cancellationToken)
		{
			ArgumentNullException.ThrowIfNull(dataset);
			ArgumentNullException.ThrowIfNull(options);

			if (dataset.NumericColumns.Count == 0 && dataset.CategoricalColumns.Count == 0)
			{
				return MlStudioQuickEvaluation.Skip("No feature columns are available at this step.");
			}

			// Uses the same seeded SplitRows and leakage guard as the full search, so for the same
			// seed and options the estimate is measured on the same hold-out rows a full run would
			// use.
			var (trainRows, testRows) = SplitRows(dataset, options);
			var (guardedDataset, guardedTrain, guardedTest, leakageReport) = MlStudioLeakageGuard.ApplyAfterSplit(dataset, trainRows, testRows);
			dataset = guardedDataset;
			trainRows = guardedTrain;
			testRows = guardedTest;
			if (dataset.NumericColumns.Count == 0 && dataset.CategoricalColumns.Count == 0)
			{
				return MlStudioQuickEvaluation.Skip("Every candidate feature was removed as likely leakage at this step.", leakageReport.Removed.Count);
			}

			// Cancellation here throws OperationCanceledException to the caller; once a
			// task-specific evaluation starts the token is not checked again.
			cancellationToken.ThrowIfCancellationRequested();

			// Unlike Run, this method has no catch, so a trainer exception or the cancellation
			// above reaches the caller directly.
			return dataset.Task switch
			{
				MlStudioTaskType.Binary => EvaluateQuickBinary(dataset, trainRows, testRows, leakageReport.Removed.Count, options.Seed),
				MlStudioTaskType.MultiClass => EvaluateQuickMultiClass(dataset, trainRows, testRows, leakageReport.Removed.Count, options.Seed),
				MlStudioTaskType.Regression => EvaluateQuickRegression(dataset, trainRows, testRows, leakageReport.Removed.Count, options.Seed),
				_ => MlStudioQuickEvaluation.Skip("Unsupported task type."),
			};
		}

		/// <summary>
		/// Needs two outcomes (compared case-insensitively) among labelled training rows, at least
		/// 10 such rows and at least 5 labelled hold-out rows. The primary score reported is test
		/// AUC, whereas the full search ranks binary models by F1; accuracy is set beside always
		/// predicting the more common hold-out outcome.
		/// </summary>
		private static MlStudioQuickEvaluation EvaluateQuickBinary(MlStudioDataset dataset, List<MlStudioRow> trainRows, List<MlStudioRow> testRows, int leakageCount, int seed)
		{
			var usableTrain = trainRows.Where(row => !string.IsNullOrWhiteSpace(row.Label)).ToList();
			var usableTest = testRows.Where(row => !string.IsNullOrWhiteSpace(row.Label)).ToList();
			if (usableTrain.Select(row => row.Label).Distinct(StringComparer.OrdinalIgnoreCase).Count() < 2)
			{
				return MlStudioQuickEvaluation.Skip("Only one outcome remains among the cases that reach this step.", leakageCount);
			}
			if (usableTrain.Count < 10 || usableTest.Count < 5)
			{
				return MlStudioQuickEvaluation.Skip($"Too few labelled cases remain ({usableTrain.Count} training / {usableTest.Count} held-out).", leakageCount);
			}

			var positiveClass = DetectBinaryPositiveClass(usableTrain);
			// The encoding is fitted on the training rows only and then applied to both halves, so
			// hold-out values do not shape the scaling or vocabularies.
			var encoding = BuildEncoding(usableTrain, dataset);
			if (encoding.TotalWidth == 0)
			{
				return MlStudioQuickEvaluation.Skip("The features encode to an empty vector at this step.", leakageCount);
			}

			var ctx = new MLContext(seed: seed);
			var schema = BuildSchemaForBinary(encoding.TotalWidth);
			// Both views share one encoding and one schema, so their feature widths agree; a row's
			// label is true when MlStudioLabels.IsPositive matches it to the detected positive
			// class.
			var trainView = ctx.Data.LoadFromEnumerable(usableTrain.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), BinaryLabel = MlStudioLabels.IsPositive(row.Label, positiveClass) }), schema);
			var testView = ctx.Data.LoadFromEnumerable(usableTest.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), BinaryLabel = MlStudioLabels.IsPositive(row.Label, positiveClass) }), schema);
			var result = EvalBinaryAt(ctx, trainView, testView, QuickEvaluationIterations, (context, view, iterations) => context.BinaryClassification.Trainers.LightGbm("BinaryLabel", "Features", numberOfIterations: iterations).Fit(view));

			return new MlStudioQuickEvaluation
			{
				PrimaryScore = result.Metrics["Auc"],
				Accuracy = result.Metrics["Accuracy"],
				BaselineAccuracy = BinaryDoNothingAccuracy(usableTest, positiveClass),
				TrainRows = usableTrain.Count,
				TestRows = usableTest.Count,
				LeakageExclusions = leakageCount,
			};
		}

		/// <summary>
		/// Class ids come from labelled training rows only, so hold-out rows whose label never
		/// occurs in training are dropped. The primary score is test macro accuracy, with micro
		/// accuracy set beside the majority-class share of the filtered hold-out.
		/// </summary>
		private static MlStudioQuickEvaluation EvaluateQuickMultiClass(MlStudioDataset dataset, List<MlStudioRow> trainRows, List<MlStudioRow> testRows, int leakageCount, int seed)
		{
			var usableTrain = trainRows.Where(row => !string.IsNullOrWhiteSpace(row.Label)).ToList();
			var classMap = BuildClassMap(usableTrain);
			if (classMap.Count < 2)
			{
				return MlStudioQuickEvaluation.Skip("Fewer than two outcomes remain among the cases that reach this step.", leakageCount);
			}

			// Every labelled training row is in the map by construction, so this filter keeps them
			// all; only the hold-out filter can drop rows.
			var effectiveTrain = usableTrain.Where(row => classMap.ContainsKey(row.Label)).ToList();
			var effectiveTest = testRows.Where(row => !string.IsNullOrWhiteSpace(row.Label) && classMap.ContainsKey(row.Label)).ToList();
			if (effectiveTrain.Count < 10 || effectiveTest.Count < 5)
			{
				return MlStudioQuickEvaluation.Skip($"Too few labelled cases remain ({effectiveTrain.Count} training / {effectiveTest.Count} held-out).", leakageCount);
			}

			var encoding = BuildEncoding(effectiveTrain, dataset);
			if (encoding.TotalWidth == 0)
			{
				return MlStudioQuickEvaluation.Skip("The features encode to an empty vector at this step.", leakageCount);
			}

			var ctx = new MLContext(seed: seed);
			var schema = BuildSchemaForMultiClass(encoding.TotalWidth, classMap.Count);
			var trainView = ctx.Data.LoadFromEnumerable(effectiveTrain.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), MultiLabel = classMap[row.Label] }), schema);
			var testView = ctx.Data.LoadFromEnumerable(effectiveTest.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), MultiLabel = classMap[row.Label] }), schema);
			var result = EvalMultiClassAt(ctx, trainView, testView, QuickEvaluationIterations, (context, view, iterations) => context.MulticlassClassification.Trainers.LightGbm("MultiLabel", "Features", numberOfIterations: iterations).Fit(view));

			return new MlStudioQuickEvaluation
			{
				PrimaryScore = result.TestScore,
				Accuracy = result.Metrics["MicroAccuracy"],
				BaselineAccuracy = MajorityShare(effectiveTest),
				TrainRows = effectiveTrain.Count,
				TestRows = effectiveTest.Count,
				LeakageExclusions = leakageCount,
			};
		}

		/// <summary>
		/// Keeps only rows whose label parses as a finite invariant-culture number; the primary
		/// score is test R², which EvalRegressionAt reports as 0 when it comes back NaN. No
		/// accuracy or baseline is filled for regression.
		/// </summary>
		private static MlStudioQuickEvaluation EvaluateQuickRegression(MlStudioDataset dataset, List<MlStudioRow> trainRows, List<MlStudioRow> testRows, int leakageCount, int seed)
		{
			var usableTrain = trainRows.Where(HasFiniteNumericLabel).ToList();
			var usableTest = testRows.Where(HasFiniteNumericLabel).ToList();
			if (usableTrain.Count < 10 || usableTest.Count < 5)
			{
				return MlStudioQuickEvaluation.Skip($"Too few numeric cases remain ({usableTrain.Count} training / {usableTest.Count} held-out).", leakageCount);
			}

			var encoding = BuildEncoding(usableTrain, dataset);
			if (encoding.TotalWidth == 0)
			{
				return MlStudioQuickEvaluation.Skip("The features encode to an empty vector at this step.", leakageCount);
			}

			var ctx = new MLContext(seed: seed);
			var schema = BuildSchemaForRegression(encoding.TotalWidth);
			var trainView = ctx.Data.LoadFromEnumerable(usableTrain.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), FloatLabel = float.Parse(row.Label, NumberStyles.Float, CultureInfo.InvariantCulture) }), schema);
			var testView = ctx.Data.LoadFromEnumerable(usableTest.Select(row => new MlRow { Features = EncodeRow(row, encoding, dataset), FloatLabel = float.Parse(row.Label, NumberStyles.Float, CultureInfo.InvariantCulture) }), schema);
			var result = EvalRegressionAt(ctx, trainView, testView, QuickEvaluationIterations, (context, view, iterations) => context.Regression.Trainers.LightGbm("FloatLabel", "Features", numberOfIterations: iterations).Fit(view));

			return new MlStudioQuickEvaluation
			{
				PrimaryScore = result.TestScore,
				TrainRows = usableTrain.Count,
				TestRows = usableTest.Count,
				LeakageExclusions = leakageCount,
			};
		}

		/// <summary>
		/// Share of the most frequent label, grouping labels case-insensitively: 6 'a', 3 'b' and 1
		/// 'c' give 0.6. An empty list returns 0 instead of dividing by zero.
		/// </summary>
		private static double MajorityShare(List<MlStudioRow> rows)
		{
			if (rows.Count == 0)
				return 0;
			return (double)rows.GroupBy(row => row.Label, StringComparer.OrdinalIgnoreCase).Max(group => group.Count()) / rows.Count;
		}

		/// <summary>
		/// Accuracy of always predicting the more common outcome: 30 positives in 100 rows give
		/// max(0.3, 0.7) = 0.7. An empty list returns 0.
		/// </summary>
		private static double BinaryDoNothingAccuracy(List<MlStudioRow> rows, string positiveClass)
		{
			if (rows.Count == 0)
				return 0;
			var positiveShare = (double)rows.Count(row => MlStudioLabels.IsPositive(row.Label, positiveClass)) / rows.Count;
			return Math.Max(positiveShare, 1 - positiveShare);
		}

		/// <summary>
		/// Rejects unparseable, NaN and infinite labels; used by the quick regression check, while
		/// GridSearch applies the same rule through IsFiniteNumericLabel.
		/// </summary>
		private static bool HasFiniteNumericLabel(MlStudioRow row)
		{
			return double.TryParse(row.Label, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && double.IsFinite(value);
		}

		/// <summary>
		/// Describes a feature set as a dataset of its own: same task and target, only the selected
		/// columns in feature-set order, and no rows, since projected rows are carried separately.
		/// BuildEncoding and EncodeRow then work on it exactly as on a full dataset.
		/// </summary>
		private static MlStudioDataset ProjectDataset(MlStudioDataset dataset, FeatureSetDef featureSet)
		{
			var numerics = featureSet.NumericIndices.Select(i => dataset.NumericColumns[i]).ToList();
			var categoricals = featureSet.CategoricalIndices.Select(i => dataset.CategoricalColumns[i]).ToList();
			return new MlStudioDataset
			{
				Task = dataset.Task,
				TargetName = dataset.TargetName,
				NumericColumns = numerics.AsReadOnly(),
				CategoricalColumns = categoricals.AsReadOnly(),
				Rows = Array.Empty<MlStudioRow>(),
			};
		}

		/// <summary>
		/// Copies the selected values into new arrays in feature-set order so positions line up
		/// with ProjectDataset's columns; for NumericIndices [0, 2] the projected Numeric is
		/// [row.Numeric[0], row.Numeric[2]]. The label is kept, so split, fold and class logic
		/// behave the same on projected rows.
		/// </summary>
		private static MlStudioRow ProjectRow(MlStudioRow row, FeatureSetDef featureSet)
		{
			var numeric = new double[featureSet.NumericIndices.Length];
			for (var i = 0; i < numeric.Length; i++)
				numeric[i] = row.Numeric[featureSet.NumericIndices[i]];

			var categorical = new string[featureSet.CategoricalIndices.Length];
			for (var i = 0; i < categorical.Length; i++)
				categorical[i] = row.Categorical[featureSet.CategoricalIndices[i]];

			return new MlStudioRow { Numeric = numeric, Categorical = categorical, Label = row.Label };
		}

		/// <summary>
		/// An unknown task type gets no families; ResolveLabels then rejects it before anything is
		/// scored.
		/// </summary>
		private static List<TrainerDef> GetTrainerDefs(MlStudioTaskType task, int seed) => task switch
		{
			MlStudioTaskType.Binary => GetBinaryTrainerDefs(seed),
			MlStudioTaskType.MultiClass => GetMultiClassTrainerDefs(seed),
			MlStudioTaskType.Regression => GetRegressionTrainerDefs(seed),
			_ => new List<TrainerDef>(),
		};

		/// <summary>
		/// These labels are part of the checkpoint key, so changing their format leaves earlier
		/// saved configurations unmatched on resume. 0.05 formats as 'lr 0.05' and 1e-4 as 'L2
		/// 0.0001'.
		/// </summary>
		private static string Lr(double lr) => "lr " + lr.ToString("0.##", CultureInfo.InvariantCulture);
		private static string L2(double l2) => "L2 " + l2.ToString("0.####", CultureInfo.InvariantCulture);

		/// <summary>
		/// Returns at most <paramref name="cap"/> settings, selected deterministically from <paramref name="all"/>.
		/// A full grid across every feature-set and cross-validation fold would take far too long; the cap keeps a
		/// fair compare-the-means answer time-boxed. The settings are shuffled with a <see cref="Random"/> seeded from
		/// the run's seed plus the family/slot salt, so the same seed produces the same sample → deterministic + reproducible.
		/// The result is re-ordered by descending <see cref="HyperSetting.Capacity"/> (= <c>iterations × leaves</c>), so
		/// <c>settings[0]</c> (the guaranteed-phase rung) is the most capable sampled setting rather than an arbitrary shuffled one.
		/// </summary>
		private static IReadOnlyList<HyperSetting> Sample(List<HyperSetting> all, int cap, int seed, int salt)
		{
			// An empty list comes back unchanged, and a list no longer than the cap is kept whole
			// and only reordered by capacity. Binary FastForest, for example, has 9 settings and a
			// cap of 9, so all stay and 80 leaves with 500 trees (capacity 40000) comes first.
			if (all.Count == 0)
				return all;
			if (all.Count <= cap)
				return OrderByCapacityDescending(all);

			var rng = new Random(seed + salt);
			// Ordering by a random key is a seeded shuffle; the same seed and salt give the same
			// sample, and the salt gives each family its own shuffle.
			var sample = all.OrderBy(_ => rng.Next()).Take(cap).ToList();
			// Guarantee the single most capable setting (highest Capacity — the Capacity-0 "no iteration grid"
			// trainers keep index 0) is present at the expense of the last shuffled one, then order it first.
			var strongest = all.OrderByDescending(setting => setting.Capacity).First();
			if (!sample.Contains(strongest))
				sample[^1] = strongest;

			return OrderByCapacityDescending(sample);
		}

		/// <summary>
		/// LINQ ordering is stable, so settings with equal capacity keep their incoming order.
		/// </summary>
		private static List<HyperSetting> OrderByCapacityDescending(List<HyperSetting> settings) =>
			settings.OrderByDescending(setting => setting.Capacity).ToList();

		/// <summary>Builds a grid trainer with its sampled hyperparameter settings.</summary>
		private static TrainerDef Grid(string name, bool hasIterKnob, List<HyperSetting> all, int cap, int seed, int salt) => new()
		{
			Name = name,
			HasIterKnob = hasIterKnob,
			Hyper = Sample(all, cap, seed, salt),
		};

		/// <summary>Builds a non-grid trainer with its single configuration.</summary>
		private static TrainerDef SingleHyper(string name, bool hasIterKnob, string label, FitFactory factory) => new()
		{
			Name = name,
			HasIterKnob = hasIterKnob,
			Hyper = new[] { new HyperSetting { Label = label, Factory = factory } },
		};

		/// <summary>
		/// Trains a binary trainer and calibrates its scores into probabilities with Platt scaling, so that
		/// winners from different trainer families carry scores that mean the same thing. Used for the
		/// LinearSvm, AveragedPerceptron and FastForest trainers, which otherwise report uncalibrated scores.
		/// </summary>
		private static ITransformer FitWithPlatt(MLContext ctx, IEstimator<ITransformer> trainer, IDataView view)
		{
			// The calibrator reads the trainer's Score column, so it is appended after the trainer
			// and fitted in the same chain; the returned transformer carries both stages.
			var calibrator = ctx.BinaryClassification.Calibrators.Platt("BinaryLabel", "Score");
			return trainer.Append(calibrator).Fit(view);
		}

		/// <summary>
		/// Binary families total 53 settings per feature set after capping: 15 LightGbm, 10
		/// FastTree, 9 FastForest, 4 Sdca, 4 Sgd, 2 LinearSvm, 2 AveragedPerceptron, 2 Gam, 4 Lbfgs
		/// and the single Prior. Factories pass the n they receive rather than the captured
		/// iteration count, so the winner's learning curve can refit the same setting at smaller
		/// rungs.
		/// </summary>
		private static List<TrainerDef> GetBinaryTrainerDefs(int seed)
		{
			var lightGbm = new List<HyperSetting>();
			// LightGbm arguments are positional: label, features, no weight column, leaves,
			// minimum examples per leaf, learning rate, iterations.
			foreach (var iters in TreeIterations)
				foreach (var leaves in GbmLeaves)
					foreach (var lr in LearningRates)
						foreach (var minChild in MinChildLeaf)
							lightGbm.Add(new HyperSetting
							{
								Label = $"{leaves} leaves, {Lr(lr)}, {iters} iters, minLeaf {minChild}",
								Iterations = iters,
								Capacity = iters * leaves,
								Factory = (ctx, view, n) => ctx.BinaryClassification.Trainers.LightGbm("BinaryLabel", "Features", null, leaves, minChild, lr, n).Fit(view),
							});

			// Trainers whose binary output is already a calibrated probability need no further calibration.
			var fastTree = new List<HyperSetting>();
			// FastTree's positional order differs: leaves, then the tree count n, then a fixed
			// minimum of 5 examples per leaf, then learning rate.
			foreach (var iters in TreeIterations)
				foreach (var leaves in TreeLeaves)
					foreach (var lr in LearningRates)
						fastTree.Add(new HyperSetting
						{
							Label = $"{leaves} leaves, {Lr(lr)}, {iters} trees",
							Iterations = iters,
							Capacity = iters * leaves,
							Factory = (ctx, view, n) => ctx.BinaryClassification.Trainers.FastTree("BinaryLabel", "Features", null, leaves, n, 5, lr).Fit(view),
						});

			// FastForest's scores are averaged tree outputs — not probabilities — so they are Platt-calibrated
			// like the hinge-loss trainers. Calibration is a monotone map, so AUC is unchanged; only the score
			// scale is fixed.
			var fastForest = new List<HyperSetting>();
			// FastForest has no learning rate: leaves, tree count and a fixed 5 examples per leaf.
			foreach (var iters in TreeIterations)
				foreach (var leaves in TreeLeaves)
					fastForest.Add(new HyperSetting
					{
						Label = $"{leaves} leaves, {iters} trees",
						Iterations = iters,
						Capacity = iters * leaves,
						Factory = (ctx, view, n) => FitWithPlatt(ctx, ctx.BinaryClassification.Trainers.FastForest("BinaryLabel", "Features", null, leaves, n, 5), view),
					});

			// Sdca and Sgd settings have neither Iterations nor Capacity, so they run at
			// MlStudioOptions.GridIterations, and all four L2 values survive their cap of 4 in
			// listed order, making L2 0.0001 the guaranteed-phase setting.
			var sdca = L2Grid.Select(l2 => new HyperSetting
			{
				Label = L2(l2),
				Factory = (ctx, view, n) => ctx.BinaryClassification.Trainers.SdcaLogisticRegression("BinaryLabel", "Features", null, l2Regularization: (float)l2, maximumNumberOfIterations: n).Fit(view),
			}).ToList();

			var sgd = L2Grid.Select(l2 => new HyperSetting
			{
				Label = L2(l2),
				Factory = (ctx, view, n) => ctx.BinaryClassification.Trainers.SgdCalibrated("BinaryLabel", "Features", null, n, l2Regularization: (float)l2).Fit(view),
			}).ToList();

			// LinearSvm settings set Iterations but no Capacity, so both survive the cap of 2 in
			// listed order and the guaranteed phase runs the 50-iteration setting.
			var linearSvm = new[] { 50, 100 };
			var linearSvmSettings = linearSvm.Select(iters => new HyperSetting
			{
				Label = $"{iters} iters",
				Iterations = iters,
				Factory = (ctx, view, n) => FitWithPlatt(ctx, ctx.BinaryClassification.Trainers.LinearSvm("BinaryLabel", "Features", null, n), view),
			}).ToList();

			// AveragedPerceptron tries L2 0 and 0.001 at a fixed learning rate of 1; its iteration
			// count comes from GridIterations.
			var perceptron = new[] { 0.0, 1e-3 }.Select(l2 => new HyperSetting
			{
				Label = L2(l2),
				Factory = (ctx, view, n) => FitWithPlatt(ctx, ctx.BinaryClassification.Trainers.AveragedPerceptron("BinaryLabel", "Features", learningRate: 1f, l2Regularization: (float)l2, numberOfIterations: n), view),
			}).ToList();

			// Gam's capacity is its iteration count, so the 300-iteration setting sorts ahead of
			// 100 and is the one the guaranteed phase runs.
			var gam = new[] { 100, 300 }.Select(iters => new HyperSetting
			{
				Label = $"{iters} iters",
				Iterations = iters,
				Capacity = iters,
				// Gam fits a shape function per feature, so its training cost grows with the feature count;
				// a low learning rate (0.002) keeps each feature's shape from being over-pulled.
				Factory = (ctx, view, n) => ctx.BinaryClassification.Trainers.Gam("BinaryLabel", "Features", null, n, 255, 0.002).Fit(view),
			}).ToList();

			// Crosses 4 L2 values with 2 L1 values into 8 settings; with all capacities 0, Sample
			// shuffles them, keeps 4 and always includes the first listed setting, L2 0.0001 with
			// L1 0.
			var lbfgs = L2Grid.SelectMany(l2 => L1Grid.Select(l1 => new HyperSetting
			{
				Label = L2(l2) + ", L1 " + l1.ToString("0.####", CultureInfo.InvariantCulture),
				// Not an iteration trainer (HasIterKnob == false) — the iteration argument is ignored.
				Factory = (ctx, view, _) => ctx.BinaryClassification.Trainers.LbfgsLogisticRegression("BinaryLabel", "Features", null, l1, (float)l2).Fit(view),
			})).ToList();

			// Salts differ within the list so each family's sample is shuffled separately from the
			// same run seed. Prior ignores the features and learns only the label distribution;
			// its score is what ComputeBaselineScore reports as the binary baseline.
			return new List<TrainerDef>
			{
				Grid("LightGbm", hasIterKnob: true, lightGbm, cap: 15, seed, salt: 1),
				Grid("FastTree", hasIterKnob: true, fastTree, cap: 10, seed, salt: 2),
				Grid("FastForest", hasIterKnob: true, fastForest, cap: 9, seed, salt: 3),
				Grid("SdcaLogisticRegression", hasIterKnob: true, sdca, cap: 4, seed, salt: 4),
				Grid("SgdCalibrated", hasIterKnob: true, sgd, cap: 4, seed, salt: 5),
				Grid("LinearSvm", hasIterKnob: true, linearSvmSettings, cap: 2, seed, salt: 6),
				Grid("AveragedPerceptron", hasIterKnob: true, perceptron, cap: 2, seed, salt: 7),
				Grid("Gam", hasIterKnob: true, gam, cap: 2, seed, salt: 8),
				Grid("LbfgsLogisticRegression", hasIterKnob: false, lbfgs, cap: 4, seed, salt: 9),
				SingleHyper("Prior", hasIterKnob: false, "majority class", (ctx, view, _) => ctx.BinaryClassification.Trainers.Prior("BinaryLabel").Fit(view)),
			};
		}

		/// <summary>
		/// Multi-class families total 31 settings per feature set: 6 LightGbm, 4 OvA(LightGbm), 6
		/// OvA(FastTree), 4 OvA(FastForest), 4 SdcaMaximumEntropy, 1 each for OvA(SgdCalibrated)
		/// and OvA(AveragedPerceptron), 4 LbfgsMaximumEntropy and 1 NaiveBayes, drawn from smaller
		/// grids than the binary ones.
		/// </summary>
		private static List<TrainerDef> GetMultiClassTrainerDefs(int seed)
		{
			var lightGbm = new List<HyperSetting>();
			foreach (var iters in new[] { 100, 300 })
				foreach (var leaves in new[] { 31, 63 })
					foreach (var lr in new[] { 0.05, 0.1 })
						lightGbm.Add(new HyperSetting
						{
							Label = $"{leaves} leaves, {Lr(lr)}, {iters} iters",
							Iterations = iters,
							Capacity = iters * leaves,
							Factory = (ctx, view, n) => ctx.MulticlassClassification.Trainers.LightGbm("MultiLabel", "Features", null, leaves, 5, lr, n).Fit(view),
						});

			// OvA(LightGbm) trains one binary head per class, each carrying leaves × iters tree-structures, so it
			// is among the most expensive families per configuration and gets one of the smallest caps.
			var ovaLightGbm = new List<HyperSetting>();
			foreach (var iters in new[] { 100, 300 })
				foreach (var leaves in new[] { 31, 63 })
					foreach (var lr in new[] { 0.05, 0.1 })
						ovaLightGbm.Add(new HyperSetting
						{
							Label = $"{leaves} leaves, {Lr(lr)}, {iters} iters",
							Iterations = iters,
							Capacity = iters * leaves,
							Factory = (ctx, view, n) => ctx.MulticlassClassification.Trainers.OneVersusAll(
								ctx.BinaryClassification.Trainers.LightGbm("MultiLabel", "Features", null, leaves, 5, lr, n),
								"MultiLabel", imputeMissingLabelsAsNegative: false, maximumCalibrationExampleCount: 1000000000,
								useProbabilities: true).Fit(view),
						});

			var ovaFastTree = new List<HyperSetting>();
			foreach (var iters in new[] { 100, 300 })
				foreach (var leaves in new[] { 20, 40 })
					foreach (var lr in new[] { 0.1, 0.2 })
						ovaFastTree.Add(new HyperSetting
						{
							Label = $"{leaves} leaves, {Lr(lr)}, {iters} trees",
							Iterations = iters,
							Capacity = iters * leaves,
							Factory = (ctx, view, n) => ctx.MulticlassClassification.Trainers.OneVersusAll(
								ctx.BinaryClassification.Trainers.FastTree("MultiLabel", "Features", null, leaves, n, 5, lr),
								"MultiLabel", imputeMissingLabelsAsNegative: false, maximumCalibrationExampleCount: 1000000000,
								useProbabilities: true).Fit(view),
						});

			var ovaFastForest = new List<HyperSetting>();
			foreach (var iters in new[] { 100, 300 })
				foreach (var leaves in new[] { 20, 40 })
					ovaFastForest.Add(new HyperSetting
					{
						Label = $"{leaves} leaves, {iters} trees",
						Iterations = iters,
						Capacity = iters * leaves,
						Factory = (ctx, view, n) => ctx.MulticlassClassification.Trainers.OneVersusAll(
							ctx.BinaryClassification.Trainers.FastForest("MultiLabel", "Features", null, leaves, n, 5),
							"MultiLabel", imputeMissingLabelsAsNegative: false, maximumCalibrationExampleCount: 1000000000,
							useProbabilities: true).Fit(view),
					});

			// SdcaMaximumEntropy takes n as its maximum iteration count; like the binary linear
			// trainers it has no Capacity, so its L2 values keep listed order.
			var sdca = L2Grid.Select(l2 => new HyperSetting
			{
				Label = L2(l2),
				Factory = (ctx, view, n) => ctx.MulticlassClassification.Trainers.SdcaMaximumEntropy("MultiLabel", "Features", null, l2Regularization: (float)l2, maximumNumberOfIterations: n).Fit(view),
			}).ToList();

			var maxent = L2Grid.SelectMany(l2 => L1Grid.Select(l1 => new HyperSetting
			{
				Label = L2(l2) + ", L1 " + l1.ToString("0.####", CultureInfo.InvariantCulture),
				Factory = (ctx, view, _) => ctx.MulticlassClassification.Trainers.LbfgsMaximumEntropy("MultiLabel", "Features", null, l1, (float)l2).Fit(view),
			})).ToList();

			return new List<TrainerDef>
			{
				Grid("LightGbm", hasIterKnob: true, lightGbm, cap: 6, seed, salt: 1),
				Grid("OvA(LightGbm)", hasIterKnob: true, ovaLightGbm, cap: 4, seed, salt: 2),
				Grid("OvA(FastTree)", hasIterKnob: true, ovaFastTree, cap: 6, seed, salt: 3),
				Grid("OvA(FastForest)", hasIterKnob: true, ovaFastForest, cap: 4, seed, salt: 4),
				Grid("SdcaMaximumEntropy", hasIterKnob: true, sdca, cap: 4, seed, salt: 5),
				SingleHyper("OvA(SgdCalibrated)", hasIterKnob: true, "default", (ctx, view, n) => ctx.MulticlassClassification.Trainers.OneVersusAll(
					ctx.BinaryClassification.Trainers.SgdCalibrated("MultiLabel", "Features", null, n, 0.01, 1e-6f),
					"MultiLabel", imputeMissingLabelsAsNegative: false, maximumCalibrationExampleCount: 1000000000,
					useProbabilities: true).Fit(view)),
				SingleHyper("OvA(AveragedPerceptron)", hasIterKnob: true, "default", (ctx, view, n) => ctx.MulticlassClassification.Trainers.OneVersusAll(
					ctx.BinaryClassification.Trainers.AveragedPerceptron("MultiLabel", "Features", learningRate: 1f, l2Regularization: 0f, numberOfIterations: n),
					"MultiLabel", imputeMissingLabelsAsNegative: false, maximumCalibrationExampleCount: 1000000000,
					useProbabilities: true).Fit(view)),
				Grid("LbfgsMaximumEntropy", hasIterKnob: false, maxent, cap: 4, seed, salt: 6),
				SingleHyper("NaiveBayes", hasIterKnob: false, "default", (ctx, view, _) => ctx.MulticlassClassification.Trainers.NaiveBayes("MultiLabel", "Features").Fit(view)),
			};
		}

		/// <summary>
		/// Regression families total 46 settings per feature set: 15 LightGbm, 10 FastTree, 9
		/// FastForest, 4 Sdca, 2 OnlineGradientDescent, 2 Gam and 4 LbfgsPoissonRegression, using
		/// the same tree grids as the binary task. There is no baseline family;
		/// ComputeBaselineScore uses an R² of 0 instead.
		/// </summary>
		private static List<TrainerDef> GetRegressionTrainerDefs(int seed)
		{
			var lightGbm = new List<HyperSetting>();
			foreach (var iters in TreeIterations)
				foreach (var leaves in GbmLeaves)
					foreach (var lr in LearningRates)
						foreach (var minChild in MinChildLeaf)
							lightGbm.Add(new HyperSetting
							{
								Label = $"{leaves} leaves, {Lr(lr)}, {iters} iters, minLeaf {minChild}",
								Iterations = iters,
								Capacity = iters * leaves,
								Factory = (ctx, view, n) => ctx.Regression.Trainers.LightGbm("FloatLabel", "Features", null, leaves, minChild, lr, n).Fit(view),
							});

			var fastTree = new List<HyperSetting>();
			foreach (var iters in TreeIterations)
				foreach (var leaves in TreeLeaves)
					foreach (var lr in LearningRates)
						fastTree.Add(new HyperSetting
						{
							Label = $"{leaves} leaves, {Lr(lr)}, {iters} trees",
							Iterations = iters,
							Capacity = iters * leaves,
							Factory = (ctx, view, n) => ctx.Regression.Trainers.FastTree("FloatLabel", "Features", null, leaves, n, 5, lr).Fit(view),
						});

			var fastForest = new List<HyperSetting>();
			foreach (var iters in TreeIterations)
				foreach (var leaves in TreeLeaves)
					fastForest.Add(new HyperSetting
					{
						Label = $"{leaves} leaves, {iters} trees",
						Iterations = iters,
						Capacity = iters * leaves,
						Factory = (ctx, view, n) => ctx.Regression.Trainers.FastForest("FloatLabel", "Features", null, leaves, n, 5).Fit(view),
					});

			// Sdca positional arguments: no weight column, default loss, the L2 value, default L1,
			// n iterations.
			var sdca = L2Grid.Select(l2 => new HyperSetting
			{
				Label = L2(l2),
				Factory = (ctx, view, n) => ctx.Regression.Trainers.Sdca("FloatLabel", "Features", null, null, (float)l2, null, n).Fit(view),
			}).ToList();

			// OnlineGradientDescent positional arguments: learning rate, decreasing learning rate
			// on, L2 of 0, n iterations.
			var ogd = new[] { 0.01, 0.1 }.Select(lr => new HyperSetting
			{
				Label = Lr(lr),
				Factory = (ctx, view, n) => ctx.Regression.Trainers.OnlineGradientDescent("FloatLabel", "Features", null, (float)lr, true, 0f, n).Fit(view),
			}).ToList();

			var gam = new[] { 100, 300 }.Select(iters => new HyperSetting
			{
				Label = $"{iters} iters",
				Iterations = iters,
				Capacity = iters,
				// See the binary Gam factory — same per-feature training cost, same low learning rate (0.002).
				Factory = (ctx, view, n) => ctx.Regression.Trainers.Gam("FloatLabel", "Features", null, n, 255, 0.002).Fit(view),
			}).ToList();

			var lbfgsPoisson = L2Grid.SelectMany(l2 => L1Grid.Select(l1 => new HyperSetting
			{
				Label = L2(l2) + ", L1 " + l1.ToString("0.####", CultureInfo.InvariantCulture),
				Factory = (ctx, view, _) => ctx.Regression.Trainers.LbfgsPoissonRegression("FloatLabel", "Features", null, l1, (float)l2).Fit(view),
			})).ToList();

			return new List<TrainerDef>
			{
				Grid("LightGbm", hasIterKnob: true, lightGbm, cap: 15, seed, salt: 1),
				Grid("FastTree", hasIterKnob: true, fastTree, cap: 10, seed, salt: 2),
				Grid("FastForest", hasIterKnob: true, fastForest, cap: 9, seed, salt: 3),
				Grid("Sdca", hasIterKnob: true, sdca, cap: 4, seed, salt: 4),
				Grid("OnlineGradientDescent", hasIterKnob: true, ogd, cap: 2, seed, salt: 5),
				Grid("Gam", hasIterKnob: true, gam, cap: 2, seed, salt: 6),
				Grid("LbfgsPoissonRegression", hasIterKnob: false, lbfgsPoisson, cap: 4, seed, salt: 7),
			};
		}

		/// <summary>
		/// Fits once on the train view and evaluates both views, so TrainScore and TestScore come
		/// from the same model; the primary score is F1 and the loss 1 − F1, while Metrics carries
		/// test-side figures only. Evaluate reads the Probability column, so every binary factory
		/// has to produce one, which is why uncalibrated trainers go through FitWithPlatt.
		/// </summary>
		private static EvalResult EvalBinaryAt(MLContext ctx, IDataView trainView, IDataView testView, int iters, FitFactory factory)
		{
			var model = factory(ctx, trainView, iters);
			var trainMetrics = ctx.BinaryClassification.Evaluate(model.Transform(trainView), labelColumnName: "BinaryLabel", scoreColumnName: "Score", probabilityColumnName: "Probability", predictedLabelColumnName: "PredictedLabel");
			var testMetrics = ctx.BinaryClassification.Evaluate(model.Transform(testView), labelColumnName: "BinaryLabel", scoreColumnName: "Score", probabilityColumnName: "Probability", predictedLabelColumnName: "PredictedLabel");

			var metrics = new Dictionary<string, double>
			{
				["Accuracy"] = testMetrics.Accuracy,
				["Precision"] = testMetrics.PositivePrecision,
				["Recall"] = testMetrics.PositiveRecall,
				["F1"] = testMetrics.F1Score,
				["Auc"] = testMetrics.AreaUnderRocCurve,
			};
			return new EvalResult
			{
				TrainScore = trainMetrics.F1Score,
				TestScore = testMetrics.F1Score,
				TrainLoss = 1 - trainMetrics.F1Score,
				TestLoss = 1 - testMetrics.F1Score,
				Metrics = metrics,
				Model = model,
			};
		}

		/// <summary>
		/// The primary score is macro accuracy, the mean of per-class accuracies, so a model that
		/// ignores a rare class scores low even when micro accuracy is high.
		/// </summary>
		private static EvalResult EvalMultiClassAt(MLContext ctx, IDataView trainView, IDataView testView, int iters, FitFactory factory)
		{
			var model = factory(ctx, trainView, iters);
			var trainMetrics = ctx.MulticlassClassification.Evaluate(model.Transform(trainView), labelColumnName: "MultiLabel", scoreColumnName: "Score", predictedLabelColumnName: "PredictedLabel");
			var testMetrics = ctx.MulticlassClassification.Evaluate(model.Transform(testView), labelColumnName: "MultiLabel", scoreColumnName: "Score", predictedLabelColumnName: "PredictedLabel");

			var metrics = new Dictionary<string, double>
			{
				["MicroAccuracy"] = testMetrics.MicroAccuracy,
				["MacroAccuracy"] = testMetrics.MacroAccuracy,
				["LogLoss"] = testMetrics.LogLoss,
			};
			return new EvalResult
			{
				TrainScore = trainMetrics.MacroAccuracy,
				TestScore = testMetrics.MacroAccuracy,
				TrainLoss = 1 - trainMetrics.MacroAccuracy,
				TestLoss = 1 - testMetrics.MacroAccuracy,
				Metrics = metrics,
				Model = model,
			};
		}

		/// <summary>
		/// An R² that comes back NaN is reported as 0. Losses clamp negative R² at 0, so a test R²
		/// of −0.3 gives TestScore −0.3 but TestLoss 1.
		/// </summary>
		private static EvalResult EvalRegressionAt(MLContext ctx, IDataView trainView, IDataView testView, int iters, FitFactory factory)
		{
			var model = factory(ctx, trainView, iters);
			var trainMetrics = ctx.Regression.Evaluate(model.Transform(trainView), labelColumnName: "FloatLabel", scoreColumnName: "Score");
			var testMetrics = ctx.Regression.Evaluate(model.Transform(testView), labelColumnName: "FloatLabel", scoreColumnName: "Score");
			var trainR2 = double.IsNaN(trainMetrics.RSquared) ? 0 : trainMetrics.RSquared;
			var testR2 = double.IsNaN(testMetrics.RSquared) ? 0 : testMetrics.RSquared;

			var metrics = new Dictionary<string, double>
			{
				["R2"] = testR2,
				["MAE"] = testMetrics.MeanAbsoluteError,
				["RMSE"] = testMetrics.RootMeanSquaredError,
			};
			return new EvalResult
			{
				TrainScore = trainR2,
				TestScore = testR2,
				TrainLoss = 1 - Math.Max(0, trainR2),
				TestLoss = 1 - Math.Max(0, testR2),
				Metrics = metrics,
				Model = model,
			};
		}

		/// <summary>
		/// Seeded train/hold-out split. Regression rows are shuffled once and the first max(1, ⌊n ×
		/// HoldoutRatio⌋) go to hold-out, so 100 rows at 0.2 give 20 test and 80 train.
		/// Classification splits each label separately so both halves keep the class mix.
		/// </summary>
		private static (List<MlStudioRow> Train, List<MlStudioRow> Test) SplitRows(MlStudioDataset dataset, MlStudioOptions options)
		{
			var rows = dataset.Rows;
			var seed = options.Seed;
			var holdout = options.HoldoutRatio;

			if (dataset.Task == MlStudioTaskType.Regression)
			{
				var rng = new Random(seed);
				var shuffled = rows.OrderBy(_ => rng.NextDouble()).ToList();
				var holdoutCount = Math.Max(1, (int)(shuffled.Count * holdout));
				var trainList = shuffled.Skip(holdoutCount).ToList();
				var testList = shuffled.Take(holdoutCount).ToList();
				return (trainList, testList);
			}
			else
			{
				var byLabel = rows.GroupBy(r => r.Label).ToDictionary(g => g.Key, g => g.ToList());
				var trainList = new List<MlStudioRow>();
				var testList = new List<MlStudioRow>();
				foreach (var (_, group) in byLabel)
				{
					// Each label gets its own Random seeded from the run seed and StableHash of
					// the label, so a label's split depends only on its own rows and stays the
					// same across processes.
					var rng = new Random(seed ^ StableHash(group[0].Label));
					var shuffled = group.OrderBy(_ => rng.NextDouble()).ToList();
					// Hold-out size per label is ⌊count × ratio⌋ raised to at least 1 and capped
					// at count − 1, so a label with two or more rows keeps at least one training
					// row: 7 rows at 0.2 give 1 test and 6 train, 2 rows give 1 and 1, and a
					// single-row label stays entirely in training.
					var nHold = shuffled.Count <= 1 ? 0 : Math.Min(shuffled.Count - 1, Math.Max(1, (int)(shuffled.Count * holdout)));
					testList.AddRange(shuffled.Take(nHold));
					trainList.AddRange(shuffled.Skip(nHold));
				}
				return (trainList, testList);
			}
		}

		/// <summary>
		/// Callers pass training rows or a training fold only. NaN values are left out of the mean
		/// and the population standard deviation, so [2, 4, NaN] gives mean 3 and deviation 1. A
		/// column with at most one non-NaN value, or a deviation below 1e-12, gets a deviation of
		/// 1, so scaling never divides by zero.
		/// </summary>
		private static FeatureEncoding BuildEncoding(List<MlStudioRow> trainRows, MlStudioDataset dataset)
		{
			var numNumeric = dataset.NumericColumns.Count;
			var numCategorical = dataset.CategoricalColumns.Count;

			var means = new double[numNumeric];
			var stds = new double[numNumeric];
			for (var i = 0; i < numNumeric; i++)
			{
				var vals = trainRows.Select(r => r.Numeric[i]).Where(v => !double.IsNaN(v)).ToList();
				var mean = vals.Count > 0 ? vals.Average() : 0.0;
				var variance = vals.Count > 1 ? Math.Sqrt(vals.Average(v => (v - mean) * (v - mean))) : 1.0;
				means[i] = mean;
				stds[i] = variance < 1e-12 ? 1.0 : variance;
			}

			var vocabs = new List<string[]>(numCategorical);
			for (var i = 0; i < numCategorical; i++)
			{
				// The vocabulary holds up to 30 values in descending frequency; ties keep
				// first-appearance order because grouping preserves it and the sort is stable.
				var vocab = trainRows
					.GroupBy(r => r.Categorical[i])
					.OrderByDescending(g => g.Count())
					.Take(CategoricalCardinalityCap)
					.Select(g => g.Key)
					.ToArray();
				vocabs.Add(vocab);
			}

			// One slot per numeric column plus, per categorical column, its vocabulary length plus
			// one overflow slot: 3 numeric columns and one categorical with 4 distinct values give
			// 3 + 5 = 8. Width 0 happens only when there are no columns at all, since each
			// categorical column adds at least one slot.
			var totalWidth = numNumeric + vocabs.Sum(v => v.Length + 1);

			return new FeatureEncoding
			{
				NumericMeans = means,
				NumericStdDevs = stds,
				CategoricalVocabs = vocabs,
				TotalWidth = totalWidth,
			};
		}

		/// <summary>
		/// Writes standardised numerics first, then one one-hot block per categorical column, in
		/// the order BuildEncoding sized them. A NaN numeric is replaced by the training mean and
		/// so encodes as 0. The row, dataset and encoding must share one column layout, or the
		/// indexes run out of range.
		/// </summary>
		private static float[] EncodeRow(MlStudioRow row, FeatureEncoding enc, MlStudioDataset dataset)
		{
			var vec = new float[enc.TotalWidth];
			var offset = 0;

			for (var i = 0; i < dataset.NumericColumns.Count; i++)
			{
				var v = double.IsNaN(row.Numeric[i]) ? enc.NumericMeans[i] : row.Numeric[i];
				vec[offset++] = (float)((v - enc.NumericMeans[i]) / enc.NumericStdDevs[i]);
			}

			for (var i = 0; i < dataset.CategoricalColumns.Count; i++)
			{
				var vocab = enc.CategoricalVocabs[i];
				var width = vocab.Length + 1;
				// Matching is exact and case-sensitive; a value outside the vocabulary sets the
				// block's last slot, so with vocabulary [a, b, c] the value 'z' sets slot 3 of a
				// 4-slot block.
				var valIdx = Array.IndexOf(vocab, row.Categorical[i]);
				var slot = valIdx >= 0 ? valIdx : vocab.Length;
				vec[offset + slot] = 1f;
				offset += width;
			}

			return vec;
		}

		/// <summary>
		/// Ranks columns by absolute Pearson correlation between each encoded slot and a numeric
		/// form of the label over the given rows; a numeric column scores its single slot and a
		/// categorical column its strongest slot. Scores are divided by the top score so the first
		/// driver has importance 1: raw 0.4, 0.2 and 0.1 become 1, 0.5 and 0.25. The winning model
		/// itself is not consulted.
		/// </summary>
		private static List<MlStudioFeatureImportance> ComputeTopDrivers(FeatureEncoding enc, MlStudioDataset dataset, List<MlStudioRow> rawRows)
		{
			if (rawRows.Count == 0 || enc.TotalWidth == 0)
				return new List<MlStudioFeatureImportance>();

			var encoded = rawRows.Select(r => EncodeRow(r, enc, dataset)).ToArray();
			var labels = ExtractLabelsForCorrelation(rawRows, dataset.Task);

			var correlations = ComputeSlotCorrelations(encoded, labels, enc.TotalWidth);

			var featureScores = new List<(string Name, double Score)>();
			var offset = 0;

			for (var i = 0; i < dataset.NumericColumns.Count; i++)
			{
				featureScores.Add((dataset.NumericColumns[i].Name, Math.Abs(correlations[offset])));
				offset += 1;
			}

			for (var i = 0; i < dataset.CategoricalColumns.Count; i++)
			{
				var width = enc.CategoricalVocabs[i].Length + 1;
				var maxAbsDevication = 0.0;
				for (var k = 0; k < width; k++)
					maxAbsDevication = Math.Max(maxAbsDevication, Math.Abs(correlations[offset + k]));

				featureScores.Add((dataset.CategoricalColumns[i].Name, maxAbsDevication));
				offset += width;
			}

			// If every score is near zero the divisor becomes 1, so importances stay 0 instead of
			// dividing by zero.
			var maxScore = featureScores.Count > 0 ? featureScores.Max(f => f.Score) : 1.0;
			if (maxScore < 1e-12)
				maxScore = 1.0;

			return featureScores
				.OrderByDescending(f => f.Score)
				.Take(TopDriverCount)
				.Select(f => new MlStudioFeatureImportance
				{
					Feature = f.Name,
					Importance = f.Score / maxScore,
				})
				.ToList();
		}

		/// <summary>
		/// Regression labels parse with invariant culture and unparseable ones become 0;
		/// multi-class labels become their id from BuildClassMap, or −1 if absent; binary labels
		/// become 1 for the positive class and 0 otherwise.
		/// </summary>
		private static double[] ExtractLabelsForCorrelation(List<MlStudioRow> rows, MlStudioTaskType task)
		{
			if (task == MlStudioTaskType.Regression)
			{
				return rows.Select(r => double.TryParse(r.Label, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0.0).ToArray();
			}

			if (task == MlStudioTaskType.MultiClass)
			{
				var map = BuildClassMap(rows);
				return rows.Select(r => map.TryGetValue(r.Label, out var idx) ? (double)idx : -1.0).ToArray();
			}

			var pos = DetectBinaryPositiveClass(rows);
			return rows.Select(r => MlStudioLabels.IsPositive(r.Label, pos) ? 1.0 : 0.0).ToArray();
		}

		/// <summary>
		/// Computes |Pearson r| per slot: covariance over the square root of the product of the
		/// slot and label sums of squares. Returns all zeros when there are no rows or the labels
		/// are constant (sum of squares below 1e-12), and a constant slot also scores 0. The Length
		/// checks read a shorter vector's missing slots as 0.
		/// </summary>
		private static double[] ComputeSlotCorrelations(float[][] encoded, double[] labels, int width)
		{
			var n = encoded.Length;
			var result = new double[width];
			if (n == 0)
				return result;

			var labelMean = labels.Average();
			var labelVar = labels.Sum(l => (l - labelMean) * (l - labelMean));
			if (labelVar < 1e-12)
				return result;

			for (var j = 0; j < width; j++)
			{
				var slotMean = encoded.Average(r => r.Length > j ? r[j] : 0f);
				var cov = 0.0;
				var slotVar = 0.0;
				for (var i = 0; i < n; i++)
				{
					var slotVal = encoded[i].Length > j ? encoded[i][j] : 0.0;
					var d1 = slotVal - slotMean;
					var d2 = labels[i] - labelMean;
					cov += d1 * d2;
					slotVar += d1 * d1;
				}
				var denom = Math.Sqrt(slotVar * labelVar);
				result[j] = denom > 1e-12 ? Math.Abs(cov / denom) : 0.0;
			}
			return result;
		}

		/// <summary>
		/// Deterministic 32-bit hash used to seed per-label shuffles; unlike string.GetHashCode,
		/// which .NET randomises per process, it gives the same value on every run. Each UTF-16
		/// character is fed as its low byte and then its high byte into an xor-then-multiply step,
		/// with unchecked wrap-around on overflow. Null input throws.
		/// </summary>
		public static int StableHash(string value)
		{
			ArgumentNullException.ThrowIfNull(value);
			unchecked
			{
				var hash = (int)2166136261;
				foreach (var c in value)
				{
					hash = (hash ^ (byte)(c & 0xFF)) * 16777619;
					hash = (hash ^ (byte)(c >> 8)) * 16777619;
				}
				return hash;
			}
		}

		/// <summary>
		/// Delegates to MlStudioLabels so the quick check, the search and the driver correlations
		/// pick the positive class the same way.
		/// </summary>
		private static string DetectBinaryPositiveClass(List<MlStudioRow> trainRows)
		{
			return MlStudioLabels.DetectBinaryPositiveClass(trainRows);
		}

		/// <summary>
		/// Assigns ids 0 to n − 1 to the distinct labels, compared exactly and case-sensitively, in
		/// sorted order: labels b, a, b give a = 0 and b = 1. These ids fix the class order later
		/// exported in FeaturizationSpec.ClassNames.
		/// </summary>
		private static Dictionary<string, uint> BuildClassMap(List<MlStudioRow> trainRows)
		{
			var classes = trainRows
				.Select(r => r.Label)
				.Distinct()
				.OrderBy(l => l)
				.ToList();
			var map = new Dictionary<string, uint>(StringComparer.Ordinal);
			for (var i = 0; i < classes.Count; i++)
				map[classes[i]] = (uint)i;
			return map;
		}

		/// <summary>
		/// Every schema starts from MlRow's properties and pins the feature vector's length,
		/// because ML.NET trainers need a fixed-size vector column.
		/// </summary>
		private static SchemaDefinition BuildSchemaForBinary(int featureWidth)
		{
			var schema = SchemaDefinition.Create(typeof(MlRow), SchemaDefinition.Direction.Both);
			schema["Features"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, featureWidth);
			return schema;
		}

		private static SchemaDefinition BuildSchemaForMultiClass(int featureWidth, int numClasses)
		{
			var schema = SchemaDefinition.Create(typeof(MlRow), SchemaDefinition.Direction.Both);
			schema["Features"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, featureWidth);
			// The label is declared as a key type with numClasses values, the label form ML.NET
			// multi-class trainers expect.
			schema["MultiLabel"].ColumnType = new KeyDataViewType(typeof(uint), (ulong)numClasses);
			return schema;
		}

		private static SchemaDefinition BuildSchemaForRegression(int featureWidth)
		{
			var schema = SchemaDefinition.Create(typeof(MlRow), SchemaDefinition.Direction.Both);
			schema["Features"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, featureWidth);
			return schema;
		}

		/// <summary>
		/// Saves the transformer with no input schema into an in-memory stream and returns its
		/// bytes.
		/// </summary>
		private static byte[] SerializeModel(MLContext ctx, ITransformer model)
		{
			using var mem = new MemoryStream();
			ctx.Model.Save(model, null, mem);
			return mem.ToArray();
		}

		/// <summary>
		/// Mutable state of one search run, shared by its methods: the grid of cells keyed by
		/// family and feature set, the best result per family, time charged per family, families
		/// over their cap, the overall best and the outgoing checkpoint.
		/// </summary>
		private sealed class GridSearch
		{
			private readonly MlStudioDataset _dataset;
			private readonly MlStudioOptions _options;
			private readonly List<FeatureSetDef> _featureSets;
			private readonly Action<MlStudioProgress>? _onProgress;
			private readonly CancellationToken _ct;
			private readonly DateTime _runStart;
			/// <summary>
			/// One seeded MLContext is shared by every view, fit and serialisation in the search,
			/// so trainer randomness repeats for the same options seed.
			/// </summary>
			private readonly MLContext _ml;

			private readonly List<string> _featureSetNames;
			private readonly List<string> _familyNames;
			/// <summary>
			/// Planned total of settings across families and feature sets; it appears in progress
			/// and the result and is not a stopping rule.
			/// </summary>
			private int _configurationsTotal;
			/// <summary>
			/// Counts every configuration that produced a score, restored ones included.
			/// </summary>
			private int _configurationsScored;
			private readonly Action<MlStudioSearchCheckpoint>? _onConfigurationScored;
			private readonly double _elapsedOffsetSeconds;
			private readonly MlStudioLeakageReport? _leakageScreen;
			/// <summary>
			/// Leakage findings copied at construction; an empty list when no report was given.
			/// </summary>
			private readonly List<MlStudioLeakageFinding> _leakageExclusions;

			/// <summary>
			/// One cell per family and feature set, keyed by CellKey, holding the best mean any
			/// setting reached there and the cell's run status.
			/// </summary>
			private readonly Dictionary<string, MlStudioGridCell> _cells = new(StringComparer.Ordinal);
			/// <summary>
			/// Best cross-validated configuration per family; it becomes the leaderboard, and an
			/// empty dictionary at the end means the search failed.
			/// </summary>
			private readonly Dictionary<string, MlStudioModelResult> _bestByFamily = new(StringComparer.Ordinal);
			/// <summary>
			/// Seconds charged to each family, restored configurations included at their recorded
			/// duration.
			/// </summary>
			private readonly Dictionary<string, double> _timeByFamily = new(StringComparer.Ordinal);
			private readonly HashSet<string> _familiesOverBudget = new(StringComparer.Ordinal);

			private readonly OverallBest _best = new();

			/// <summary>
			/// Fold count a configuration must reach to count as complete; set in Execute from the
			/// effective training rows before restored entries are checked against it.
			/// </summary>
			private int _plannedFolds;
			/// <summary>
			/// Restored configurations keyed by ConfigKey; ScoreConfiguration reuses their scores
			/// instead of training.
			/// </summary>
			private readonly Dictionary<string, MlStudioScoredConfiguration> _restored = new(StringComparer.Ordinal);
			/// <summary>
			/// Accumulates every scored configuration, restored and new, and is passed to the
			/// callback after each new one; the same instance is passed every time and keeps
			/// growing afterwards.
			/// </summary>
			private readonly MlStudioSearchCheckpoint _checkpoint = new();

			/// <summary>
			/// Label state set by ResolveLabels and read when building views, baselines and the
			/// featurization spec.
			/// </summary>
			private string _binaryPositiveClass = string.Empty;
			private Dictionary<string, uint> _classMap = new(StringComparer.Ordinal);
			private int _numClasses;

			public GridSearch(
				MlStudioDataset dataset,
				MlStudioOptions options,
				List<FeatureSetDef> featureSets,
				Action<MlStudioProgress>? onProgress,
				CancellationToken cancellationToken,
				DateTime runStart,
				MlStudioSearchCheckpoint? resumeFrom = null,
				Action<MlStudioSearchCheckpoint>? onConfigurationScored = null,
				double elapsedOffsetSeconds = 0,
				MlStudioLeakageReport? leakageScreen = null)
			{
				_dataset = dataset;
				_options = options;
				_featureSets = featureSets;
				_onProgress = onProgress;
				_ct = cancellationToken;
				_runStart = runStart;
				_ml = new MLContext(seed: options.Seed);
				_featureSetNames = featureSets.Select(featureSet => featureSet.Name).ToList();
				_familyNames = new List<string>();
				_plannedFolds = 0;
				_onConfigurationScored = onConfigurationScored;
				_elapsedOffsetSeconds = elapsedOffsetSeconds;
				_leakageScreen = leakageScreen;
				_leakageExclusions = leakageScreen == null ? new List<MlStudioLeakageFinding>() : leakageScreen.Removed.ToList();
				// Restored entries go both into the lookup and into the outgoing checkpoint, so a
				// resumed run's callback reports old and new configurations together. Entries with
				// the same key overwrite each other in the lookup but all stay in the checkpoint
				// list.
				if (resumeFrom != null)
				{
					foreach (var scored in resumeFrom.ScoredConfigurations)
					{
						var key = ConfigKey(scored.ModelFamily, scored.FeatureSetName, scored.Settings);
						_restored[key] = scored;
						_checkpoint.ScoredConfigurations.Add(scored);
					}

					if (_restored.Count > 0)
						Log.Information("MlStudio: resuming search with {Count} configuration(s) restored from checkpoint", _restored.Count);
				}
			}

			/// <summary>
			/// Order matters: families and cells are registered first so progress shows the full
			/// grid; ResolveLabels must run before Prepare because view building reads the positive
			/// class or class map it sets; and the planned fold count must be known before restored
			/// entries are filtered. The guaranteed phase runs before refinement so every family
			/// and feature set gets one score before the budget can stop anything.
			/// </summary>
			public MlStudioResult Execute(List<MlStudioRow> trainRows, List<MlStudioRow> testRows)
			{
				var defs = GetTrainerDefs(_dataset.Task, _options.Seed);
				foreach (var def in defs)
				{
					_familyNames.Add(def.Name);
					_timeByFamily[def.Name] = 0;
					foreach (var fs in _featureSets)
						_cells[CellKey(def.Name, fs.Name)] = new MlStudioGridCell { ModelFamily = def.Name, FeatureSetName = fs.Name };
				}

				// For a binary task with two feature sets this is 53 × 2 = 106.
				var configsPerFeatureSet = defs.Sum(def => def.Hyper.Count);
				_configurationsTotal = configsPerFeatureSet * _featureSets.Count;

				var (effTrain, effTest, setupError) = ResolveLabels(trainRows, testRows);
				if (setupError != null)
					return MlStudioResult.Failure(setupError);

				// Folds are planned on the whole effective training set; projected rows keep every
				// row and its label, so each feature set's SubTrain yields the same fold count.
				_plannedFolds = PlannedFoldCount(effTrain);
				DiscardIncompleteRestoredConfigurations();

				EmitProgress("Preparing search");
				var prepared = new List<PreparedFeatureSet>(_featureSets.Count);
				foreach (var fs in _featureSets)
				{
					// A feature set whose encoding is empty is skipped with a warning instead of
					// failing the run.
					var p = Prepare(fs, effTrain, effTest);
					if (p != null) prepared.Add(p);
				}
				if (prepared.Count == 0)
					return MlStudioResult.Failure("No usable feature-sets could be encoded from the columns.");

				RunGuaranteedPhase(prepared, defs);
				RunRefinementPhase(prepared, defs);

				if (_bestByFamily.Count == 0)
					return MlStudioResult.Failure("All configurations failed. Check data quality and trainer compatibility.");

				return BuildResult(effTrain, effTest);
			}

			/// <summary>
			/// Projects rows onto the feature set, fits an encoding on all projected training rows
			/// and builds full train and hold-out views. This encoding is the one the winner is
			/// refit with and exported in the featurization spec; cross-validation fits its own per
			/// fold.
			/// </summary>
			private PreparedFeatureSet? Prepare(FeatureSetDef featureSet, List<MlStudioRow> effTrain, List<MlStudioRow> effTest)
			{
				var subDataset = MlStudioAutoMl.ProjectDataset(_dataset, featureSet);
				var subTrain = effTrain.Select(row => MlStudioAutoMl.ProjectRow(row, featureSet)).ToList();
				var subTest = effTest.Select(row => MlStudioAutoMl.ProjectRow(row, featureSet)).ToList();
				var encoding = MlStudioAutoMl.BuildEncoding(subTrain, subDataset);
				if (encoding.TotalWidth == 0)
				{
					Log.Warning("MlStudio: feature-set '{Name}' produced a zero-width vector; skipping", featureSet.Name);
					return null;
				}
				var views = BuildViews(subDataset, encoding, subTrain, subTest);
				return new PreparedFeatureSet
				{
					FeatureSet = featureSet,
					SubDataset = subDataset,
					SubTrain = subTrain,
					SubTest = subTest,
					Encoding = encoding,
					Views = views,
				};
			}

			/// <summary>
			/// Guaranteed coverage phase: every family's first (most capable) sampled setting, on every feature-set. Guarded by the
			/// cancellation token ONLY — never by the time budget — so the leaderboard is never empty at t=0.
			/// </summary>
			private void RunGuaranteedPhase(List<PreparedFeatureSet> prepared, List<TrainerDef> defs)
			{
				foreach (var p in prepared)
				{
					// The time budget is not consulted here, and CrossValidateConfig is told
					// guaranteed is true, so it does not check the budget between folds either;
					// only cancellation stops this phase.
					if (_ct.IsCancellationRequested) return;
					foreach (var def in defs)
					{
						if (_ct.IsCancellationRequested) return;
						// Families with no settings are skipped; Hyper[0] is the first setting in
						// Sample's order.
						if (def.Hyper.Count == 0) continue;
						ScoreConfiguration(p, def, def.Hyper[0], guaranteed: true);
					}
				}
			}

			/// <summary>
			/// Refinement phase: the remaining sampled settings, feature-set outer, family inner, in descending capacity.
			/// Stops on budget OR cancellation. Each family is also capped by <see cref="MlStudioOptions.PerFamilyTimeBudget"/>
			/// so the expensive multi-class one-versus-all families cannot monopolise the clock.
			/// </summary>
			private void RunRefinementPhase(List<PreparedFeatureSet> prepared, List<TrainerDef> defs)
			{
				// Feature set is the outer loop, so when the budget runs out, later feature sets
				// may have only their guaranteed settings.
				foreach (var p in prepared)
				{
					if (BudgetExhausted()) return;
					foreach (var def in defs)
					{
						if (BudgetExhausted()) return;
						// A family over its cap is skipped for this and every later feature set,
						// since the over-budget set only grows.
						if (FamilyOverBudget(def.Name)) continue;
						for (int hIdx = 1; hIdx < def.Hyper.Count; hIdx++)
						{
							if (BudgetExhausted()) return;
							// Checked again per setting because the setting just scored may have
							// pushed the family over its cap.
							if (FamilyOverBudget(def.Name)) break;
							ScoreConfiguration(p, def, def.Hyper[hIdx], guaranteed: false);
						}
					}
				}
			}

			/// <summary>Cross-validates one configuration and folds its result into the leaderboard, the grid and the overall best.</summary>
			private void ScoreConfiguration(PreparedFeatureSet featureSet, TrainerDef def, HyperSetting hyper, bool guaranteed)
			{
				var cell = _cells[CellKey(def.Name, featureSet.FeatureSet.Name)];
				cell.Status = MlStudioCellStatus.Training;
				EmitProgress("Searching", def.Name, featureSet.FeatureSet.Name, hyper.Label);

				// Settings without their own iteration count run at GridIterations; this value is
				// also what the winner is refit at.
				var iterations = hyper.Iterations ?? _options.GridIterations;
				var resumedKey = ConfigKey(def.Name, featureSet.FeatureSet.Name, hyper.Label);
				// A restored score is reused only when family, feature set and label text match
				// exactly and the entry survived the fold-count filter.
				var skippingRestored = _restored.TryGetValue(resumedKey, out var resumedConfig);
				CvScore? score;
				double configSeconds;
				if (skippingRestored && resumedConfig != null)
				{
					score = new CvScore
					{
						Mean = resumedConfig.Mean,
						Std = resumedConfig.Std,
						TrainMean = resumedConfig.TrainMean,
						Metrics = new Dictionary<string, double>(resumedConfig.Metrics, StringComparer.Ordinal),
						FoldsUsed = resumedConfig.FoldsUsed,
					};
					// The recorded duration is charged again so a resumed run's per-family caps
					// see the time the earlier run spent.
					configSeconds = resumedConfig.ElapsedSeconds;
				}
				else
				{
					var scoringStart = DateTime.UtcNow;
					// Returns null when any planned fold fails or is cut short, or when the
					// single-fold fallback fails.
					score = CrossValidateConfig(featureSet.Views.Eval, featureSet.SubDataset, featureSet.SubTrain, featureSet.SubTest, hyper.Factory, iterations, guaranteed);
					configSeconds = (DateTime.UtcNow - scoringStart).TotalSeconds;
					// On cancellation, a cell that already has a score from another setting stays
					// Done; otherwise it goes back to NotRun, so it does not stay stuck in
					// Training.
					if (_ct.IsCancellationRequested)
					{
						cell.Status = cell.HasScore ? MlStudioCellStatus.Done : MlStudioCellStatus.NotRun;
						return;
					}
				}

				// Time is charged even when the configuration fails or is discarded, so repeated
				// failures still use up the family's cap; the cap message is logged once per
				// family, the first time Add succeeds.
				_timeByFamily[def.Name] = _timeByFamily[def.Name] + configSeconds;
				if (_timeByFamily[def.Name] > _options.PerFamilyTimeBudget.TotalSeconds && _familiesOverBudget.Add(def.Name))
					Log.Information("MlStudio: family {Family} hit its per-family time cap ({Cap:0}s); trimming its remaining refinement configs", def.Name, _options.PerFamilyTimeBudget.TotalSeconds);

				// A failed or discarded configuration leaves the cell Done when an earlier setting
				// scored, otherwise NotRun.
				if (score == null)
				{
					cell.Status = cell.HasScore ? MlStudioCellStatus.Done : MlStudioCellStatus.NotRun;
					return;
				}

				_configurationsScored = _configurationsScored + 1;
				// Restored configurations are already in the checkpoint from the constructor, so
				// only new ones are appended and announced.
				if (!skippingRestored)
				{
					_checkpoint.ScoredConfigurations.Add(new MlStudioScoredConfiguration
					{
						ModelFamily = def.Name,
						FeatureSetName = featureSet.FeatureSet.Name,
						Settings = hyper.Label,
						Mean = score.Mean,
						Std = score.Std,
						TrainMean = score.TrainMean,
						Metrics = new Dictionary<string, double>(score.Metrics, StringComparer.Ordinal),
						FoldsUsed = score.FoldsUsed,
						ElapsedSeconds = configSeconds,
					});
					_onConfigurationScored?.Invoke(_checkpoint);
				}

				cell.Status = MlStudioCellStatus.Done;
				// The cell keeps the best mean over its settings, not the latest one.
				if (!cell.HasScore || score.Mean > cell.Score)
				{
					cell.Score = score.Mean;
					cell.ScoreStdDev = score.Std;
					cell.HasScore = true;
				}

				// Family and overall bests use strict comparisons, so on equal means the earlier
				// configuration stays.
				UpdateFamilyBest(def, featureSet.FeatureSet, hyper, score, featureSet.Encoding);
				UpdateOverallBest(def, featureSet.FeatureSet, hyper, score, featureSet.Views, featureSet.Encoding, featureSet.SubDataset, featureSet.SubTrain, iterations);
				EmitProgress("Searching", def.Name, featureSet.FeatureSet.Name, hyper.Label);
			}

			/// <summary>
			/// FeaturesUsed is the encoded width, not a column count: one categorical column with 4
			/// vocabulary values counts as 5.
			/// </summary>
			private void UpdateFamilyBest(TrainerDef def, FeatureSetDef featureSet, HyperSetting hyper, CvScore score, FeatureEncoding encoding)
			{
				if (_bestByFamily.TryGetValue(def.Name, out var existing) && score.Mean <= existing.TestScore)
					return;

				_bestByFamily[def.Name] = new MlStudioModelResult
				{
					ModelFamily = def.Name,
					FeatureSetName = featureSet.Name,
					KeySettings = hyper.Label,
					TrainScore = score.TrainMean,
					TestScore = score.Mean,
					TestScoreStdDev = score.Std,
					FeaturesUsed = encoding.TotalWidth,
					FoldsUsed = score.FoldsUsed,
					Metrics = new Dictionary<string, double>(score.Metrics),
				};
			}

			/// <summary>
			/// Keeps what is needed to refit the winner later: the factory, evaluator, views,
			/// encoding, projected dataset and training rows, and the iteration count used. Model
			/// is reset because any model from an earlier best no longer matches these fields.
			/// </summary>
			private void UpdateOverallBest(TrainerDef def, FeatureSetDef featureSet, HyperSetting hyper, CvScore score, TaskViews views, FeatureEncoding encoding, MlStudioDataset subDataset, List<MlStudioRow> subTrain, int iterations)
			{
				if (score.Mean <= _best.Score)
					return;

				_best.Score = score.Mean;
				_best.Std = score.Std;
				_best.Family = def.Name;
				_best.FeatureSet = featureSet;
				_best.Factory = hyper.Factory;
				_best.Eval = views.Eval;
				_best.HasIterKnob = def.HasIterKnob;
				_best.Iterations = iterations;
				_best.Views = views;
				_best.Encoding = encoding;
				_best.SubDataset = subDataset;
				_best.SubTrainRows = subTrain;
				_best.FoldsUsed = score.FoldsUsed;
				_best.Model = null;
			}

			/// <summary>
			/// Runs only after at least one family scored, so leaderboard[0] exists. The learning
			/// curve and drivers are computed before the final refit; the model bytes,
			/// featurization spec and hold-out figures all depend on that refit succeeding.
			/// </summary>
			private MlStudioResult BuildResult(List<MlStudioRow> effTrain, List<MlStudioRow> effTest)
			{
				var trainSize = effTrain.Count;
				var testSize = effTest.Count;

				var leaderboard = _bestByFamily.Values.ToList();
				foreach (var result in leaderboard)
					result.TimeSeconds = _timeByFamily.TryGetValue(result.ModelFamily, out var t) ? t : 0;
				// Highest mean cross-validated score first.
				leaderboard.Sort((a, b) => b.TestScore.CompareTo(a.TestScore));

				var winner = leaderboard[0];
				winner.IsBest = true;
				// Only the winning family is given a learning curve here.
				winner.Checkpoints = BuildWinnerCurve();

				var topDrivers = ComputeWinnerDrivers();

				FitWinnerModel();
				var modelBytes = _best.Model != null ? SerializeModel(_ml, _best.Model) : null;
				// The spec is produced only together with serialised model bytes, so an encoding
				// is never exported without its model.
				var featurizationSpec = modelBytes != null ? BuildFeaturizationSpec(effTrain) : null;
				var holdout = _best.HoldoutEval == null
					? null
					: new MlStudioHoldoutEvaluation
					{
						PrimaryScore = _best.HoldoutEval.TestScore,
						TrainPrimaryScore = _best.HoldoutEval.TrainScore,
						BaselineAccuracy = _dataset.Task switch
						{
							MlStudioTaskType.Binary => BinaryDoNothingAccuracy(effTest, _binaryPositiveClass),
							MlStudioTaskType.MultiClass => MajorityShare(effTest),
							_ => null,
						},
						Metrics = new Dictionary<string, double>(_best.HoldoutEval.Metrics, StringComparer.Ordinal),
						TestRows = testSize,
					};

				return new MlStudioResult
				{
					Success = true,
					Task = _dataset.Task,
					TargetName = _dataset.TargetName,
					TrainRows = trainSize,
					TestRows = testSize,
					FeatureCount = winner.FeaturesUsed,
					Leaderboard = leaderboard,
					Best = winner,
					TopDrivers = topDrivers,
					WinningFeatureSetName = winner.FeatureSetName,
					ConfigurationsTotal = _configurationsTotal,
					ConfigurationsScored = _configurationsScored,
					FeatureSetsCompared = _featureSets.Count,
					ElapsedSeconds = ElapsedWithOffsetSeconds(),
					TimeBudgetSeconds = _options.TimeBudget.TotalSeconds,
					CvFolds = _best.FoldsUsed,
					BaselineScore = ComputeBaselineScore(leaderboard),
					FeatureSetNames = new List<string>(_featureSetNames),
					ModelFamilyNames = new List<string>(_familyNames),
					GridCells = SnapshotCells(),
					ModelBytes = modelBytes,
					FeaturizationSpec = featurizationSpec,
					Holdout = holdout,
					LeakageExclusions = _leakageExclusions,
					LeakageScreen = _leakageScreen,
				};
			}

			/// <summary>
			/// Exports what is needed to encode a new row as the deployed model saw it: column
			/// names in feature-set order, the means and deviations from all training rows, and the
			/// vocabularies, copied into new arrays so the result does not share the search's
			/// encoding arrays.
			/// </summary>
			private MlStudioFeaturizationSpec? BuildFeaturizationSpec(List<MlStudioRow> effTrain)
			{
				if (_best.FeatureSet == null || _best.Encoding == null)
					return null;

				var spec = new MlStudioFeaturizationSpec
				{
					NumericColumnNames = _best.FeatureSet.NumericIndices.Select(index => _dataset.NumericColumns[index].Name).ToList(),
					CategoricalColumnNames = _best.FeatureSet.CategoricalIndices.Select(index => _dataset.CategoricalColumns[index].Name).ToList(),
					NumericMeans = _best.Encoding.NumericMeans.ToArray(),
					NumericStdDevs = _best.Encoding.NumericStdDevs.ToArray(),
					CategoricalVocabs = _best.Encoding.CategoricalVocabs.Select(vocab => vocab.ToArray()).ToList(),
					TotalWidth = _best.Encoding.TotalWidth,
				};

				switch (_dataset.Task)
				{
					case MlStudioTaskType.Binary:
						spec.BinaryPositiveClass = _binaryPositiveClass;
						// The negative class is the first training label that differs, ignoring
						// case, from the positive class; it is empty if there is none.
						spec.BinaryNegativeClass = effTrain.Select(row => row.Label).Distinct().FirstOrDefault(label => !label.Equals(_binaryPositiveClass, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
						break;
					case MlStudioTaskType.MultiClass:
						// Class names are listed in id order, so position i names class id i.
						spec.ClassNames = _classMap.OrderBy(pair => pair.Value).Select(pair => pair.Key).ToList();
						spec.UsesZeroBasedClassIds = true;
						break;
				}
				return spec;
			}

			/// <summary>
			/// Re-fits the winner once on its own train-only encoding over the full training set and evaluates it on the
			/// hold-out rows; the fitted model is the one that gets deployed.
			/// </summary>
			private void FitWinnerModel()
			{
				// Does nothing when no configuration ever became the overall best.
				if (_best.Views == null || _best.Factory == null || _best.Eval == null)
					return;

				try
				{
					var iters = _best.HasIterKnob ? _best.Iterations : 100;
					// Iteration-knob trainers refit at their winning iteration count; trainers without an iteration knob
					// ignore the value and refit at their only setting.
					var eval = _best.Eval(_ml, _best.Views.TrainView, _best.Views.TestView, iters, _best.Factory);
					_best.Model = eval.Model;
					_best.HoldoutEval = eval;
				}
				catch (Exception exception)
				{
					// A failed refit only logs: Model and HoldoutEval stay null, so BuildResult
					// returns no model bytes, spec or hold-out block but still reports success.
					Log.Warning("MlStudio: failed to refit the winning model for deployment: {Msg}", exception.Message);
				}
			}

			/// <summary>
			/// Re-fits the search winner at every rung up to its winning iteration count on the winner's own train/test views — the encoding
			/// it was scored on — to build its learning curve. Best-effort: a rung that throws ends the curve early instead of failing the search.
			/// </summary>
			private List<MlStudioCheckpoint> BuildWinnerCurve()
			{
				if (_best.Views == null || _best.Factory == null || _best.Eval == null)
					return new List<MlStudioCheckpoint>();

				// Trainers without an iteration knob get a single-point curve at 100.
				var rungs = _best.HasIterKnob ? BuildCurveLadder(_best.Iterations) : new[] { 100 };
				var curve = new List<MlStudioCheckpoint>();
				for (int idx = 0; idx < rungs.Length; idx++)
				{
					try
					{
						// Each rung is a complete refit on the full train view scored on the
						// hold-out view, so a curve of k rungs costs k fits.
						var eval = _best.Eval(_ml, _best.Views.TrainView, _best.Views.TestView, rungs[idx], _best.Factory);
						curve.Add(new MlStudioCheckpoint
						{
							Index = idx,
							Iterations = rungs[idx],
							TrainScore = eval.TrainScore,
							TestScore = eval.TestScore,
							TrainLoss = eval.TrainLoss,
							TestLoss = eval.TestLoss,
						});
					}
					catch (Exception exception)
					{
						Log.Warning("MlStudio: winner curve checkpoint {N} failed: {Msg}", rungs[idx], exception.Message);
						break;
					}
				}
				return curve;
			}

			/// <summary>
			/// Keeps ladder rungs at or below the winner's count and adds that count itself, sorted
			/// and de-duplicated: a ladder of 50, 100, 200, 500 with a winner at 300 gives 50, 100,
			/// 200, 300.
			/// </summary>
			private int[] BuildCurveLadder(int winnerIterations)
			{
				var rungs = new SortedSet<int>();
				foreach (var rung in _options.CheckpointLadder)
					if (rung <= winnerIterations)
						rungs.Add(rung);
				rungs.Add(winnerIterations);
				return rungs.ToArray();
			}

			/// <summary>
			/// Correlations are measured on the winning feature set's projected training rows with
			/// the encoding fitted on all of them.
			/// </summary>
			private List<MlStudioFeatureImportance> ComputeWinnerDrivers()
			{
				if (_best.Encoding == null || _best.SubDataset == null || _best.SubTrainRows == null)
					return new List<MlStudioFeatureImportance>();

				EmitProgress("Computing feature importance", _best.Family, _best.FeatureSet?.Name ?? string.Empty);
				return MlStudioAutoMl.ComputeTopDrivers(_best.Encoding, _best.SubDataset, _best.SubTrainRows);
			}

			/// <summary>
			/// Binary uses the Prior family's cross-validated F1 when it scored; multi-class uses 1
			/// / classes (0.25 for four classes) on the macro-accuracy scale; regression uses an R²
			/// of 0.
			/// </summary>
			private double? ComputeBaselineScore(List<MlStudioModelResult> leaderboard)
			{
				return _dataset.Task switch
				{
					MlStudioTaskType.Binary => leaderboard.FirstOrDefault(r => r.ModelFamily.Equals("Prior", StringComparison.Ordinal))?.TestScore,
					MlStudioTaskType.MultiClass => _numClasses > 0 ? 1.0 / _numClasses : null,
					MlStudioTaskType.Regression => 0.0,
					_ => null,
				};
			}

			/// <summary>
			/// Drops rows the task cannot use and sets the label state later steps read. Binary
			/// needs two outcomes compared case-insensitively and 10 labelled training rows;
			/// multi-class needs two classes and 10 training rows, and its hold-out keeps only
			/// labels seen in training; regression needs 10 finite numeric training labels. On
			/// error the original lists come back alongside the message.
			/// </summary>
			private (List<MlStudioRow> EffTrain, List<MlStudioRow> EffTest, string? ErrorMessage) ResolveLabels(List<MlStudioRow> trainRows, List<MlStudioRow> testRows)
			{
				switch (_dataset.Task)
				{
					case MlStudioTaskType.Binary:
					{
						var trainFiltered = trainRows.Where(HasClassLabel).ToList();
						var testFiltered = testRows.Where(HasClassLabel).ToList();
						if (trainFiltered.Select(row => row.Label).Distinct(StringComparer.OrdinalIgnoreCase).Count() < 2)
							return (trainRows, testRows, "The target has only one outcome in the training data - a binary prediction needs examples of both outcomes.");
						if (trainFiltered.Count < 10)
							return (trainRows, testRows, $"Too few labelled training rows ({trainFiltered.Count}).");
						_binaryPositiveClass = MlStudioAutoMl.DetectBinaryPositiveClass(trainFiltered);
						return (trainFiltered, testFiltered, null);
					}

					case MlStudioTaskType.MultiClass:
					{
						var rawTrain = trainRows.Where(HasClassLabel).ToList();
						var rawTest = testRows.Where(HasClassLabel).ToList();
						_classMap = MlStudioAutoMl.BuildClassMap(rawTrain);
						_numClasses = _classMap.Count;
						if (_numClasses < 2)
							return (trainRows, testRows, "The target has fewer than two classes after removing blank values.");
						var trainFiltered = rawTrain.Where(r => _classMap.ContainsKey(r.Label)).ToList();
						var testFiltered = rawTest.Where(r => _classMap.ContainsKey(r.Label)).ToList();
						if (trainFiltered.Count < 10)
							return (trainRows, testRows, $"Too few labelled training rows ({trainFiltered.Count}).");
						return (trainFiltered, testFiltered, null);
					}

					case MlStudioTaskType.Regression:
					{
						var filteredTrain = trainRows.Where(IsFiniteNumericLabel).ToList();
						var filteredTest = testRows.Where(IsFiniteNumericLabel).ToList();
						if (filteredTrain.Count < 10)
							return (trainRows, testRows, $"Too few numeric training rows ({filteredTrain.Count}).");
						return (filteredTrain, filteredTest, null);
					}

					default:
						return (trainRows, testRows, "Unsupported task type.");
				}
			}

			/// <summary>
			/// The encoding passed in may be a feature set's, fitted on all its training rows, or a
			/// fold's own.
			/// </summary>
			private TaskViews BuildViews(MlStudioDataset subDataset, FeatureEncoding encoding, List<MlStudioRow> subTrain, List<MlStudioRow> subTest)
			{
				return _dataset.Task switch
				{
					MlStudioTaskType.Binary => BuildBinaryViews(subDataset, encoding, subTrain, subTest),
					MlStudioTaskType.MultiClass => BuildMultiClassViews(subDataset, encoding, subTrain, subTest),
					MlStudioTaskType.Regression => BuildRegressionViews(subDataset, encoding, subTrain, subTest),
					_ => throw new InvalidOperationException("Unsupported task type."),
				};
			}

			private TaskViews BuildBinaryViews(MlStudioDataset subDataset, FeatureEncoding encoding, List<MlStudioRow> subTrain, List<MlStudioRow> subTest)
			{
				var schema = MlStudioAutoMl.BuildSchemaForBinary(encoding.TotalWidth);
				// ToList encodes each row once when the view is built, so later passes over the
				// view read stored vectors instead of re-encoding.
				var trainView = _ml.Data.LoadFromEnumerable(subTrain.Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), BinaryLabel = MlStudioLabels.IsPositive(row.Label, _binaryPositiveClass) }).ToList(), schema);
				var testView = _ml.Data.LoadFromEnumerable(subTest.Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), BinaryLabel = MlStudioLabels.IsPositive(row.Label, _binaryPositiveClass) }).ToList(), schema);
				return new TaskViews { TrainView = trainView, TestView = testView, Eval = MlStudioAutoMl.EvalBinaryAt };
			}

			private TaskViews BuildMultiClassViews(MlStudioDataset subDataset, FeatureEncoding encoding, List<MlStudioRow> subTrain, List<MlStudioRow> subTest)
			{
				var schema = MlStudioAutoMl.BuildSchemaForMultiClass(encoding.TotalWidth, _numClasses);
				// The filter guards the class-map indexer, which throws for a label that has no
				// id.
				var trainView = _ml.Data.LoadFromEnumerable(subTrain.Where(r => _classMap.ContainsKey(r.Label)).Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), MultiLabel = _classMap[row.Label] }).ToList(), schema);
				var testView = _ml.Data.LoadFromEnumerable(subTest.Where(r => _classMap.ContainsKey(r.Label)).Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), MultiLabel = _classMap[row.Label] }).ToList(), schema);
				return new TaskViews { TrainView = trainView, TestView = testView, Eval = MlStudioAutoMl.EvalMultiClassAt };
			}

			private TaskViews BuildRegressionViews(MlStudioDataset subDataset, FeatureEncoding encoding, List<MlStudioRow> subTrain, List<MlStudioRow> subTest)
			{
				var schema = MlStudioAutoMl.BuildSchemaForRegression(encoding.TotalWidth);
				// Rows reaching here have already passed IsFiniteNumericLabel, so
				// ParseFloatLabel's 0 fallback does not change their labels.
				var trainView = _ml.Data.LoadFromEnumerable(subTrain.Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), FloatLabel = ParseFloatLabel(row.Label) }).ToList(), schema);
				var testView = _ml.Data.LoadFromEnumerable(subTest.Select(row => new MlRow { Features = MlStudioAutoMl.EncodeRow(row, encoding, subDataset), FloatLabel = ParseFloatLabel(row.Label) }).ToList(), schema);
				return new TaskViews { TrainView = trainView, TestView = testView, Eval = MlStudioAutoMl.EvalRegressionAt };
			}

			/// <summary>True once the run-wide time budget or the outer cancellation has fired. The cancellation check comes first so a manual stop is reported as cancelled, not a budget trip.</summary>
			private bool BudgetExhausted()
			{
				if (_ct.IsCancellationRequested)
					return true;
				// Elapsed time includes the offset carried over from an interrupted earlier run.
				return ElapsedWithOffsetSeconds() > _options.TimeBudget.TotalSeconds;
			}

			/// <summary>
			/// Seconds of work recorded for this run, counting any an earlier, interrupted continuation already spent.
			/// </summary>
			private double ElapsedWithOffsetSeconds()
			{
				return (DateTime.UtcNow - _runStart).TotalSeconds + _elapsedOffsetSeconds;
			}

			/// <summary>True once this family has consumed its cumulative per-family cap — the refinement phase stops feeding it so the other families get airtime.</summary>
			private bool FamilyOverBudget(string family)
			{
				return _familiesOverBudget.Contains(family);
			}

			/// <summary>
			/// The number of folds cross-validation cuts the training rows into. A run always plans for this many folds,
			/// and a restored configuration only counts as scored when it reached exactly that many.
			/// </summary>
			private int PlannedFoldCount(List<MlStudioRow> effTrain)
			{
				// Uses the same BuildFolds as cross-validation, so the two agree on the count;
				// fewer than two folds becomes a plan of 1, matching the foldsUsed value
				// ScoreSingleFold records.
				var plannedFolds = BuildFolds(effTrain).Count;
				if (plannedFolds >= 2)
					return plannedFolds;

				// A run too small to support cross-validation scores one configuration on a single fold.
				return 1;
			}

			/// <summary>
			/// Throws away every restored configuration whose fold count differs from the number this run plans to use, so a
			/// score from a different number of folds is never ranked against fully cross-validated scores. Dropping it is safe:
			/// the configuration is scored again in full.
			/// </summary>
			private void DiscardIncompleteRestoredConfigurations()
			{
				if (_restored.Count == 0)
					return;

				// With 5 planned folds, for example, a restored entry with FoldsUsed 3 or 1 is
				// removed from both the lookup and the outgoing checkpoint.
				var incomplete = _restored.Where(entry => entry.Value.FoldsUsed != _plannedFolds).Select(entry => entry.Key).ToHashSet(StringComparer.Ordinal);
				if (incomplete.Count == 0)
					return;

				foreach (var key in incomplete)
					_restored.Remove(key);
				_checkpoint.ScoredConfigurations.RemoveAll(scored => incomplete.Contains(ConfigKey(scored.ModelFamily, scored.FeatureSetName, scored.Settings)));

				Log.Information("MlStudio: discarding {Count} checkpointed configuration(s) scored on fewer than the {Planned} planned fold(s); they will be scored again in full", incomplete.Count, _plannedFolds);
			}

			/// <summary>
			/// K-fold cross-validated score for one configuration of one model family. K models are trained per configuration:
			/// one per fold, each fit on the other K-1 folds and scored on the held-out fold.
			/// Only the guaranteed phase (<paramref name="guaranteed"/> = true) is exempt from the time budget check between folds;
			/// cancellation always stops it. A configuration that does not reach every planned fold is discarded.
			/// </summary>
			private CvScore? CrossValidateConfig(EvalDelegate eval, MlStudioDataset subDataset, List<MlStudioRow> subTrain, List<MlStudioRow> subTest, FitFactory factory, int iterations, bool guaranteed)
			{
				// Fewer than two folds means the rows are too few for cross-validation, so the
				// configuration is scored once, trained on all training rows and tested on the
				// hold-out rows.
				var folds = BuildFolds(subTrain);
				if (folds.Count < 2)
					return ScoreSingleFold(eval, subDataset, subTrain, subTest, factory, iterations, 1);

				var testScores = new List<double>(folds.Count);
				var trainScores = new List<double>(folds.Count);
				var metricAccum = new Dictionary<string, double>(StringComparer.Ordinal);
				var metricAccumCount = 0;

				for (int f = 0; f < folds.Count; f++)
				{
					// Non-guaranteed configurations check the budget before each fold, so one cut
					// short by the budget is discarded below.
					if (_ct.IsCancellationRequested || (!guaranteed && BudgetExhausted()))
						break;

					var foldTest = folds[f];
					var foldTrain = FlattenExcept(folds, f);
					var result = FitFold(eval, subDataset, foldTrain, foldTest, factory, iterations);
					// A fold that fails or is too small is skipped here, and the missing score
					// then causes the whole configuration to be discarded.
					if (result == null)
						continue;

					testScores.Add(result.TestScore);
					trainScores.Add(result.TrainScore);
					foreach (var (key, value) in result.Metrics)
					{
						if (metricAccum.TryGetValue(key, out var sum))
							metricAccum[key] = sum + value;
						else
							metricAccum[key] = value;
					}
					metricAccumCount++;
				}

				// ScoreConfiguration treats the null returned here as not scored.
				if (testScores.Count < folds.Count)
				{
					Log.Information("MlStudio: discarding a configuration scored on only {Used} of {Planned} planned fold(s) - a partial score is not comparable with fully scored configurations", testScores.Count, folds.Count);
					return null;
				}

				// Fold scores 0.8, 0.7 and 0.9 give mean 0.8 and sample standard deviation √((0.01
				// + 0.01 + 0) / 2) = 0.1.
				var mean = testScores.Average();
				var std = StandardDeviation(testScores, mean);
				var meanMetrics = new Dictionary<string, double>(StringComparer.Ordinal);
				// Each metric is a plain average over the folds that reported it.
				if (metricAccumCount > 0)
					foreach (var (key, sum) in metricAccum)
						meanMetrics[key] = sum / metricAccumCount;

				return new CvScore
				{
					Mean = mean,
					Std = std,
					TrainMean = trainScores.Count > 0 ? trainScores.Average() : mean,
					Metrics = meanMetrics,
					FoldsUsed = testScores.Count,
				};
			}

			/// <summary>Scores a single train/test split for the tiny-dataset fallback case.</summary>
			private CvScore? ScoreSingleFold(EvalDelegate eval, MlStudioDataset subDataset, List<MlStudioRow> foldTrain, List<MlStudioRow> foldTest, FitFactory factory, int iterations, int foldsUsed)
			{
				var result = FitFold(eval, subDataset, foldTrain, foldTest, factory, iterations);
				if (result == null)
					return null;
				return new CvScore
				{
					Mean = result.TestScore,
					Std = 0,
					TrainMean = result.TrainScore,
					Metrics = new Dictionary<string, double>(result.Metrics),
					FoldsUsed = foldsUsed,
				};
			}

			/// <summary>Encodes a (train fold, test fold) pair and evaluates a freshly-built model at the given iteration count.</summary>
			private EvalResult? FitFold(EvalDelegate eval, MlStudioDataset subDataset, List<MlStudioRow> foldTrain, List<MlStudioRow> foldTest, FitFactory factory, int iterations)
			{
				// Needs at least 5 training rows and one test row. The encoding is fitted on the
				// fold's training rows only, so the held-out fold's values do not shape the means,
				// deviations or vocabularies it is scored with. Any trainer exception is logged
				// and becomes null.
				if (foldTrain.Count < 5 || foldTest.Count == 0)
					return null;
				var enc = MlStudioAutoMl.BuildEncoding(foldTrain, subDataset);
				if (enc.TotalWidth == 0)
					return null;
				var views = BuildViews(subDataset, enc, foldTrain, foldTest);
				try
				{
					return eval(_ml, views.TrainView, views.TestView, iterations, factory);
				}
				catch (Exception exception)
				{
					Log.Warning("MlStudio: fold fit failed: {Msg}", exception.Message);
					return null;
				}
			}

			/// <summary>
			/// Splits training rows into K folds. Regression rows are shuffled then chunked. For binary and multiclass every class is split independently
			/// into K roughly equal pieces, so each class appears in every fold where it has enough rows. If any class has fewer rows than K, K is
			/// reduced to that count (but never below 2).
			/// </summary>
			private List<List<MlStudioRow>> BuildFolds(List<MlStudioRow> rows)
			{
				// At least two folds are requested even when CvFolds is smaller.
				var k = Math.Max(2, _options.CvFolds);
				if (_dataset.Task == MlStudioTaskType.Regression)
				{
					// Fold membership depends only on the seed and the rows, so every
					// configuration on a feature set is compared on the same folds.
					var rng = new Random(_options.Seed);
					var shuffled = rows.OrderBy(_ => rng.NextDouble()).ToList();
					return ChunkIntoFolds(shuffled, k);
				}

				var byLabel = rows.GroupBy(r => r.Label).ToDictionary(g => g.Key, g => g.ToList());
				var minCount = byLabel.Values.Count > 0 ? byLabel.Values.Min(list => list.Count) : 0;
				// CvFolds 5 with a smallest class of 3 rows gives 3 folds; a smallest class of 1
				// row still gives 2, and that class then appears in only one fold.
				if (minCount < k)
				{
					var reduced = Math.Max(2, minCount);
					if (reduced < k)
					{
						Log.Information("MlStudio: target '{Target}' has a class with only {Min} rows; reducing folds {From}->{To}", _dataset.TargetName, minCount, k, reduced);
						k = reduced;
					}
				}

				var folds = new List<List<MlStudioRow>>(k);
				for (int i = 0; i < k; i++) folds.Add(new List<MlStudioRow>());

				foreach (var (_, group) in byLabel)
				{
					var rng = new Random(_options.Seed ^ MlStudioAutoMl.StableHash(group[0].Label));
					var shuffled = group.OrderBy(_ => rng.NextDouble()).ToList();
					// Deals each class round-robin starting at fold 0, so a class's counts per
					// fold differ by at most one and the first folds receive any remainder.
					for (int i = 0; i < shuffled.Count; i++)
						folds[i % k].Add(shuffled[i]);
				}

				// Empty folds are dropped, so the returned count can be below k when there are
				// fewer rows than folds.
				return folds.Where(fold => fold.Count > 0).ToList();
			}

			/// <summary>
			/// Deals rows round-robin: 11 rows into 5 folds give sizes 3, 2, 2, 2, 2.
			/// </summary>
			private static List<List<MlStudioRow>> ChunkIntoFolds(List<MlStudioRow> rows, int k)
			{
				var folds = new List<List<MlStudioRow>>(k);
				for (int i = 0; i < k; i++) folds.Add(new List<MlStudioRow>());
				for (int i = 0; i < rows.Count; i++) folds[i % k].Add(rows[i]);
				return folds.Where(fold => fold.Count > 0).ToList();
			}

			/// <summary>
			/// Concatenates every fold except the held-out one to form that round's training rows.
			/// </summary>
			private static List<MlStudioRow> FlattenExcept(List<List<MlStudioRow>> folds, int excludeIndex)
			{
				var result = new List<MlStudioRow>();
				for (int i = 0; i < folds.Count; i++)
				{
					if (i == excludeIndex) continue;
					result.AddRange(folds[i]);
				}
				return result;
			}

			/// <summary>
			/// Sample standard deviation with divisor n − 1; fewer than two values give 0.
			/// </summary>
			private static double StandardDeviation(List<double> values, double mean)
			{
				if (values.Count < 2) return 0.0;
				var sumSq = values.Sum(value => (value - mean) * (value - mean));
				return Math.Sqrt(sumSq / (values.Count - 1));
			}

			/// <summary>Reports progress, including a snapshot of the feature-set × model-family grid.</summary>
			private void EmitProgress(string phase, string family = "", string featureSet = "", string settings = "")
			{
				// With no callback nothing is built, not even the grid snapshot.
				if (_onProgress == null) return;
				// ModelsTried counts families with at least one score, CheckpointsDone repeats the
				// scored-configuration count, and BestTestScore reads 0 until something has
				// scored.
				_onProgress(new MlStudioProgress
				{
					Phase = phase,
					CurrentModel = family,
					CurrentFeatureSet = featureSet,
					CurrentSettings = settings,
					ModelsTotal = _familyNames.Count,
					ModelsTried = _bestByFamily.Count,
					CheckpointsDone = _configurationsScored,
					ConfigurationsTotal = _configurationsTotal,
					ConfigurationsScored = _configurationsScored,
					FeatureSetsTotal = _featureSets.Count,
					ElapsedSeconds = ElapsedWithOffsetSeconds(),
					TimeBudgetSeconds = _options.TimeBudget.TotalSeconds,
					BestTestScore = _best.Score > double.MinValue ? _best.Score : 0.0,
					BestModelFamily = _best.Family,
					BestFeatureSet = _best.FeatureSet?.Name ?? string.Empty,
					FeatureSetNames = new List<string>(_featureSetNames),
					ModelFamilyNames = new List<string>(_familyNames),
					GridCells = SnapshotCells(),
					BestCurve = new List<MlStudioCheckpoint>(),
				});
			}

			/// <summary>A value copy of the grid for a progress event, so a later mutation of the live cells cannot change an event already buffered for the caller.</summary>
			private List<MlStudioGridCell> SnapshotCells()
			{
				var snapshot = new List<MlStudioGridCell>(_cells.Count);
				foreach (var cell in _cells.Values)
				{
					snapshot.Add(new MlStudioGridCell
					{
						ModelFamily = cell.ModelFamily,
						FeatureSetName = cell.FeatureSetName,
						Score = cell.Score,
						ScoreStdDev = cell.ScoreStdDev,
						HasScore = cell.HasScore,
						Status = cell.Status,
					});
				}
				return snapshot;
			}

			/// <summary>
			/// Cell keys pair family and feature set; configuration keys add the settings label and
			/// are what restored checkpoints are matched on.
			/// </summary>
			private static string CellKey(string family, string featureSet) => family + "|" + featureSet;

			private static string ConfigKey(string family, string featureSet, string settings) => family + "|" + featureSet + "|" + settings;

			/// <summary>
			/// Same rule as HasFiniteNumericLabel: the label must parse with invariant culture and
			/// be neither NaN nor infinite.
			/// </summary>
			private static bool IsFiniteNumericLabel(MlStudioRow row)
			{
				return double.TryParse(row.Label, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) &&
				       !double.IsNaN(value) && !double.IsInfinity(value);
			}

			private static bool HasClassLabel(MlStudioRow row)
			{
				return !string.IsNullOrWhiteSpace(row.Label);
			}

			/// <summary>
			/// Returns 0 for a label that does not parse; values are narrowed from double to float.
			/// </summary>
			private static float ParseFloatLabel(string label)
			{
				return double.TryParse(label, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? (float)value : 0f;
			}
		}
	}
}
