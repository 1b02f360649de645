/*
 * Forwards Serilog error events to a remote global log. Emit runs only when telemetry is enabled
 * and offline mode is off, and passes on only Error-level events whose exception is not one of two
 * filtered types. It then looks up the ServerSession, first by the CircuitId property and then by
 * a SessionId found in the ValdetorSession property, and queues ProcessLogEventAsync on the thread
 * pool. ProcessLogEventAsync builds a GlobalLogRequest from license, session and project data,
 * plus a text report of the message, exception, properties and environment. Exceptions in both
 * stages are caught and discarded.
 */
using System.Text.RegularExpressions;
using valdetor.Api.Dto.GlobalLog;
using valdetor.Api.Client;
using LicenseSpring;
using valdetor.Blazor.Configuration;
using valdetor.Engine.Licensing;
using valdetor.Studio.Types;
using Serilog.Events;
using static System.Math;
using Serilog.Core;

namespace valdetor.Blazor.Configuration;

/// <summary>
/// A log sink that sends log events to the global log.  
/// This is used to send log events to the global log for processing.
/// </summary>
public class GlobalLogSink : ILogEventSink
{
    public GlobalLogSink(ServerConnectionService serverConnectionService)
    {
        ServerConnectionService = serverConnectionService;
    }


    /// <summary>
    /// Used for both session lookups; because the calls use null-conditional access, a null service
    /// just leaves the session unresolved.
    /// </summary>
    public ServerConnectionService ServerConnectionService { get; }

    public void Emit(LogEvent logEvent)
    {
        // These checks come first, so with telemetry off or offline mode on, no event is inspected
        // or queued.
        if (!CyraNexStaticInfo.IsTelemetryEnabled || CyraNexStaticInfo.IsOfflineMode)
            return;

        try
        {
            // Emit only logs where LogLevel is Error (Serilog: Error → Level property)
            if (logEvent.Level == LogEventLevel.Error)
            {
                // 1) Try exception-based filtering (fast path)
                if (logEvent.Exception != null)
                {
                    // Both the short and full type names are compared; Contains on FullName also
                    // matches any namespace-qualified name that includes the text.
                    var exceptionTypeName = logEvent.Exception.GetType().Name;
                    var fullName = logEvent.Exception.GetType().FullName;

                    // Ignore common noisy ASP.NET exceptions
                    if (
                        exceptionTypeName == "AntiforgeryValidationException"
                        || (fullName?.Contains("AntiforgeryValidationException") == true)
                        || (exceptionTypeName == "FilterWarningException")
                        || (fullName?.Contains("FilterWarningException") == true)
                    )
                    {
                        return;
                    }
                }

                // A null session is still sent: the request then uses the global product name and
                // leaves the session fields null.
                ServerSession serverSession = null;

                // 2) Prefer CircuitId (present only during Blazor Server component init / interactions)
                // Serilog property is rendered like: CircuitId="abc123" (quotes are in the ToString()).
                if (logEvent.Properties.TryGetValue("CircuitId", out var circuitIdProp))
                {
                    // String scalar properties render with surrounding quotes, so "abc123" in
                    // quotes becomes abc123 before the lookup.
                    var circuitIdText = $"{circuitIdProp}".Trim('\"');
                    if (!string.IsNullOrWhiteSpace(circuitIdText))
                    {
                        serverSession = ServerConnectionService?.GetSessionByCircuitId(circuitIdText);
                    }
                }

                // 3) Fallback: regex-based approach, but only if CircuitId lookup didn't find a session
                if (serverSession == null && logEvent.Properties.TryGetValue("ValdetorSession", out var property))
                {
                    // The whole rendered value is searched for a SessionId=value pair rather than
                    // parsed as a Guid directly.
                    string text = $"{property}".Trim('\"');

                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        var sessionId = ExtractSessionIdIfValid(text);

                        if (sessionId != null)
                        {
                            serverSession = ServerConnectionService?.GetSession(sessionId.Value);
                        }
                    }
                }

                // Emit returns without awaiting; the event and the resolved session are captured
                // by the queued task.
                Task.Run(() => ProcessLogEventAsync(logEvent, serverSession));
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Only the first match is used, and IgnoreCase lets "sessionid =
    /// 12345678-1234-1234-1234-123456789abc" match. The group accepts any run of hex digits and
    /// hyphens, so a run such as "abc" fails Guid.TryParse and yields null.
    /// </summary>
    public static Guid? ExtractSessionIdIfValid(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        var check = "SessionId\\s*=\\s*(?<sessionId>[0-9a-fA-F-]+)";
        var match = Regex.Match(text, check, RegexOptions.IgnoreCase);
        if (match.Success && Guid.TryParse(match.Groups["sessionId"].Value, out var sessionId))
        {
            return sessionId;
        }
        return null;
    }

    public static async Task ProcessLogEventAsync(LogEvent logEvent, ServerSession serverSession)
    {
        try
        {
            // A null license, or a license without an owner, leaves license_email null.
            ILicense license = LicenseHelper.GetCurrentLicense();
            // The product name comes from the session's ModuleName when a session exists; Project
            // Id becomes an empty string when no id is available.
            var request = new GlobalLogRequest()
            {
                action = "Error",
                license_email = license?.Owner()?.Email,
                product_name = serverSession != null ? serverSession?.ModuleName ?? "" : CyraNexStaticInfo.GetProductName() ?? "",
                product_version = CyraNexStaticInfo.ProductVersion ?? "",
                source_url = serverSession?.ServerEndpoint ?? null,
                tenant_name = serverSession?.TenantName ?? null,
                user_email = serverSession?.UserEmail ?? null,
                user_name = serverSession?.UserDisplayName ?? null,
                session_id = serverSession?.SessionId ?? null,
                is_visible_error = true,
                AdditionalParameters = new Dictionary<string, string>()
                {
                    { "Project Name", serverSession?.GetCurrentProjectName() ?? "" },
                    { "Project Id", $"{serverSession?.GetCurrentProjectId()}" },
                    { "Current Url", serverSession?.LastNavigatedURL ?? "" }                 
                }
            };

            // RenderMessage fills the template placeholders with the event's property values.
            System.Text.StringBuilder large_text = new System.Text.StringBuilder(logEvent.RenderMessage());

            if (logEvent.Exception != null)
            {
                large_text.AppendLine();
                large_text.AppendLine("--- Exception ---");
                large_text.AppendLine();
                large_text.AppendLine($"{logEvent.Exception}");
                large_text.AppendLine();
            }

            large_text.AppendLine();
            large_text.AppendLine("--- Properties ---");
            large_text.AppendLine();

            // The event's own properties come first, then the same project and URL values already
            // set in AdditionalParameters.
            foreach (var prop in logEvent.Properties)
            {
                large_text.AppendLine($"Property: {prop.Key}, Value: {prop.Value}");
            }

            foreach (var prop in request.AdditionalParameters)
            {
                large_text.AppendLine($"Property: {prop.Key}, Value: {prop.Value}");
            }

            large_text.AppendLine();
            large_text.AppendLine("--- Environment Info ---");
            large_text.AppendLine();
            large_text.AppendLine(CyraNexStaticInfo.GetMachineAndEnvironmentInfoAsText());

            request.large_text = large_text.ToString();
            // short_text holds the first 100 characters of the report. A 250-character report
            // gives characters 0 to 99, and a 40-character one is taken whole. The Min keeps the
            // ToString range inside the builder's length.
            int index = Math.Min(100, (int)large_text.Length);
            request.short_text = large_text.ToString(0, index);
            await GloblaLogClient.SendLog(request);
        }
        catch
        {
        }
    }

}
