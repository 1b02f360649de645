using System;
using System.IO;
using System.Linq;

namespace valdetor.Engine.Helpers
{
    public static class FileNameHelper
    {
        /// <summary>
        /// Read once per process; the set of characters comes from the platform, so results can
        /// differ between operating systems.
        /// </summary>
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars();

        /// <summary>
        /// Sanitizes a filename by removing or replacing invalid characters
        /// </summary>
        /// <param name="fileName">The original filename to sanitize</param>
        /// <returns>A filesystem-safe filename</returns>
        public static string SanitizeFileName(string fileName)
        {
            // Null or all-whitespace input gives an empty string, which IsValidFileName rejects.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            // Replace invalid characters with underscores
            string sanitized = fileName;
            foreach (char invalidChar in InvalidFileNameChars)
            {
                sanitized = sanitized.Replace(invalidChar, '_');
            }

            // Trimming comes after replacement, so whitespace next to a replaced character stays;
            // "a/ " becomes "a_".
            sanitized = sanitized.Trim();

            // Ensure the filename isn't too long (Windows has a 255 character limit)
            if (sanitized.Length > 255)
            {
                // Cuts at 255 UTF-16 chars, which can split a surrogate pair.
                sanitized = sanitized.Substring(0, 255);
            }

            return sanitized;
        }

        /// <summary>
        /// Checks if a filename is valid for filesystem usage
        /// </summary>
        /// <param name="fileName">The filename to validate</param>
        /// <returns>True if the filename is valid</returns>
        public static bool IsValidFileName(string fileName)
        {
            // Null or whitespace-only names are rejected before the character scan.
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // Check for invalid characters
            if (fileName.Any(c => InvalidFileNameChars.Contains(c)))
                return false;

            // Check length
            if (fileName.Trim().Length == 0 || fileName.Length > 255)
                return false;

            return true;
        }
    }
}
