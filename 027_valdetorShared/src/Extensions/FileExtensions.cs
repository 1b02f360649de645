/*
 * Looks up a file name's MIME content type from its extension with one shared provider.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace valdetor.Shared.Extensions;

public static class FileExtensions
{
    private static readonly FileExtensionContentTypeProvider Provider = new();

    public static string GetContentType(this string fileName)
    {
        if (!Provider.TryGetContentType(fileName, out var contentType))
        {
            // Unknown extensions get the generic binary type.
            contentType = "application/octet-stream";
        }

        return contentType;
    }
}
