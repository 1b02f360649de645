/*
 * Adds a predicted value column to the case table by exporting cases to CSV, running a Python
 * script inside a Docker image and reading the script's Prediction.csv back. ExecuteAsync
 * registers the column, then CreatePackage builds a per-block work directory with in/ and out/
 * folders. That directory gets either files copied from a saved model directory or a generated set
 * of Python scripts. PythonRunner then runs script.py, and GetPredictionResults writes the last
 * column of out/Prediction.csv into the new column by case ID. Progress messages gather in one
 * StringBuilder that GetOutputText returns with the script's stdout. Settings round-trip as JSON,
 * with the two filter lists carried as nested settings strings.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment.Operators.Python;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Python;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using NReco.Csv;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace valdetor.Engine.Enrichment.Operators.AI;

public class OperatorAICasePrediction : IEnrichmentOperator
{
    /// <summary>
    /// Set once the Python script has run; its Stdout is appended after the info messages in
    /// GetOutputText.
    /// </summary>
    private PythonRunScriptResult? _scriptResult;
    private readonly string? _ErrorText;
    /// <summary>
    /// Assigned only as the last step of ExecuteAsync, so Execute throws if the asynchronous run
    /// ended before reaching it.
    /// </summary>
    private SuperLog? _log;
    /// <summary>
    /// These four names are shared by the CSV export, the generated Python scripts that open in/
    /// and out/ files by the same names, and the exclusion list in CopyModelFiles.
    /// </summary>
    private const string TrainingCsvFile = "Training.csv";
    private const string TrainingSchemaFile = "Training.schema";
    private const string PredictionCsvFile = "Prediction.csv";
    private const string PredictionSchemaFile = "Prediction.schema";

    /// <summary>
    /// String array of the columns required to support the prediction
    /// </summary>
    public string[] SupportColumnList { get; set; }

    /// <summary>
    /// Persisted with the settings; GetValidPredictionTypes offers only Classification.
    /// </summary>
    public PredictionTypeEnum PredictionType { get; set; } = PredictionTypeEnum.Classification;

    /// <summary>
    /// Merged after SupportColumnList with Union, so a name in both lists is exported once, in its
    /// support position.
    /// </summary>
    public string[] FeatureColumnList { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Added only to the training export, so the prediction export never contains the target
    /// column.
    /// </summary>
    public string? PredictValueColumnName { get; set; }

    /// <summary>
    /// Required by ExecuteAsync; its ColumnName is where parsed predictions are stored and its
    /// DataType picks both the parser in GetPredictionResults and the sample values in the
    /// generated trainer script.
    /// </summary>
    public EnricmentColumnInfo? NewPredictionColumn { get; set; }

    public Guid? EnrichmentMlSolutionId { get; set; }

    /// <summary>
    /// When set, files from this model's directory are used and EnrichmentMlSolutionId is not
    /// consulted.
    /// </summary>
    public Guid? EnrichmentModelId { get; set; }

    /// <summary>
    /// Required; passed to PythonRunner as the image the script runs in.
    /// </summary>
    public string? DockerImage { get; set; }

    /// <summary>
    /// Excluded from JSON; its state travels through TrainingFilterListSettings, which
    /// SaveSettingsToString fills and LoadSettingsFromText reads back.
    /// </summary>
    [JsonIgnore]
    public SuperFilterList? TrainingFilterList { get; set; } = new SuperFilterList();

    public string? TrainingFilterListSettings { get; set; }
    
    [JsonIgnore]
    public SuperFilterList? PredictFilterList { get; set; } = new SuperFilterList();

    public string? PredictFilterListSettings { get; set; }

    /// <summary>
    /// Gets the name of the operator
    /// </summary>
    public string OperatorName => GetType().Name;

    /// <summary>
    /// When false, no Training.csv is written and PredictValueColumnName has no effect.
    /// LoadSettingsFromText does not copy this value.
    /// </summary>
    public bool CreateTrainingData { get; set; } = true;

    /// <summary>
    /// Default support columns are the case ID and the two calculated case start and end columns;
    /// they lead every export.
    /// </summary>
    public OperatorAICasePrediction()
    {
        SupportColumnList =
        [
            "CaseId",
            "~calc~CaseStart",
            "~calc~CaseEnd"
        ];
    }

    /// <summary>
    /// Synchronous wrapper that blocks on ExecuteAsync. A failure inside surfaces from Wait as an
    /// AggregateException.
    /// </summary>
    public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        Task.Run(async () => await ExecuteAsync(log, enrichmentBlockId, executionSettings)).Wait();
        ArgumentNullException.ThrowIfNull(_log, nameof(_log));
        return _log;
    }

    public async Task ExecuteAsync(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        ArgumentNullException.ThrowIfNull(NewPredictionColumn, nameof(NewPredictionColumn));
        ArgumentNullException.ThrowIfNull(DockerImage, nameof(DockerImage));
        // Falls back to Unknown format, and to ColumnName when the display name is null or empty,
        // before registering the output column.
        var format = DisplayFormatEnum.Unknown;
        if (NewPredictionColumn.Format != null)
        {
            format = NewPredictionColumn.Format.Value;
        }
        var displayName = NewPredictionColumn.ColumnDisplayName;
        if (string.IsNullOrEmpty(displayName))
        {
            displayName = NewPredictionColumn.ColumnName;
        }
        // The column is registered before the package is built, so GetPredictionResults can later
        // set values on case rows by this column name.
        log.CaseTable!.AddColumnLater(NewPredictionColumn.ColumnName, NewPredictionColumn.DataType, false, SuperColumnType.Data, null, null, displayName, format);

        _InfoTextBuilder.AppendLine("Creating AI Case Prediction package");
        var package = CreatePackage(log.CaseView, NewPredictionColumn.DataType, enrichmentBlockId, executionSettings);
        var pythonRunner = new PythonRunner(DockerImage);
        ArgumentNullException.ThrowIfNull(package.ScriptFullPath);
        // The path relative to the project directory is used only for the progress message.
        var scriptFileName = Path.GetRelativePath(executionSettings.ProjectDir, package.ScriptFullPath);
        _InfoTextBuilder.AppendLine($"Running Python script: {scriptFileName}");
        ArgumentNullException.ThrowIfNull(package.ScriptFullPath);
        ArgumentNullException.ThrowIfNull(package.WorkDir);
        // The generated scripts open in/ and out/ by relative path, so they depend on being run
        // with WorkDir as the working directory.
        _scriptResult = await pythonRunner.RunScriptAsync(package.ScriptFullPath, package.WorkDir);
        _scriptResult.ConsolePrintResult();
        GetPredictionResults(log, package, NewPredictionColumn.DataType);
        _log = log;
    }

    /// <summary>
    /// Reads out/Prediction.csv and stores each row's last field in the new column of the matching
    /// case row. A null OutDir or a missing file leaves the column empty with no message. The first
    /// field of each row is taken as the case ID. Rows whose ID is not in CaseRowLookup are
    /// skipped, and values that fail to parse leave that cell unset.
    /// </summary>
    private void GetPredictionResults(SuperLog log, AIEnrichmentPackage package, TypeEnum dataType)
    {
        if (package.OutDir != null)
        {
            var predictionFileName = Path.Combine(package.OutDir, PredictionCsvFile);
            if (File.Exists(predictionFileName))
            {
                ArgumentNullException.ThrowIfNull(NewPredictionColumn, nameof(NewPredictionColumn));
                _InfoTextBuilder.AppendLine("Predicted file found: Prediction.csv");
                var caseRowLookup = log.CaseView.CaseRowLookup;
                using var streamReader = new StreamReader(predictionFileName);
                var reader = new CsvReader(streamReader, ",");
                // The first read consumes the header row, whose last field must be the prediction
                // column.
                reader.Read();
                var lastColumnName = reader[reader.FieldsCount - 1];
                // A null name also fails the comparison below, so both messages are logged and the
                // method returns.
                if (lastColumnName == null)
                {
                    _InfoTextBuilder.AppendLine("Error getting prediction data. No last column in prediction file");
                }
                // The comparison is case-insensitive, so 'Prediction' or 'PREDICTION' are
                // accepted.
                if (string.Compare(lastColumnName, "prediction", true) != 0)
                {
                    _InfoTextBuilder.AppendLine("Error getting prediction data. Last column in prediction file must be named 'prediction'");
                    return;
                }
                while (reader.Read())
                {
                    var caseId = reader[0];
                    var predictionValue = reader[reader.FieldsCount - 1];
                    if (caseRowLookup.TryGetValue(caseId, out var caseRow))
                    {
                        switch (dataType)
                        {
                            case TypeEnum.String:
                                if (predictionValue != null)
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, predictionValue);
                                }
                                break;
                            case TypeEnum.Int32:
                                if (int.TryParse(predictionValue, out var intValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, intValue);
                                }
                                break;
                            case TypeEnum.Single:
                                if (float.TryParse(predictionValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var floatValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, floatValue);
                                }
                                break;
                            case TypeEnum.Int64:
                                if (long.TryParse(predictionValue, out var longValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, longValue);
                                }
                                break;
                            // The value is read as whole seconds, so "90" becomes TimeSpan
                            // 00:01:30.
                            case TypeEnum.TimeSpan:
                                if (long.TryParse(predictionValue, out var timespanValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, TimeSpan.FromSeconds(timespanValue));
                                }
                                break;
                            case TypeEnum.Double:
                                // Invariant culture keeps '.' as the decimal separator whatever
                                // the machine culture is, so "2.5" parses as 2.5 everywhere.
                                if (double.TryParse(predictionValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var doubleValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, doubleValue);
                                }
                                break;
                            case TypeEnum.Boolean:
                                if (bool.TryParse(predictionValue, out var boolValue))
                                {
                                    caseRow.SetValue(NewPredictionColumn.ColumnName, boolValue);
                                }
                                break;
                            default:
                                // Thrown only when a row matches a case, so an unsupported type
                                // with no matching rows passes silently.
                                throw new ArgumentException("Invalid data type for prediction");
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lays out workDir/in and workDir/out, writes the prediction CSV and, optionally, the training
    /// CSV, then supplies the scripts. They come either from a saved model or from generated
    /// templates. The returned package always points at workDir/script.py, but this method writes
    /// that file only in the generated-script branch.
    /// </summary>
    private AIEnrichmentPackage CreatePackage(SuperCaseView caseView, TypeEnum predictionColumnDataType, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
    {
        var executionId = executionSettings.ExecutionId;
        var workDir = executionSettings.GetEnrichmentBlockExecutionDir(enrichmentBlockId);
        Directory.CreateDirectory(workDir);

        var inDir = Path.Combine(workDir, "in");
        var outDir = Path.Combine(workDir, "out");
        Directory.CreateDirectory(inDir);
        Directory.CreateDirectory(outDir);

        // Union keeps first-occurrence order, so support columns come first. The generated
        // helper's remove_support_columns drops columns by count from the left, which relies on
        // this order. For example, support [CaseId, ~calc~CaseStart, ~calc~CaseEnd] with features
        // [~calc~CaseEnd, Amount] gives [CaseId, ~calc~CaseStart, ~calc~CaseEnd, Amount].
        var columnList = SupportColumnList.Union(FeatureColumnList).ToList();
        // A separate copy, so the target column added to columnList below does not reach the
        // prediction export.
        var originalColumnList = SupportColumnList.Union(FeatureColumnList).ToArray();
        
        // Save the training file
        if (CreateTrainingData)
        {
            var caseViewForTraining = caseView;
            if (TrainingFilterList != null)
            {
                // The filter runs on the full case view, independently of the prediction filter
                // below, so both files may contain different or overlapping cases.
                caseViewForTraining = TrainingFilterList.Execute(caseView);
            }
            ArgumentNullException.ThrowIfNull(caseViewForTraining.CaseTable.CaseIdColumnName, "caseIdColumnName");
            if (PredictValueColumnName != null)
            {
                // The target is appended last, after the support and feature columns.
                columnList.Add(PredictValueColumnName);
            }
            var trainingPath = Path.Combine(inDir, TrainingCsvFile);
            PythonPackageHelper.WriteCaseTable(caseViewForTraining, trainingPath, columnList.ToArray());
        }

        // Save the prediction file
        var caseViewForPrediction = caseView;
        if (PredictFilterList != null)
        {
            caseViewForPrediction = PredictFilterList.Execute(caseView);
        }
        var predictionPath = Path.Combine(inDir, PredictionCsvFile);
        PythonPackageHelper.WriteCaseTable(caseViewForPrediction, predictionPath, originalColumnList);

        // Save the python script file
        var scriptFullPath = Path.Combine(workDir, "script.py");

        _InfoTextBuilder.AppendLine($"EnrichmentModelId: {EnrichmentModelId}");
        // A saved model takes priority. Its files are copied into workDir, so any script.py it
        // contains becomes the script that is run.
        if (EnrichmentModelId != null)
        {
            var filteredEnrichmentModelDir = EnrichmentExecutionSettings.GetEnrichmentModelDirectory(executionSettings.ProjectDir, EnrichmentModelId.Value);
            var fileteredEnrichmentModelRelativeDir = Path.GetRelativePath(executionSettings.ProjectDir, filteredEnrichmentModelDir);
            _InfoTextBuilder.AppendLine($"Using model from {fileteredEnrichmentModelRelativeDir}");
            CopyModelFiles(workDir, filteredEnrichmentModelDir);
        }
        else
        {
            // With neither a model nor an ML solution ID, three generated scripts are written.
            // script.py imports ModelTrainer from model_trainer.py, which imports
            // load_training_data from valdetor_helper.py.
            if (EnrichmentMlSolutionId == null)
            {
                // The user is using a nill ml solution, create the files for that approach
                CreateValdetorHelperPythonScriptFile(Path.Combine(workDir, "valdetor_helper.py"));
                CreateModelTrainerPythonScriptFile(Path.Combine(workDir, "model_trainer.py"), predictionColumnDataType);
                CreatePythonScriptFile(scriptFullPath);
            }
        }
        return new AIEnrichmentPackage()
        {
            WorkDir = workDir,
            InDir = inDir,
            OutDir = outDir,
            ScriptFullPath = scriptFullPath
        };
    }

    /// <summary>
    /// Returns the accumulated info messages followed by the script's stdout, or null when both are
    /// absent. The builder is never cleared in this class, so repeated runs on one instance keep
    /// appending.
    /// </summary>
    public string? GetOutputText()
    {
        var sb = new StringBuilder();
        if (_InfoTextBuilder.Length > 0)
        {
            sb.AppendLine(_InfoTextBuilder.ToString());
        }
        if (_scriptResult != null)
        {
            sb.AppendLine(_scriptResult.Stdout);
        }
        if (sb.Length > 0)
        {
            return sb.ToString();
        }
        return null;
    }
    public string? GetErrorText()
    {
        var sb = new StringBuilder();
        if (_ErrorText != null)
        {
            sb.AppendLine(_ErrorText);
        }
        if (sb.Length > 0)
        {
            return sb.ToString();
        }
        return null;
    }

    /// <summary>
    /// Copies every file under the model directory, including subfolders, except data files and
    /// model.zip, matched by file name case-insensitively at any depth. For example,
    /// sub/Training.CSV is skipped too.
    /// </summary>
    private static void CopyModelFiles(string workDir, string modelDir)
    {
        var dontCopyFiles = new[] { TrainingCsvFile, TrainingSchemaFile, PredictionCsvFile, PredictionSchemaFile, "model.zip" };
        var files = Directory.GetFiles(modelDir, "*.*", SearchOption.AllDirectories)
            .Select(f=>new { Filename = f, lowerFilename = Path.GetFileName(f).ToLower() })
            .Where(f => !dontCopyFiles.Contains(f.lowerFilename, StringComparer.OrdinalIgnoreCase))
            .Select(f=>f.Filename)
            .ToArray();
        
        foreach (var file in files)
        {
            CopyFile(workDir, modelDir, file);
        }
    }

    /// <summary>
    /// Keeps the file's path relative to the model directory under workDir and creates missing
    /// folders. An existing target is left untouched, so files already in workDir are not
    /// overwritten.
    /// </summary>
    private static void CopyFile(string workDir, string modelDir, string sourceFile)
    {
        var relativeFilePath = Path.GetRelativePath(modelDir, sourceFile);
        var targetFile = Path.Combine(workDir, relativeFilePath);
        if (!File.Exists(targetFile))
        {
            var directoryName = Path.GetDirectoryName(targetFile);
            if (directoryName != null)
            {
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }
            }
            File.Copy(sourceFile, targetFile);
        }
    }

    private void CreateValdetorHelperPythonScriptFile(string scriptFullPath)
    {
        // The generated helper loads a CSV with pandas using a sibling .schema JSON file. That
        // file's Columns entries map .NET type names to pandas dtypes, DateTime columns are parsed
        // as dates, and any other type raises ValueError.
        string scriptFile = @"import os
import pandas as pd
import json
from pandas.api.types import is_datetime64_any_dtype as is_datetime

def read_csv_as_dataframe(filename):
    schema_filename = filename.replace('.csv', '.schema')
    with open(schema_filename, 'r', encoding='utf-8') as schema_file:
        schema = json.load(schema_file)

    type_mapping = {
        ""System.String"": ""object"",
        ""System.DateTime"": ""datetime64[ns]"",
        ""System.Int32"": ""Int32"",
        ""System.Int64"": ""Int64"",
        ""System.Double"": ""float64"",
        ""System.Single"": ""float32"",
        ""System.Boolean"": ""bool""
    }

    dtype_mapping = {}
    parse_dates = []
    for column_info in schema[""Columns""]:
        column_name = column_info[""ColumnName""]
        system_type = column_info[""DataType""]
        if system_type == ""System.DateTime"":
            parse_dates.append(column_name)
        elif system_type in type_mapping:
            dtype_mapping[column_name] = type_mapping[system_type]
        else:
            raise ValueError(f""Unsupported data type in schema: {system_type}"")

    df = pd.read_csv(filename, dtype=dtype_mapping, parse_dates=parse_dates, low_memory=False)
    return df

def load_training_data(file_path):
    df = read_csv_as_dataframe(file_path)
    return df

def remove_support_columns(df, count):
    df = df.drop(df.columns[:count], axis=1)
    return df
";
        File.WriteAllText(scriptFullPath, scriptFile);
    }

    private void CreateModelTrainerPythonScriptFile(string scriptFullPath, TypeEnum predictionColumnDataType)
    {

        // The template's predict step adds a 'prediction' column as the last column and writes
        // out/Prediction.csv, the file and header GetPredictionResults requires.
        string scriptFile = @"
from valdetor_helper import load_training_data
import os
import random
import pandas as pd

class ModelTrainer:
    def __init__(self):
        self.training_df = None
        self.prediction_df = None
        self.model = None

    def fit(self):
        print(""Loading training data..."")
        training_path = os.path.join('in', 'Training.csv')
        self.training_df = load_training_data(training_path)
        print(f""Successfully loaded training data with shape: {self.training_df.shape}"")
        print(""Fitting model to training data..."")
        print(""Model training completed successfully!"")

    def predict(self):
        os.makedirs('out', exist_ok=True)
        print(""Loading prediction data..."")
        prediction_path = os.path.join('in', 'Prediction.csv')
        self.prediction_df = load_training_data(prediction_path)
        print(f""Successfully loaded prediction data with shape: {self.prediction_df.shape}"")
        print(""Generating predictions..."")

        self.prediction_df['prediction'] = [random.choice([True, False]) 
                                          for _ in range(len(self.prediction_df))]

        print(""Saving prediction results..."")
        output_path = os.path.join('out', 'Prediction.csv')
        self.prediction_df.to_csv(output_path, index=False)
        print(f""Successfully saved predictions to: {output_path}"")

if __name__ == ""__main__"":
    trainer = ModelTrainer()
    trainer.fit()
";

        // The literal "[True, False]" in the template is replaced with sample values matching the
        // column type. For example, Int32 yields random.choice([0, 1, 2]). Types not listed keep
        // the Boolean values.
        var randomValues = "[True, False]";

        switch (predictionColumnDataType)
        {
            case TypeEnum.String:
                randomValues = "['Random1', 'Random2', 'Random3']";
                break;
            case TypeEnum.Int32:
            case TypeEnum.Int64:
            case TypeEnum.TimeSpan:
                randomValues = "[0, 1, 2]";
                break;
            case TypeEnum.Boolean:
                randomValues = "[True, False]";
                break;
            case TypeEnum.Single:
            case TypeEnum.Double:
                randomValues = "[0.3, 1.3, 2.3]";
                break;
        }
        scriptFile = scriptFile.Replace("[True, False]", randomValues);
        File.WriteAllText(scriptFullPath, scriptFile);
    }
    public void CreatePythonScriptFile(string scriptFullPath)
    {
        // The entry script calls predict only, writing its output under out/ relative to the
        // working directory.
        string scriptFile = @"
from model_trainer import ModelTrainer

def main():
    print(""Starting AI case prediction process..."")
    trainer = ModelTrainer()
    trainer.predict()
    print(""Process completed successfully!"")

if __name__ == ""__main__"":
    main()
";
        File.WriteAllText(scriptFullPath, scriptFile);
    }

    /// <summary>
    /// Always false, so the operator runs again on every execution.
    /// </summary>
    public bool IsAlreadyCalculated(SuperLog log) => false;

    /// <summary>
    /// Used to load the previously saved parameter settings for this calculator from a text block
    /// </summary>
    /// <param name="text">The previously saved text for these calculator settings</param>
    public void LoadSettingsFromText(string text)
    {
        // Settings are read into a temporary instance and copied field by field. The filter lists
        // are excluded from JSON, so they are rebuilt from their nested settings strings into this
        // instance's existing lists.
        var enrichment = JsonConvert.DeserializeObject<OperatorAICasePrediction>(text);
        if (enrichment != null)
        {
            PredictionType = enrichment.PredictionType;
            SupportColumnList = enrichment.SupportColumnList;
            FeatureColumnList = enrichment.FeatureColumnList;
            PredictValueColumnName = enrichment.PredictValueColumnName;
            NewPredictionColumn = enrichment.NewPredictionColumn;
            EnrichmentMlSolutionId = enrichment.EnrichmentMlSolutionId;
            EnrichmentModelId = enrichment.EnrichmentModelId;
            DockerImage = enrichment.DockerImage;
            if (enrichment.PredictFilterListSettings != null)
            {
                PredictFilterList.LoadSettingsFromText(enrichment.PredictFilterListSettings);
            }
            if (enrichment.TrainingFilterListSettings != null)
            {
                TrainingFilterList.LoadSettingsFromText(enrichment.TrainingFilterListSettings);
            }
        }
    }

    /// <summary>
    /// The filter lists are serialized into their string properties first, because the list objects
    /// themselves are marked JsonIgnore and would otherwise not be saved.
    /// </summary>
    public string SaveSettingsToString()
    {
        PredictFilterListSettings = PredictFilterList.SaveSettingsToString();
        TrainingFilterListSettings = TrainingFilterList.SaveSettingsToString();
        return ValdetorJson.SerializeObject(this);
    }

    private readonly StringBuilder _InfoTextBuilder = new StringBuilder();


    /// <summary>
    /// Offers visible case-level columns other than the case ID, sorted by display name.
    /// </summary>
    public static SuperColumn[] GetValidSupportColumns(SuperCaseView caseView)
    {
        var columns = caseView.Log.GetAllColumns()
            .Where(column => !column.Hidden)
            .Where(column => column.ColumnName != caseView.CaseTable.CaseIdColumnName)
            .Where(column => column.Source == SourceEnum.Case)
            .OrderBy(p => p.DisplayName).ToArray();
        return columns;
    }

    public static SuperColumn[] GetValidFeatureColumns(SuperCaseView caseView)
    {
        var columns = caseView.Log.GetAllColumns()
            .Where(column => !column.Hidden)
            .Where(column => column.ColumnName != caseView.CaseTable.CaseIdColumnName)
            .Where(column => column.Source == SourceEnum.Case)
            .OrderBy(p => p.DisplayName).ToArray();
        return columns;
    }

    /// <summary>
    /// Only Classification is offered, although GetValidPredictValueColumns also handles
    /// Regression.
    /// </summary>
    public static PredictionTypeEnum[] GetValidPredictionTypes() => new PredictionTypeEnum[] { PredictionTypeEnum.Classification };

    /// <summary>
    /// Classification accepts String, Boolean, Int32 and Int64 columns, while Regression accepts
    /// Int32, Int64, Single, Double and TimeSpan. Both exclude hidden columns, the case ID and
    /// non-case columns, and sort by display name. Every other type yields an empty array.
    /// </summary>
    public static SuperColumn[] GetValidPredictValueColumns(SuperCaseView caseView, PredictionTypeEnum predictionType)
    {
        switch (predictionType)
        {
            case PredictionTypeEnum.Classification:
                return caseView.Log.GetAllColumns()
            .Where(column =>
            {
                if (!column.Hidden)
                {
                    if (column.DataType == TypeEnum.String
                        || column.DataType == TypeEnum.Boolean
                        || column.DataType == TypeEnum.Int32
                        || column.DataType == TypeEnum.Int64)
                    {
                        if (column.ColumnName != caseView.CaseTable.CaseIdColumnName)
                        {
                            return column.Source == SourceEnum.Case;
                        }
                    }
                }
                return false;
            })
            .OrderBy(p => p.DisplayName).ToArray();
            case PredictionTypeEnum.Regression:
                var columns = caseView.Log.GetAllColumns()
            .Where(column =>
            {
                if (!column.Hidden)
                {
                    if (column.DataType == TypeEnum.Int32
                        || column.DataType == TypeEnum.Int64
                        || column.DataType == TypeEnum.Single
                        || column.DataType == TypeEnum.Double
                        || column.DataType == TypeEnum.TimeSpan)
                    {
                        if (column.ColumnName != caseView.CaseTable.CaseIdColumnName)
                        {
                            return column.Source == SourceEnum.Case;
                        }
                    }
                }
                return false;
            })
            .OrderBy(p => p.DisplayName).ToArray();
                return columns;
            case PredictionTypeEnum.Clustering:
            case PredictionTypeEnum.AnomalyDetection:
            case PredictionTypeEnum.Recommendation:
            default:
                return Array.Empty<SuperColumn>();
        }
    }
}
