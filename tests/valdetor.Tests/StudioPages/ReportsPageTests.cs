using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.Reports;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The reports page over the services the start registers: it reads a project's stored theatre log, writes the
/// report picked to the tenant's storage, lists it and shows it.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class ReportsPageTests : BunitContext
{
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-reports-").FullName;
    private readonly SqliteTestDatabase db = new();

    public ReportsPageTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        Services.AddScoped<DatasetService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    // Three cases on Friday 1 March 2024: (id, room, case type, check-in hour, surgery and PACU minutes).
    // PACU stays: A 09:05-10:05, C 09:25-10:05, B 10:05-10:35.
    private static SuperLog TheatreLog()
    {
        var log = new SuperLog();
        log.CaseTable.AddColumn("CaseId", TypeEnum.String);
        log.CaseTable.AddColumn("PROCEDURAL_ROOM", TypeEnum.String);
        log.CaseTable.AddColumn("CASE_TYPE", TypeEnum.String);
        log.CaseTable.FinishTableSetup(2);
        log.EventTable.AddColumn("Activity", TypeEnum.String);
        log.EventTable.AddColumn("Time", TypeEnum.DateTime);
        log.EventTable.FinishTableSetup(2);
        log.SetSpecialColumnNames("CaseId", "Time", "Activity", "", "", "");
        foreach (var (id, room, type, start, surgery, pacu) in new[] {
            ("A", "OR1_ROOM", "Elective", 7.0, 60, 60), ("B", "OR1_ROOM", "Emergency", 8.5, 30, 30), ("C", "END1_ROOM", "Elective", 8.0, 20, 40) })
        {
            var caseRow = log.GetNextCase();
            caseRow.SetValue("CaseId", id);
            caseRow.SetValue("PROCEDURAL_ROOM", room);
            caseRow.SetValue("CASE_TYPE", type);
            var time = new DateTime(2024, 3, 1).AddHours(start);
            foreach (var (activity, gap) in new[] { ("Check-in", 0), ("Anaesthesia Start", 20), ("In Room", 10), ("Surgery Start", 10),
                ("Surgery End", surgery), ("Anaesthesia End", 10), ("Out of Room", 10), ("PACU In", 5), ("PACU Out", pacu) })
            {
                var eventRow = log.GetNextEventRowForACase(caseRow);
                eventRow.SetValue("Activity", activity);
                eventRow.SetValue("Time", time = time.AddMinutes(gap));
            }
        }
        log.FinishTables();
        return log;
    }

    private async Task<(IRenderedComponent<ReportsPage> Page, TblDataset Dataset, TblProject Other)> OpenAsync()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant",
            new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        var project = database.Projects.AddProject(tenant.TenantId, "Theatres", "");
        var other = database.Projects.AddProject(tenant.TenantId, "Other", "");
        var dataset = database.Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "Theatre log", DateCreated = DateTime.UtcNow,
            CaseIdColumnName = "CaseId", ActivityColumnName = "Activity", TimeColumnName = "Time", FormatVersion = 3, Source = "Pipeline"
        });
        await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(tenant.Name, project.ProjectId, dataset.DatasetId, TheatreLog(), tenant.AesEncryptionKey);

        var container = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        container.SetProject(new ValdetorProject(tenant.Name) { ProjectId = project.ProjectId, TenantId = tenant.TenantId });
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = container;
        return (Render<ReportsPage>(p => p.AddCascadingValue(state)), dataset, other);
    }

    private static string Generate(IRenderedComponent<ReportsPage> page, Guid datasetId, string reportType, int reportsBefore)
    {
        // Found and changed on the renderer's thread, so a render in between cannot take the handler away.
        page.InvokeAsync(() => page.FindAll("select")[0].Change(datasetId.ToString())).Wait();
        page.InvokeAsync(() => page.FindAll("select")[1].Change(reportType)).Wait();
        page.InvokeAsync(() => page.Find("button").Click()).Wait();
        page.WaitForAssertion(() => Assert.Equal(reportsBefore + 1, page.FindAll("button .fa-file-alt").Count), TimeSpan.FromSeconds(20));
        return page.WaitForElement("iframe", TimeSpan.FromSeconds(5)).GetAttribute("srcdoc")!;
    }

    [Fact]
    public async Task The_page_writes_lists_and_shows_the_pacu_report_and_flow_timeline_of_a_theatre_log()
    {
        var (page, dataset, _) = await OpenAsync();
        Assert.Contains("No reports", page.Markup);

        // Three stays of 60, 30 and 40 minutes; A and C overlap from 09:25.
        var pacu = Generate(page, dataset.DatasetId, "PACU", 0);
        Assert.Contains("<title>Northgate Medical Centre - PACU Capacity Report</title>", pacu);
        Assert.Contains("3 cases | Median stay 40 min | Max concurrent 2", pacu);
        Assert.Contains("<div class=\"value\">56m</div><div class=\"label\">P90 PACU Stay</div>", pacu);

        // Only the theatre room's two cases, A checked in first.
        var timeline = Generate(page, dataset.DatasetId, "OtFlowTimeline", 1);
        Assert.Contains("2 cases | 1 rooms | 1 days", timeline);
        Assert.Contains("<h2>OR1</h2>", timeline);
        Assert.Contains("\"y\":[\"2024-03-01 #1\",\"2024-03-01 #2\"]", timeline);
        Assert.DoesNotContain("END1", timeline);

        Assert.Equal(["OT Flow Timeline", "PACU Capacity Report"], page.FindAll("button .tw-truncate").Select(e => e.TextContent).Order());
    }

    [Fact]
    public async Task A_dataset_of_another_project_is_refused_and_nothing_is_written()
    {
        var (page, _, other) = await OpenAsync();
        var foreign = db.AsSystem().Datasets.Add(new TblDataset
        {
            DatasetId = Guid.NewGuid(), ProjectId = other.ProjectId, DatasetName = "Foreign", DateCreated = DateTime.UtcNow, FormatVersion = 3, Source = "Pipeline"
        });

        page.InvokeAsync(() => page.FindAll("select")[0].Change(foreign.DatasetId.ToString())).Wait();
        page.InvokeAsync(() => page.Find("button").Click()).Wait();

        page.WaitForAssertion(() => Assert.Contains("Could not load dataset", page.Markup));
        Assert.Contains("No reports", page.Markup);
        Assert.False(Directory.Exists(Path.Combine(dir, "storage", "acme", "Reports")));
    }

    [Fact]
    public async Task A_listed_report_whose_file_is_gone_shows_the_placeholder_instead_of_failing()
    {
        var (page, dataset, _) = await OpenAsync();
        Generate(page, dataset.DatasetId, "PACU", 0);
        Generate(page, dataset.DatasetId, "OtFlowTimeline", 1);
        File.Delete(Directory.GetFiles(Path.Combine(dir, "storage"), "PACU_*.html", SearchOption.AllDirectories).Single());

        await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Contains("PACU Capacity Report")).Click());

        page.WaitForAssertion(() => Assert.Contains("Select report", page.Markup));
        Assert.Empty(page.FindAll("iframe"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(dir, true);
    }
}
