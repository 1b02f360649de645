/*
 * Checks an uploaded byte array as a dashboard zip and reports the outcome as a result record, so
 * expected problems never surface as exceptions. Validate rejects empty input, then unreadable
 * zips, then any entry path containing '..', and finally requires an index.html entry at the
 * archive root. It returns the first failure it finds.
 */
namespace valdetor.SolutionIO.Helpers;

using System.IO.Compression;

public record AiDashboardZipValidationResult
{
    public required bool IsValid { get; init; }
    public string? ErrorCode { get; init; }
    public string? Message { get; init; }

    public static AiDashboardZipValidationResult Success()
        => new() { IsValid = true };

    public static AiDashboardZipValidationResult Failure(string errorCode, string message)
        => new() { IsValid = false, ErrorCode = errorCode, Message = message };
}

public static class AiDashboardZipValidator
{
    private const string RequiredEntryName = "index.html";

    /// <summary>
    /// Because the '..' scan runs before the index.html lookup, a zip with both problems reports
    /// PATH_TRAVERSAL. Opening exceptions other than InvalidDataException are not caught here.
    /// </summary>
    public static AiDashboardZipValidationResult Validate(byte[] zipBytes)
    {
        if (zipBytes == null || zipBytes.Length == 0)
        {
            return AiDashboardZipValidationResult.Failure("EMPTY_FILE", "The uploaded file is empty.");
        }

        ZipArchive archive;
        try
        {
            archive = new ZipArchive(new MemoryStream(zipBytes, writable: false), ZipArchiveMode.Read);
        }
        catch (InvalidDataException)
        {
            return AiDashboardZipValidationResult.Failure("INVALID_ZIP", "The uploaded file is not a valid zip archive.");
        }

        using (archive)
        {
            foreach (var entry in archive.Entries)
            {
                // Any two consecutive dots count, so 'img/a..png' fails just as '../x' does.
                if (entry.FullName.Contains("..", System.StringComparison.Ordinal))
                {
                    return AiDashboardZipValidationResult.Failure(
                        "PATH_TRAVERSAL",
                        $"Zip entry '{entry.FullName}' contains '..' which is not allowed.");
                }
            }

            // Only a root entry named exactly 'index.html' matches, so a zip holding only
            // 'site/index.html' fails.
            var indexHtmlEntry = archive.GetEntry(RequiredEntryName);
            if (indexHtmlEntry == null)
            {
                return AiDashboardZipValidationResult.Failure(
                    "MISSING_INDEX_HTML",
                    $"The zip must contain an '{RequiredEntryName}' entry at the root.");
            }
        }

        return AiDashboardZipValidationResult.Success();
    }
}
