using valdetor.Types;
using System;
using System.Linq;

namespace valdetor.Engine.Storage
{
    /// <summary>
    /// Builds storage-relative paths for dataset files. All separators are forward slashes so the
    /// same string works as a blob name and under a local base directory.
    /// </summary>
    public class DatasetStoragePathHelper
    {
        /// <summary>
        /// Compared against the byte format version in ValdetorStorageHelper.GetFileInfo, where 2
        /// and above select the per-project event_log.mzp path.
        /// </summary>
        public const int CurrentDatasetFormatVersion = 3;
        public const string DatasetDirecectory = "datasets";
        /// <summary>
        /// Sits under the flat datasets prefix, so a prefix listing of "datasets" also returns
        /// history files.
        /// </summary>
        public const string DatasetHistoryDirecectory = "datasets/history";

        // ---------------------------------------------------------------
        // Per-project data layout for dataset artifacts.
        //
        // The folder structure:
        //
        //   StudioProjects/
        //     {ProjectId}/
        //       datasets/
        //         {DatasetId}/
        //           event_log.mzp
        //           original.gze
        //           legacy.mz6    (optional - only present when relocated
        //                          from the flat legacy layout)
        //
        // The earlier flat layout is relocated via LegacyArtifactRelocator:
        //   datasets/{DatasetId}.mz6 and datasets/{DatasetId}_original.gze
        //     ->  StudioProjects/{Pid}/datasets/{Did}/...
        // ---------------------------------------------------------------

        /// <summary>
        /// Top-level directory that holds the per-project folders.
        /// </summary>
        public const string ProjectsDirectory = "StudioProjects";

        /// <summary>
        /// Canonical sub-directory name. v2/v3 datasets live inside their owning
        /// project's folder, at StudioProjects/{ProjectId}/datasets/.
        /// </summary>
        public const string DatasetsSubdirectory = "datasets";

        /// <summary>
        /// On-disk filename for the encrypted dataset file within a per-project
        /// dataset folder. Combined with GetEncryptedDatasetFolderPath to give the
        /// fully-qualified blob path.
        /// </summary>
        public const string EncryptedDatasetFilename = "event_log.mzp";

        /// <summary>
        /// On-disk filename for the cleartext GZip-compressed original source file
        /// inside the encrypted dataset folder.
        /// </summary>
        public const string EncryptedOriginalFilename = "original.gze";

        /// <summary>
        /// On-disk filename for a preserved v1 source dataset inside the encrypted
        /// dataset folder: optional. Populated when LegacyArtifactRelocator moves
        /// legacy .mz6 bytes into the per-project folder.
        /// </summary>
        public const string LegacyMz6Filename = "legacy.mz6";

        /// <summary>
        /// The extension must include its leading dot; for example ".mz6" gives
        /// datasets/{DatasetId}.mz6.
        /// </summary>
        public static string GetDatasetFilename(Guid datasetId, string extension)
        {
            return $"{DatasetDirecectory}/{datasetId}{extension}";
        }

        /// <summary>
        /// Each call stamps the current UTC time to the second, so two calls within the same second
        /// for the same dataset produce the same name. For 2024-03-07 09:05:01 UTC the prefix is
        /// "(2024_03_07_09_05_01) ", which ConvertStringToDateTime can parse once the parentheses
        /// are stripped.
        /// </summary>
        public static string GetDatasetHistoryFilename(Guid datasetId, string extension)
        {
            DateTime now = DateTime.UtcNow;

            return $"{DatasetHistoryDirecectory}/({now.Year}_{now.Month:00}_{now.Day:00}_{now.Hour:00}_{now.Minute:00}_{now.Second:00}) {datasetId}{extension}";
        }

        /// <summary>
        /// This is the flat-layout original path. The per-project equivalent is
        /// GetEncryptedDatasetOriginalPath.
        /// </summary>
        public static string GetOriginalFilenameEncrypted(Guid datasetId)
        {
            return $"{DatasetDirecectory}/{datasetId}_original.gze";
        }

        /// <summary>
        /// Path helper for the LEGACY (v1) .mz6 single-file format. Used to
        /// locate pre-v2 datasets.
        /// </summary>
        public static string GetLegacyDatasetPath(Guid datasetId)
        {
            return GetDatasetFilename(datasetId, ".mz6");
        }

        // ---------------------------------------------------------------
        // Per-project v2/v3 equivalents - read+write these in all NEW code paths.
        // ---------------------------------------------------------------

        /// <summary>
        /// Folder containing all artifacts for one encrypted v2/v3 dataset:
        /// encrypted .mzp event log + optional cleartext original.gze.
        /// Example: StudioProjects/{ProjectId}/datasets/{DatasetId}/
        /// </summary>
        public static string GetEncryptedDatasetFolderPath(Guid projectId, Guid datasetId)
        {
            // The Guid default "D" format is lowercase and hyphenated, so the folder names are
            // stable across calls.
            return $"{ProjectsDirectory}/{projectId}/{DatasetsSubdirectory}/{datasetId}";
        }

        public static string GetEncryptedDatasetPath(Guid projectId, Guid datasetId)
        {
            return GetEncryptedDatasetFolderPath(projectId, datasetId) + "/" + EncryptedDatasetFilename;
        }

        public static string GetEncryptedDatasetOriginalPath(Guid projectId, Guid datasetId)
        {
            return GetEncryptedDatasetFolderPath(projectId, datasetId) + "/" + EncryptedOriginalFilename;
        }

        /// <summary>
        /// Optional preserved v1 source bytes inside the per-project encrypted
        /// dataset folder. Populated by LegacyArtifactRelocator.
        /// </summary>
        public static string GetEncryptedDatasetLegacyMz6Path(Guid projectId, Guid datasetId)
        {
            return GetEncryptedDatasetFolderPath(projectId, datasetId) + "/" + LegacyMz6Filename;
        }
    }
}
