using System;
using System.IO;

namespace dorroNix
{
    /// <summary>
    /// Used to store file sync errors.  They are gathered up for processing after syncing is complete.
    /// </summary>
    public record FileError(FileInfo SourceFileInfo, FileInfo TargetFileInfo, System.Exception Exception);
}
