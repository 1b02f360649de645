using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Api.Dto.ReportPackages
{
    /// <summary>
    /// Result of a report package upload or delete. Package is set on a successful upload;
    /// ErrorCode (e.g. "INVALID_ZIP", "NO_ENTRY_POINT") and ErrorMessage only on failure.
    /// </summary>
    public class ReportPackageUploadResult
    {
        public bool IsSuccess { get; set; }
        public TblReportPackage? Package { get; set; }
        public string? ErrorCode { get; set; }
        public string? ErrorMessage { get; set; }

        public static ReportPackageUploadResult Success(TblReportPackage? package) => new() { IsSuccess = true, Package = package };

        public static ReportPackageUploadResult Failure(string code, string error) => new() { IsSuccess = false, ErrorCode = code, ErrorMessage = error };
    }
}
