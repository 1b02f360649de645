/*
 * Collects per-file copy failures as FileError records; the sync helper adds one for each failed
 * copy, and callers check HasErrors and can clear the list to reuse it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dorroNix
{
    public class DirectorySyncErrors
    {
        public List<FileError> Errors { get; } = new List<FileError>();

        public bool HasErrors => Errors.Count > 0; 

        public void ClearErrors()
        {
            this.Errors.Clear();
        }

        internal void AddError(FileInfo sourceFileInfo, FileInfo targetFileInfo, Exception ex)
        {
            var error = new FileError( sourceFileInfo, targetFileInfo, ex);
            Errors.Add( error );
        }
    }
}
