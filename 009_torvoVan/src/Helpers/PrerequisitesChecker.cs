/*
 * Holds checks for the OS version and the WebView2 runtime, each returning a PrerequisiteResult
 * with a pass flag, failure reason and user instructions. CheckAll and AreAllPrerequisitesMet do
 * not call those checks: they report an empty list and true. The individual checks therefore run
 * only when called directly. OpenDownloadUrl opens a link through the shell's default handler and
 * logs rather than throws on failure.
 */
using Microsoft.Win32;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace torvoVan.Helpers
{
    /// <summary>
    /// Outcome of one check. FailureReason and Instructions stay null when IsMet is true, and
    /// DownloadUrl is set only by the WebView2 check.
    /// </summary>
    public class PrerequisiteResult
    {
        public string Name { get; set; } = string.Empty;
        public bool IsMet { get; set; }
        public string FailureReason { get; set; }
        public string Instructions { get; set; }
        /// <summary>
        /// Defaults to true; the WebView2 check sets it to false.
        /// </summary>
        public bool ShowInUI { get; set; } = true;
        public string DownloadUrl { get; set; }
    }

    public class PrerequisitesChecker
    {
        public const string WebView2DownloadUrl = "https://developer.microsoft.com/en-us/microsoft-edge/webview2/";

        public List<PrerequisiteResult> CheckAll()
        {
            // No prerequisites are required; the empty list lets the
            // install proceed without an extra page.
            return new List<PrerequisiteResult>();
        }

        /// <summary>
        /// Always true, consistent with the empty list from CheckAll.
        /// </summary>
        public bool AreAllPrerequisitesMet()
        {
            return true;
        }

        /// <summary>
        /// Never throws. An exception while reading the version becomes a failed result with a
        /// FailureReason but no Instructions.
        /// </summary>
        public PrerequisiteResult CheckWindowsVersion()
        {
            var result = new PrerequisiteResult { Name = "Windows 10 or later" };

            try
            {
                var version = Environment.OSVersion.Version;

                // Windows 10 version 1809 = build 17763
                if (version.Major >= 10 && version.Build >= 17763)
                {
                    result.IsMet = true;
                    Log.Information($"Windows version check passed: {version}");
                }
                else
                {
                    result.IsMet = false;
                    result.FailureReason = $"Windows version {version} is not supported";
                    result.Instructions = "cyraNex Desktop requires Windows 10 version 1809 or later.";
                    Log.Warning($"Windows version check failed: {version}");
                }
            }
            catch (Exception ex)
            {
                result.IsMet = false;
                result.FailureReason = $"Could not determine Windows version: {ex.Message}";
                Log.Error(ex, "Error checking Windows version");
            }

            return result;
        }

        /// <summary>
        /// Looks in three places and stops at the first hit: machine-wide registry keys, then the
        /// same keys under the current user, then a folder under local application data. Like the
        /// Windows check, it reports errors through the result instead of throwing.
        /// </summary>
        public PrerequisiteResult CheckWebView2()
        {
            var result = new PrerequisiteResult
            {
                Name = "Microsoft Edge WebView2 Runtime",
                DownloadUrl = WebView2DownloadUrl,
                ShowInUI = false
            };

            try
            {
                // WebView2 is typically installed via Microsoft Edge update
                // Check for the WebView2 runtime registry key
                var keyPaths = new[]
                {
                    @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}",
                    @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"
                };

                bool found = false;
                string version = null;

                foreach (var keyPath in keyPaths)
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
                    {
                        if (key != null)
                        {
                            version = key.GetValue("pv") as string;

                            if (!string.IsNullOrEmpty(version) && version != "0.0.0.0")
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }

                // Also check HKCU for user installs
                if (!found)
                {
                    // Same two key paths under HKEY_CURRENT_USER. This pass is reached only if the
                    // machine-wide pass found nothing.
                    foreach (var keyPath in keyPaths)
                    {
                        using var key = Registry.CurrentUser.OpenSubKey(keyPath);
                        
                        if (key != null)
                        {
                            version = key.GetValue("pv") as string;

                            if (!string.IsNullOrEmpty(version) && version != "0.0.0.0")
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }

                // Also try to find the WebView2 runtime folder
                if (!found)
                {
                    var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    var webview2Path = Path.Combine(localAppData, "Microsoft", "EdgeWebView");

                    // The folder merely existing counts as found. version then holds descriptive
                    // text rather than a version number, and it is used only in the log message.
                    if (Directory.Exists(webview2Path))
                    {
                        found = true;
                        version = "detected via file system";
                    }
                }

                // Either branch only fills the result; a missing runtime is reported through IsMet
                // and the messages, not by throwing.
                if (found)
                {
                    result.IsMet = true;
                    Log.Information($"WebView2 check passed: version {version}");
                }
                else
                {
                    result.IsMet = false;
                    result.FailureReason = "Microsoft Edge WebView2 Runtime is not installed";
                    result.Instructions = $"Download and install WebView2 Runtime from:\n{WebView2DownloadUrl}";
                    Log.Warning("WebView2 check failed: not installed");
                }
            }
            catch (Exception ex)
            {
                result.IsMet = false;
                result.FailureReason = $"Could not check WebView2 installation: {ex.Message}";
                Log.Error(ex, "Error checking WebView2");
            }

            return result;
        }

        /// <summary>
        /// UseShellExecute: true hands the URL to the shell's default handler, which is what opens
        /// a web address in the browser. The .NET Core default for this property is false.
        /// </summary>
        public static void OpenDownloadUrl(string url)
        {
            try
            {
                // Open URL in default browser
                var startInfo = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to open URL: {url}");
            }
        }
    }
}
