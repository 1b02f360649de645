/*
 * Converts forward-slash storage paths into host file-system paths by swapping each slash for the
 * platform's directory separator.
 */
using System;
using System.IO;
using valdetor.Engine.Storage;

namespace valdetor.Engine.Storage
{
    public class TenantStorageDirectoryHelper
    {
        public static string ConvertToDirectoryPath(string path)
        {
            // On Windows "a/b.txt" becomes "a\b.txt"; on Unix the separator is already '/', so
            // nothing changes.
            return path.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
