/*
 * Takes one manifest entry, finds reports/{PackageId}.zip under the extracted export and reads the
 * whole file into memory. It then passes those bytes, the new project id, the tenant name fixed at
 * construction and the entry's descriptive fields to the bridge.
 */
namespace valdetor.SolutionIO.MCL;

using valdetor.Engine.ConfigurationLanguage.Configuration;

/// <summary>
/// Reads report-package entries from an extracted .mcl tempDir and calls the bridge to
/// create new TblReportPackage rows + extract zips into the new project's storage.
/// </summary>
public class MclReportPackageReader
{
    private IMclReportPackageBridge _bridge;

    private string _tenantName;

    public MclReportPackageReader(IMclReportPackageBridge bridge, string tenantName)
    {
        _bridge = bridge;
        _tenantName = tenantName;
    }

    /// <summary>
    /// Throws if the entry has no Name or its zip is missing. PackageId only builds the path,
    /// matching the name MclProjectWriter gives each zip.
    /// </summary>
    public async Task ImportPackageAsync(ReportPackageConfiguration config, Guid newProjectId, string mclTempDir)
    {
        ArgumentNullException.ThrowIfNull(config.Name, "config.Name");

        string zipPath = Path.Combine(mclTempDir, "reports", $"{config.PackageId}.zip");

        if (!File.Exists(zipPath))
        {
            throw new Exception($"Report package zip not found in MCL: {config.PackageId} ({config.Name})");
        }

        byte[] zipBytes = await File.ReadAllBytesAsync(zipPath);

        // The bridge receives the new project id; the exported PackageId is not passed on.
        await _bridge.ImportFromZipAsync(new MclReportPackageImportArgs
        {
            ProjectId = newProjectId,
            TenantName = _tenantName,
            ZipBytes = zipBytes,
            DisplayName = config.Name,
            Description = config.Description,
            EntryPoint = config.EntryPoint,
            OriginalFilename = config.OriginalFilename,
        });
    }
}
