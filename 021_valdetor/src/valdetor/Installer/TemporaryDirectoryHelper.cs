/*
 * Creates scratch folders under Valdetor in the Windows directory's Temp folder, creating each on
 * demand. Every call to GetWindowsTempNewDir returns a new GUID-named subfolder.
 */
using System;
using System.IO;

namespace valdetor.Installer
{
    public class TemporaryDirectoryHelper
    {
        /// <summary>
        /// This returns the main directory in the windows temp dir
        /// </summary>
        public static string GetValdetorWindowsTempDir()
        {
            var tempDirectoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp", "Valdetor");
            // CreateDirectory does nothing when the folder already exists, so repeated calls
            // succeed.
            Directory.CreateDirectory(tempDirectoryName);
            return tempDirectoryName;
        }

        public static string GetWindowsTempNewDir()
        {
            // A new GUID per call keeps separate callers out of each other's folders.
            var subDirectory = Guid.NewGuid().ToString();
            var fullTempDir = Path.Combine(GetValdetorWindowsTempDir(), subDirectory);
            Directory.CreateDirectory(fullTempDir);

            return fullTempDir;
        }
    }
}
