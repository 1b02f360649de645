using System;
using System.Collections.Generic;
using System.Globalization;
using valdetor.Engine.Enrichment.MlStudio;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Scores another ML Studio prediction's trained model onto every case of the log.
    ///
    /// A prediction's model is produced by <c>OperatorMlStudioTrain</c>. This operator does
    /// not train. It reads the trained model package that its <see cref="Model"/> property
    /// carries and applies it to the log. Each case that reaches the prediction moment -
    /// the milestone, or the Nth step, the same rule the trainer applied to build its
    /// training set - is encoded with the model's own <see cref="MlStudioFeaturizationSpec"/>
    /// and predicted in memory and written to its output column. Cases that never reach
    /// the moment or have no event to score are left empty.
    /// </summary>
    public class OperatorMlStudioPrediction : IEnrichmentOperator
    {
        #region Settings

        /// <summary>The job being performed.</summary>
        public MlStudioTaskType TaskType { get; set; }

        /// <summary>The case column that is predicted. Used to read the model package name.</summary>
        public string TargetColumnName { get; set; }

        /// <summary>The case column the predicted value is written to.</summary>
        public string OutputColumnName { get; set; }

        /// <summary>
        /// The case column the confidence of a classification is written to. Not used for a
        /// regression. Confidence is a probability, so it is always Real.
        /// </summary>
        public string ConfidenceColumnName { get; set; }

        /// <summary>The cut that decides at which moment each case is predicted.</summary>
        public MlCutKind CutKind { get; set; }

        /// <summary>The activity name for <see cref="MlCutKind.Milestone"/>.</summary>
        public string MilestoneActivity { get; set; }

        /// <summary>The N for <see cref="MlCutKind.AfterNSteps"/>.</summary>
        public int AfterNSteps { get; set; } = 3;

        /// <summary>Cases shorter than this contribute no training row.</summary>
        public int MinimumSteps { get; set; }

        /// <summary>
        /// Activities an earlier enrichment in this graph will add to the log before this
        /// operator runs, in the order they will be added. The featurizer reproduces their
        /// columns from this list, so an enrichment-activity feature works even though no
        /// activity will carry that name until the earlier operators have run.
        /// </summary>
        public List<string> GeneratedActivities { get; set; } = new List<string>();

        /// <summary>Which variables the model was trained on.</summary>
        public MlFeatureSelection FeatureSelection { get; set; } = new MlFeatureSelection();

        /// <summary>
        /// The variables of the trained model. Written by ML Studio's <b>Train</b>. This
        /// operator only reads it.
        /// </summary>
        public MlStudioTrainingStatus Training { get; set; }

        /// <summary>
        /// The training history of the trained model, oldest run first. Written by ML Studio's
        /// <b>Train</b>. This operator only reads it.
        /// </summary>
        public List<MlStudioRunSummary> PreviousRuns { get; set; } = new List<MlStudioRunSummary>();

        /// <summary>
        /// How the model was trained, and the validation results of that training. Written by
        /// ML Studio's <b>Train</b>. This operator only reads it. Null before any training.
        /// </summary>
        public MlStudioTrainingRecord TrainingRecord { get; set; }

        /// <summary>
        /// How the trained model's features were derived from the log, so the same columns can
        /// be produced for cases being scored. Written by ML Studio's <b>Train</b>. Unlike
        /// <see cref="TrainingRecord"/>, this is stored as live data and not as the operator's
        /// run output.
        /// </summary>
        public MlStudioFeaturizationSpec FeaturizationSpec { get; set; }

        /// <summary>
        /// The trained model the prediction uses: the model package exactly as it was saved
        /// into the enrichment block. It contains the target, the trained model, its expected
        /// features, and the metrics.
        /// </summary>
        public string Model { get; set; }

        #endregion

        #region IEnrichmentOperator

        /// <summary>The operator's status text, set after a successful run.</summary>
        [JsonIgnore]
        private string _outputText;

        /// <summary>The class name used in log messages.</summary>
        [JsonIgnore]
        public string OperatorName
        {
            get { return GetType().Name; }
        }

        /// <summary>Returns the operator's status text from its last run.</summary>
        public string GetOutputText()
        {
            return _outputText;
        }

        /// <summary>
        /// Scores the trained model onto the log in memory, and writes the values to cases.
        /// Nothing is written to the data lake and no pipe is sent to Python.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            (string targetColumn, string outputColumn, string confidenceColumn, string modelJson,
                MlStudioFeaturizationSpec spec) = ValidateSettings();

            MlPredictionCut cut = new MlPredictionCut(CutKind, MilestoneActivity, AfterNSteps, MinimumSteps);

            MlStudioFeaturizedLog featurized;
            MlStudioScoredRow[] scored;
            try
            {
                // The same cut, feature selection and generated-activity list as training must be
                // passed here. Otherwise the encoded columns differ from the model's expected
                // features. An empty generated list is passed as null.
                featurized = MlStudioLogFeaturizer.Featurize(log, TaskType, targetColumn, cut,
                    FeatureSelection, GeneratedActivities.Count > 0 ? GeneratedActivities : null,
                    MlFeaturizationPurpose.Scoring);

                // The model was saved into the enrichment block's settings as a single text
                // value. The package holds the model, its features, and the metrics. Unpack
                // the text back into those bytes, then let ML.NET apply the model to each
                // case's encoded values. No Python step.
                byte[] modelBytes = MlStudioModelPackage.Unpack(modelJson);

                // The scorer must use the trained spec, not one rebuilt from the current log, so
                // the columns fed to the model line up with the ones it was trained on.
                scored = MlStudioModelScorer.Score(TaskType, modelBytes, spec, featurized.Dataset);
            }
            catch (InvalidOperationException ex)
            {
                Log.Error(ex, OperatorName + ": scoring '" + outputColumn + "' failed");
                throw new EnrichmentErrorException(ex.Message);
            }
            catch (FormatException ex)
            {
                Log.Error(ex, OperatorName + ": scoring '" + outputColumn + "' failed");
                throw new EnrichmentErrorException(ex.Message);
            }

            // This flag decides the output column type (Real or Discrete), whether a label is
            // parsed as a number, and whether a confidence column exists at all.
            bool isRegression = TaskType == MlStudioTaskType.Regression;

            // Add the output column when it does not already exist. When it already exists
            // the scores are rewritten in place, so a graph can be re-run or a manual change
            // corrected with the same result.
            AddOutputColumns(log, outputColumn, confidenceColumn, isRegression);

            int written = WritePredictions(log, featurized.CaseIds, scored, outputColumn,
                confidenceColumn, isRegression);

            Log.Information(OperatorName + ": '" + outputColumn + "' - scored " + written + " of " +
                            log.CaseView.Rows.Count + " case(s) at cut " + CutKind);

            // If cases reached the prediction moment and yet no prediction came back,
            // something downstream of the encoder is failing for every case, and passing
            // that off as a result would leave the column silently empty.
            if (featurized.Dataset.Rows.Count > 0 && written == 0)
            {
                string message = OperatorName + " produced no values for the predicted column '" + outputColumn + "': " +
                    featurized.Dataset.Rows.Count +
                    " case(s) reached the prediction moment but no prediction could be written. " +
                    "Retrain the prediction in ML Studio against the current dataset.";
                Log.Error(message);
                throw new EnrichmentErrorException(message);
            }

            // Set only after a successful run. A failed run throws first, so the text from the
            // previous success stays in place.
            _outputText = "Scored " + written + " of " + log.CaseView.Rows.Count + " case(s) into '" + outputColumn + "'.";

            return log;
        }

        /// <summary>
        /// True when the output column already exists. The scores are rewritten in place, so
        /// the operator can be re-run without recomputing from scratch.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // With no output name there is nothing to look up, so the operator counts as not yet
            // calculated. A null name never reaches the column lookup.
            if (OutputColumnName == null)
            {
                return false;
            }

            return log.CaseTable.HasColumn(OutputColumnName);
        }

        /// <summary>Loads the operator's settings from the JSON that was saved with it.</summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorMlStudioPrediction settings = JsonConvert.DeserializeObject<OperatorMlStudioPrediction>(text);
            // A null deserialization, for example from the JSON text "null", leaves every current
            // setting untouched rather than resetting it.
            if (settings != null)
            {
                TaskType = settings.TaskType;
                TargetColumnName = settings.TargetColumnName;
                OutputColumnName = settings.OutputColumnName;
                ConfidenceColumnName = settings.ConfidenceColumnName;
                CutKind = settings.CutKind;
                MilestoneActivity = settings.MilestoneActivity;
                AfterNSteps = settings.AfterNSteps;
                MinimumSteps = settings.MinimumSteps;
                // The lists are replaced by the deserialized instances, so a missing or null
                // property in the text can overwrite the default empty list with null.
                GeneratedActivities = settings.GeneratedActivities;
                FeatureSelection = settings.FeatureSelection;
                Training = settings.Training;
                PreviousRuns = settings.PreviousRuns;
                TrainingRecord = settings.TrainingRecord;
                FeaturizationSpec = settings.FeaturizationSpec;
                Model = settings.Model;
            }
        }

        /// <summary>Serialises the operator's settings to JSON for the enrichment block.</summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Checks the settings against the log. The returned values are used by the
        /// featurizer and by the output column writer.
        /// </summary>
        private (string TargetColumn, string OutputColumn, string ConfidenceColumn,
            string ModelJson, MlStudioFeaturizationSpec Spec) ValidateSettings()
        {
            if (string.IsNullOrWhiteSpace(TargetColumnName))
            {
                throw new EnrichmentErrorException(OperatorName + ": TargetColumnName is not set.");
            }

            if (string.IsNullOrWhiteSpace(OutputColumnName))
            {
                throw new EnrichmentErrorException(OperatorName + ": OutputColumnName is not set.");
            }

            // For a regression the confidence column stays an empty string. Every later use of it
            // is guarded by the regression flag, so it is never added or written.
            string confidenceColumn = string.Empty;
            if (TaskType != MlStudioTaskType.Regression)
            {
                if (string.IsNullOrWhiteSpace(ConfidenceColumnName))
                {
                    throw new EnrichmentErrorException(OperatorName + ": ConfidenceColumnName is not set.");
                }

                confidenceColumn = ConfidenceColumnName;
            }

            // Without a model package or featurization spec nothing can be scored. Both must be
            // written by training first, and a run stops here before any featurization work.
            if (string.IsNullOrWhiteSpace(Model))
            {
                throw new EnrichmentErrorException(OperatorName + ": no trained model is stored in the block settings. " +
                                                   "Train and save the prediction in ML Studio.");
            }

            if (FeaturizationSpec == null)
            {
                throw new EnrichmentErrorException(OperatorName + ": the featurization spec is missing from the " +
                                                   "block settings. Train and save the prediction in ML Studio.");
            }

            return (TargetColumnName, OutputColumnName, confidenceColumn, Model, FeaturizationSpec);
        }

        /// <summary>
        /// Adds the prediction and confidence columns, unless they already exist. An
        /// existing column is left as it is and written into rather than replaced.
        /// </summary>
        private static void AddOutputColumns(SuperLog log, string outputColumn, string confidenceColumn, bool isRegression)
        {
            if (!log.CaseTable.HasColumn(outputColumn))
            {
                // The column is only registered here. Predictions are then written per case row.
                // An existing column is reused as is, even if it was created with a different
                // type.
                log.CaseTable.AddColumnLater(outputColumn,
                    isRegression ? TypeEnum.Double : TypeEnum.String,
                    false,
                    SuperColumnType.Data,
                    null,
                    null, outputColumn,
                    isRegression ? DisplayFormatEnum.Unknown : DisplayFormatEnum.Unknown);
            }

            // Classification alone gets a confidence column, always Real.
            if (!isRegression && !log.CaseTable.HasColumn(confidenceColumn))
            {
                log.CaseTable.AddColumnLater(confidenceColumn,
                    TypeEnum.Double,
                    false,
                    SuperColumnType.Data,
                    null,
                    null, confidenceColumn,
                    DisplayFormatEnum.Unknown);
            }
        }

        /// <summary>
        /// Writes each predicted row to the case it was built from, matched by case id.
        /// Returns the number of cases that received a value.
        /// </summary>
        private static int WritePredictions(SuperLog log, IReadOnlyList<string> caseIds,
            MlStudioScoredRow[] scored, string outputColumn, string confidenceColumn, bool isRegression)
        {
            // Rows are matched by exact, case-sensitive case id. If two case rows share an id, the
            // last one enumerated wins, so only that row receives the prediction.
            Dictionary<string, SuperCaseRow> casesById = new Dictionary<string, SuperCaseRow>(
                log.CaseView.Rows.Count, StringComparer.Ordinal);

            foreach (SuperCaseRow caseRow in log.CaseView.Rows)
            {
                casesById[caseRow.CaseIdString] = caseRow;
            }

            // The featurizer's case ids and the scorer's rows are paired by position. Taking the
            // shorter length means a count mismatch never reads past either array. The unpaired
            // tail is simply left unscored, for example 120 ids and 118 scored rows writes at most
            // 118 cases.
            int count = Math.Min(caseIds.Count, scored.Length);
            int written = 0;

            for (int row = 0; row < count; row++)
            {
                // A featurized case id that is no longer among the case view's rows gets no value
                // and does not count as written.
                if (!casesById.TryGetValue(caseIds[row], out SuperCaseRow caseRow))
                {
                    continue;
                }

                MlStudioScoredRow prediction = scored[row];

                if (isRegression)
                {
                    double value;
                    // A regression label arrives as text and is parsed with the invariant culture,
                    // so "1234.5" reads the same on every machine locale. A label that does not
                    // parse leaves the case empty and uncounted instead of writing a wrong number.
                    if (!double.TryParse(prediction.PredictedLabel, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        continue;
                    }

                    caseRow.SetValue(outputColumn, value);
                }
                else
                {
                    // An empty class label is treated as no prediction. Neither the label nor the
                    // confidence is written, and the case is not counted.
                    if (string.IsNullOrEmpty(prediction.PredictedLabel))
                    {
                        continue;
                    }

                    caseRow.SetValue(outputColumn, prediction.PredictedLabel);
                }

                // A NaN confidence is not written, yet the case still counts as written because
                // its label was stored. The confidence cell of such a case keeps whatever value it
                // held before.
                if (!isRegression && !double.IsNaN(prediction.Confidence))
                {
                    caseRow.SetValue(confidenceColumn, prediction.Confidence);
                }

                written++;
            }

            return written;
        }
        #endregion
    }
}
