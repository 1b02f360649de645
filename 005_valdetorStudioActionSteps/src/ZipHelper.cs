/*
 * Compresses a whole directory into a new zip file and reports success as a boolean instead of
 * throwing.
 */
using System;
using System.IO.Compression;

namespace valdetor.Studio.ActionSteps
{
    public class ZipHelper
    {
        public static bool ZipDirectory(string sourceDirectory, string destinationZipFilePath)
        {
            try
            {
                // Create the zip file from the specified directory
                ZipFile.CreateFromDirectory(sourceDirectory, destinationZipFilePath);
                Console.WriteLine("Directory zipped successfully.");
                return true;
            }
            catch (Exception error)
            {
                // Any failure, such as an existing destination file, is printed to the console and
                // returned as false.
                Console.WriteLine("An error occurred: " + error.Message);
                return false;
            }
        }

    }
}
