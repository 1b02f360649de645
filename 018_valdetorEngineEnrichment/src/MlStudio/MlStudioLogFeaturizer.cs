/*
 * Turns a SuperLog case table into a labelled feature matrix for ML Studio. Featurize checks that
 * the target column exists, then sorts the usable, selected case-table columns into numeric and
 * categorical lists. It asks MlStudioFeatureGenerator for further per-case features and joins the
 * two sources column-wise. BuildRows emits one row for each case-view row that has generated
 * numeric values, with a case-id list kept in step with the rows. Column lists and row arrays are
 * built in the same order, case-table values first and generated values after, so each value lines
 * up with its column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Serilog;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// Builds the numeric/categorical feature matrix from a loaded SuperLog case table,
    /// emitting one <see cref="MlStudioRow"/> per case along with the case ids and a label.
    /// </summary>
    public static class MlStudioLogFeaturizer
    {
        /// <summary>
        /// Columns whose names begin with this prefix are system flag columns and are never
        /// features; the match is ordinal, so "~Flag" is excluded but " ~Flag" is not.
        /// </summary>
        private const string SystemColumnPrefix = "~";

        /// <summary>
        /// Builds the feature matrix for the supplied SuperLog and target column, combining the
        /// selected case-table columns with the generated features.
        /// </summary>
        public static MlStudioFeaturizedLog Featurize(
            SuperLog log,
            MlStudioTaskType task,
            string targetColumnName,
            MlPredictionCut cut,
            MlFeatureSelection selection,
            IReadOnlyList<string> fixedActivities = null,
            MlFeaturizationPurpose purpose = MlFeaturizationPurpose.Training)
        {
            ArgumentNullException.ThrowIfNull(log);
            ArgumentException.ThrowIfNullOrWhiteSpace(targetColumnName);
            ArgumentNullException.ThrowIfNull(cut);
            ArgumentNullException.ThrowIfNull(selection);

            var caseTable = log.CaseTable;
            // The label for every row is read from this column in BuildRows, so a missing target
            // fails here, before any features are generated.
            if (!caseTable.HasColumn(targetColumnName))
            {
                throw new InvalidOperationException($"Target column '{targetColumnName}' does not exist in the loaded case table.");
            }

            var (numericSpecs, categoricalSpecs) = ClassifyFeatureColumns(log, targetColumnName, selection);

            var generated = MlStudioFeatureGenerator.Generate(log, cut, selection, fixedActivities, purpose);

            // Case-table columns come before generated ones; BuildRows concatenates values in the
            // same order, and reordering either side would pair values with the wrong column
            // names.
            var numericColumns = numericSpecs
                .Select(s => new MlStudioFeatureColumn { Name = s.Name, IsNumeric = true, Provenance = ProvenanceOf(s) })
                .Concat(generated.NumericColumns)
                .ToList();

            var categoricalColumns = categoricalSpecs
                .Select(s => new MlStudioFeatureColumn { Name = s.Name, IsNumeric = false, Provenance = ProvenanceOf(s) })
                .Concat(generated.CategoricalColumns)
                .ToList();

            // Rows and CaseIds are parallel lists: CaseIds[i] is the case behind Rows[i].
            var (rows, caseIds) = BuildRows(log, targetColumnName, numericSpecs, categoricalSpecs, generated);

            Log.Information(
                "MlStudioLogFeaturizer: task={Task} target={Target} cut={Cut} purpose={Purpose} numeric={Numeric} categorical={Categorical} generated={Generated} rows={Rows}",
                task, targetColumnName, cut.Kind, purpose, numericColumns.Count, categoricalColumns.Count, generated.NumericColumns.Count + generated.CategoricalColumns.Count, rows.Count);

            var dataset = new MlStudioDataset
            {
                Task = task,
                TargetName = targetColumnName,
                NumericColumns = numericColumns.AsReadOnly(),
                CategoricalColumns = categoricalColumns.AsReadOnly(),
                Rows = rows.AsReadOnly()
            };

            // The extra group's count covers only the case-table columns; generated columns are
            // counted by the generator's own groups.
            var groups = BuildGroupSummary(generated, numericSpecs.Count + categoricalSpecs.Count);

            return new MlStudioFeaturizedLog
            {
                Dataset = dataset,
                CaseIds = caseIds.AsReadOnly(),
                Groups = groups,
                GeneratedActivities = generated.TopActivities.AsReadOnly()
            };
        }

        /// <summary>
        /// Determines whether a case-table column should be treated as a usable feature column.
        /// Excludes hidden columns, system flag columns, calculated (formula-derived) columns
        /// and the case-id column.
        /// </summary>
        public static bool IsUsableColumn(string columnName, SuperColumn column, string caseIdColumnName)
        {
            ArgumentNullException.ThrowIfNull(columnName);
            ArgumentNullException.ThrowIfNull(column);

            // A column passes only if it is visible, not calculated, not prefixed as a system
            // column and not the case-id column; a null case-id name skips the last test.
            if (column.Hidden)
            {
                return false;
            }

            if (column.IsCalculated)
            {
                return false;
            }

            if (columnName.StartsWith(SystemColumnPrefix, StringComparison.Ordinal))
            {
                return false;
            }

            if (caseIdColumnName != null && columnName == caseIdColumnName)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True if the column dtype is one the featurizer treats as numeric.
        /// </summary>
        public static bool IsNumericType(TypeEnum dataType)
        {
            // TimeSpan counts as numeric because DynamicToDouble turns it into total seconds.
            return dataType switch
            {
                TypeEnum.Int32 => true,
                TypeEnum.Single => true,
                TypeEnum.Double => true,
                TypeEnum.Int64 => true,
                TypeEnum.TimeSpan => true,
                _ => false
            };
        }

        /// <summary>
        /// True if the column dtype is one the featurizer treats as categorical string.
        /// </summary>
        public static bool IsCategoricalType(TypeEnum dataType)
        {
            // A type accepted by neither this method nor IsNumericType ends up in no feature list,
            // so ClassifyFeatureColumns drops that column.
            return dataType switch
            {
                TypeEnum.String => true,
                _ => false
            };
        }

        /// <summary>
        /// IsDerived chooses both the selection rule in IsColumnSelected and the provenance
        /// (Enrichment or Raw) reported for the column.
        /// </summary>
        private readonly record struct ColumnSpec(string Name, TypeEnum DataType, bool IsDerived);

        private static (List<ColumnSpec> Numeric, List<ColumnSpec> Categorical) ClassifyFeatureColumns(
            SuperLog log, string targetColumnName, MlFeatureSelection selection)
        {
            var caseIdColumnName = log.CaseTable.CaseIdColumnName;
            var numericSpecs = new List<ColumnSpec>();
            var categoricalSpecs = new List<ColumnSpec>();
            // Besides the target itself, the columns named for this target's prediction output and
            // confidence are skipped, so earlier prediction values for the same target are never
            // fed back as inputs.
            var predictionColumnName = MlStudioPredictionColumns.OutputFor(targetColumnName);
            var predictionConfidenceColumnName = MlStudioPredictionColumns.ConfidenceFor(targetColumnName);

            // Feature order follows the case table's column order.
            foreach (var column in log.CaseTable.ColumnList)
            {
                var columnName = column.ColumnName;
                if (columnName == null)
                {
                    continue;
                }
                if (!IsUsableColumn(columnName, column, caseIdColumnName))
                {
                    continue;
                }
                if (columnName == targetColumnName)
                {
                    continue;
                }
                if (columnName == predictionColumnName)
                {
                    continue;
                }
                if (columnName == predictionConfidenceColumnName)
                {
                    continue;
                }

                if (!IsColumnSelected(columnName, column, selection))
                {
                    continue;
                }

                // A column that passes every filter but has any other data type is left out
                // without notice.
                if (IsNumericType(column.DataType))
                {
                    numericSpecs.Add(new ColumnSpec(columnName, column.DataType, column.IsDerived));
                }
                else if (IsCategoricalType(column.DataType))
                {
                    categoricalSpecs.Add(new ColumnSpec(columnName, column.DataType, column.IsDerived));
                }
            }

            return (numericSpecs, categoricalSpecs);
        }

        private static MlStudioFeatureProvenance ProvenanceOf(ColumnSpec spec)
        {
            if (!spec.IsDerived)
            {
                return MlStudioFeatureProvenance.Raw;
            }

            return MlStudioFeatureProvenance.Enrichment;
        }

        /// <summary>
        /// Derived columns depend only on IsEnrichmentIncluded, whatever RawAttributes says; raw
        /// columns need RawAttributes to be true and IsRawIncluded to accept the name.
        /// </summary>
        private static bool IsColumnSelected(string columnName, SuperColumn column, MlFeatureSelection selection)
        {
            if (column.IsDerived)
            {
                return selection.IsEnrichmentIncluded(columnName);
            }
            if (!selection.RawAttributes)
            {
                return false;
            }
            return selection.IsRawIncluded(columnName);
        }

        private static (List<MlStudioRow> Rows, List<string> CaseIds) BuildRows(
            SuperLog log,
            string targetColumnName,
            List<ColumnSpec> numericSpecs,
            List<ColumnSpec> categoricalSpecs,
            GeneratedFeatures generated)
        {
            // Capacity is only a hint; the result can be shorter, because cases without generated
            // numeric values are skipped.
            var rows = new List<MlStudioRow>(log.CaseView.Rows.Count);
            var caseIds = new List<string>(log.CaseView.Rows.Count);
            var categoricalWidth = generated.CategoricalColumns.Count;

            foreach (var caseRow in log.CaseView.Rows)
            {
                var caseId = caseRow.CaseIdString;
                // A case missing from the generated numeric map gets neither a row nor a case id,
                // which keeps the two lists aligned.
                if (!generated.NumericByCase.TryGetValue(caseId, out var generatedNumeric))
                {
                    continue;
                }

                // A case missing from the categorical map is padded with empty strings up to the
                // generated width, so every row has as many categorical values as there are
                // categorical columns; with a width of 3 this gives ["", "", ""].
                var generatedCategorical = generated.CategoricalByCase.TryGetValue(caseId, out var foundCategorical)
                    ? foundCategorical
                    : Enumerable.Repeat(string.Empty, categoricalWidth).ToArray();

                var numericValues = ExtractNumericValues(caseRow, numericSpecs);
                var categoricalValues = ExtractCategoricalValues(caseRow, categoricalSpecs);

                // A null target value becomes an empty-string label instead of failing.
                var row = new MlStudioRow
                {
                    Numeric = numericValues.Concat(generatedNumeric).ToArray(),
                    Categorical = categoricalValues.Concat(generatedCategorical).ToArray(),
                    Label = (caseRow.GetValue(targetColumnName)?.ToString()) ?? string.Empty
                };

                rows.Add(row);
                caseIds.Add(caseId);
            }

            return (rows, caseIds);
        }

        private static IReadOnlyList<MlStudioFeatureGroup> BuildGroupSummary(GeneratedFeatures generated, int existingCount)
        {
            // The generator's groups keep their order, and the dataset-attributes group is added
            // last.
            var groups = new List<MlStudioFeatureGroup>(generated.Groups)
            {
                new MlStudioFeatureGroup { Name = "Your dataset attributes", Count = existingCount, Description = "Raw and enrichment-derived columns already on your cases" }
            };
            return groups.AsReadOnly();
        }

        private static double[] ExtractNumericValues(SuperCaseRow caseRow, List<ColumnSpec> specs)
        {
            var numeric = new double[specs.Count];
            for (var i = 0; i < specs.Count; i++)
            {
                // Values follow the order of specs, which matches the order of the numeric column
                // list.
                numeric[i] = DynamicToDouble(specs[i].DataType, caseRow.GetValue(specs[i].Name));
            }
            return numeric;
        }

        private static string[] ExtractCategoricalValues(SuperCaseRow caseRow, List<ColumnSpec> specs)
        {
            var categorical = new string[specs.Count];
            for (var i = 0; i < specs.Count; i++)
            {
                var value = caseRow.GetValue(specs[i].Name);
                // A null cell becomes an empty string, so it cannot be told apart from a genuinely
                // empty text value.
                categorical[i] = (value?.ToString()) ?? string.Empty;
            }
            return categorical;
        }

        private static double DynamicToDouble(TypeEnum dataType, dynamic value)
        {
            // A missing value becomes NaN, not zero.
            if (value == null)
            {
                return double.NaN;
            }

            // The runtime value must match the declared type exactly; an Int32 column holding a
            // long, for example, is not converted and falls through to NaN.
            if (dataType == TypeEnum.Int32 && value is int intValue)
            {
                return intValue;
            }
            if (dataType == TypeEnum.Int64 && value is long longValue)
            {
                return longValue;
            }
            if (dataType == TypeEnum.Single && value is float floatValue)
            {
                return floatValue;
            }
            if (dataType == TypeEnum.Double && value is double doubleValue)
            {
                return doubleValue;
            }
            if (dataType == TypeEnum.TimeSpan && value is TimeSpan spanValue)
            {
                // Durations are measured in seconds, so 1 minute 30 seconds becomes 90.0.
                return spanValue.TotalSeconds;
            }

            // Every other combination of declared type and runtime value is treated as missing.
            return double.NaN;
        }
    }
}
