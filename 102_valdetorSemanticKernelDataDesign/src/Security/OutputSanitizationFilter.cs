using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.SemanticKernel;

namespace valdetor.SemanticKernel.DataDesigner.Security;

/// <summary>
/// Semantic Kernel filter that sanitizes tool outputs before returning them to the LLM.
/// Redacts internal filesystem paths and connection string details.
///
/// Defense-in-depth: catches information disclosure even if individual tools
/// miss path leakage in their error messages.
/// </summary>
public class OutputSanitizationFilter : IFunctionInvocationFilter
{
    /// <summary>
    /// Optional project root path. When set, paths under this directory are
    /// replaced with relative paths instead of being fully redacted.
    /// </summary>
    private readonly string _projectRoot;

    public OutputSanitizationFilter(string projectRoot = null)
    {
        _projectRoot = projectRoot;
    }

    public async Task OnFunctionInvocationAsync(
        FunctionInvocationContext context,
        Func<FunctionInvocationContext, Task> next)
    {
        // The wrapped function runs first, so sanitizing acts on its finished result rather than
        // on its arguments.
        await next(context);

        // Only string results are rewritten; any other result type, or a null result, passes
        // through unchanged.
        var result = context.Result?.GetValue<object>() as string;
        if (result != null && !string.IsNullOrEmpty(result))
        {
            var sanitized = SanitizeOutput(result);
            // Replace returns the same instance when nothing matched, so an untouched output keeps
            // its original FunctionResult and metadata.
            if (!ReferenceEquals(sanitized, result))
            {
                context.Result = new FunctionResult(context.Function, sanitized);
            }
        }
    }

    /// <summary>
    /// Sanitizes potentially dangerous information from text before it reaches the LLM.
    /// </summary>
    public string SanitizeOutput(string output)
    {
        if (string.IsNullOrEmpty(output))
            return output;

        var sanitized = output;

        // Redact absolute file paths (Windows: C:\...)
        // Preserve relative paths and paths under the project root
        sanitized = WindowsAbsolutePathRegex.Replace(sanitized, match =>
        {
            var path = match.Value;

            // If we know the project root, make paths relative
            if (!string.IsNullOrEmpty(_projectRoot))
            {
                // Appending one backslash makes "C:\proj" and "C:\proj\" behave alike and stops
                // "C:\project2\x" from matching root "C:\proj"; e.g. "C:\proj\src\a.cs" becomes
                // "src\a.cs".
                var normalizedRoot = _projectRoot.TrimEnd('\\') + "\\";
                if (path.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
                    return path.Substring(normalizedRoot.Length);
            }

            // Otherwise, redact to just the filename
            var lastSlash = path.LastIndexOf('\\');
            // A path ending in a backslash, such as "C:\", has no filename to keep, so it falls
            // through to the full redaction marker.
            if (lastSlash >= 0 && lastSlash < path.Length - 1)
                return path.Substring(lastSlash + 1);

            return "[path-redacted]";
        });

        // Redact UNC paths
        sanitized = UncPathRegex.Replace(sanitized, "[server-path-redacted]");

        // Redact connection string details (but keep the overall structure)
        // e.g., "Server=myServer;Database=myDb" -> "Server=****;Database=myDb"
        sanitized = ConnectionStringServerRegex.Replace(sanitized, "$1=****");
        // Each connection-string regex captures the value up to the next semicolon, so
        // "Pwd=abc;Uid=u" becomes "Pwd=****;Uid=****" while the keys stay readable.
        sanitized = ConnectionStringPasswordRegex.Replace(sanitized, "$1=****");
        sanitized = ConnectionStringUserRegex.Replace(sanitized, "$1=****");

        return sanitized;
    }

    // Pre-compiled regexes for performance. 100 ms match timeout to prevent ReDoS.
    private static readonly Regex WindowsAbsolutePathRegex = new Regex(
        @"[A-Za-z]:\\(?:[^\s""'<>|*?\r\n]+)",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// UNC paths run after drive paths; a drive path already reduced to a filename has no leading
    /// double backslash left to match.
    /// </summary>
    private static readonly Regex UncPathRegex = new Regex(
        @"\\\\[^\s""'<>|*?\r\n]+",
        RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Matching is case-insensitive, so "data source=x" is masked as well; the kept key uses the
    /// casing found in the text.
    /// </summary>
    private static readonly Regex ConnectionStringServerRegex = new Regex(
        @"(Server|Host|Data\s+Source)\s*=\s*([^;]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    private static readonly Regex ConnectionStringPasswordRegex = new Regex(
        @"(Password|Pwd)\s*=\s*([^;]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    private static readonly Regex ConnectionStringUserRegex = new Regex(
        @"(User\s+Id|Uid|Username)\s*=\s*([^;]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));
}
