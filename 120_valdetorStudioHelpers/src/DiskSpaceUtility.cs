using System;
using System.IO;
using valdetor.SuperLogging;

namespace valdetor.Studio.Helpers;

/// <summary>
/// Utility class for checking disk space on drive containing the website
/// </summary>
public static class DiskSpaceUtility
{
    // Minimum free space - 10 GB
    private const long MIN_FREE_SPACE_BYTES = (long)10 * 1024 * 1024 * 1024;

    // Minimum free space percentage - 10%
    private const double MIN_FREE_SPACE_PERCENT = 10.0;
    /// <summary>
    /// Checks disk space on the website path drive
    /// </summary>
    /// <param name="websitePath">Website path</param>
    /// <returns>True if disk space is low, False otherwise or if the check could not be made</returns>
    public static bool CheckDiskSpace(string websitePath)
    {
        // Every failure returns false, so a caller cannot tell a failed check from enough free
        // space.
        try
        {
            if (string.IsNullOrWhiteSpace(websitePath))
            {
                Log.Error("Website path cannot be null or empty");
                return false;
            }

            if (!Directory.Exists(websitePath))
            {
                try
                {
                    Directory.CreateDirectory(websitePath);
                    Log.Information("Created storage directory: " + websitePath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to create storage directory: " + websitePath);
                    // Just log the error, do not fail startup
                    return false;
                }
            }

            // A relative path has no root, so its drive cannot be found and the check stops here.
            string rootPath = Path.GetPathRoot(websitePath);
            if (string.IsNullOrWhiteSpace(rootPath))
            {
                Log.Error("Website root path does not exist: " + websitePath);
                return false;
            }

            // Check disk space
            DriveInfo driveInfo = new DriveInfo(rootPath);
            if (!driveInfo.IsReady)
            {
                Log.Error("Drive " + driveInfo.Name + " is not ready");
                return false;
            }

            long freeSpace = driveInfo.AvailableFreeSpace;
            long totalSpace = driveInfo.TotalSize;
            // For example, 50 GB free of 1000 GB gives 5%.
            double freePercent = ((double)freeSpace / totalSpace) * 100.0;

            // Either limit alone is enough: the 5% above counts as low despite exceeding 10 GB.
            bool lowDiskSpace = freeSpace < MIN_FREE_SPACE_BYTES || freePercent < MIN_FREE_SPACE_PERCENT;

            Log.Information($"Website path {websitePath} is on drive {driveInfo.Name}: {FormatBytes(freeSpace)} free of {FormatBytes(totalSpace)} ({freePercent:F1}%)");

            if (lowDiskSpace)
            {
                Log.Warning($"WARNING: Low disk space on drive {driveInfo.Name} " +
                                $"where the website is installed at {websitePath}. {FormatBytes(freeSpace)} free " +
                                $"({freePercent:F1}%) of {FormatBytes(totalSpace)}");
            }

            return lowDiskSpace;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error checking disk space for path " + websitePath);
            return false;
        }
    }

    private static string FormatBytes(long bytes)
    {
        string[] Suffix = { "B", "KB", "MB", "GB", "TB", "PB" };
        var i = 0;
        decimal dblBytes = bytes;

        // Rounding lets values just over half a unit move up: 600 bytes shows as 0.6 KB and 1536
        // bytes as 1.5 KB.
        while (Math.Round(dblBytes / 1024) >= 1)
        {
            dblBytes /= 1024;
            i++;
        }

        return $"{dblBytes:n1} {Suffix[i]}";
    }
}
