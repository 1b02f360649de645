/*
 * Holds a stored file's name, full path, size in bytes and last-modified time.
 */
using System;

namespace valdetor.Engine.Storage
{
    public class FileInformation
    {
        public string FileName { get; set; }

        public string FileFullName { get; set; }

        public long FileSize { get; set; }

        public DateTime LastModified { get; set; }
    }
}
