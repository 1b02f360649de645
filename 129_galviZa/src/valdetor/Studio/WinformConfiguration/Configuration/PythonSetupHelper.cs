using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using valdetor.SuperLogging;

namespace valdetor.Studio.WinformConfiguration.Configuration
{
    /// <summary>
    /// Detects whether Python is on the system PATH.
    /// </summary>
    public static class PythonSetupHelper
    {
        /// <summary>
        /// Detects whether Python is installed on the system PATH. Checks for python.exe or python3.exe,
        /// verifies the version output starts with "Python ", and does NOT bundle or install anything.
        /// </summary>
        /// <returns>A <see cref="PythonInfo"/> describing the detection result.</returns>
        public static PythonInfo Detect()
        {
            PythonInfo info = new PythonInfo();

            try
            {
                // Look for python.exe on PATH (and python3.exe as a fallback).
                string resolvedPython = ResolveOnPath("python.exe") ?? ResolveOnPath("python3.exe");
                if (resolvedPython == null)
                {
                    info.Installed = false;
                    info.ErrorMessage = "python.exe not found on PATH.";
                    return info;
                }

                info.ExecutablePath = resolvedPython;

                // Run `python --version` and parse the output.
                using (Process process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo()
                    {
                        FileName = resolvedPython,
                        Arguments = "--version",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        // Python writes "Python X.Y.Z" to stdout on most builds; some older installers
                        // wrote it to stderr. Capture both streams to be safe.
                        StandardOutputEncoding = Encoding.UTF8,
                        StandardErrorEncoding = Encoding.UTF8
                    };

                    StringBuilder buffer = new StringBuilder();
                    process.OutputDataReceived += (_, e) => { if (e.Data != null) buffer.AppendLine(e.Data); };
                    process.ErrorDataReceived += (_, e) => { if (e.Data != null) buffer.AppendLine(e.Data); };

                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // Waits at most 10 seconds for the version check. On timeout the whole process
                    // tree is killed and detection reports not installed.
                    if (!process.WaitForExit(10000))
                    {
                        try { process.Kill(entireProcessTree: true); } catch { /* nothing further */ }
                        info.Installed = false;
                        info.ErrorMessage = "python --version timed out.";
                        return info;
                    }

                    // Make sure the async buffers are flushed before we read them.
                    process.WaitForExit();

                    // Stdout and stderr lines share one buffer, and Trim drops the trailing
                    // newline from AppendLine. The check below therefore sees the first non-blank
                    // text from either stream.
                    string combined = buffer.ToString().Trim();

                    // Expected: "Python 3.12.4". Strip the "Python " prefix to get the version.
                    if (combined.StartsWith("Python ", StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, "Python 3.12.4" becomes "3.12.4". Any extra text after the
                        // version, such as a second line, stays in Version.
                        info.Version = combined.Substring("Python ".Length).Trim();
                        info.Installed = true;
                    }
                    else
                    {
                        info.Installed = false;
                        info.ErrorMessage = "Unexpected output: " + combined;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including a failed Start, ends as Installed = false with the
                // exception text as ErrorMessage. Detect never throws.
                Log.Warning("PythonSetupHelper.Detect: " + exception.Message);
                info.Installed = false;
                info.ErrorMessage = exception.Message;
            }

            return info;
        }

        /// <summary>
        /// Returns the first existing file in PATH order, or null if PATH is unset, empty, or has
        /// no match. Only the exact file name is probed; no PATHEXT or registry lookup is done.
        /// </summary>
        private static string? ResolveOnPath(string fileName)
        {
            string? path = Environment.GetEnvironmentVariable("PATH");
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            foreach (string directory in path.Split(Path.PathSeparator))
            {
                // Consecutive or trailing separators produce empty entries, which are skipped.
                if (string.IsNullOrWhiteSpace(directory))
                {
                    continue;
                }

                string candidate;
                try
                {
                    // Path.Combine can throw on characters that are invalid in a path. Such an
                    // entry is skipped so one bad PATH entry doesn't abort the search.
                    candidate = Path.Combine(directory.Trim(), fileName);
                }
                catch
                {
                    continue;
                }

                // Only existence is checked here. Whether the file actually runs is decided later
                // by the --version call.
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>Result of a Python installation detection check.</summary>
        public sealed class PythonInfo
        {
            /// <summary>True if Python was found on the PATH and responded to <c>--version</c>.</summary>
            public bool Installed { get; set; }

            /// <summary>The reported version string (e.g. "3.12.4"). Only set when <see cref="Installed"/> is true.</summary>
            public string? Version { get; set; }

            /// <summary>Absolute path to python.exe (or python3.exe) that was used for detection.</summary>
            public string? ExecutablePath { get; set; }

            /// <summary>Error message if detection failed.</summary>
            public string? ErrorMessage { get; set; }
        }
    }
}
