using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// Applies a model trained and packed by ML Studio to a featurized dataset. Each row is encoded with
/// the trained <see cref="MlStudioFeaturizationSpec"/> (the columns are matched by name, so the
/// vector lines up with the one the model was trained on) and scored by the saved ML.NET model.
/// </summary>
public static class MlStudioModelScorer
{
    /// <summary>
    /// Returns one prediction per dataset row, in row order. A model that cannot be read, or a spec
    /// whose width does not match its own columns, throws <see cref="InvalidOperationException"/>.
    /// </summary>
    public static MlStudioScoredRow[] Score(MlStudioTaskType taskType, byte[] modelBytes,
        MlStudioFeaturizationSpec spec, MlStudioDataset dataset)
    {
        ArgumentNullException.ThrowIfNull(spec);
        ArgumentNullException.ThrowIfNull(dataset);
        if (modelBytes == null || modelBytes.Length == 0)
            throw new InvalidOperationException("The trained model package is empty.");

        int width = spec.NumericColumnNames.Count + spec.CategoricalVocabs.Sum(v => v.Length + 1);
        if (width != spec.TotalWidth || spec.CategoricalVocabs.Count != spec.CategoricalColumnNames.Count)
            throw new InvalidOperationException(
                $"The featurization spec describes {width} features but the model expects {spec.TotalWidth}.");

        if (dataset.Rows.Count == 0)
            return [];

        var ml = new MLContext(42);
        ITransformer model;
        try
        {
            using var stream = new MemoryStream(modelBytes);
            model = ml.Model.Load(stream, out _);
        }
        catch (Exception ex) when (ex is not InvalidOperationException)
        {
            throw new InvalidOperationException("The trained model could not be read: " + ex.Message, ex);
        }

        var numericIndex = spec.NumericColumnNames
            .Select(name => IndexOf(dataset.NumericColumns, name)).ToArray();
        var categoricalIndex = spec.CategoricalColumnNames
            .Select(name => IndexOf(dataset.CategoricalColumns, name)).ToArray();

        var rows = dataset.Rows.Select(row => new ScoreRow
        {
            Features = Encode(row, spec, numericIndex, categoricalIndex)
        }).ToList();

        var schema = SchemaDefinition.Create(typeof(ScoreRow));
        schema["Features"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, spec.TotalWidth);
        var predictions = model.Transform(ml.Data.LoadFromEnumerable(rows, schema));

        var results = new MlStudioScoredRow[rows.Count];
        switch (taskType)
        {
            case MlStudioTaskType.Binary:
            {
                var labels = predictions.GetColumn<bool>("PredictedLabel").ToArray();
                // A trainer without a calibrator gives no probability; its rows get 1.0.
                float[] probabilities = predictions.Schema.GetColumnOrNull("Probability") != null
                    ? predictions.GetColumn<float>("Probability").ToArray()
                    : null;
                for (int i = 0; i < results.Length; i++)
                {
                    double confidence = 1.0;
                    if (probabilities != null)
                        confidence = Math.Clamp(labels[i] ? probabilities[i] : 1.0 - probabilities[i], 0.0, 1.0);
                    results[i] = new MlStudioScoredRow
                    {
                        PredictedLabel = (labels[i] ? spec.BinaryPositiveClass : spec.BinaryNegativeClass) ?? string.Empty,
                        Confidence = confidence
                    };
                }
                break;
            }
            case MlStudioTaskType.MultiClass:
            {
                var scores = predictions.GetColumn<float[]>("Score").ToArray();
                for (int i = 0; i < results.Length; i++)
                {
                    var slots = scores[i];
                    if (slots.Length == 0)
                    {
                        results[i] = new MlStudioScoredRow();
                        continue;
                    }
                    int best = Array.IndexOf(slots, slots.Max());
                    // Slot s stands for key s + 1, and loading stored each class id as key id + 1,
                    // so slot s is zero-based id s, or one-based id s, which is class s - 1.
                    int classId = spec.UsesZeroBasedClassIds ? best : best - 1;
                    bool known = classId >= 0 && classId < spec.ClassNames.Count;
                    results[i] = new MlStudioScoredRow
                    {
                        PredictedLabel = known ? spec.ClassNames[classId] : string.Empty,
                        Confidence = known ? Math.Clamp(slots[best], 0.0, 1.0) : double.NaN
                    };
                }
                break;
            }
            case MlStudioTaskType.Regression:
            {
                var values = predictions.GetColumn<float>("Score").ToArray();
                for (int i = 0; i < results.Length; i++)
                {
                    bool finite = float.IsFinite(values[i]);
                    results[i] = new MlStudioScoredRow
                    {
                        PredictedLabel = finite ? ((double)values[i]).ToString("R", CultureInfo.InvariantCulture) : string.Empty,
                        Confidence = finite ? 1.0 : double.NaN
                    };
                }
                break;
            }
            default:
                throw new InvalidOperationException($"Task type {taskType} cannot be scored.");
        }

        return results;
    }

    private static int IndexOf(IReadOnlyList<MlStudioFeatureColumn> columns, string name)
    {
        for (int i = 0; i < columns.Count; i++)
        {
            if (string.Equals(columns[i].Name, name, StringComparison.Ordinal))
                return i;
        }
        return -1;
    }

    /// <summary>
    /// The training layout: [numeric z-scores][one block per categorical column, the last slot for
    /// a value outside the vocabulary]. A missing numeric value (or column) encodes to the mean, 0.
    /// </summary>
    private static float[] Encode(MlStudioRow row, MlStudioFeaturizationSpec spec, int[] numericIndex, int[] categoricalIndex)
    {
        var features = new float[spec.TotalWidth];
        int pos = 0;
        for (int j = 0; j < numericIndex.Length; j++)
        {
            double value = numericIndex[j] < 0 ? double.NaN : row.Numeric[numericIndex[j]];
            double mean = spec.NumericMeans[j];
            double std = spec.NumericStdDevs[j] == 0 ? 1.0 : spec.NumericStdDevs[j];
            features[pos++] = (float)(((double.IsNaN(value) ? mean : value) - mean) / std);
        }

        for (int j = 0; j < categoricalIndex.Length; j++)
        {
            var vocab = spec.CategoricalVocabs[j];
            string value = categoricalIndex[j] < 0 ? null : row.Categorical[categoricalIndex[j]];
            int slot = value == null ? -1 : Array.IndexOf(vocab, value);
            features[pos + (slot >= 0 ? slot : vocab.Length)] = 1f;
            pos += vocab.Length + 1;
        }

        return features;
    }

    private sealed class ScoreRow
    {
        public float[] Features { get; set; } = [];
    }
}
