using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using valdetor.SuperLogging;

namespace valdetor.Installer
{
    public static partial class WindowsServiceHelper
    {
        /// <summary>
        /// Returns the process id of a running service, read from "sc queryex"; zero when the
        /// service has no process or the query cannot be run.
        /// </summary>
        public static int GetServiceProcessId(string serviceName)
        {
            try
            {
                var startInfo = new ProcessStartInfo("sc.exe", $"queryex \"{serviceName}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(startInfo))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    var match = Regex.Match(output, @"^\s*PID\s*:\s*(\d+)", RegexOptions.Multiline);
                    return match.Success ? int.Parse(match.Groups[1].Value) : 0;
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"Could not read the process id of service '{serviceName}': {ex.Message}");
                return 0;
            }
        }
    }
}
