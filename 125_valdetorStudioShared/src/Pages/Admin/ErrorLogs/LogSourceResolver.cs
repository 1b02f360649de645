using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Pages.Admin.ErrorLogs
{
    /// <summary>
    /// View-model for a single selectable log source in the Error Logs viewer.
    /// </summary>
    public class LogSourceInfo
    {
        public LogSource Source { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string DirectoryPath { get; set; } = string.Empty;
        public string FilePattern { get; set; } = string.Empty;
        public bool SupportsJson { get; set; }
        public bool IsAvailable { get; set; }
    }

    /// <summary>
    /// Builds the log source list for the current install variant, and parses
    /// the yyyyMMdd date token from log file names.
    /// </summary>
    public static class LogSourceResolver
    {
        public static List<LogSourceInfo> GetSourcesForCurrentVariant()
        {
            // An empty or whitespace CommonApplicationData would make every Path.Combine below a
            // relative path, so an empty list is returned and no source is shown.
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrWhiteSpace(commonAppData))
                return new List<LogSourceInfo>();

            // Both variants use LogSource.CyraNex and LogSource.DataDesigner, but the Studio
            // directory differs between them, so the same Source value does not mean the same
            // folder on every install.
            var sources = CyraNexStaticInfo.IsDesktop
                ? BuildDesktopSources(commonAppData)
                : BuildEnterpriseSources(commonAppData);

            // Availability is recomputed on every call by probing the disk, so a source whose
            // files appear later shows up as available the next time the list is built.
            foreach (var source in sources)
                source.IsAvailable = HasAnyMatchingFile(source);

            return sources;
        }

        private static List<LogSourceInfo> BuildDesktopSources(string commonAppData)
        {
            var list = new List<LogSourceInfo>();

            // Desktop app host writes two streams under the same parent directory.
            var studioDesktopDir = Path.Combine(commonAppData, "valdetor", "galviZa", "logs");
            list.Add(new LogSourceInfo
            {
                Source = LogSource.CyraNex,
                DisplayName = "valdetor Studio",
                DirectoryPath = Path.Combine(studioDesktopDir, "cyranex"),
                FilePattern = "weblog",
                SupportsJson = true
            });
            list.Add(new LogSourceInfo
            {
                Source = LogSource.GalviZaApp,
                DisplayName = "Desktop App Host",
                DirectoryPath = Path.Combine(studioDesktopDir, "app"),
                FilePattern = "log-galviZa",
                SupportsJson = false
            });

            // Data Designer uses the same directory and pattern in both variants, and unlike most
            // sources it has no "log" subfolder.
            list.Add(new LogSourceInfo
            {
                Source = LogSource.DataDesigner,
                DisplayName = "Data Designer",
                DirectoryPath = Path.Combine(commonAppData, "valdetor", "valdetorDataDesigner"),
                FilePattern = "weblog",
                SupportsJson = true
            });

            list.Add(new LogSourceInfo
            {
                Source = LogSource.ValdetorUpdaterDesktop,
                DisplayName = "Desktop Updater",
                DirectoryPath = Path.Combine(commonAppData, "valdetor", "valdetorUpdaterDesktop", "log"),
                FilePattern = "log-valdetorUpdaterDesktop",
                SupportsJson = false
            });

            list.Add(new LogSourceInfo
            {
                Source = LogSource.ValdetorInstallerDesktop,
                DisplayName = "Desktop Installer",
                DirectoryPath = Path.Combine(commonAppData, "valdetor", "valdetorInstallerDesktop", "log"),
                FilePattern = "log-valdetorInstallerDesktop",
                SupportsJson = false
            });

            list.Add(new LogSourceInfo
            {
                Source = LogSource.TorvoVan,
                DisplayName = "Desktop Setup",
                DirectoryPath = Path.Combine(commonAppData, "valdetor", "torvoVan", "log"),
                FilePattern = "log-torvoVan",
                SupportsJson = false
            });

            return list;
        }

        private static List<LogSourceInfo> BuildEnterpriseSources(string commonAppData)
        {
            return new List<LogSourceInfo>
            {
                new LogSourceInfo
                {
                    Source = LogSource.CyraNex,
                    DisplayName = "valdetor Studio",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "cyraNex"),
                    FilePattern = "weblog",
                    SupportsJson = true
                },
                new LogSourceInfo
                {
                    Source = LogSource.DataDesigner,
                    DisplayName = "Data Designer",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "valdetorDataDesigner"),
                    FilePattern = "weblog",
                    SupportsJson = true
                },
                new LogSourceInfo
                {
                    Source = LogSource.Api,
                    DisplayName = "API",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "valdetorApi", "log"),
                    FilePattern = "log-valdetorApi",
                    SupportsJson = false
                },
                new LogSourceInfo
                {
                    Source = LogSource.SolvoVex,
                    DisplayName = "Studio Service",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "solvoVex", "log"),
                    FilePattern = "log-solvoVex",
                    SupportsJson = false
                },
                new LogSourceInfo
                {
                    Source = LogSource.GalreRex,
                    DisplayName = "Action Runner",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "galreRex", "log"),
                    FilePattern = "log-galreRex",
                    SupportsJson = false
                },
                new LogSourceInfo
                {
                    Source = LogSource.JalleTia,
                    DisplayName = "Dataset Pipelines",
                    DirectoryPath = Path.Combine(commonAppData, "valdetor", "jalleTia", "log"),
                    FilePattern = "log-jalleTia",
                    SupportsJson = false
                }
            };
        }

        private static bool HasAnyMatchingFile(LogSourceInfo source)
        {
            if (!Directory.Exists(source.DirectoryPath))
                return false;

            // The match is a case-insensitive substring test on the file name in the top directory
            // only. For example "weblog" matches "MyWebLog_20260430.json", and files in subfolders
            // are never seen.
            return Directory.EnumerateFiles(source.DirectoryPath)
                .Where(f => Path.GetFileName(f).Contains(source.FilePattern, StringComparison.OrdinalIgnoreCase))
                .Any();
        }

        /// <summary>
        /// Daily-rotated files carry the date right before the extension:
        /// prefix_yyyyMMdd.log. Take the trailing 8 chars before the extension.
        /// </summary>
        /// <remarks>
        /// Two file shapes are in play: <c>foo_20260430.log</c> and
        /// <c>foo_20260430_7900.log</c>. Strip a trailing numeric group that
        /// follows the date first, then take the last 8 chars of what's left as the date.
        /// </remarks>
        public static bool TryParseFileDate(string fileName, out DateOnly date)
        {
            // Every false return leaves date at its default value, so callers must check the
            // result before using date.
            date = default;
            if (string.IsNullOrEmpty(fileName))
                return false;

            var stem = Path.GetFileNameWithoutExtension(fileName);

            var lastUnderscore = stem.LastIndexOf('_');
            // The suffix is removed only when the underscore is not the first character, at
            // least one character follows it, and eight digits come right before it. Without the
            // length check, All would be true for the empty suffix after a trailing underscore,
            // and that underscore would be stripped.
            // Example: "foo_20260430_7900" becomes "foo_20260430".
            if (lastUnderscore > 0 && lastUnderscore < stem.Length - 1 && stem[(lastUnderscore + 1)..].All(char.IsDigit)
                && lastUnderscore >= 8 && stem[(lastUnderscore - 8)..lastUnderscore].All(char.IsDigit))
                stem = stem[..lastUnderscore];

            // This guard is what makes stem[^8..] safe; a shorter stem would throw from the range.
            if (stem.Length < 8)
                return false;

            // The date is always the last 8 characters of the stem, whatever precedes them. For
            // example "foo_20260430" gives "20260430".
            var candidate = stem[^8..];
            // Requiring only digits keeps signs, spaces or separators out of the exact parse.
            if (!candidate.All(char.IsDigit))
                return false;

            // Eight digits that form no real date, such as "20261345", make this return false.
            return DateOnly.TryParseExact(candidate, "yyyyMMdd", out date);
        }
    }
}
