/*
 * Builds paths in a shared temp area under the machine-wide application data folder, optionally
 * creating a caller-named subfolder there.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;

namespace valdetor.Engine.IO.Common
{
    public class IOHelper
    {
        public static string GetTempValdetorBasePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor", "Temp");
        }

        public static string GetTempValdetorMyPath(string myPart, bool createDirectory = false)
        {
            var path = System.IO.Path.Combine(GetTempValdetorBasePath(), myPart);
            if (createDirectory)
            {
                // Also creates any missing parent folders, and does nothing if the folder already
                // exists.
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }
}
