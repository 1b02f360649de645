namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage.Configuration;

/// <summary>
/// Converts TblReportPackage rows to ReportPackageConfiguration for inclusion in the .mcl manifest.
/// File bytes themselves are handled by MclProjectWriter + IMclReportPackageBridge.
/// </summary>
public class MclReportPackageWriter
{
    /// <summary>
    /// Copies only the manifest fields. The zip bytes are written separately by MclProjectWriter
    /// under reports/{PackageId}.zip.
    /// </summary>
    public static ReportPackageConfiguration TblReportPackageToConfig(TblReportPackage tblReportPackage)
    {
        return new ReportPackageConfiguration()
        {
            PackageId = tblReportPackage.PackageId,
            Name = tblReportPackage.Name,
            Description = tblReportPackage.Description,
            EntryPoint = tblReportPackage.EntryPoint,
            OriginalFilename = tblReportPackage.OriginalFilename,
        };
    }
}
