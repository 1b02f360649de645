using valdetor.Studio.Types;

namespace valdetor.Installer;

/// <summary>
/// Copies the cube image folder out of an offline installation package into the
/// runtime's image folder, and copies the rest of the package without that folder.
/// </summary>
public static class ServerCubeImageCopy
{
    // Each image file is copied to a "<name>.part" sibling in the destination folder and
    // then renamed onto its name, so the destination never holds a partially written file.
    // The offline package itself is never moved or deleted.
    /// <summary>Name of the image folder inside an offline installation package.</summary>
    public const string PackageFolderName = "CubeImage";

    /// <summary>
    /// Any existing file with this suffix in the target folder is overwritten and then deleted by
    /// CopyWhole.
    /// </summary>
    private const string PartSuffix = ".part";

    /// <summary>
    /// Copies the package's image folder files into <paramref name="targetFolder"/>,
    /// overwriting existing files. <paramref name="protectFolder"/> is invoked on the
    /// target folder before the first file is copied.
    /// </summary>
    /// <returns>The number of image files copied (0 when the package has none or
    /// lacks the folder).</returns>
    public static int CopyFromPackage(
        string offlinePackagePath,
        string targetFolder,
        Action<string> protectFolder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(offlinePackagePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetFolder);
        ArgumentNullException.ThrowIfNull(protectFolder);

        // A package built without a cube image simply has nothing to stage.
        string packageImageFolder = Path.Combine(offlinePackagePath, PackageFolderName);
        // Nothing is protected and no target folder is touched when the package has no image
        // folder.
        if (!Directory.Exists(packageImageFolder))
        {
            return 0;
        }

        // This runs before any file is written, so no copied file is ever exposed before the
        // folder is protected.
        protectFolder(targetFolder);

        // Only the top level of the image folder is copied; subfolders inside it are ignored.
        var files = Directory.GetFiles(packageImageFolder);
        var imageFiles = files
            .Where(@file => DesktopCubeImage.IsImageFileName(Path.GetFileName(@file)))
            .ToList();
        // All files are copied: the other files first, the image files last.
        foreach (var file in files.Except(imageFiles).Concat(imageFiles))
        {
            // Files with the same name already in the target are replaced, and target files that
            // are not in the package stay.
            CopyWhole(file, Path.Combine(targetFolder, Path.GetFileName(file)));
        }

        // The count covers only image files, even though the other files are copied as well.
        return imageFiles.Count;
    }

    /// <summary>
    /// Copies every package file and subfolder except the image folder to the
    /// service-side offline package folder, overwriting existing files.
    /// </summary>
    public static void CopyPackageWithoutImage(
        string offlinePackagePath,
        string serviceOfflinePackagePath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(offlinePackagePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(serviceOfflinePackagePath);

        // Files already in the target are overwritten, and files not in the package are left in
        // place.
        Directory.CreateDirectory(serviceOfflinePackagePath);

        foreach (var file in Directory.GetFiles(offlinePackagePath))
        {
            File.Copy(file, Path.Combine(serviceOfflinePackagePath, Path.GetFileName(file)), true);
        }

        foreach (var subFolder in Directory.GetDirectories(offlinePackagePath))
        {
            // The name is compared without case, so a folder named "cubeimage" is also skipped.
            if (!string.Equals(Path.GetFileName(subFolder), PackageFolderName, StringComparison.OrdinalIgnoreCase))
            {
                CopyAll(subFolder, Path.Combine(serviceOfflinePackagePath, Path.GetFileName(subFolder)));
            }
        }
    }

    /// <summary>
    /// Copies the whole tree recursively and overwrites files with the same name.
    /// </summary>
    private static void CopyAll(string source, string target)
    {
        Directory.CreateDirectory(target);

        foreach (var file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }

        foreach (var subFolder in Directory.GetDirectories(source))
        {
            CopyAll(subFolder, Path.Combine(target, Path.GetFileName(subFolder)));
        }
    }

    // Copies the source into "<target>.part", then renames it onto the target name.
    // The ".part" file is removed afterwards, also when the copy or the rename fails.
    private static void CopyWhole(string source, string target)
    {
        string tempTarget = target + PartSuffix;

        try
        {
            File.Copy(source, tempTarget, overwrite: true);
            // The rename is what replaces an existing target, so the target is either the old file
            // or the whole new one.
            File.Move(tempTarget, target, overwrite: true);
        }
        finally
        {
            // After a successful rename this file no longer exists, and File.Delete does not throw
            // for a missing file.
            File.Delete(tempTarget);
        }
    }
}
