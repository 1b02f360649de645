/*
 * Trains an ML.NET model on every row of a dataset and scores those same rows, returning one
 * scored row per input row in the input order. ScoreAll wraps the work so that any exception
 * becomes blank predictions. ScoreAllCore first builds a FeatureEncoding from column statistics;
 * EncodeRow depends on it, so it must exist before any rows are encoded. The core then dispatches
 * on the task type to a binary, multiclass or regression path. Each path builds MlRow objects,
 * loads them with a schema that fixes the Features width, fits the chosen trainer family,
 * transforms the same data view and maps the predictions back to label strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.ML;
using Microsoft.ML.Data;
using Serilog;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// Encodes an <see cref="MlStudioDataset"/> into a numeric feature matrix and scores it with an ML.NET
/// trainer family (LightGBM by default; FastTree, FastForest, SDCA or L-BFGS when requested) for tabular
/// binary / multiclass classification and regression.
///
/// Feature contract:
///   Numeric columns  → mean-imputed then StandardScaler (z = (v - mean) / stddev). NaN → column mean.
///   Categorical cols → one-hot over the 30 most frequent values; any other value → the block's last slot.
///   Layout: [numeric block][cat-col-1 block][cat-col-2 block]…  (block = vocab.Length + 1, last slot for unknown values).
///
/// Tree trainers use 100 trees fitted on the full data.
/// </summary>
public static class MlStudioScorer
{
    /// <summary>
    /// This cap also limits each categorical block to at most 31 slots.
    /// </summary>
    private const int CategoricalCardinalityCap = 30;
    /// <summary>
    /// Passed as numberOfTrees to FastTree and FastForest, and as numberOfIterations to LightGbm.
    /// </summary>
    private const int FullDataTrees = 100;

    /// <summary>
    /// Trainer family used when no preferred family is given.
    /// </summary>
    private const string DefaultFamily = "LightGbm";

    /// <summary>
    /// Trains on every row of <paramref name="dataset"/> and scores the same rows.
    /// A pipeline exception logs and returns all-empty predictions.
    /// </summary>
    public static MlStudioScoredRow[] ScoreAll(
        MlStudioDataset dataset,
        string? preferredFamily = null,
        CancellationToken cancellationToken = default)
    {
        // ThrowIfCancellationRequested raises OperationCanceledException inside this try, so a
        // cancelled run is caught here too and returns blank predictions instead of propagating.
        try
        {
            return ScoreAllCore(dataset, preferredFamily, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "MlStudioScorer: unhandled exception scoring {RowCount} rows for '{Target}'", dataset.Rows.Count, dataset.TargetName);
            return BuildEmptyResults(dataset.Rows.Count);
        }
    }

    // ── private implementation ─────────────────────────────────────────────────────────────────────

    private static MlStudioScoredRow[] ScoreAllCore(MlStudioDataset dataset, string? preferredFamily, CancellationToken ct)
    {
        // With no rows there are no column statistics to compute, and an empty array already
        // matches the row count.
        if (dataset.Rows.Count == 0)
            return [];

        var enc = BuildEncoding(dataset.Rows, dataset);

        // Each categorical column adds at least one slot, so the width is zero only when the
        // dataset has no numeric and no categorical columns.
        if (enc.TotalWidth == 0)
        {
            Log.Warning("MlStudioScorer: zero-width feature vector for '{Target}'; returning empty predictions", dataset.TargetName);
            return BuildEmptyResults(dataset.Rows.Count);
        }

        // Any task value outside the three handled cases yields blank predictions rather than an
        // exception.
        return dataset.Task switch
        {
            MlStudioTaskType.Binary => ScoreBinary(dataset, enc, preferredFamily, ct),
            MlStudioTaskType.MultiClass => ScoreMultiClass(dataset, enc, preferredFamily, ct),
            MlStudioTaskType.Regression => ScoreRegression(dataset, enc, preferredFamily, ct),
            _ => BuildEmptyResults(dataset.Rows.Count),
        };
    }

    // ── binary ─────────────────────────────────────────────────────────────────────────────────────

    private static MlStudioScoredRow[] ScoreBinary(
        MlStudioDataset dataset,
        FeatureEncoding enc,
        string? preferredFamily,
        CancellationToken ct)
    {
        var positiveClass = MlStudioLabels.DetectBinaryPositiveClass(dataset.Rows);
        // The negative label is the first distinct label, in row order, that is not positive; if
        // every row is positive it is the empty string.
        var negativeClass = GetBinaryNegativeClass(dataset.Rows, positiveClass);

        var rows = BuildBinaryRows(dataset, enc, positiveClass);

        // The fixed seed makes repeated runs on the same rows produce the same model.
        var ml = new MLContext(42);

        var schema = BuildSchema(enc.TotalWidth);
        var dataView = ml.Data.LoadFromEnumerable(rows, schema);
        var family = NormalizeFamily(preferredFamily);
        var model = FitBinaryModel(ml, dataView, family);

        // The model transforms the same view it was fitted on, so every prediction is in-sample.
        var preds = model.Transform(dataView);
        var labels = preds.GetColumn<bool>("PredictedLabel").ToArray();
        // FastForest has a Platt calibrator appended in FitBinaryModel so that this column exists
        // for that family as well.
        var probs = preds.GetColumn<float>("Probability").ToArray();

        // The token is checked only after fitting and prediction have finished, so it cannot
        // interrupt training itself.
        ct.ThrowIfCancellationRequested();

        var results = new MlStudioScoredRow[dataset.Rows.Count];
        for (int i = 0; i < dataset.Rows.Count; i++)
        {
            // Confidence is always the positive-class probability, even when the predicted label
            // is negative: a probability of 0.2 gives the negative label with confidence 0.2.
            results[i] = new MlStudioScoredRow
            {
                PredictedLabel = labels[i] ? positiveClass : negativeClass,
                Confidence = Math.Clamp(probs[i], 0.0, 1.0),
            };
        }
        return results;
    }

    // ── multiclass ─────────────────────────────────────────────────────────────────────────────────

    private static MlStudioScoredRow[] ScoreMultiClass(
        MlStudioDataset dataset,
        FeatureEncoding enc,
        string? preferredFamily,
        CancellationToken ct)
    {
        // Labels are sorted and numbered from zero, so labels "b", "a" and "c" map to a:0, b:1 and
        // c:2; reverseMap turns those indices back into labels.
        var allLabels = BuildClassMap(dataset.Rows);
        var reverseMap = allLabels.ToDictionary(kv => kv.Value, kv => kv.Key);
        int classCount = allLabels.Count;

        // A single distinct label cannot train a classifier, so every row gets a blank prediction.
        if (classCount < 2)
            return BuildEmptyResults(dataset.Rows.Count);

        var rows = BuildMultiClassRows(dataset, enc, allLabels);

        var ml = new MLContext(42);

        var schema = BuildSchema(enc.TotalWidth);
        // Override the MultiLabel key range from open-ended (max=null) to the known class count.
        schema["MultiLabel"].ColumnType = new Microsoft.ML.Data.KeyDataViewType(typeof(uint), (ulong)classCount);
        // Because the key count is fixed to classCount, each stored label index must stay below
        // that count.
        var dataView = ml.Data.LoadFromEnumerable(rows, schema);

        var family = NormalizeFamily(preferredFamily);
        var model = FitMultiClassModel(ml, dataView, family);

        var preds = model.Transform(dataView);
        var labels = preds.GetColumn<uint>("PredictedLabel").ToArray();

        ct.ThrowIfCancellationRequested();

        var results = new MlStudioScoredRow[dataset.Rows.Count];
        for (int i = 0; i < dataset.Rows.Count; i++)
        {
            // KeyDataViewType: key value = index+1 (uint); subtract 1 for 0-based
            uint key = labels[i];
            // Key 0 means missing and becomes an empty label; for example, key 2 maps to index 1,
            // which is "b" in the map above.
            string? predicted = key >= 1 ? (reverseMap.TryGetValue(key - 1, out var lbl) ? lbl : null) : null;
            results[i] = new MlStudioScoredRow
            {
                PredictedLabel = predicted ?? string.Empty,
                Confidence = 1.0,
            };
        }
        return results;
    }

    // ── regression ─────────────────────────────────────────────────────────────────────────────────

    private static MlStudioScoredRow[] ScoreRegression(
        MlStudioDataset dataset,
        FeatureEncoding enc,
        string? preferredFamily,
        CancellationToken ct)
    {
        // Rows whose label does not parse are left out of training; indexMap records the original
        // position of each kept row.
        var (rows, indexMap) = BuildRegressionRows(dataset, enc);

        // When fewer than five rows have usable numeric labels, no model is trained and every row
        // is blank.
        if (rows.Count < 5)
            return BuildEmptyResults(dataset.Rows.Count);

        var ml = new MLContext(42);

        var schema = BuildSchema(enc.TotalWidth);
        var dataView = ml.Data.LoadFromEnumerable(rows, schema);
        var family = NormalizeFamily(preferredFamily);
        var model = FitRegressionModel(ml, dataView, family);

        var preds = model.Transform(dataView);
        var scores = preds.GetColumn<float>("Score").ToArray();

        ct.ThrowIfCancellationRequested();

        // Map back from training rows to full dataset indices
        var scoreByOriginalIndex = new Dictionary<int, float>(indexMap.Count);
        // scores and indexMap line up one-to-one. If indexMap is [0, 2, 3, …], row 1 has no entry
        // and later gets an empty label.
        for (int i = 0; i < indexMap.Count; i++)
            scoreByOriginalIndex[indexMap[i]] = scores[i];

        var results = new MlStudioScoredRow[dataset.Rows.Count];
        for (int i = 0; i < dataset.Rows.Count; i++)
        {
            results[i] = new MlStudioScoredRow
            {
                PredictedLabel = scoreByOriginalIndex.TryGetValue(i, out var v)
                    ? v.ToString("G", CultureInfo.InvariantCulture)
                    : string.Empty,
                Confidence = 1.0,
            };
        }
        return results;
    }

    // ── model fitting ──────────────────────────────────────────────────────────────────────────────

    private static ITransformer FitBinaryModel(MLContext ml, IDataView dataView, string family) =>
        family switch
        {
            "FastTree"              => ml.BinaryClassification.Trainers.FastTree(labelColumnName: "BinaryLabel", featureColumnName: "Features", numberOfLeaves: 20, numberOfTrees: FullDataTrees, minimumExampleCountPerLeaf: 10, learningRate: 0.2).Fit(dataView),
            "FastForest"            => ml.BinaryClassification.Trainers.FastForest(labelColumnName: "BinaryLabel", featureColumnName: "Features", numberOfLeaves: 20, numberOfTrees: FullDataTrees, minimumExampleCountPerLeaf: 10).Append(ml.BinaryClassification.Calibrators.Platt(labelColumnName: "BinaryLabel", scoreColumnName: "Score")).Fit(dataView),
            "SdcaLogisticRegression"=> ml.BinaryClassification.Trainers.SdcaLogisticRegression(labelColumnName: "BinaryLabel", featureColumnName: "Features").Fit(dataView),
            "LbfgsLogisticRegression"=> ml.BinaryClassification.Trainers.LbfgsLogisticRegression(labelColumnName: "BinaryLabel", featureColumnName: "Features").Fit(dataView),
            _ /* LightGbm */         => ml.BinaryClassification.Trainers.LightGbm(labelColumnName: "BinaryLabel", featureColumnName: "Features", numberOfIterations: FullDataTrees).Fit(dataView),
        };

    /// <summary>
    /// Only the two maximum-entropy names are matched here. Any other family, including FastTree or
    /// FastForest, trains LightGbm. All matches are case-sensitive.
    /// </summary>
    private static ITransformer FitMultiClassModel(MLContext ml, IDataView dataView, string family) =>
        family switch
        {
            "SdcaMaximumEntropy"  => ml.MulticlassClassification.Trainers.SdcaMaximumEntropy(labelColumnName: "MultiLabel", featureColumnName: "Features").Fit(dataView),
            "LbfgsMaximumEntropy" => ml.MulticlassClassification.Trainers.LbfgsMaximumEntropy(labelColumnName: "MultiLabel", featureColumnName: "Features").Fit(dataView),
            _ /* LightGbm */      => ml.MulticlassClassification.Trainers.LightGbm(labelColumnName: "MultiLabel", featureColumnName: "Features", numberOfIterations: FullDataTrees).Fit(dataView),
        };

    /// <summary>
    /// The regression SDCA trainer is selected by the plain name "Sdca", unlike the binary names.
    /// Any unmatched name falls back to LightGbm.
    /// </summary>
    private static ITransformer FitRegressionModel(MLContext ml, IDataView dataView, string family) =>
        family switch
        {
            "FastTree"     => ml.Regression.Trainers.FastTree(labelColumnName: "FloatLabel", featureColumnName: "Features", numberOfLeaves: 20, numberOfTrees: FullDataTrees, minimumExampleCountPerLeaf: 10, learningRate: 0.2).Fit(dataView),
            "FastForest"   => ml.Regression.Trainers.FastForest(labelColumnName: "FloatLabel", featureColumnName: "Features", numberOfLeaves: 20, numberOfTrees: FullDataTrees, minimumExampleCountPerLeaf: 10).Fit(dataView),
            "Sdca"         => ml.Regression.Trainers.Sdca(labelColumnName: "FloatLabel", featureColumnName: "Features").Fit(dataView),
            _ /* LightGbm */ => ml.Regression.Trainers.LightGbm(labelColumnName: "FloatLabel", featureColumnName: "Features", numberOfIterations: FullDataTrees).Fit(dataView),
        };

    // ── row builders ───────────────────────────────────────────────────────────────────────────────

    private static List<MlRow> BuildBinaryRows(MlStudioDataset dataset, FeatureEncoding enc, string positiveClass) =>
        dataset.Rows.Select(r => new MlRow
        {
            Features = EncodeRow(r, enc, dataset),
            // Binary trainers read "BinaryLabel" as bool
            BinaryLabel = MlStudioLabels.IsPositive(r.Label, positiveClass),
        }).ToList();

    /// <summary>
    /// The classMap lookup cannot miss, because the map is built from the same rows' labels.
    /// </summary>
    private static List<MlRow> BuildMultiClassRows(
        MlStudioDataset dataset,
        FeatureEncoding enc,
        Dictionary<string, uint> classMap) =>
        dataset.Rows.Select(r => new MlRow
        {
            Features = EncodeRow(r, enc, dataset),
            // ML.NET KeyType: loading stores the 0-based index as key index+1 (0 = missing)
            MultiLabel = classMap[r.Label],
        }).ToList();

    /// <summary>
    /// Returns training rows together with their original dataset indices, so that scores can be
    /// placed back on the full row list.
    /// </summary>
    private static (List<MlRow> rows, List<int> indexMap) BuildRegressionRows(
        MlStudioDataset dataset,
        FeatureEncoding enc)
    {
        var rows = new List<MlRow>(dataset.Rows.Count);
        var indexMap = new List<int>(dataset.Rows.Count);

        for (int i = 0; i < dataset.Rows.Count; i++)
        {
            var row = dataset.Rows[i];
            // NumberStyles.Float has no thousands separator, so "1,5" fails to parse and the row
            // is skipped. "NaN" and "Infinity" parse but are rejected by the checks that follow.
            if (!double.TryParse(row.Label, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                || double.IsNaN(parsed) || double.IsInfinity(parsed))
                continue;

            rows.Add(new MlRow
            {
                Features = EncodeRow(row, enc, dataset),
                FloatLabel = (float)parsed,
            });
            // Added only for kept rows, so indexMap[k] is the dataset index of rows[k].
            indexMap.Add(i);
        }

        return (rows, indexMap);
    }

    // ── encoding ───────────────────────────────────────────────────────────────────────────────────

    private sealed class FeatureEncoding
    {
        /// <summary>
        /// Per numeric column, the mean of its non-NaN values; also used to impute NaN.
        /// </summary>
        public required double[] NumericMeans { get; init; }
        /// <summary>
        /// Per numeric column, the population standard deviation, replaced by 1.0 when it is
        /// effectively zero.
        /// </summary>
        public required double[] NumericStdDevs { get; init; }
        /// <summary>
        /// Per categorical column, its most frequent values in descending count order; a value's
        /// position is its slot in the block.
        /// </summary>
        public required List<string[]> CategoricalVocabs { get; init; }
        /// <summary>
        /// The combined length of all blocks; every encoded Features vector and the schema vector
        /// width use it.
        /// </summary>
        public required int TotalWidth { get; init; }
    }

    private static FeatureEncoding BuildEncoding(IReadOnlyList<MlStudioRow> rows, MlStudioDataset dataset)
    {
        int numericCount = dataset.NumericColumns.Count;
        int catCount = dataset.CategoricalColumns.Count;

        var numericMeans = new double[numericCount];
        var numericStdDevs = new double[numericCount];

        for (int i = 0; i < numericCount; i++)
        {
            // NaN values are excluded from the statistics; a column that is entirely NaN gets mean
            // 0.
            var values = rows.Select(r => r.Numeric[i]).Where(v => !double.IsNaN(v)).ToList();
            double mean = values.Count > 0 ? values.Average() : 0.0;
            // This is the population variance, dividing by n: values 2 and 4 give mean 3, variance
            // 1 and standard deviation 1.
            double variance = values.Count > 1 ? values.Average(v => (v - mean) * (v - mean)) : 0.0;
            double stdDev = Math.Sqrt(variance);
            numericMeans[i] = mean;
            // A constant column would divide by zero, so its scale becomes 1; its centred values
            // are all 0, so the feature is always 0.
            numericStdDevs[i] = stdDev < 1e-12 ? 1.0 : stdDev;
        }

        var catVocabs = new List<string[]>(catCount);
        for (int j = 0; j < catCount; j++)
        {
            // GroupBy yields groups in order of first appearance and OrderByDescending is stable,
            // so values with equal counts keep the order in which they first appear.
            var vals = rows
                .GroupBy(r => r.Categorical[j])
                .OrderByDescending(g => g.Count())
                .Take(CategoricalCardinalityCap)
                .Select(g => g.Key)
                .ToArray();
            catVocabs.Add(vals);
        }

        // Total feature width = [numeric block][cat-col-1 block][cat-col-2 block]...
        // each cat-col block = vocab.Length + 1 (unknown-value slot at end)
        int totalWidth = numericCount + catVocabs.Sum(v => v.Length + 1);

        return new FeatureEncoding
        {
            NumericMeans = numericMeans,
            NumericStdDevs = numericStdDevs,
            CategoricalVocabs = catVocabs,
            TotalWidth = totalWidth,
        };
    }

    private static float[] EncodeRow(MlStudioRow row, FeatureEncoding enc, MlStudioDataset dataset)
    {
        // Example: two numeric columns and one categorical column with vocab ["x","y"] give width
        // 5. A row whose value is "z" sets features[4] = 1.
        var features = new float[enc.TotalWidth];
        int pos = 0;

        // Numeric block: mean-impute NaN; z-scale
        for (int j = 0; j < dataset.NumericColumns.Count; j++)
        {
            // A missing value is replaced by the mean, so its z-score is exactly 0.
            double v = double.IsNaN(row.Numeric[j]) ? enc.NumericMeans[j] : row.Numeric[j];
            features[pos++] = (float)((v - enc.NumericMeans[j]) / enc.NumericStdDevs[j]);
        }

        // Categorical blocks: one-hot within top-N vocab; unknown → last slot of the block
        for (int j = 0; j < dataset.CategoricalColumns.Count; j++)
        {
            var vocab = enc.CategoricalVocabs[j];
            int slotCount = vocab.Length + 1; // +1 for unknown slot

            // Array.IndexOf uses default string equality, which is case-sensitive. A value ranked
            // below the top 30 goes to the unknown slot, even though it appeared in training.
            int vocabIdx = Array.IndexOf(vocab, row.Categorical[j]);
            int slotIdx = vocabIdx >= 0 ? vocabIdx : vocab.Length; // unknown → last slot

            features[pos + slotIdx] = 1f;
            // The cursor always advances by the full block width, whichever slot was set, so each
            // block keeps a fixed offset in the vector.
            pos += slotCount;
        }

        return features;
    }

    // ── schema ─────────────────────────────────────────────────────────────────────────────────────

    private static SchemaDefinition BuildSchema(int featureWidth)
    {
        // The schema is derived from MlRow's public properties, so the label columns are named
        // BinaryLabel, MultiLabel and FloatLabel.
        var schema = SchemaDefinition.Create(typeof(MlRow), SchemaDefinition.Direction.Both);
        // Override Features column to a fixed-width vector (required for ML.NET fit)
        schema["Features"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, featureWidth);
        return schema;
    }

    // ── helpers ────────────────────────────────────────────────────────────────────────────────────

    private static MlStudioScoredRow[] BuildEmptyResults(int count)
    {
        // Every slot gets a row with an empty label, so callers can always index the results by
        // row position.
        var results = new MlStudioScoredRow[count];
        for (int i = 0; i < count; i++)
            results[i] = new MlStudioScoredRow { PredictedLabel = string.Empty };
        return results;
    }

    /// <summary>
    /// Strips a one-vs-all wrapper, so "OvA(FastTree)" and "ova(FastTree)" both become "FastTree".
    /// Blank or null input becomes LightGbm. Other text is returned unchanged and is matched
    /// exactly by the Fit methods.
    /// </summary>
    private static string NormalizeFamily(string? preferred)
    {
        if (string.IsNullOrWhiteSpace(preferred))
            return DefaultFamily;

        if (preferred.StartsWith("OvA(", StringComparison.OrdinalIgnoreCase)
            && preferred.EndsWith(")", StringComparison.Ordinal))
        {
            return preferred[4..^1];
        }

        return preferred;
    }

    private static string GetBinaryNegativeClass(IReadOnlyList<MlStudioRow> rows, string positiveClass)
    {
        // When several labels are not positive, every row predicted negative receives whichever of
        // them appears first.
        return rows
            .Select(r => r.Label)
            .Distinct()
            .FirstOrDefault(l => !MlStudioLabels.IsPositive(l, positiveClass))
            ?? string.Empty;
    }

    private static Dictionary<string, uint> BuildClassMap(IReadOnlyList<MlStudioRow> rows)
    {
        // The sort fixes the index of each label, and the multiclass key decoding depends on that
        // order.
        var ordered = rows.Select(r => r.Label).Distinct().OrderBy(l => l).ToList();
        var map = new Dictionary<string, uint>(StringComparer.Ordinal);
        for (int i = 0; i < ordered.Count; i++)
            map[ordered[i]] = (uint)i;
        return map;
    }

    // ── ML.NET row type ────────────────────────────────────────────────────────────────────────────

    private sealed class MlRow
    {
        /// <summary>
        /// Replaced by EncodeRow output. Every row must have exactly TotalWidth values to match the
        /// fixed-width schema.
        /// </summary>
        public float[] Features { get; set; } = [];

        /// <summary>Label for BinaryClassification trainers ("BinaryLabel" column, bool).</summary>
        public bool BinaryLabel { get; set; }

        /// <summary>Label for MulticlassClassification trainers ("MultiLabel" column, uint key).</summary>
        public uint MultiLabel { get; set; }

        /// <summary>Label for Regression trainers ("FloatLabel" column, float).</summary>
        public float FloatLabel { get; set; }
    }
}
