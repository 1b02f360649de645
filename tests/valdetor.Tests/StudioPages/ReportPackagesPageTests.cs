using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Actions;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.Shared;
using valdetor.Studio.Shared.Pages.ReportPackages;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Website.Controllers.API;
using valdetor.Tests.Database;

namespace valdetor.Tests.StudioPages;

/// <summary>
/// The report packages page of an administrator over the services the start registers: its upload
/// dialogs, the package they store in the tenant's storage, and the files its viewer frame asks for.
/// </summary>
[Collection("DatasetPipelineStatics")]
public class ReportPackagesPageTests : BunitContext
{
    private readonly string dir = Directory.CreateTempSubdirectory("valdetor-report-packages-").FullName;
    private readonly SqliteTestDatabase db = new();

    public ReportPackagesPageTests()
    {
        ValdetorDatabase.StaticConnectionString = db.ConnectionString;
        ValdetorStorageHelper.Initialize(StorageLocationType.FileStorage, Path.Combine(dir, "storage"));
        Services.AddLogging();
        Services.AddLocalization();
        Services.AddSingleton(new ValdetorDbService(db.AsSystem()));
        Services.AddScoped<ReportPackageService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private async Task<(TblTenant Tenant, TblProject Project)> ProjectAsync()
    {
        var database = db.AsSystem();
        var tenant = await database.Tenants.AddTenantAsync("acme", "acme", "test tenant",
            new byte[16], new byte[32], false, false, false, false, false, 10, 10, false);
        return (tenant, database.Projects.AddProject(tenant.TenantId, "Shipping", ""));
    }

    [Fact]
    public async Task The_upload_html_button_opens_its_dialog_which_stores_the_page_as_a_package_that_the_viewer_shows()
    {
        var database = db.AsSystem();
        var (tenant, project) = await ProjectAsync();
        var container = new SuperApplicationStateContainer(new ValdetorDbService(database), new ActionLogScopedService()) { CurrentTenant = tenant };
        container.SetProject(new ValdetorProject(tenant.Name) { ProjectId = project.ProjectId, TenantId = tenant.TenantId });
        container.SetCurrentUserRole(new TblRole { RoleId = 1, Name = "Administrator", NormalizedName = "ADMINISTRATOR" });
        var state = (ValdetorApplicationState)RuntimeHelpers.GetUninitializedObject(typeof(ValdetorApplicationState));
        state.ApplicationStateContainer = container;
        var cut = Render<ReportPackagesPage>(p => p.AddCascadingValue(state));

        // The dialog is the page's own component, not an element of its name.
        cut.WaitForAssertion(() => Assert.Contains("Upload HTML", cut.Markup));
        await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Contains("Upload HTML")).Click());
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("<html><body>3 of 4 shipped</body></html>", "shipping.html"));
        await cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Submit").Click());

        var src = cut.WaitForElement("iframe", TimeSpan.FromSeconds(10)).GetAttribute("src");
        var package = Assert.Single(await database.ReportPackages.GetByProjectIdAsync(project.ProjectId));
        Assert.Equal(("shipping", "shipping.html", 1), (package.Name, package.EntryPoint, package.FileCount));
        Assert.Equal($"/internal/report-packages/{tenant.TenantId}/{project.ProjectId}/{package.PackageId}/files/shipping.html", src);
        Assert.Equal("<html><body>3 of 4 shipped</body></html>", File.ReadAllText(Path.Combine(dir, "storage", "acme",
            ReportPackageService.GetPackageDirectory(project.ProjectId, package.PackageId), "files", "shipping.html")));
    }

    [Fact]
    public async Task The_viewer_frame_gets_a_packages_files_only_under_its_own_tenant_project_and_package()
    {
        var (tenant, project) = await ProjectAsync();
        var zip = new MemoryStream();
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            foreach (var (name, text) in new[] { ("index.html", "<link href=\"css/site.css\">"), ("css/site.css", "h1{color:teal}") })
            {
                using var writer = new StreamWriter(archive.CreateEntry(name).Open());
                writer.Write(text);
            }
        }
        zip.Position = 0;
        var upload = await Services.GetRequiredService<ReportPackageService>().UploadAsync(project.ProjectId, tenant.Name, zip, "overview.zip", "Overview", null, null, null);
        var packageId = upload.Package!.PackageId;
        var controller = new ReportPackageFilesController(new ValdetorDbService());

        var css = Assert.IsType<FileContentResult>(await controller.GetFile(tenant.TenantId, project.ProjectId, packageId, "css/site.css"));
        Assert.Equal(("text/css", "h1{color:teal}"), (css.ContentType, Encoding.UTF8.GetString(css.FileContents)));
        Assert.IsType<NotFoundResult>(await controller.GetFile(Guid.NewGuid(), project.ProjectId, packageId, "css/site.css"));
        Assert.IsType<NotFoundResult>(await controller.GetFile(tenant.TenantId, project.ProjectId, packageId, "../package.zip"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        db.Dispose();
        Directory.Delete(dir, true);
    }
}
