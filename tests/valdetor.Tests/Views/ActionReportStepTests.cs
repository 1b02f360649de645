using System.IO.Compression;
using System.Text.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Stubs.OpenAiCompatible;
using valdetor.ActionViews.Steps;
using valdetor.ActionViews.Steps.Email.AiIntelligenceReport;
using valdetor.ActionViews.Steps.GrcReport;
using valdetor.ActionViews.Steps.Report;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Helpers;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Calculators.SingleValue;
using valdetor.Engine.Model;
using valdetor.Engine.Storage;
using valdetor.Engine.Types;
using valdetor.Shared.Services;
using valdetor.Studio.ActionSteps.AIReports.Grc;
using valdetor.Studio.CoPilot.Services;
using valdetor.Studio.Helpers;
using valdetor.Tests.Actions;
using valdetor.Tests.Database;

namespace valdetor.Tests.Views;

/// <summary>
/// The three report steps of 062: each editor inside its wrapper as the actions dialog hosts it, and
/// each step as the runner builds it by name, run on a small log stored as a dataset of a project.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class ActionReportStepTests : BunitContext
{
    private readonly SqliteTestDatabase db = new();
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-reports-").FullName;
    private readonly List<string> shownErrors = new();

    public ActionReportStepTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, dir);
        var messages = new MessageService(NullLogger<MessageService>.Instance) { OnShowErrors = x => shownErrors.AddRange(x) };
        Services.AddSingleton(messages);
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        // Its constructor opens the secret vault; the settings the editor reads come from the database.
        Services.AddSingleton((ServerSettingsHelper)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(ServerSettingsHelper)));
        Services.AddScoped<ICopilotModelService, CopilotModelService>();
        Services.AddLogging();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(dir, true);
    }

    private async Task<(TblTenant Tenant, TblProject Project)> ProjectAsync()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant", new byte[16], new byte[32],
            false, false, false, false, false, 10, 10, false);
        return (tenant, database.Projects.AddProject(tenant.TenantId, "Process", ""));
    }

    private (IRenderedComponent<ActionStepsEditorWrapper> Wrapper, List<ActionStepBase> Saved) Editor<TStep, TEditor>(Guid tenantId, Guid projectId, ActionStepBase? existing = null)
    {
        var saved = new List<ActionStepBase>();
        var wrapper = Render<ActionStepsEditorWrapper>(p => p
            .Add(x => x.CurrentMapper, new ValdetorActionStepViewMapper { ActionStepType = typeof(TStep), EditorType = typeof(TEditor) })
            .Add(x => x.CurrentTenantId, tenantId)
            .Add(x => x.CurrentProjectId, projectId)
            .Add(x => x.ExistingActionStep, existing)
            .Add(x => x.OnSave, s => saved.Add(s)));
        return (wrapper, saved);
    }

    private string Parameters(TblTenant tenant) =>
        JsonSerializer.Serialize(new ExecutionParameters { DbConnectionString = db.ConnectionString, TenantInfo = new TenantInfo { Id = tenant.TenantId, Name = tenant.Name } });

    private static string SavedPath(ActionStepExecuteResult result, string prefix) =>
        result.Notes.Split('\n').Single(l => l.StartsWith(prefix)).Split(" to: ")[1];

    [Fact]
    public async Task The_grc_editor_refuses_a_project_without_datasets_and_saves_the_only_dataset_with_its_language()
    {
        var (tenant, project) = await ProjectAsync();
        var (empty, emptySaved) = Editor<ActionStepGrcReport, ActionStepGrcReportEditor>(tenant.TenantId, project.ProjectId);
        await empty.InvokeAsync(() => empty.Instance.ValidateActionStep());

        var dataset = AddDataset(project.ProjectId);
        var (wrapper, saved) = Editor<ActionStepGrcReport, ActionStepGrcReportEditor>(tenant.TenantId, project.ProjectId,
            new ActionStepGrcReport { Language = "de", IncludeCaseList = true });
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        Assert.Empty(emptySaved);
        Assert.Equal(new[] { "Please select a dataset to analyze." }, shownErrors);
        var step = Assert.IsType<ActionStepGrcReport>(Assert.Single(saved));
        Assert.Equal((dataset.DatasetId, "de", true), (step.DatasetId, step.Language, step.IncludeCaseList));
    }

    [Fact]
    public async Task The_grc_editor_saves_the_dataset_of_its_step_when_another_dataset_has_the_same_name()
    {
        var (tenant, project) = await ProjectAsync();
        foreach (var dataset in new[] { AddDataset(project.ProjectId), AddDataset(project.ProjectId) })
        {
            var (wrapper, saved) = Editor<ActionStepGrcReport, ActionStepGrcReportEditor>(tenant.TenantId, project.ProjectId, new ActionStepGrcReport { DatasetId = dataset.DatasetId });
            await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

            Assert.Equal(dataset.DatasetId, Assert.IsType<ActionStepGrcReport>(Assert.Single(saved)).DatasetId);
        }
    }

    [Fact]
    public async Task The_dashboard_report_editor_saves_its_dashboard_and_addresses_and_its_validator_refuses_a_step_without_them()
    {
        var (tenant, project) = await ProjectAsync();
        var dashboard = AddDashboard(project.ProjectId, null);
        var (wrapper, saved) = Editor<AiIntelligenceReportActionStep, AiIntelligenceReportEditor>(tenant.TenantId, project.ProjectId);
        var editor = wrapper.FindComponent<AiIntelligenceReportEditor>().Instance;
        editor.SelectedDashboardName = "Weekly KPIs";
        editor.ExternalEmailsText = "a@example.test; B@example.test\na@example.test";
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var step = Assert.IsType<AiIntelligenceReportActionStep>(Assert.Single(saved));
        Assert.Equal(("AI Dashboard Report", dashboard.DashboardId), (step.Subject, step.DashboardId));
        Assert.Equal(new[] { "a@example.test", "B@example.test" }, step.ExternalEmails);
        var refused = new AiIntelligenceReportValidator().Validate(new AiIntelligenceReportActionStep { Subject = "", ExternalEmails = new() { "not-an-address" } });
        Assert.Equal(new[] { "Subject is required.", "An AI Dashboard must be selected.", "'not-an-address' is not a valid email address." },
            refused.Errors.Select(e => e.ErrorMessage));
    }

    [Fact]
    public async Task The_dashboard_report_editor_saves_the_dashboard_of_its_step_when_another_dashboard_has_the_same_name()
    {
        var (tenant, project) = await ProjectAsync();
        foreach (var dashboard in new[] { AddDashboard(project.ProjectId, null), AddDashboard(project.ProjectId, null) })
        {
            var (wrapper, saved) = Editor<AiIntelligenceReportActionStep, AiIntelligenceReportEditor>(tenant.TenantId, project.ProjectId,
                new AiIntelligenceReportActionStep { Subject = "Weekly", DashboardId = dashboard.DashboardId, ExternalEmails = new() { "a@example.test" } });
            await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

            Assert.Equal(dashboard.DashboardId, Assert.IsType<AiIntelligenceReportActionStep>(Assert.Single(saved)).DashboardId);
        }
    }

    [Fact]
    public async Task The_auto_report_editor_refuses_a_model_that_is_gone_and_saves_the_chosen_one()
    {
        using var server = new OpenAiCompatibleServer();
        var (tenant, project) = await ProjectAsync();
        AddModel(tenant.TenantId, server.BaseUrl);
        var existing = new ActionStepAIAutoReport
        {
            Subject = "Monthly", SelectedModelId = "retired-model", ExtraSectionInstructions = new[] { new SectionInstruction { Title = "Risks", Instruction = "List the risks." } }
        };
        var (wrapper, saved) = Editor<ActionStepAIAutoReport, ActionStepAIAutoReportEditor>(tenant.TenantId, project.ProjectId, existing);
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());
        Assert.Empty(saved);
        Assert.Equal(new[] { "The selected model is no longer available. Please select a valid model." }, shownErrors);

        wrapper.FindComponent<ActionStepAIAutoReportEditor>().Instance.SelectedModelDisplayName = "GPT-4o";
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        var step = Assert.IsType<ActionStepAIAutoReport>(Assert.Single(saved));
        Assert.Equal(("Monthly", "gpt-4o", "English"), (step.Subject, step.SelectedModelId, step.Language));
        Assert.Equal("Risks", Assert.Single(step.ExtraSectionInstructions).Title);
    }

    [Fact]
    public async Task The_grc_editor_saves_english_when_the_language_choice_is_cleared()
    {
        var (tenant, project) = await ProjectAsync();
        AddDataset(project.ProjectId);
        var (wrapper, saved) = Editor<ActionStepGrcReport, ActionStepGrcReportEditor>(tenant.TenantId, project.ProjectId);
        wrapper.FindComponent<ActionStepGrcReportEditor>().Instance.SelectedLanguage = null;
        await wrapper.InvokeAsync(() => wrapper.Instance.ValidateActionStep());

        Assert.Equal("en", Assert.IsType<ActionStepGrcReport>(Assert.Single(saved)).Language);
    }

    [Fact]
    public async Task The_grc_step_reports_the_violations_of_a_small_logs_control_column_with_its_case_list()
    {
        var (tenant, project) = await ProjectAsync();
        var log = SmallLogs.ThreeCases();
        log.CaseTable.AddColumnLater("Approval Violation", TypeEnum.Boolean, false, SuperColumnType.Data, null, null, "Approval Violation", DisplayFormatEnum.TrueFalse);
        foreach (var row in log.CaseView.Rows)
        {
            row.SetValue("Approval Violation", (string)row.GetValue("CaseId") == "C3");
        }
        var dataset = AddDataset(project.ProjectId);
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, dataset.DatasetId, log, tenant.AesEncryptionKey);
        var actionId = db.AsSystem().Actions.Add(new TblAction { ActionId = Guid.NewGuid(), ProjectId = project.ProjectId, ActionName = "GRC", DateCreated = DateTime.UtcNow });
        var step = ActionStepFactory.Generate("ActionStepGrcReport", JsonSerializer.Serialize(new { DatasetId = dataset.DatasetId, IncludeCaseList = true }));

        var result = await step.Execute(new ValdetorActionData { ActionId = actionId }, Parameters(tenant));

        Assert.False(result.HasError, result.ErrorMessage);
        // One control, broken by one case of three: 33.3 % is above the 20 % band, so Critical.
        Assert.Contains("1 of 1 controls with violations, 1 violations, risk level Critical\n", result.Notes);
        var html = ValdetorStorageHelper.GetTenantStorage().ReadAllText(tenant.Name, SavedPath(result, "Saved report"));
        Assert.Contains("Approval Violation", html);
        Assert.Contains("broken in 1 cases (33.3%)", html);
        Assert.Contains("<td><code>C3</code></td>", html);
        Assert.Contains("Saved case violation list (1 violations)", result.Notes);
    }

    [Fact]
    public async Task The_auto_report_step_asks_the_model_once_a_section_and_reports_the_notebooks_figures()
    {
        using var server = new OpenAiCompatibleServer();
        var (tenant, _) = await ProjectAsync();
        AddModel(tenant.TenantId, server.BaseUrl);
        var investigation = new ValdetorInvestigation("Purchases", SmallLogs.ThreeCases());
        investigation.AddBlock(new CalculatorBlock("Cases", new CalculatorCaseCount()), false);
        investigation.MainNotebook.ExecuteAll();
        var step = new ActionStepAIAutoReport
        {
            Subject = "Purchases this week", Language = "German", HideTableOfContents = true,
            ExtraSectionInstructions = new[] { new SectionInstruction { Title = "Risks", Instruction = "List the risks." } }
        };

        var result = await step.Execute(new ValdetorActionData { ActionId = Guid.NewGuid(), NotebookList = new() { investigation.MainNotebook } }, Parameters(tenant));

        Assert.False(result.HasError, result.ErrorMessage);
        Assert.Equal(2, server.Requests.Count);
        Assert.Contains("Write in German", server.Requests[1].ToJsonString());
        var html = ValdetorStorageHelper.GetTenantStorage().ReadAllText(tenant.Name, SavedPath(result, "Saved report"));
        Assert.Contains("<h2 id=\"section-2\">Risks</h2>", html);
        // The local model echoes the prompt, so the section holds the figure it was given.
        Assert.Contains("<li>Cases: 3</li>", html);
        Assert.Contains("<tr><td>Cases</td><td>3</td></tr>", html);
        Assert.DoesNotContain("Contents", html);
    }

    [Fact]
    public async Task The_dashboard_report_step_stores_the_dashboards_page_and_refuses_to_send_it_to_nobody()
    {
        var (tenant, project) = await ProjectAsync();
        using var package = new MemoryStream();
        using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
        {
            using var writer = new StreamWriter(zip.CreateEntry("index.html").Open());
            writer.Write("<html><body>3 cases late</body></html>");
        }
        var dashboard = AddDashboard(project.ProjectId, package.ToArray());
        var step = new AiIntelligenceReportActionStep { Subject = "KPIs", DashboardId = dashboard.DashboardId, EmailUserIds = new() { Guid.NewGuid() } };

        var result = await step.Execute(new ValdetorActionData { ActionId = Guid.NewGuid(), UserList = new() }, Parameters(tenant));

        Assert.Equal("No recipients with an email address.", result.ErrorMessage);
        var page = ValdetorStorageHelper.GetTenantStorage().ReadAllText(tenant.Name, SavedPath(result, "Saved dashboard report (38 bytes)"));
        Assert.Equal("<html><body>3 cases late</body></html>", page);
    }

    private TblDataset AddDataset(Guid projectId) => db.AsSystem().Datasets.Add(new TblDataset
    {
        DatasetId = Guid.NewGuid(), ProjectId = projectId, DatasetName = "Orders - Enriched", DateCreated = DateTime.UtcNow,
        CaseIdColumnName = "CaseId", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Pipeline"
    });

    private TblDashboard AddDashboard(Guid projectId, byte[]? package) => db.AsSystem().Dashboards.Add(new TblDashboard
    {
        DashboardId = Guid.NewGuid(), ProjectId = projectId, Name = "Weekly KPIs", DateCreated = DateTime.UtcNow, DashboardType = 2, DashboardPackage = package,
        CreatedBy = db.AsSystem().Users.AddUser(Guid.NewGuid(), 1, "Ann", "ann@example.test").UserId
    });

    private void AddModel(Guid tenantId, string baseUrl)
    {
        var provider = db.AsSystem().LlmProviders.Add(new TblLlmProvider
        {
            LlmProviderId = Guid.NewGuid(), TenantId = tenantId, ProviderName = "Local", ProviderType = "OpenAI",
            ApiKey = "local-key", BaseUrl = baseUrl, IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
        });
        db.AsSystem().LlmModels.Add(new TblLlmModel
        {
            LlmModelId = Guid.NewGuid(), LlmProviderId = provider.LlmProviderId, ModelId = "gpt-4o", DisplayName = "GPT-4o",
            ProviderModelName = "gpt-4o", IsActive = true, IsDefault = true, DateCreated = DateTime.UtcNow
        });
    }
}
