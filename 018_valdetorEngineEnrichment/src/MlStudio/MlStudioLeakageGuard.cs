using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using valdetor.Engine.Model;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    ///    Checks a training set for information that restates the thing being predicted.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The leak is of whole columns - the amounts, the flags and the people the model was given for each case -
    /// so it is caught here, on those columns, and particular rows are never looked at or removed. The guard
    /// measures each feature on its own against the target's own classes:
    /// </para>
    /// <list type="bullet">
    /// <item><description>the share of the remaining <em>uncertainty</em> in the target that knowing the feature
    /// removes, after allowing for what a column with that many distinct values would reach by pure chance; and</description></item>
    /// <item><description>for a numeric target, near-linear correlation with the target, which catches the
    /// leak the entropy measure is blind to.</description></item>
    /// </list>
    /// <para>
    /// This is a leakage screen, not a guarantee of it. It only ever looks at one column at a time, so a
    /// feature that becomes decisive only in <em>combination</em> with others is invisible to it. Every
    /// finding therefore has to be judged against whether the value would genuinely be available at the
    /// moment the prediction is made. The measured strength of every surviving column is returned alongside
    /// the result precisely so a person can do that.
    /// </para>
    /// </remarks>
    public static class MlStudioLeakageGuard
    {
        /// <summary>
        ///    <para>The given knowledge of a column removes at least this share of the target's uncertainty.</para>
        ///    <para>Applied to what is removed <em>after</em> discounting the chance contribution of a column with
        ///       that many distinct values.</para>
        /// </summary>
        private const double UncertaintyShareThreshold = 0.8;

        /// <summary>
        ///    For a numeric target, a Pearson correlation at or above this with a feature is itself leakage.
        /// </summary>
        private const double LinearCorrelationThreshold = 0.98;

        /// <summary>
        ///    A feature is cut into no more quantiles than this, so one that is itself near-unique per case
        ///    cannot split every case into its own group and look decisive.
        /// </summary>
        private const int MaxBins = 10;

        /// <summary>
        ///    The rows wanted behind every cell of a column-against-target table before an association measured
        ///    on it is trusted.
        /// </summary>
        private const int MinimumRowsPerCell = 5;
        public static (MlStudioDataset Cleaned, List<MlStudioLeakageFinding> Removed) Apply(MlStudioDataset dataset)
        {
            // Only a null dataset is rejected here. Columns and rows are used as given.
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }

            var report = Screen(dataset);
            var removed = report.Removed.ToList();
            if (removed.Count == 0)
            {
                // When nothing is removed the same dataset instance is returned, not a copy.
                return (dataset, removed);
            }

            // Features are removed by exact, ordinal name. A column's name must therefore match
            // its finding's Feature name character for character.
            var excluded = new HashSet<string>(removed.Select (finding => finding.Feature), StringComparer.Ordinal);
            return (RebuildWithout(dataset, excluded), removed);
        }

        /// <summary>
        ///    Screens the <em>training</em> rows and removes what it finds from the training and the test rows
        ///    alike.
        /// </summary>
        /// <remarks>
        ///    <para>
        ///    The screen never looks at the test rows, because by then it would be choosing columns to suit
        ///    them and the held-out score would stop meaning anything - and <em>every column is removed by
        ///    name</em>, from both sets, so the training and the test rows keep the same columns in the same
        ///    order.
        ///    </para>
        /// </remarks>
        public static (
            MlStudioDataset Cleaned,
            List<MlStudioRow> TrainRows,
            List<MlStudioRow> TestRows,
            MlStudioLeakageReport Report) ApplyAfterSplit(
            MlStudioDataset dataset,
            List<MlStudioRow> trainRows,
            List<MlStudioRow> testRows)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }

            if (trainRows == null)
            {
                throw new ArgumentNullException(nameof(trainRows));
            }

            if (testRows == null)
            {
                throw new ArgumentNullException(nameof(testRows));
            }

            // Only the training rows are screened. The column lists are shared with the input, so
            // the feature indexes used in the screen are the same ones used to project both row
            // sets afterwards.
            var report = Screen(new MlStudioDataset
            {
                Task = dataset.Task,
                TargetName = dataset.TargetName,
                NumericColumns = dataset.NumericColumns,
                CategoricalColumns = dataset.CategoricalColumns,
                Rows = trainRows
            });
            if (report.Removed.Count == 0)
            {
                // When nothing is removed, the very lists that were passed in are returned,
                // unprojected.
                return (dataset, trainRows, testRows, report);
            }

            var excluded = new HashSet<string>(report.Removed.Select (finding => finding.Feature), StringComparer.Ordinal);
            // The kept column indexes are in their original order. They are applied identically to
            // the training rows and the test rows, so both sets line up with the cleaned dataset's
            // columns position by position.
            var cleaned = RebuildColumns(dataset, excluded, out var keepNumeric, out var keepCategorical);
            var cleanedTrain = ProjectRows(trainRows, keepNumeric, keepCategorical);
            var cleanedTest = ProjectRows(testRows, keepNumeric, keepCategorical);
            return (cleaned, cleanedTrain, cleanedTest, report);
        }

        /// <summary>
        ///    Measures what knowing each feature on its own would remove of the target's uncertainty, over the
        ///    rows that carry a label - the only rows there are to measure against.
        /// </summary>
        public static MlStudioLeakageReport Screen(MlStudioDataset dataset)
        {
            if (dataset == null)
            {
                throw new ArgumentNullException(nameof(dataset));
            }

            var removed = new List<MlStudioLeakageFinding>();
            var kept = new List<MlStudioLeakageAssessment>();
            var notScreened = new List<MlStudioLeakageSkip>();

            var labelledRows = SelectLabelledRows(dataset);
            var rowCount = labelledRows.Length;

            // For classification this array is empty and is never read, because Pearson is only
            // called when the target is numeric.
            var target = dataset.Task == MlStudioTaskType.Regression
                ? NumericLabels(dataset, labelledRows)
                : Array.Empty<double>();

            int[] targetIds;
            int classCount;
            string targetDescription = "'" + dataset.TargetName + "'";
            int bins = 0;
            if (dataset.Task == MlStudioTaskType.Regression)
            {
                bins = ContinuousBins(rowCount);
                if (bins < 2)
                {
                    return UntestableReport(dataset, removed, kept, notScreened,
                        $"There are only {rowCount} labelled training case(s) - too few to compare any column against a numeric target.");
                }

                // A numeric target is cut into the same kind of rank bins as the features, so the
                // entropy measures can treat it as classes.
                targetIds = RankBins(target, bins, out classCount);
            }
            else
            {
                targetIds = ClassificationTarget(dataset, labelledRows, out classCount, out targetDescription);
                bins = ClassificationFeatureBins(rowCount, classCount);
            }

            // Regression reaches this check too, because all of its target values may tie into a
            // single bin.
            if (classCount < 2)
            {
                return UntestableReport(dataset, removed, kept, notScreened,
                    $"There is only one outcome on the training cases to measure against ({targetDescription}), so no column can be tested.");
            }

            // This entropy, in nats, is the denominator of every share. It is positive here,
            // because at least two classes were found.
            var totalUncertainty = Entropy(GroupTotals(targetIds, classCount), rowCount);

            for (var featureIndex = 0; featureIndex < dataset.NumericColumns.Count; featureIndex++)
            {
                var name = dataset.NumericColumns[featureIndex].Name;

                // The bin count depends only on the row count and the class count, so when it is
                // below 2 every numeric column is skipped with the same reason. Categorical
                // columns are still judged.
                if (bins < 2)
                {
                    notScreened.Add(new MlStudioLeakageSkip
                    {
                        Feature = name,
                        Reason = $"Only {rowCount} labelled training case(s) - too few to split this column into groups and test it."
                    });
                    continue;
                }

                var values = NumericValues(dataset, labelledRows, featureIndex);
                var groups = RankBins(values, bins, out var groupCount);
                // Linear association is only measured between two numbers, so only for a numeric target.
                var linearCorrelation = dataset.Task == MlStudioTaskType.Regression
                    ? System.Math.Abs(Pearson(values, target))
                    : 0d;
                Judge(name, groups, groupCount, targetIds, classCount, rowCount, totalUncertainty, linearCorrelation, removed, kept, notScreened);
            }

            // Categorical columns are grouped by their exact values, with no cap on the number of
            // groups. A near-unique column is held back by the sparse-table checks in Judge rather
            // than by binning.
            for (var featureIndex = 0; featureIndex < dataset.CategoricalColumns.Count; featureIndex++)
            {
                var name = dataset.CategoricalColumns[featureIndex].Name;
                var groups = ValueGroups(dataset, labelledRows, featureIndex, out var groupCount);
                Judge(name, groups, groupCount, targetIds, classCount, rowCount, totalUncertainty, 0d, removed, kept, notScreened);
            }

            // The strongest first, because this list is where a person decides whether a surviving column
            // is something that would genuinely be known before the outcome.
            kept.Sort((left, right) => right.Score.CompareTo(left.Score));

            return new MlStudioLeakageReport
            {
                Removed = removed,
                Kept = kept,
                NotScreened = notScreened,
                Limits = BuildLimits(dataset, rowCount, notScreened.Count, targetDescription)
            };
        }

        private static void Judge(
            string name,
            int[] groups,
            int groupCount,
            int[] target,
            int classCount,
            int rowCount,
            double targetEntropy,
            double linearCorrelation,
            List<MlStudioLeakageFinding> removed,
            List<MlStudioLeakageAssessment> kept,
            List<MlStudioLeakageSkip> notScreened)
        {
            // A column with a single value, or one that is constant on every labelled row, carries
            // no information about the target. It is kept with a score of 0 and never skipped.
            if (groupCount < 2)
            {
                kept.Add(new MlStudioLeakageAssessment { Feature = name, Score = 0d });
                return;
            }

            // The shape of the table behind this reading: one cell per (group, class) pair, and enough rows
            // behind each cell for a measured association to be real. A column for which the table cannot be
            // built is not tested either way.
            long casesNeeded = 5L * groupCount * classCount;
            // A table is sparse when it has fewer than five rows per (group, class) cell. For
            // example, 10 groups against 3 classes need 150 cases. With 60 cases the table is
            // sparse but is still read, because 60 ≥ 5 × 10. With 40 cases it is skipped at once.
            var sparse = rowCount < casesNeeded;
            if (sparse && rowCount < 5L * groupCount)
            {
                notScreened.Add(SparseTableSkip(name, groupCount, classCount, rowCount, casesNeeded));
                return;
            }

            var conditionalEntropy = ConditionalEntropy(groups, groupCount, target, classCount, rowCount, out var occupiedCells);

            // On a sparse table most cells are empty, and the few rows behind each occupied cell can make a
            // column look near-certain about the target by coincidence. Such a column is only judged when it
            // already reads as a strong mapping and every occupied cell has enough rows behind it.
            if (sparse && !IsMeasurableMapping(occupiedCells, rowCount, targetEntropy, conditionalEntropy))
            {
                notScreened.Add(SparseTableSkip(name, groupCount, classCount, rowCount, casesNeeded));
                return;
            }

            // A column with many distinct values removes some of the target's uncertainty by chance alone, so
            // the share is measured after discounting that; a shape whose chance gain reaches the whole
            // uncertainty is not judged.
            if (!UncertaintyShare(conditionalEntropy, groupCount, classCount, rowCount, targetEntropy, out var share))
            {
                notScreened.Add(new MlStudioLeakageSkip
                {
                    Feature = name,
                    Reason = $"With {groupCount} distinct values over {rowCount} training case(s), a column of this shape " +
                        "reaches the target's whole uncertainty by chance alone, so its association carries no evidence."
                });
                return;
            }

            // The uncertainty share is tested before correlation, so the finding's Score is
            // whichever measure triggered the removal. A column removed for correlation alone
            // carries its correlation as its Score, not its share.
            if (share >= UncertaintyShareThreshold)
            {
                removed.Add(new MlStudioLeakageFinding
                {
                    Feature = name,
                    Score = share,
                    Reason = "On the training cases this column alone accounts for " + Percent(share) +
                        " of what there is to know about the answer, so a model using it would mostly be reading " +
                        "the answer back - this is usually information that only exists after the outcome."
                });
                return;
            }

            // linearCorrelation is 0 for categorical columns and for classification targets, so
            // this test can only remove numeric features against a numeric target.
            if (linearCorrelation >= LinearCorrelationThreshold)
            {
                removed.Add(new MlStudioLeakageFinding
                {
                    Feature = name,
                    Score = linearCorrelation,
                    Reason = "This column moves in near-lockstep with the target (correlation " +
                        linearCorrelation.ToString("0.000", CultureInfo.InvariantCulture) +
                        "), so it is very likely a restatement of it rather than something known beforehand."
                });
                return;
            }

            kept.Add(new MlStudioLeakageAssessment { Feature = name, Score = share });
        }

        /// <summary>
        ///    Builds a <see cref="MlStudioLeakageSkip"/> for a column whose table cannot be formed or judged on
        ///    this many cases, stating the shape of the table and how many cases it needs.
        /// </summary>
        private static MlStudioLeakageSkip SparseTableSkip(string name, int groupCount, int classCount, int rowCount, long casesNeeded)
        {
            return new MlStudioLeakageSkip
            {
                Feature = name,
                Reason = $"{groupCount} distinct values against {classCount} outcome group(s) needs about {casesNeeded} " +
                    $"training case(s) to tell a real pattern from coincidence; there are {rowCount}."
            };
        }

        /// <summary>
        ///    The target's entropy, in nats, that remains once the column's value is known, together with the
        ///    number of occupied (group, class) cells.
        /// </summary>
        private static double ConditionalEntropy(int[] groups, int groupCount, int[] target, int classCount, int rowCount, out long occupiedCells)
        {
            occupiedCells = 0;

            if (rowCount <= 0)
            {
                return 0;
            }

            // The rows are cut into CSR form, so each group's class counts are built from its own run only and
            // only ever cover the classes the group actually contains.
            var classesByGroup = ClassesByGroup(groups, groupCount, target, rowCount, out var runStart);
            // One counts array serves every group. The zeroing below is what keeps the counts from
            // carrying over between groups.
            var classCounts = new int[classCount];
            double entropy = 0;
            for (var group = 0; group < groupCount; group++)
            {
                var start = runStart[group];
                var end = runStart[group + 1];
                var groupTotal = end - start;
                if (groupTotal == 0)
                {
                    continue;
                }

                for (var index = start; index < end; index++)
                {
                    classCounts[classesByGroup[index]]++;
                }

                var groupEntropy = 0.0;
                // This second pass zeroes each class count the first time it is read. A class that
                // appears several times in the run is therefore counted once as an occupied cell
                // and enters the entropy sum once. The shared counts array is also left all zero
                // for the next group, without being reallocated.
                for (var index = start; index < end; index++)
                {
                    var count = classCounts[classesByGroup[index]];
                    if (count > 0)
                    {
                        classCounts[classesByGroup[index]] = 0;
                        occupiedCells++;
                        var p = count / (double)groupTotal;
                        groupEntropy -= p * System.Math.Log(p);
                    }
                }

                // Each group's entropy is weighted by its share of the rows, so the result is the
                // expected remaining entropy, H(target | column), in nats.
                entropy += groupEntropy * groupTotal / rowCount;
            }

            return entropy;
        }

        /// <summary>
        ///    Cuts the rows into CSR form: group runs delimited by the returned offsets (length
        ///    <paramref name="groupCount"/> + 1), then the target classes laid out group by group behind the
        ///    same offsets. Three linear passes and one array, rather than a sort per column over a list of
        ///    boxed pairs.
        /// </summary>
        private static int[] ClassesByGroup(int[] groups, int groupCount, int[] target, int rowCount, out int[] runStart)
        {
            // The offsets array has one more slot than there are groups. Counts are written one
            // slot to the right and then summed, so runStart[g] is where group g's run starts and
            // runStart[g + 1] is where it ends. For example, groups [1, 0, 1] give counts [0, 1,
            // 2], which sum to [0, 1, 3].
            runStart = new int[groupCount + 1];
            for (var row = 0; row < rowCount; row++)
            {
                runStart[groups[row] + 1]++;
            }

            for (var group = 0; group < groupCount; group++)
            {
                runStart[group + 1] += runStart[group];
            }

            // The offsets are copied because this copy is advanced as each slot is filled, while
            // runStart must keep the run starts for the caller.
            var nextSlot = (int[]) runStart.Clone();
            var classesByGroup = new int[rowCount];
            for (var row = 0; row < rowCount; row++)
            {
                // Rows keep their original relative order within each group's run.
                classesByGroup[nextSlot[groups[row]]++] = target[row];
            }

            return classesByGroup;
        }

        /// <summary>
        ///    Whether a table of mostly empty cells is worth reading at all - that the column on its own removes
        ///    at least the threshold share of the target's uncertainty, and that there are
        ///    <see cref="MinimumRowsPerCell"/> rows behind every occupied cell.
        /// </summary>
        private static bool IsMeasurableMapping(long occupiedCells, int rowCount, double targetEntropy, double conditionalEntropy)
        {
            if (targetEntropy <= 0)
            {
                return false;
            }

            // This is the raw share, with no chance discount. The test only decides whether a
            // sparse table is read at all, and the discounted share is applied afterwards in any
            // case.
            if ((targetEntropy - conditionalEntropy) / targetEntropy < UncertaintyShareThreshold)
            {
                return false;
            }

            // The product is computed as a long, because occupiedCells is a long.
            return rowCount >= MinimumRowsPerCell * occupiedCells;
        }

        /// <summary>
        ///    The share of the target's uncertainty the column removes beyond what a column with this many
        ///    distinct values and this many outcome classes removes by chance, clamped to 0..1. Returns
        ///    <c>false</c> when the chance gain alone reaches the target's whole uncertainty.
        /// </summary>
        private static bool UncertaintyShare(
            double conditionalEntropy,
            int groupCount,
            int classCount,
            int rowCount,
            double targetEntropy,
            out double share)
        {
            share = 0;
            if (rowCount <= 0 || targetEntropy <= 0)
            {
                return false;
            }

            // This is the chance gain a column with groupCount distinct values and classCount
            // outcome classes shows over rowCount cases even when it is unrelated to the target,
            // in nats. For example, 10 groups, 2 classes and 200 cases give 9 × 1 / 400 = 0.0225.
            // A 50/50 binary target has ln 2 ≈ 0.693 nats, leaving 0.6705. A column whose
            // conditional entropy is 0.1 gains 0.593, so its share is (0.593 − 0.0225) / 0.6705 ≈
            // 0.85, which is at or above the threshold.
            var chanceGain = (groupCount - 1d) * (classCount - 1d) / (2d * rowCount);
            var remainingUncertainty = targetEntropy - chanceGain;
            // Many groups over few cases can make the chance gain equal or exceed the target's
            // entropy. Any measured gain is then explainable by chance, so the caller reports the
            // column as not screened rather than scoring it.
            if (remainingUncertainty <= 0)
            {
                return false;
            }

            var gain = targetEntropy - conditionalEntropy;
            // The share can fall below zero when the measured gain is under the chance gain, and
            // the clamp keeps it within 0..1. Kept scores and the percent text rely on that range.
            share = System.Math.Clamp((gain - chanceGain) / remainingUncertainty, 0d, 1d);

            return true;
        }

        private static IReadOnlyList<string> BuildLimits(MlStudioDataset dataset, int rowCount, int notScreenedCount, string targetDescription)
        {
            var limits = new List<string>
            {
                $"Checked: every candidate feature on its own against {targetDescription}, on the {rowCount} labelled training case(s) only.",
                "Removed: any feature that on its own accounts for " + Percent(UncertaintyShareThreshold) +
                    " or more of the target's uncertainty, after allowing for what a column with that many distinct values reaches by chance." +
                    (dataset.Task == MlStudioTaskType.Regression
                        ? " A numeric feature correlating with the target at " + LinearCorrelationThreshold.ToString("0.00", CultureInfo.InvariantCulture) + " or above is removed as well."
                        : string.Empty),
                "NOT checked: leakage that only appears when two or more features are combined. Every measurement here is " +
                    "one column at a time, so a pair that together restates the answer is invisible to it.",
                "NOT checked: whether a value is actually available at the moment the prediction is made. A whole-case total " +
                    "that is only complete once the case ends looks exactly like a legitimate strong predictor in historic " +
                    "data. The measured strength of every kept column is listed so a person can judge.",
                "NOT checked: the held-out test rows. The " +
                    "screen never looks at them, so anything that leaks only there is invisible to it by design."
            };

            if (notScreenedCount > 0)
            {
                limits.Add(
                    $"NOT tested at all: {notScreenedCount} column(s) - there are too few training cases to " +
                    "test a column with that many distinct values. They are named in this report and were left in.");
            }

            return limits;
        }

        private static MlStudioLeakageReport UntestableReport(
            MlStudioDataset dataset,
            List<MlStudioLeakageFinding> removed,
            List<MlStudioLeakageAssessment> kept,
            List<MlStudioLeakageSkip> notScreened,
            string reason)
        {
            // Numeric columns are listed before categorical ones, in column order, matching the
            // order Screen judges them in.
            foreach (var column in dataset.NumericColumns.Concat<MlStudioFeatureColumn>(dataset.CategoricalColumns))
            {
                notScreened.Add(new MlStudioLeakageSkip { Feature = column.Name, Reason = reason });
            }

            return new MlStudioLeakageReport
            {
                Removed = removed,
                Kept = kept,
                NotScreened = notScreened,
                Limits = new List<string>
                {
                    "Nothing was checked: " + reason,
                    "No column was removed, and no column was cleared either - this run carries no leakage evidence."
                }
            };
        }

        /// <summary>
        /// The returned indexes point into dataset.Rows, in their original order. Every per-row
        /// array built afterwards is aligned to this order, not to the dataset's rows.
        /// </summary>
        private static int[] SelectLabelledRows(MlStudioDataset dataset)
        {
            var rows = new List<int>(dataset.Rows.Count);
            for (var index = 0; index < dataset.Rows.Count; index++)
            {
                var label = dataset.Rows[index].Label;
                if (string.IsNullOrWhiteSpace(label))
                {
                    continue;
                }

                // For regression, a row is kept only if its label parses as a finite number, using
                // the same styles and culture as NumericLabels. This keeps the later double.Parse
                // from meeting a label it cannot read, or carrying NaN or infinity into the sums.
                if (dataset.Task == MlStudioTaskType.Regression
                    && (!double.TryParse(label, NumberStyles.Any, CultureInfo.InvariantCulture, out var numericLabel)
                        || double.IsNaN(numericLabel)
                        || double.IsInfinity(numericLabel)))
                {
                    continue;
                }

                rows.Add(index);
            }

            return rows.ToArray();
        }

        private static double[] NumericLabels(MlStudioDataset dataset, int[] rows)
        {
            var labels = new double[rows.Length];
            for (var index = 0; index < rows.Length; index++)
            {
                labels[index] = double.Parse(
                    dataset.Rows[rows[index]].Label,
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture);
            }

            return labels;
        }

        private static double[] NumericValues(MlStudioDataset dataset, int[] rows, int featureIndex)
        {
            var values = new double[rows.Length];
            for (var index = 0; index < rows.Length; index++)
            {
                values[index] = dataset.Rows[rows[index]].Numeric[featureIndex];
            }

            return values;
        }

        /// <summary>
        ///    For a binary classification target the measure works on what the trainer actually predicts, which
        ///    is whether the case takes the positive class; for any other classification target every distinct
        ///    label is a class of its own.
        /// </summary>
        private static int[] ClassificationTarget(MlStudioDataset dataset, int[] rows, out int classCount, out string description)
        {
            description = "'" + dataset.TargetName + "'";
            return dataset.Task != MlStudioTaskType.Binary
                ? ClassIds(dataset, rows, out classCount)
                : BinaryClasses(dataset, rows, out classCount, out description);
        }

        /// <summary>
        ///    The positive class is detected from the labels, and every other value of the target is one
        ///    class - the run's two outcomes.
        /// </summary>
        private static int[] BinaryClasses(MlStudioDataset dataset, int[] rows, out int classCount, out string description)
        {
            var labels = new List<MlStudioRow>(rows.Length);
            foreach (var row in rows)
            {
                labels.Add(dataset.Rows[row]);
            }

            var positiveClass = MlStudioLabels.DetectBinaryPositiveClass(labels);
            description = $"'{positiveClass}' versus every other value of '{dataset.TargetName}' (the two " +
                "outcomes the model is actually trained on)";

            var positive = new int[rows.Length];
            var found = 0;
            for (var position = 0; position < rows.Length; position++)
            {
                var isPositive = MlStudioLabels.IsPositive(dataset.Rows[rows[position]].Label, positiveClass);
                positive[position] = isPositive ? 1 : 0;
                if (isPositive)
                {
                    found++;
                }
            }

            // The positive class is counted as present only when it is neither absent from the
            // rows nor on all of them. Otherwise there is one outcome and Screen reports nothing
            // as tested.
            classCount = found == 0 || found == rows.Length ? 1 : 2;
            if (classCount == 1)
            {
                // A single outcome leaves nothing to measure against, so every row is in class 0.
                System.Array.Clear(positive);
            }

            return positive;
        }

        /// <summary>
        ///    Classes are compacted to 0..classCount-1 in order of first appearance, so a label that never
        ///    occurs on the measured rows cannot pad the table with empty rows, and the same target always
        ///    gets the same ids.
        /// </summary>
        private static int[] ClassIds(MlStudioDataset dataset, int[] rows, out int classCount)
        {
            // Labels are compared ordinally, so labels that differ only in case or culture form
            // separate classes.
            var ids = new Dictionary<string, int>(StringComparer.Ordinal);
            var classes = new int[rows.Length];
            for (var index = 0; index < rows.Length; index++)
            {
                var label = dataset.Rows[rows[index]].Label;
                if (!ids.TryGetValue(label, out var id))
                {
                    id = ids.Count;
                    ids[label] = id;
                }

                classes[index] = id;
            }

            classCount = ids.Count;
            return classes;
        }

        /// <summary>
        ///    Equal numbers of rows, cut at value boundaries so split points stay stable, with ties never
        ///    straddling a cut. Missing values get a bin of their own.
        /// </summary>
        private static int[] RankBins(double[] values, int bins, out int groupCount)
        {
            var rowCount = values.Length;
            var raw = new int[rowCount];
            var present = new List<int>(rowCount);
            for (var index = 0; index < rowCount; index++)
            {
                if (double.IsNaN(values[index]))
                {
                    // Missing values are given the out-of-range id bins. They form their own
                    // group, which Compact then renumbers along with the rest.
                    raw[index] = bins;
                    continue;
                }

                present.Add(index);
            }

            // The indexes are sorted by value, so bins follow value order. NaN values were set
            // aside first, because NaN does not order against numbers.
            present.Sort((left, right) => values[left].CompareTo(values[right]));

            var presentCount = present.Count;
            var current = 0;
            var previousValue = 0.0;
            var first = true;
            for (var position = 0; position < presentCount; position++)
            {
                var row = present[position];
                int bin;
                // A value equal to the previous one stays in the previous bin, so a run of ties
                // never straddles a cut. The next distinct value takes the bin computed from its
                // own position, so a long tie run can leave a bin unused.
                if (!first && values[row] == previousValue)
                {
                    bin = current;
                }
                else
                {
                    // Bin = position × bins / count, computed in long to avoid overflow. For
                    // example, 10 values into 3 bins puts positions 0–3 in bin 0, 4–6 in bin 1 and
                    // 7–9 in bin 2.
                    bin = (int) ((long) position * bins / presentCount);
                    if (bin >= bins)
                    {
                        bin = bins - 1;
                    }
                }

                raw[row] = bin;
                current = bin;
                previousValue = values[row];
                first = false;
            }

            // Compaction drops bins that end up empty, so groupCount counts only the bins actually
            // used, plus the missing-value bin when it is present.
            return Compact(raw, out groupCount);
        }

        private static int[] ValueGroups(MlStudioDataset dataset, int[] rows, int featureIndex, out int groupCount)
        {
            var ids = new Dictionary<string, int>(StringComparer.Ordinal);
            var groups = new int[rows.Length];
            for (var index = 0; index < rows.Length; index++)
            {
                // A null categorical value and an empty one fall into the same group.
                var value = dataset.Rows[rows[index]].Categorical[featureIndex] ?? string.Empty;
                if (!ids.TryGetValue(value, out var id))
                {
                    id = ids.Count;
                    ids[value] = id;
                }

                groups[index] = id;
            }

            groupCount = ids.Count;
            return groups;
        }

        private static int[] Compact(int[] raw, out int groupCount)
        {
            var ids = new Dictionary<int, int>();
            var compacted = new int[raw.Length];
            for (var index = 0; index < raw.Length; index++)
            {
                // Ids are handed out in order of first appearance over the rows, not in bin order.
                // Only the partition matters to the entropy measures.
                if (!ids.TryGetValue(raw[index], out var id))
                {
                    id = ids.Count;
                    ids[raw[index]] = id;
                }

                compacted[index] = id;
            }

            groupCount = ids.Count;
            return compacted;
        }

        /// <summary>
        ///    Enough rows behind each bin to make the association worth measuring, with the cap that keeps a
        ///    large log's many bins from re-opening the small-sample inflation the caller is screening for.
        /// </summary>
        private static int ContinuousBins(int rowCount) => System.Math.Min(MaxBins, (int) System.Math.Sqrt(rowCount / 5.0));

        /// <summary>
        ///    The number of quantiles a numeric feature is cut into against a classification target: at most
        ///    <see cref="MaxBins"/>, and no more than leaves <see cref="MinimumRowsPerCell"/> rows behind each
        ///    (bin, class) cell.
        /// </summary>
        private static int ClassificationFeatureBins(int rowCount, int classCount)
            => classCount > 0 ? System.Math.Min(MaxBins, rowCount / (MinimumRowsPerCell * classCount)) : 0;

        private static int[] GroupTotals(int[] ids, int groupCount)
        {
            var totals = new int[groupCount];
            foreach (var id in ids)
            {
                totals[id]++;
            }

            return totals;
        }

        private static double Entropy(int[] counts, int total)
        {
            if (total <= 0)
            {
                return 0;
            }

            double entropy = 0;
            foreach (var count in counts)
            {
                if (count <= 0)
                {
                    continue;
                }

                var p = count / (double) total;
                entropy -= p * System.Math.Log(p);
            }

            return entropy;
        }

        private static double Pearson(double[] values, double[] labels)
        {
            double sumProducts = 0;
            double sumValues = 0;
            double sumLabels = 0;
            double sumValuesSquared = 0;
            double sumLabelsSquared = 0;
            var n = 0;
            for (var index = 0; index < values.Length; index++)
            {
                var value = values[index];
                var label = labels[index];
                if (double.IsNaN(value) || double.IsNaN(label))
                {
                    continue;
                }

                sumValues += value;
                sumLabels += label;
                sumValuesSquared += value * value;
                sumLabelsSquared += label * label;
                sumProducts += value * label;
                n++;
            }

            // Fewer than three rows with both values present yield a correlation of 0, so such a
            // column is never removed for correlation.
            if (n < 3)
            {
                return 0;
            }

            // These are the centred sums of products and squares. The 1/n factors cancel in the
            // ratio, so no division by n is needed.
            var covariance = sumProducts - (sumValues * sumLabels) / n;
            var valuesVariance = sumValuesSquared - (sumValues * sumValues) / n;
            var labelsVariance = sumLabelsSquared - (sumLabels * sumLabels) / n;
            var denominator = System.Math.Sqrt(valuesVariance * labelsVariance);
            // A constant feature or a constant target gives a zero variance, and the correlation
            // is then reported as 0 rather than dividing by zero.
            if (denominator <= 0)
            {
                return 0;
            }

            return covariance / denominator;
        }

        /// <summary>
        /// Percent is rounded to a whole number, so the 0.8 threshold reads as "80%".
        /// </summary>
        private static string Percent(double share) => (share * 100).ToString("0", CultureInfo.InvariantCulture) + "%";

        private static MlStudioDataset RebuildColumns(MlStudioDataset dataset, HashSet<string> excluded,
            out int[] keepNumeric, out int[] keepCategorical)
        {
            var numeric = new List<int>();
            for (var index = 0; index < dataset.NumericColumns.Count; index++)
            {
                if (!excluded.Contains(dataset.NumericColumns[index].Name))
                {
                    numeric.Add(index);
                }
            }

            var categorical = new List<int>();
            for (var index = 0; index < dataset.CategoricalColumns.Count; index++)
            {
                if (!excluded.Contains(dataset.CategoricalColumns[index].Name))
                {
                    categorical.Add(index);
                }
            }

            keepNumeric = numeric.ToArray();
            keepCategorical = categorical.ToArray();

            // The half-built dataset carries the columns only; the rows are projected onto these columns by
            // whoever assembles them, so there is nothing for them to hold here.
            return new MlStudioDataset
            {
                Task = dataset.Task,
                TargetName = dataset.TargetName,
                NumericColumns = numeric.Select(index => dataset.NumericColumns[index]).ToList().AsReadOnly(),
                CategoricalColumns = categorical.Select(index => dataset.CategoricalColumns[index]).ToList().AsReadOnly(),
                Rows = Array.Empty<MlStudioRow>()
            };
        }

        /// <summary>
        ///    Copies each row onto the kept columns in their kept order, which is the positional contract the
        ///    trainer holds the training set and the scored set to.
        /// </summary>
        private static List<MlStudioRow> ProjectRows(List<MlStudioRow> rows, int[] keepNumeric, int[] keepCategorical)
        {
            var projected = new List<MlStudioRow>(rows.Count);
            foreach (var row in rows)
            {
                projected.Add(new MlStudioRow
                {
                    Numeric = keepNumeric.Select(index => row.Numeric[index]).ToArray(),
                    Categorical = keepCategorical.Select(index => row.Categorical[index]).ToArray(),
                    Label = row.Label
                });
            }

            return projected;
        }

        private static MlStudioDataset RebuildWithout(MlStudioDataset dataset, HashSet<string> excluded)
        {
            var cleaned = RebuildColumns(dataset, excluded, out var keepNumeric, out var keepCategorical);
            return new MlStudioDataset
            {
                Task = cleaned.Task,
                TargetName = cleaned.TargetName,
                NumericColumns = cleaned.NumericColumns,
                CategoricalColumns = cleaned.CategoricalColumns,
                Rows = ProjectRows(dataset.Rows.ToList(), keepNumeric, keepCategorical).AsReadOnly()
            };
        }
    }
}
