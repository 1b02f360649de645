using System.IO.Compression;
using System.Text;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Helpers;

namespace valdetor.Tests.StudioApi;

/// <summary>
/// ExportDataService (119) as the web site registers it (125's StartupHelpers.ConfigureServices):
/// the bytes and file name of each export reach the download function of its script module.
/// </summary>
public class ExportDataServiceTests : BunitContext
{
    private readonly string dir = Directory.CreateTempSubdirectory("wGexport").FullName;
    private readonly BunitJSModuleInterop module;

    public ExportDataServiceTests()
    {
        StartupHelpers.ConfigureServices(Services, new ConfigurationBuilder().Build());
        module = JSInterop.SetupModule("./_content/valdetor/Studio.ExportData/js/exportDataService.js");
        module.SetupVoid("downloadExportFile", _ => true).SetVoidResult();
    }

    protected override void Dispose(bool disposing)
    {
        if (Directory.Exists(dir))
        {
            Directory.Delete(dir, true);
        }
        base.Dispose(disposing);
    }

    private (string Name, byte[] Bytes)[] Downloads() => module.Invocations["downloadExportFile"]
        .Select(i => ((string)i.Arguments[0]!, ((MemoryStream)((DotNetStreamReference)i.Arguments[1]!).Stream).ToArray()))
        .ToArray();

    private static Dictionary<string, string> Unzip(byte[] bytes)
    {
        using var zip = new ZipArchive(new MemoryStream(bytes));
        return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
    }

    [Fact]
    public async Task AFileIsHandedToTheBrowserZippedUnderItsNameWithZipAdded()
    {
        var file = new FileInfo(Path.Combine(dir, "report.csv"));
        File.WriteAllText(file.FullName, "Case,Activity\nA1,Create\n");

        await using var scope = Services.CreateAsyncScope();
        await scope.ServiceProvider.GetRequiredService<ExportDataService>().DownloadFileAsZipAsync(file);

        var (name, bytes) = Assert.Single(Downloads());
        Assert.Equal("report.csv.zip", name);
        Assert.Equal(new Dictionary<string, string> { ["report.csv"] = "Case,Activity\nA1,Create\n" }, Unzip(bytes));
    }

    [Fact]
    public async Task AFolderIsZippedWithoutItsSubfoldersAndNothingIsDownloadedForEmptyOrMissingData()
    {
        // One circuit's scope, as the web site has; its interop is disposed asynchronously with it.
        await using var scope = Services.CreateAsyncScope();
        var service = scope.ServiceProvider.GetRequiredService<ExportDataService>();
        var folder = Directory.CreateDirectory(Path.Combine(dir, "logs"));
        File.WriteAllText(Path.Combine(folder.FullName, "a.txt"), "one");
        File.WriteAllText(Path.Combine(folder.CreateSubdirectory("old").FullName, "b.txt"), "two");

        await service.DownloadFolderAsync(folder);
        await service.DownloadFolderAsync(Directory.CreateDirectory(Path.Combine(dir, "empty")));
        await service.Download((byte[])null!, "none.bin");
        await service.Download(Encoding.UTF8.GetBytes("é"), "accent.txt");
        await Assert.ThrowsAsync<FileNotFoundException>(() => service.DownloadFileAsync(new FileInfo(Path.Combine(dir, "gone.csv"))));

        var downloads = Downloads();
        Assert.Equal(["logs.zip", "accent.txt"], downloads.Select(d => d.Name));
        Assert.Equal(new Dictionary<string, string> { ["a.txt"] = "one" }, Unzip(downloads[0].Bytes));
        Assert.Equal(new byte[] { 0xC3, 0xA9 }, downloads[1].Bytes);
    }
}
