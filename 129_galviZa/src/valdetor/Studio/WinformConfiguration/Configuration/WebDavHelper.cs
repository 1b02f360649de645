using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Text;
using valdetor.SuperLogging;

namespace valdetor.Studio.WinformConfiguration.Configuration
{
    /// <summary>
    /// Detects and manages the Windows WebClient service (WebDAV redirector).
    /// </summary>
    public static class WebDavHelper
    {
        /// <summary>Outcome categories for a WebDAV detection check.</summary>
        public enum WebDavState
        {
            /// <summary>Detection could not be completed (exception).</summary>
            Unknown,
            /// <summary>The WebClient service is not installed. WebDAV is unavailable.</summary>
            NotInstalled,
            /// <summary>The service exists but is disabled (start type = DISABLED).</summary>
            Disabled,
            /// <summary>The service exists but is currently stopped.</summary>
            EnabledStopped,
            /// <summary>The service is running.</summary>
            EnabledRunning
        }

        /// <summary>
        /// Detects the state of the Windows WebClient (WebDAV) service via <c>sc.exe</c>.
        /// </summary>
        public static WebDavState Detect()
        {
            try
            {
                // Every failure lands here, not just exit code 1060. A timeout, a nonzero exit or
                // a failed launch all report NotInstalled, never Unknown.
                RunResult queryRun = RunSc("query WebClient", TimeSpan.FromSeconds(10));
                if (!queryRun.Success)
                {
                    // sc.exe failure typically means the service is not installed (1060).
                    return WebDavState.NotInstalled;
                }

                // Substring match over the whole query output. Any line containing "RUNNING"
                // counts.
                bool running = queryRun.Output.Contains("RUNNING", StringComparison.OrdinalIgnoreCase);

                RunResult qcRun = RunSc("qc WebClient", TimeSpan.FromSeconds(10));
                // If the qc call fails, disabled stays false. The state then falls back to running
                // or stopped from the query result.
                bool disabled = false;
                if (qcRun.Success)
                {
                    foreach (string qcLine in qcRun.Output.Split('\n'))
                    {
                        string trimmed = qcLine.Trim();
                        if (trimmed.StartsWith("START_TYPE", StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first START_TYPE line is examined, and any line mentioning
                            // DISABLED counts.
                            disabled = trimmed.IndexOf("DISABLED", StringComparison.OrdinalIgnoreCase) >= 0;
                            break;
                        }
                    }
                }

                // Disabled takes precedence. A service that is still running but configured as
                // disabled reports Disabled, not EnabledRunning.
                if (disabled)
                {
                    return WebDavState.Disabled;
                }
                return running ? WebDavState.EnabledRunning : WebDavState.EnabledStopped;
            }
            catch (Exception exception)
            {
                Log.Warning("WebDavHelper.Detect: " + exception.Message);
                return WebDavState.Unknown;
            }
        }

        /// <summary>
        /// Stops the WebClient service (best-effort) and sets its start type to <c>disabled</c>.
        /// Returns the combined output of both <c>sc.exe</c> invocations along with a success flag.
        /// </summary>
        public static (bool Success, string Output) Disable()
        {
            StringBuilder combined = new StringBuilder();

            // Stop the service first. "not started" (1062) is acceptable; we set start type
            // regardless so the change takes effect at next boot.
            RunResult stopRun = RunSc("stop WebClient", TimeSpan.FromMinutes(1));
            // The stop result is recorded but never affects the return value. A failed or
            // timed-out stop still proceeds to the config step.
            combined.AppendLine(stopRun.Output);

            // sc.exe requires the space after "start=". Without it the option is not parsed.
            RunResult configRun = RunSc("config WebClient start= disabled", TimeSpan.FromSeconds(30));
            combined.AppendLine(configRun.Output);

            // Success reflects only the config step. On failure the error text is appended after
            // both outputs.
            if (!configRun.Success)
            {
                return (false, combined.ToString() + "\n" + configRun.ErrorMessage);
            }
            return (true, combined.ToString());
        }

        private static RunResult RunSc(string args, TimeSpan timeout)
        {
            RunResult result = new RunResult();

            try
            {
                using Process process = new Process();
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "sc.exe",
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                };

                StringBuilder buffer = new StringBuilder();
                process.OutputDataReceived += (_, e) => { if (e.Data != null) buffer.AppendLine(e.Data); };
                process.ErrorDataReceived += (_, e) => { if (e.Data != null) buffer.AppendLine(e.Data); };

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The timeout is converted to milliseconds for WaitForExit: 10 s becomes 10000 and
                // 1 min becomes 60000. On timeout, Success stays false and Output keeps whatever
                // was captured so far.
                if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                {
                    try { process.Kill(entireProcessTree: true); } catch { /* nothing further */ }
                    result.ErrorMessage = "sc.exe " + args + " timed out";
                    result.Output = buffer.ToString();
                    return result;
                }

                // Final wait to flush async streams.
                process.WaitForExit();

                result.Output = buffer.ToString();
                // Only exit code 0 counts as success. Callers read the exit code via ErrorMessage,
                // not Output.
                result.Success = process.ExitCode == 0;
                if (!result.Success)
                {
                    result.ErrorMessage = $"sc.exe exit {process.ExitCode}";
                }
            }
            catch (Exception exception)
            {
                // If the launch throws, Success stays false and Output stays empty.
                result.ErrorMessage = exception.Message;
            }

            return result;
        }

        private sealed class RunResult
        {
            public bool Success { get; set; }
            /// <summary>
            /// Defaults to empty so callers can call Contains and Split on Output without a null
            /// check, even when the process failed to start.
            /// </summary>
            public string Output { get; set; } = "";
            public string? ErrorMessage { get; set; }
        }
    }
}
