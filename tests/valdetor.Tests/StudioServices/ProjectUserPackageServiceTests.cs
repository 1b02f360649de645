using System.IO.Compression;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.Shared.Services;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioServices;

/// <summary>
/// The studio's project, user, report package and notebook services over a SQLite database made
/// from the shipped schema, with the database service opened as the web site's admin paths open
/// it (full permissions) and file storage in a temporary folder.
/// </summary>
[Collection("DatasetPipelineStatics")]
public sealed class ProjectUserPackageServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("valdetor-svc-").FullName;
    private readonly SqliteTestDatabase _db = new();
    private readonly ValdetorDbService _dbService;

    public ProjectUserPackageServiceTests()
    {
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, _dir);
        _dbService = new ValdetorDbService(_db.AsSystem());
    }

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_dir, true);
    }

    private Task<TblTenant> Tenant() => _dbService.Database.Tenants.AddTenantAsync("acme", "Acme", "test tenant", new byte[16], new byte[32],
        false, false, false, false, false, 10, 10, false);

    private ReportPackageService Packages() => new(NullLogger<ReportPackageService>.Instance, _dbService);

    private ProjectService Projects() => new(NullLogger<ProjectService>.Instance, _dbService, Packages());

    private static MemoryStream Zip(params (string Path, string Text)[] files)
    {
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            foreach (var (path, text) in files)
            {
                using var writer = new StreamWriter(zip.CreateEntry(path).Open());
                writer.Write(text);
            }
        }
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public async Task A_created_project_is_listed_with_its_creator_as_owner_and_blank_or_taken_names_are_refused()
    {
        var tenantId = (await Tenant()).TenantId;
        var service = Projects();

        var created = service.CreateProjectWithResult(tenantId, " Orders ", "order to cash", DesktopSeedIdentity.UserId);

        Assert.True(created.Success, created.ErrorMessage);
        var listed = Assert.Single(_dbService.Database.Projects.GetTenantProjects(tenantId), p => p.Name == "Orders");
        Assert.Contains(listed.TblProjectPermissions, p => p.UserId == DesktopSeedIdentity.UserId && p.IsOwner);
        Assert.False(service.CreateProjectWithResult(tenantId, "  ", null, DesktopSeedIdentity.UserId).Success);
        Assert.False(service.CreateProjectWithResult(tenantId, "orders", null, DesktopSeedIdentity.UserId).Success);
        Assert.False(service.UpdateProjectWithResult(created.Project!.ProjectId, "", updatedBy: DesktopSeedIdentity.UserId).Success);
    }

    [Fact]
    public async Task A_created_user_is_listed_and_a_second_user_with_the_same_email_is_refused()
    {
        var service = new UserService(NullLogger<UserService>.Instance, _dbService);

        var created = await service.CreateUser("ana@example.test", "Ana", "Ana", "Lima", "ANALYST");
        var duplicate = await service.CreateUser("ana@example.test", "Ana 2", "Ana", "Lima", "ANALYST");
        var list = await service.GetUsers(null, false, 1, 50, null, "ana@");

        Assert.True(created.IsSuccess, created.ErrorMessage);
        Assert.Equal("DUPLICATE_EMAIL", duplicate.ErrorCode);
        var user = Assert.Single(list.Data!.Users);
        Assert.Equal(created.Data!.UserId, user.UserId);
        Assert.Equal("Analyst", user.RoleName);
    }

    [Fact]
    public async Task The_tenant_list_counts_each_tenants_analysts_and_users_by_role()
    {
        var tenant = await Tenant();
        var db = _dbService.Database;
        db.UserTenants.AddTenantToUser(tenant.TenantId, db.Users.AddUser("Ana", "ana@example.test", "ANALYST", false).UserId);
        db.UserTenants.AddTenantToUser(tenant.TenantId, db.Users.AddUser("Bo", "bo@example.test", "USER", false).UserId);
        db.UserTenants.AddTenantToUser(tenant.TenantId, db.Users.AddUser("Cy", "cy@example.test", "USER", false).UserId);

        var row = Assert.Single(new TenantService(NullLogger<TenantService>.Instance, _dbService, Packages()).GetAllTenants("ACME"));

        Assert.Equal((1, 2, 10, 10), (row.AnalystCount, row.UserCount, row.MaxUserCount, row.MaxAnalysisCount));
    }

    [Fact]
    public async Task An_uploaded_report_package_is_listed_with_its_entry_page_and_its_files_stored()
    {
        var tenant = await Tenant();
        var project = Projects().CreateProjectWithResult(tenant.TenantId, "Reports", "", DesktopSeedIdentity.UserId).Project!;
        var service = Packages();

        var result = await service.UploadAsync(project.ProjectId, tenant.Name,
            Zip(("site/index.html", "<h1>KPIs</h1>"), ("site/app.css", "h1{}")), "kpis.zip", "KPIs", null, null, "Ana");

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var listed = Assert.Single(await service.GetByProjectIdAsync(project.ProjectId));
        Assert.Equal(("KPIs", "site/index.html", 2), (listed.Name, listed.EntryPoint, listed.FileCount));
        var stored = Path.Combine(_dir, tenant.Name.ToLower(), ReportPackageService.GetPackageDirectory(project.ProjectId, listed.PackageId), "files", "site", "index.html");
        Assert.Equal("<h1>KPIs</h1>", File.ReadAllText(stored));
        Assert.Equal(await File.ReadAllBytesAsync(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(stored)))!, "package.zip")),
            await service.CreateZipBytesAsync(listed.PackageId, tenant.Name));
    }

    [Fact]
    public async Task An_exported_project_package_imports_as_a_new_project_with_its_report_packages()
    {
        var tenant = await Tenant();
        var service = Projects();
        var project = service.CreateProjectWithResult(tenant.TenantId, "Orders", "o2c", DesktopSeedIdentity.UserId).Project!;
        await Packages().UploadAsync(project.ProjectId, tenant.Name, Zip(("index.html", "<p>hi</p>")), "r.zip", "Report", null, null, "Ana");
        var file = Path.Combine(_dir, "orders.mpz");

        var exported = await service.ExportProjectAsync(project.ProjectId, file);
        var imported = await service.ImportProjectAsync(file, tenant.TenantId, DesktopSeedIdentity.UserId, 0);

        Assert.True(exported.Success, exported.ErrorMessage);
        Assert.True(imported.Success, imported.ErrorMessage);
        Assert.NotEqual(project.ProjectId, imported.Project!.ProjectId);
        Assert.Equal("Orders 2", imported.Project.Name);
        Assert.Equal("index.html", Assert.Single(await Packages().GetByProjectIdAsync(imported.Project.ProjectId)).EntryPoint);
    }

    [Theory]
    [InlineData("../evil.html", "PATH_TRAVERSAL")]
    [InlineData("run.exe", "DISALLOWED_EXTENSION")]
    [InlineData("notes.txt", "NO_ENTRY_POINT")]
    public async Task A_report_package_that_escapes_its_folder_holds_a_program_or_has_no_page_is_refused(string path, string code)
    {
        var result = await Packages().UploadAsync(Guid.NewGuid(), DesktopSeedIdentity.TenantName, Zip((path, "x")), "p.zip", "P", null, null, null);

        Assert.Equal(code, result.ErrorCode);
    }

    [Fact]
    public async Task An_empty_or_non_html_page_is_refused_and_an_archive_that_is_not_a_zip_too()
    {
        var service = Packages();

        var empty = await service.UploadHtmlAsync(Guid.NewGuid(), "t", new MemoryStream(), "page.html", "P", null, null);
        var text = await service.UploadHtmlAsync(Guid.NewGuid(), "t", new MemoryStream(new byte[] { 65 }), "page.txt", "P", null, null);
        var notZip = await service.UploadAsync(Guid.NewGuid(), "t", new MemoryStream(new byte[] { 1, 2, 3 }), "p.zip", "P", null, null, null);

        Assert.Equal(new[] { "EMPTY_FILE", "DISALLOWED_EXTENSION", "INVALID_ZIP" }, new[] { empty.ErrorCode, text.ErrorCode, notZip.ErrorCode });
    }

    /// <summary>An investigation on a new dataset of a new project, for the notebook tests.</summary>
    private async Task<Guid> NewInvestigation(string projectName)
    {
        var tenantId = (await Tenant()).TenantId;
        var project = Projects().CreateProjectWithResult(tenantId, projectName, "", DesktopSeedIdentity.UserId).Project!;
        var investigationId = Guid.NewGuid();
        _dbService.Database.Investigations.Add(new TblInvestigation
        {
            InvestigationId = investigationId, ProjectId = project.ProjectId, InvestigationName = "I", InvestigationDescription = "",
            DatasetId = _dbService.Database.Datasets.Add(new TblDataset
            {
                DatasetId = Guid.NewGuid(), ProjectId = project.ProjectId, DatasetName = "D", DateCreated = DateTime.UtcNow,
                CaseIdColumnName = "Case", ActivityColumnName = "Activity", TimeColumnName = "Time", Source = "Csv"
            }).DatasetId
        });
        return investigationId;
    }

    [Fact]
    public async Task A_block_inserted_after_another_takes_its_place_in_the_notebook_chain()
    {
        var investigationId = await NewInvestigation("Chain");
        var service = new NotebookService(_dbService, NullLogger<NotebookService>.Instance);

        var notebook = service.CreateNotebook(investigationId, "Analysis", null, null, DesktopSeedIdentity.UserId)!;
        var first = service.CreateBlock(notebook.NotebookId, 1, "FilterA", "A", null, "{}", null, null)!;
        var last = service.CreateBlock(notebook.NotebookId, 1, "FilterC", "C", null, "{}", first.BlockId, null)!;
        var middle = service.CreateBlock(notebook.NotebookId, 1, "FilterB", "B", null, "{}", first.BlockId, null)!;

        var parents = service.GetNotebookBlocks(notebook.NotebookId).ToDictionary(b => b.BlockTitle, b => b.ParentId);
        Assert.Equal(new[] { investigationId, first.BlockId, middle.BlockId }, new[] { parents["A"], parents["B"], parents["C"] });
        Assert.Null(service.CreateNotebook(investigationId, "Analysis", null, null, null));
        Assert.Null(service.CreateBlock(notebook.NotebookId, 1, "FilterD", "D", null, "{}", Guid.NewGuid(), null));
    }

    [Fact]
    public async Task A_repeated_block_in_a_reorder_or_a_move_after_itself_keeps_the_notebook_chain()
    {
        var investigationId = await NewInvestigation("Reorder");
        var notebooks = new NotebookService(_dbService, NullLogger<NotebookService>.Instance);
        var notebook = notebooks.CreateNotebook(investigationId, "Analysis", null, null, DesktopSeedIdentity.UserId)!;
        var a = notebooks.CreateBlock(notebook.NotebookId, 1, "FilterA", "A", null, "{}", null, null)!;
        var b = notebooks.CreateBlock(notebook.NotebookId, 1, "FilterB", "B", null, "{}", a.BlockId, null)!;
        var reorder = new BlockReorderService(_dbService);

        reorder.ReorderBlocks(notebook.NotebookId, new List<Guid> { b.BlockId, a.BlockId, b.BlockId }, null);
        reorder.MoveBlock(a.BlockId, null, a.BlockId, null);

        var parents = notebooks.GetNotebookBlocks(notebook.NotebookId).ToDictionary(x => x.BlockTitle, x => x.ParentId);
        Assert.Equal(new[] { investigationId, b.BlockId }, new[] { parents["B"], parents["A"] });
    }

    [Fact]
    public async Task A_tenant_created_with_a_time_zone_stores_it_as_its_main_time_zone()
    {
        var service = new TenantService(NullLogger<TenantService>.Instance, _dbService, Packages());

        var result = await service.CreateTenant("zoned", "Zoned", "", 10, 10, null, "UTC");

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal("UTC", _dbService.Database.TenantSettings.GetTenantSetting(result.Tenant!.TenantId, "MainTimeZone")?.SettingValue);
    }
}
