using valdetor.Installer;
using valdetor.Studio.Types;
using valdetor.SuperLogging;

namespace torvoVan.Helpers
{
    /// <summary>
    /// Puts the cube image an installation names (its CubeImage.txt) into the machine's image folder:
    /// from the package's CubeImage folder when it holds a copy, downloaded otherwise.
    /// </summary>
    public static class CubeImageHelper
    {
        public static async Task PlaceAsync(string sourceDir, IProgress<string>? progress, IProgress<int>? downloadProgress, CancellationToken cancellationToken = default)
        {
            var (image, problem) = DesktopCubeImage.ReadInstalled(sourceDir);
            if (image == null)
            {
                Log.Warning(problem ?? "No cube image named");
                progress?.Report(problem);
                return;
            }

            progress?.Report("Placing the cube image...");
            var result = await image.PlaceAsync(
                DesktopCubeImage.LocalFolder,
                Path.Combine(sourceDir, ServerCubeImageCopy.PackageFolderName),
                async (address, path, cancellationToken) =>
                {
                    if (await DownloadHelper.DownloadFileAsync(address.ToString(), path, downloadProgress, cancellationToken) == null)
                        throw new OperationCanceledException(cancellationToken);
                },
                cancellationToken);

            Log.Information(result);
            progress?.Report(result);
        }
    }
}
