/*
 * Runs a project build, a documentation refresh or a query quality check from a modal dialog, and
 * streams their progress into an on-screen log. Each operation follows the same order: check
 * CanBuild, call StartBuildState, yield once so the busy state reaches the browser, do the work
 * inside try/catch, then call FinishBuildState in finally and render. All operations share the
 * same fields: _logLines holds every message shown, _errorLines feeds the red error panel, and
 * _buildSuccess with _buildComplete decides the closing status line. AddLog only records a line
 * and asks for a scroll, which OnAfterRenderAsync performs after the next render.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IO = System.IO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.Engine.Llm;
using valdetor.Engine.Llm.Models;
using valdetor.Engine.Transform.Connectors;
using valdetor.Engine.TranformData;
using valdetor.Engine.TranformData.Documentation;
using valdetor.Engine.TranformData.Results;
using valdetor.Engine.Licensing;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

/// <summary>
/// Dialog for project build, documentation generation, and quality check.
/// </summary>
public class MddBuildDialog : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    private ElementReference _logContainer;
    private readonly List<string> _logLines = new();
    private readonly List<string> _errorLines = new();
    private bool _isBuilding;
    private bool _isPushing;
    private bool _buildComplete;
    private bool _buildSuccess;
    private bool _shouldScroll;

    /// <summary>
    /// Guards every entry point against a second run. _isBuilding is set synchronously by
    /// StartBuildState before the first await, so a double click finds it already true and returns.
    /// </summary>
    private bool CanBuild => ProjectState.IsProjectOpen && !_isBuilding;

    /// <summary>
    /// The dialog stays mounted while it is closed, so every parameter update with IsOpen true
    /// clears the state left by the previous run. Updates while a run is in progress leave its
    /// state untouched.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Skipping the reset while a run is in progress keeps a parent re-render from wiping the
        // log mid-run.
        if (IsOpen && !_isBuilding)
        {
            _logLines.Clear();
            _errorLines.Clear();
            _isBuilding = false;
            _isPushing = false;
            _buildComplete = false;
            _buildSuccess = false;
            _shouldScroll = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before the await so that renders triggered while the script call is
        // pending do not queue further scrolls.
        if (_shouldScroll)
        {
            _shouldScroll = false;
            try
            {
                // JS interop throws JSDisconnectedException once the circuit is gone and
                // InvalidOperationException when it cannot run yet. Both are ignored because a
                // missed scroll is harmless.
                await JS.InvokeVoidAsync("mddBuildLog.scrollToBottom");
            }
            catch (JSDisconnectedException) { }
            catch (InvalidOperationException) { }
        }
    }

    private async Task Build()
    {
        await ExecuteBuild(push: false);
    }

    private async Task BuildAndPush()
    {
        await ExecuteBuild(push: true);
    }

    /// <summary>
    /// Shared by Build and BuildAndPush; the push flag is forwarded to RunTransformAsync and
    /// selects the "Building &amp; Pushing..." labels while the run is in progress.
    /// </summary>
    private async Task ExecuteBuild(bool push)
    {
        if (!CanBuild)
            return;

        StartBuildState(push);

        // Yield to let the Blazor renderer flush the "building" state to the browser
        await Task.Yield();

        try
        {
            var project = ProjectState.ActiveProject;
            // Returning inside try still runs the finally block, so the dialog always leaves the
            // building state.
            if (project == null)
                return;

            var transformProject = project.GetTransformProject();
            if (transformProject == null)
            {
                AddLog("ERROR: Could not load project configuration (MainProject.mprj).");
                _buildSuccess = false;
                return;
            }

            var connectionInfo = ResolveConnectionInfo(project, transformProject);
            // ResolveConnectionInfo has already logged the reason and filled _errorLines, so the
            // caller only needs to stop.
            if (connectionInfo == null)
                return;

            AddLog($"Starting {(push ? "build & push" : "build")} for project: {project.ProjectDirectoryInfo.Name}");
            AddLog($"Data source: {transformProject.DataSourceName ?? "Direct connection"}");

            var helper = CreateTransformHelper(project, transformProject, connectionInfo.Value);
            // Progress and error events fire during this await and are marshalled back through the
            // handlers wired in CreateTransformHelper.
            var result = await helper.RunTransformAsync(push, "DataDesigner");

            HandleBuildResult(result);
        }
        catch (Exception ex)
        {
            AddLog($"ERROR: {ex.Message}");
            _errorLines.Add(ex.Message);
            _buildSuccess = false;
            Log.Error(ex, "Build failed with unhandled exception");
        }
        finally
        {
            // Always passes false, which also turns off the pushing label after a build-and-push
            // run.
            FinishBuildState(push: false);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Resolves the connection in priority order. An explicit connection string on the project
    /// wins, and its type defaults to "SqlServer" when none is set. Otherwise a named data source
    /// is looked up in the tenant database. When neither is set, the failure is logged and null is
    /// returned.
    /// </summary>
    private (string Type, string ConnectionString)? ResolveConnectionInfo(ProjectHelper project, TransformProject transformProject)
    {
        if (!string.IsNullOrEmpty(transformProject.ConnectionString))
        {
            return (transformProject.DataSourceType ?? "SqlServer", transformProject.ConnectionString);
        }

        if (!string.IsNullOrEmpty(transformProject.DataSourceName))
        {
            try
            {
                var dsRepo = new EtlDatasourceRepository(project.GetTenantDatabase());
                var datasourceInfo = dsRepo.GetConnectionInfo(transformProject.DataSourceName);
                // The repository tuple holds the connection string in Item1 and the type in Item2,
                // so the values are swapped into the (Type, ConnectionString) order.
                return (datasourceInfo.Item2, datasourceInfo.Item1);
            }
            catch (Exception ex)
            {
                AddLog($"ERROR: Could not connect to data source '{transformProject.DataSourceName}'. Check that the data source exists and is accessible.");
                AddLog($"Details: {ex.Message}");
                _errorLines.Add($"Could not connect to data source '{transformProject.DataSourceName}': {ex.Message}");
                _buildSuccess = false;
                Log.Error(ex, "Failed to resolve data source connection for {DataSourceName}", transformProject.DataSourceName);
                return null;
            }
        }

        AddLog("ERROR: No data source configured for this project.");
        AddLog("Configure a data source in the project settings first.");
        _errorLines.Add("No data source configured for this project.");
        _buildSuccess = false;
        return null;
    }

    /// <summary>
    /// Builds the helper against the project directory and the resolved connection, registers any
    /// file data sources, and subscribes the three helper events. All of this happens before
    /// RunTransformAsync is called.
    /// </summary>
    private TransformProjectHelper CreateTransformHelper(ProjectHelper project, TransformProject transformProject, (string Type, string ConnectionString) connectionInfo)
    {
        var helper = new TransformProjectHelper(
            project.CurrentProjectDirectoryPath,
            connectionInfo.Type,
            connectionInfo.ConnectionString);

        ConfigureFileDataSources(helper, project, transformProject);

        // The helper raises these events during RunTransformAsync, possibly on other threads. Each
        // handler queues the log update and a render through InvokeAsync and does not await it, so
        // a failing log update cannot fault the transform.
        helper.Progress += message =>
        {
            try
            {
                InvokeAsync(() => { AddLog(message); StateHasChanged(); });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error in build progress handler");
            }
        };

        helper.FileProgress += message =>
        {
            try
            {
                InvokeAsync(() => { AddLog(message); StateHasChanged(); });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error in build file progress handler");
            }
        };

        helper.ErrorOccurred += message =>
        {
            try
            {
                // Errors raised while the transform runs are also copied into _errorLines, so they
                // appear in the red panel if the final result is a failure.
                InvokeAsync(() =>
                {
                    AddLog($"ERROR: {message}");
                    _errorLines.Add(message);
                    StateHasChanged();
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error in build error handler");
            }
        };

        return helper;
    }

    /// <summary>
    /// Registers a file connector for each file data source the project names; null names are
    /// skipped.
    /// </summary>
    private void ConfigureFileDataSources(TransformProjectHelper helper, ProjectHelper project, TransformProject transformProject)
    {
        var repo = new EtlDatasourceRepository(project.GetTenantDatabase());
        foreach (var dsName in transformProject.GetFileDatasourceNames())
        {
            if (dsName == null)
                continue;

            try
            {
                var datasourceInfo = repo.GetConnectionInfo(dsName);
                var settings = new TransformFileConnectorSetting(dsName, datasourceInfo.Item2, datasourceInfo.Item1);
                helper.AddTransformFileConnectorSetting(settings);
            }
            catch (Exception ex)
            {
                // A lookup failure is recorded but does not stop the loop or the build.
                // _buildSuccess is left alone here because HandleBuildResult sets it from the
                // final result.
                AddLog($"ERROR: Could not resolve file data source '{dsName}'. Check your file data source configuration.");
                _errorLines.Add($"Could not resolve file data source '{dsName}': {ex.Message}");
                Log.Error(ex, "Failed to resolve file data source {DataSourceName}", dsName);
            }
        }
    }

    /// <summary>
    /// Converts the transform result into log lines and the success flag. Error messages reach
    /// _errorLines only when the result failed. Warnings get a "WARNING:" prefix, which
    /// GetLogLineClass renders in neutral grey. A null result counts as success.
    /// </summary>
    private void HandleBuildResult(TransformResult? result)
    {
        if (result != null)
        {
            AddLog("---");
            AddLog($"Build result: {(result.Success ? "SUCCESS" : "FAILED")}");

            if (!result.Success)
            {
                foreach (var error in result.ErrorMessageList)
                {
                    AddLog($"ERROR: {error}");
                    _errorLines.Add(error);
                }
            }

            if (result.HasWarnings)
            {
                foreach (var warning in result.WarningMessageList)
                {
                    AddLog($"WARNING: {warning}");
                }
            }

            var output = result.GetOutputText();
            if (!string.IsNullOrEmpty(output))
                AddLog(output);

            _buildSuccess = result.Success;
        }
        else
        {
            AddLog("Build completed (no result data).");
            _buildSuccess = true;
        }
    }

    /// <summary>
    /// Regenerates JSON documentation for every case-attribute and activity SQL file. When every
    /// file succeeds, it also exports the JSON to a single Excel workbook.
    /// </summary>
    private async Task BuildDocumentation()
    {
        if (!CanBuild)
            return;

        StartBuildState(push: false);

        // Yield to let the Blazor renderer flush the "building" state to the browser
        await Task.Yield();

        try
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
                return;

            // Unlike ResolveConnectionInfo, this path requires a data source name; a project
            // configured only with a direct connection string is rejected.
            var transformProject = ValidateDocumentationProject(project);
            if (transformProject == null)
                return;

            var errorCount = await GenerateDocumentationAsync(project, transformProject);
            FinalizeDocumentation(project, errorCount);
        }
        catch (Exception ex)
        {
            AddLog($"ERROR: {ex.Message}");
            _errorLines.Add(ex.Message);
            _buildSuccess = false;
            Log.Error(ex, "Documentation generation failed");
        }
        finally
        {
            FinishBuildState(push: false);
            await InvokeAsync(StateHasChanged);
        }
    }

    private TransformProject? ValidateDocumentationProject(ProjectHelper project)
    {
        var transformProject = project.GetTransformProject();
        if (transformProject == null)
        {
            AddLog("ERROR: Could not load project configuration.");
            _buildSuccess = false;
            return null;
        }

        if (string.IsNullOrEmpty(transformProject.DataSourceName))
        {
            AddLog("ERROR: No data source configured for this project.");
            _buildSuccess = false;
            return null;
        }

        return transformProject;
    }

    /// <summary>
    /// Prepares the output folders and then processes case files and activity files in turn. It
    /// returns the summed count of files whose generator reported an error.
    /// </summary>
    private async Task<int> GenerateDocumentationAsync(ProjectHelper project, TransformProject transformProject)
    {
        var caseFiles = project.GetCaseAttributeFiles("*.sql");
        var activityFiles = project.GetActivityFiles("*.sql");

        PrepareDocumentationDirectories(project, caseFiles, activityFiles);

        var tenantName = ProjectState.TenantName ?? "Unknown";
        var errorCount = 0;

        errorCount += await ProcessDocumentationFiles(caseFiles, "Case", project.BuildCaseDocumentationDirectory.FullName, tenantName);
        errorCount += await ProcessDocumentationFiles(activityFiles, "Activity", project.BuildActivitiesDocumentationDirectory.FullName, tenantName);

        return errorCount;
    }

    /// <summary>
    /// The Excel export runs only on a fully clean pass. With one or more errors, the previous
    /// workbook, if any, is left untouched.
    /// </summary>
    private void FinalizeDocumentation(ProjectHelper project, int errorCount)
    {
        if (errorCount == 0)
        {
            var excelPath = Path.Combine(project.BuildDirectory.FullName, "Documentation.xlsx");
            // Reads the JSON files under the build documentation directory and writes
            // Documentation.xlsx into the build directory.
            valdetor.DataDesigner.Common.JsonToExcelConverterWithNanoXLSX.ConvertJsonFilesToExcel(
                project.BuildDocumentationDirectory.FullName,
                excelPath);
            AddLog("Finished documentation");
            _buildSuccess = true;
        }
        else
        {
            AddLog($"{errorCount} documentation error(s)");
            _buildSuccess = false;
        }
    }

    /// <summary>
    /// The directories are created first because DirectoryInfo.GetFiles in RemoveStaleDocs throws
    /// when the folder does not exist.
    /// </summary>
    private static void PrepareDocumentationDirectories(ProjectHelper project, IEnumerable<FileInfo> caseFiles, IEnumerable<FileInfo> activityFiles)
    {
        Directory.CreateDirectory(project.BuildCaseDocumentationDirectory.FullName);
        Directory.CreateDirectory(project.BuildActivitiesDocumentationDirectory.FullName);

        RemoveStaleDocs(project.BuildCaseDocumentationDirectory, caseFiles);
        RemoveStaleDocs(project.BuildActivitiesDocumentationDirectory, activityFiles);
    }

    /// <summary>
    /// Deletes JSON documents whose SQL source has disappeared. For example, with sources
    /// orders.sql and items.sql, orders.json maps to orders.sql and is kept, while old.json maps to
    /// old.sql and is deleted.
    /// </summary>
    private static void RemoveStaleDocs(DirectoryInfo docsDir, IEnumerable<FileInfo> sourceFiles)
    {
        var sourceNames = sourceFiles.Select(f => f.Name).ToList();
        foreach (var file in docsDir.GetFiles("*.json"))
        {
            // The comparison is case-sensitive, and Replace rewrites every ".json" occurrence in
            // the name, not just the extension.
            if (!sourceNames.Contains(file.Name.Replace(".json", ".sql")))
                file.Delete();
        }
    }

    /// <summary>
    /// Runs the generator for each file one after another. Any fileType other than "Case" uses the
    /// activities generator.
    /// </summary>
    private async Task<int> ProcessDocumentationFiles(IEnumerable<FileInfo> files, string fileType, string outputDir, string tenantName)
    {
        var errorCount = 0;
        foreach (var fileInfo in files)
        {
            AddLog($"Checking documentation for {fileType}: {fileInfo.Name}");
            // Rendering before the awaited generator call lets the "Checking" line appear while
            // that file is being processed.
            await InvokeAsync(StateHasChanged);

            CreateJsonResult result;
            if (fileType == "Case")
            {
                result = await JsonDocumentationGenerator.CreateCaseJson(
                    fileInfo.FullName, outputDir, tenantName, "DataDesigner", "datadesigner@vendor.example");
            }
            else
            {
                result = await JsonDocumentationGenerator.CreateActivitiesJson(
                    fileInfo.FullName, outputDir, tenantName, "DataDesigner", "datadesigner@vendor.example");
            }

            // Only Error results are counted. A result value not listed here is neither logged nor
            // counted.
            switch (result.Result)
            {
                case JsonResultEnum.Success:
                    AddLog($"Updated documentation for {fileType}: {fileInfo.Name}");
                    break;
                case JsonResultEnum.NoChangesNeeded:
                    AddLog($"No changes needed, {fileType}: {fileInfo.Name}");
                    break;
                case JsonResultEnum.Error:
                    AddLog($"ERROR - {fileType}: {fileInfo.Name}");
                    errorCount++;
                    break;
            }

            await InvokeAsync(StateHasChanged);
        }

        return errorCount;
    }

    /// <summary>
    /// Sends every project query to the LLM proxy for a review and shows the reply as the log. The
    /// combined queries go to AllQueries.txt and the reply to QualityReport.txt, both in the build
    /// directory.
    /// </summary>
    private async Task QualityCheck()
    {
        if (!CanBuild)
            return;

        StartBuildState(push: false);

        // Yield to let the Blazor renderer flush the "building" state to the browser
        await Task.Yield();

        try
        {
            var project = ProjectState.ActiveProject;
            if (project == null)
                return;

            var transformProject = project.GetTransformProject();
            if (transformProject == null)
            {
                AddLog("ERROR: Could not load project configuration.");
                _buildSuccess = false;
                return;
            }

            if (string.IsNullOrEmpty(transformProject.DataSourceName))
            {
                AddLog("ERROR: No data source configured for this project.");
                _buildSuccess = false;
                return;
            }

            // Collect all queries
            var queriesText = CollectAllQueries(project);

            // Save queries to file
            var allQueriesPath = Path.Combine(project.BuildDirectory.FullName, "AllQueries.txt");
            // The query dump is written before any license or LLM check, so it exists even when
            // the check stops early.
            File.WriteAllText(allQueriesPath, queriesText);

            // Load quality instructions
            var qualityInstructions = LoadQualityInstructions(project);

            // Initialize LLM
            var llmService = await InitializeLlmServiceAsync();
            // InitializeLlmServiceAsync has already logged why and marked the run complete.
            if (llmService == null)
                return;

            // Build connector and prompt
            var dbConnector = project.GetConnector(transformProject);
            if (dbConnector == null)
            {
                AddLog("ERROR: No data source configured for this project.");
                _buildSuccess = false;
                return;
            }
            var copilotPrompt = BuildQualityPrompt(dbConnector);

            // Build messages
            var messages = BuildQualityMessages(dbConnector, queriesText, qualityInstructions, copilotPrompt);

            // Send request
            await SendQualityRequest(llmService, messages, project);
        }
        catch (Exception ex)
        {
            AddLog($"ERROR: {ex.Message}");
            _errorLines.Add(ex.Message);
            _buildSuccess = false;
            Log.Error(ex, "Quality check failed");
        }
        finally
        {
            FinishBuildState(push: false);
            await InvokeAsync(StateHasChanged);
        }
    }

    private static string CollectAllQueries(ProjectHelper project)
    {
        var sb = new StringBuilder();

        foreach (var file in project.GetCaseAttributeFiles("*.sql"))
        {
            sb.AppendLine($"This is query {file.Name}:");
            sb.AppendLine(File.ReadAllText(file.FullName));
            sb.AppendLine();
        }

        foreach (var file in project.GetActivityFiles("*.sql"))
        {
            sb.AppendLine($"This is query {file.Name}:");
            sb.AppendLine(File.ReadAllText(file.FullName));
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// A missing instructions file yields an empty string, which BuildQualityMessages treats as "no
    /// extra instructions".
    /// </summary>
    private string LoadQualityInstructions(ProjectHelper project)
    {
        var qualityInstructionsFile = project.GetCopilotQualityInstructionsFile();

        if (qualityInstructionsFile.Exists)
            return File.ReadAllText(qualityInstructionsFile.FullName);

        return "";
    }


    /// <summary>
    /// Returns null when no license key is available or the proxy lists no models. In both cases it
    /// logs the reason, marks the run as failed and complete, and renders.
    /// </summary>
    private async Task<LLMService?> InitializeLlmServiceAsync()
    {
        var currentLicense = LicenseHelper.GetCurrentLicense();
        if (currentLicense == null || string.IsNullOrEmpty(currentLicense.Key()))
        {
            AddLog("No valid license found. A valdetor license is required for quality checks.");
            _buildSuccess = false;
            _buildComplete = true;
            await InvokeAsync(StateHasChanged);
            return null;
        }

        // The license key authenticates against the proxy, and each request may take up to two
        // minutes.
        var configuration = new LLMConfigurationBuilder()
            .AddValdetorProxy(currentLicense.Key(), null)
            .WithTimeout(TimeSpan.FromMinutes(2))
            .Build();
        var llmService = new LLMService(configuration);
        var models = (await llmService.DiscoverModelsAsync("valdetor-proxy")).ToList();

        if (!models.Any())
        {
            AddLog("No LLM models available from valdetor proxy. Please check your license.");
            _buildSuccess = false;
            _buildComplete = true;
            await InvokeAsync(StateHasChanged);
            return null;
        }

        return llmService;
    }

    /// <summary>
    /// Assembles the final user prompt. Only SQLite connectors get the index section in front of
    /// the fixed review requests.
    /// </summary>
    private string BuildQualityPrompt(ValdetorTransformConnectorBase connector)
    {
        var copilotPrompt = new StringBuilder();

        if (connector is ValdetorSQLiteConnector)
        {
            AppendSqliteIndexInfo(connector, copilotPrompt);
        }

        copilotPrompt.AppendLine("Recommend any query optimizations that will improve performance.");
        copilotPrompt.AppendLine("Spell check words.");
        copilotPrompt.AppendLine("Only tell me things that look wrong or could be improved and please be brief.");
        copilotPrompt.AppendLine("Please specify which query file has the issue and try your best to point to the exact part of the query.");

        return copilotPrompt.ToString();
    }

    /// <summary>
    /// Lists the database's existing index definitions from sqlite_master so the model can judge
    /// what is already indexed. Rows with an empty definition are skipped.
    /// </summary>
    private void AppendSqliteIndexInfo(ValdetorTransformConnectorBase connector, StringBuilder sb)
    {
        try
        {
            var sql = "SELECT [sql] AS [IndexDefinition] FROM [sqlite_master] WHERE [type] = 'index'";
            var indexes = connector.ExecuteToDataTable(sql, 1000);

            if (indexes != null && indexes.Rows.Count > 0)
            {
                sb.AppendLine("Database indexes:");
                foreach (System.Data.DataRow row in indexes.Rows)
                {
                    var indexDef = row["IndexDefinition"]?.ToString();
                    if (!string.IsNullOrEmpty(indexDef))
                    {
                        sb.AppendLine(indexDef);
                    }
                }
                sb.AppendLine();
            }
            // The index request is appended even when no index rows came back. If the query throws
            // InvalidOperationException, both the list and this request are left out.
            sb.AppendLine("Recommend any indexes that will improve performance and write the SQL to create them.");
        }
        catch (InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// Orders the conversation: the connector's LLM instructions go in as the system message, then
    /// the queries, then the optional user instructions, then the prompt. The two progress renders
    /// are queued without being awaited.
    /// </summary>
    private List<LLMMessage> BuildQualityMessages(ValdetorTransformConnectorBase connector, string queriesText, string qualityInstructions, string prompt)
    {
        AddLog("Please wait while your queries are checked for quality and recommendations.");
        InvokeAsync(StateHasChanged);

        // The tip uses IsNullOrWhiteSpace but the message below uses IsNullOrEmpty.
        // Whitespace-only instructions therefore show the tip and are still sent as a message.
        if (string.IsNullOrWhiteSpace(qualityInstructions))
        {
            AddLog("TIP: You can add extra instructions for quality checks in QualityInstructions.txt in the Copilot directory.");
            InvokeAsync(StateHasChanged);
        }

        var messages = new List<LLMMessage>
        {
            new LLMMessage
            {
                Role = LLMMessageRole.System,
                Content = connector.GetLlmInstructions()
            },
            new LLMMessage
            {
                Role = LLMMessageRole.User,
                Content = queriesText
            }
        };

        if (!string.IsNullOrEmpty(qualityInstructions))
        {
            messages.Add(new LLMMessage
            {
                Role = LLMMessageRole.User,
                Content = qualityInstructions
            });
        }

        messages.Add(new LLMMessage
        {
            Role = LLMMessageRole.User,
            Content = prompt
        });

        return messages;
    }

    /// <summary>
    /// Asks the proxy for its models again and picks the first whose id contains the fixed
    /// substring, otherwise the first listed. If the list is empty, First throws, and the exception
    /// is caught and logged by QualityCheck.
    /// </summary>
    private async Task SendQualityRequest(LLMService llmService, List<LLMMessage> messages, ProjectHelper project)
    {
        var models = (await llmService.DiscoverModelsAsync("valdetor-proxy")).ToList();
        var model = models.FirstOrDefault(m => m.ModelId.Contains("gpt-4o")) ?? models.First();

        var request = new LLMRequest
        {
            ModelId = model.ModelId,
            Messages = messages
        };

        var response = await llmService.SendAsync(request);

        if (string.IsNullOrWhiteSpace(response.Content))
        {
            AddLog("No response from LLM service. Please try again later.");
            _buildSuccess = false;
        }
        else
        {
            // On a reply, the progress lines are cleared so the log holds only the report.
            _logLines.Clear();
            AddLog("Quality report:");
            AddLog("");
            AddLog(response.Content);

            var qualityReportPath = Path.Combine(project.BuildDirectory.FullName, "QualityReport.txt");
            // The saved copy uses "\n" line breaks and repeats the heading shown in the log.
            File.WriteAllText(qualityReportPath, "Quality report:\n\n" + response.Content);
            _buildSuccess = true;
        }
    }

    /// <summary>
    /// Renders synchronously so the busy state is queued before ExecuteBuild and the other
    /// operations yield. _buildSuccess is not reset here; clearing _buildComplete hides the
    /// previous result until the run sets it again.
    /// </summary>
    private void StartBuildState(bool push)
    {
        _isBuilding = true;
        _isPushing = push;
        _buildComplete = false;
        _logLines.Clear();
        _errorLines.Clear();
        _shouldScroll = false;
        StateHasChanged();
    }

    /// <summary>
    /// Only clears the busy flag and marks completion; callers render afterwards.
    /// </summary>
    private void FinishBuildState(bool push)
    {
        _isBuilding = false;
        _isPushing = push;
        _buildComplete = true;
    }

    /// <summary>
    /// Every message goes through here, so any new line triggers a scroll on the next render; it
    /// does not render by itself.
    /// </summary>
    private void AddLog(string message)
    {
        _logLines.Add(message);
        _shouldScroll = true;
    }

    /// <summary>
    /// The dialog never changes IsOpen itself; the parent must close it in response to OnClose.
    /// </summary>
    private async Task Close()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Hosts the body and footer fragments inside the shared MddDialog shell. The sequence numbers
    /// 0 to 67 are each used once across the three render methods.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Build Project");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[90vw] tw-max-w-[1200px]");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderBody);
        builder.AddComponentParameter(37, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3 tw-h-[70vh] tw-overflow-hidden");

        // The error panel shows only after a failed run that recorded at least one error line.
        if (_buildComplete && !_buildSuccess && _errorLines.Count > 0)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-bg-red-950 tw-border tw-border-red-700 tw-rounded tw-p-3 tw-shrink-0");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-text-red-400 tw-font-semibold tw-text-sm tw-mb-2");
            builder.AddMarkupContent(12, "Build failed with ");
            builder.AddContent(13, _errorLines.Count);
            builder.AddMarkupContent(14, " error(s):");
            builder.CloseElement();

            foreach (var error in _errorLines)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-text-red-300 tw-text-sm tw-mb-1 tw-break-words");
                builder.AddContent(17, error);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "tw-bg-neutral-950 tw-border tw-border-neutral-700 tw-rounded tw-p-3 tw-flex-1 tw-min-h-0 tw-overflow-auto tw-font-mono tw-text-sm");
        builder.AddAttribute(20, "data-build-log");
        builder.AddElementReferenceCapture(21, value => _logContainer = value);

        // The hint appears only before the first run or after a run that logged nothing.
        if (_logLines.Count == 0 && !_isBuilding)
        {
            builder.AddMarkupContent(22, "<span class=\"tw-text-neutral-500\">Click Build or Build & Push to start...</span>");
        }

        foreach (var line in _logLines)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", GetLogLineClass(line) + " tw-break-words");
            builder.AddContent(25, line);
            builder.CloseElement();
        }

        if (_isBuilding)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "tw-flex tw-items-center tw-gap-2 tw-text-neutral-400");
            builder.OpenComponent<MddProgressRing>(28);
            builder.AddComponentParameter(29, "Size", 12);
            builder.AddComponentParameter(30, "CssClass", "tw-text-accent");
            builder.CloseComponent();
            builder.AddMarkupContent(31, " ");
            builder.OpenElement(32, "span");
            builder.AddContent(33, _isPushing ? "Building & Pushing..." : "Building...");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The closing status line depends only on _buildSuccess, so it uses the same build wording
        // for documentation and quality-check runs.
        if (_buildComplete)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "tw-text-sm " + (_buildSuccess ? "tw-text-green-400" : "tw-text-red-400"));
            builder.AddContent(36, _buildSuccess ? "Build completed successfully." : "Build failed. See errors above.");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Picks the text colour from the line's prefix, ignoring case. "ERROR: x" and "Error in ..."
    /// are red, "OK" and "SUCCESS..." lines are green, and everything else, including "WARNING:",
    /// is grey.
    /// </summary>
    private static string GetLogLineClass(string line)
    {
        if (line.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase))
            return "tw-text-red-400 tw-font-semibold";

        if (line.StartsWith("OK", StringComparison.OrdinalIgnoreCase) || line.StartsWith("SUCCESS", StringComparison.OrdinalIgnoreCase))
            return "tw-text-green-400";

        return "tw-text-neutral-400";
    }

    /// <summary>
    /// The footer has three states. While a run is in progress, a single disabled button shows its
    /// label. Before any run, Cancel, Build &amp; Push and Build are shown. After a run, only Close
    /// is shown, until OnParametersSet with IsOpen true resets the state.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tw-flex tw-items-center tw-justify-between tw-w-full");
        builder.AddMarkupContent(40, "<div class=\"tw-flex tw-items-center tw-gap-2\"></div>");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "tw-flex tw-items-center tw-gap-2");

        if (!_isBuilding)
        {
            builder.OpenComponent<MddButton>(43);
            builder.AddComponentParameter(44, "Appearance", MddButtonAppearance.Neutral);
            builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(46, "ChildContent", (RenderFragment)(content => content.AddContent(47, _buildComplete ? "Close" : "Cancel")));
            builder.CloseComponent();

            if (!_buildComplete)
            {
                builder.OpenComponent<MddButton>(48);
                builder.AddComponentParameter(49, "Appearance", MddButtonAppearance.Neutral);
                builder.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create(this, BuildAndPush));
                builder.AddComponentParameter(51, "Disabled", !CanBuild);
                builder.AddComponentParameter(52, "IconStart", (RenderFragment)(icon => icon.AddMarkupContent(53, "<i class=\"fas fa-upload tw-text-xs\"></i>")));
                builder.AddComponentParameter(54, "ChildContent", (RenderFragment)(content => content.AddContent(55, "Build & Push")));
                builder.CloseComponent();

                builder.AddMarkupContent(56, " ");

                builder.OpenComponent<MddButton>(57);
                builder.AddComponentParameter(58, "Appearance", MddButtonAppearance.Accent);
                builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create(this, Build));
                builder.AddComponentParameter(60, "Disabled", !CanBuild);
                builder.AddComponentParameter(61, "ChildContent", (RenderFragment)(content => content.AddContent(62, "Build")));
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenComponent<MddButton>(63);
            builder.AddComponentParameter(64, "Appearance", MddButtonAppearance.Neutral);
            builder.AddComponentParameter(65, "Disabled", true);
            builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(content => content.AddContent(67, _isPushing ? "Pushing..." : "Building...")));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }
}
