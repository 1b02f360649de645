/*
 * Files are deleted only after a probe shows they can be opened with exclusive access.
 * DeleteFileSafely and CleanupFolderSafely both route through DeleteFileIfNotInUse, which uses
 * IsFileInUse as its gate. Both wrappers catch any exception and log it rather than rethrowing, so
 * callers never see a failure.
 */
namespace valdetor.Studio.Helpers;

using System;
using System.IO;
using valdetor.SuperLogging;

public static class FileHelper
{
    public static void DeleteFileSafely(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;
        try
        {
            if (File.Exists(filePath))
            {
                DeleteFileIfNotInUse(filePath);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Couldn't delete the file '" + filePath + "'");
        }
    }
    /// <summary>
    /// The probe opens the file for reading with FileShare.None. Any IOException counts as "in
    /// use", including FileNotFoundException, since it derives from IOException. Other exceptions,
    /// such as UnauthorizedAccessException, are not caught and reach the caller.
    /// </summary>
    public static bool IsFileInUse(string filePath)
    {
        try
        {
            // Attempt to open the file with exclusive access
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // File is not in use
                stream.Close();
            }
            return false;
        }
        catch (IOException)
        {
            // File is in use by another process
            return true;
        }
    }

    /// <summary>
    /// This method catches nothing itself, so an error from the probe or from File.Delete
    /// propagates when it is called outside the two wrappers.
    /// </summary>
    public static void DeleteFileIfNotInUse(string filePath)
    {
        // Check if the file exists
        if (File.Exists(filePath))
        {
            // Check if the file is in use
            if (!IsFileInUse(filePath))
            {
                // Delete the file
                File.Delete(filePath);
                Log.Debug("File deleted successfully.'" + filePath + "'");
            }
            else
            {
                Log.Debug("File is in use by another process. '" + filePath + "'");
            }
        }
        else
        {
            Log.Debug("File does not exist. '" + filePath + "'");
        }
    }

    public static void CleanupFolderSafely(string folderPath, DateTime creationDate)
    {
        if (string.IsNullOrWhiteSpace(folderPath))
            return;
        try
        {
            // Only files directly in the folder are visited; subfolders are not. An exception on
            // one file ends the loop, and the remaining files are skipped.
            foreach (var file in Directory.GetFiles(folderPath))
            {
                FileInfo fileInfo = new FileInfo(file);
                // The cutoff is inclusive and uses local CreationTime. With a creationDate of
                // 10:00, a file created at exactly 10:00 is deleted and one created at 10:01 is
                // kept.
                if (fileInfo.CreationTime <= creationDate)
                {
                    DeleteFileIfNotInUse(file);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while deleting files from '" + folderPath + "'");
        }
    }
}
