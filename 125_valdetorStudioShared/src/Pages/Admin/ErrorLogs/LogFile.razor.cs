using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;

namespace valdetor.Studio.Shared.Pages.Admin.ErrorLogs;

/// <summary>
/// Represents a log entry parsed from JSON format
/// </summary>
public class JsonLogEntry
{
    /// <summary>
    /// Timestamp of the log entry
    /// </summary>
    [JsonPropertyName("@t")]
    public DateTime? Timestamp { get; set; }

    /// <summary>
    /// Log message
    /// </summary>
    [JsonPropertyName("@m")]
    public string? Message { get; set; }

    /// <summary>
    /// Log level (Information, Warning, Error, etc.)
    /// </summary>
    [JsonPropertyName("@l")]
    public string? Level { get; set; }

    /// <summary>
    /// Exception details if present
    /// </summary>
    [JsonPropertyName("@x")]
    public string? Exception { get; set; }

    /// <summary>
    /// Event ID
    /// </summary>
    [JsonPropertyName("@i")]
    public string? EventId { get; set; }

    /// <summary>
    /// Machine name where log was generated
    /// </summary>
    [JsonPropertyName("MachineName")]
    public string? MachineName { get; set; }

    /// <summary>
    /// Product name
    /// </summary>
    [JsonPropertyName("ProductName")]
    public string? ProductName { get; set; }

    /// <summary>
    /// Product version
    /// </summary>
    [JsonPropertyName("ProductVersion")]
    public string? ProductVersion { get; set; }

    /// <summary>
    /// License email if available
    /// </summary>
    [JsonPropertyName("LicenseEmail")]
    public string? LicenseEmail { get; set; }

    /// <summary>
    /// License key if available
    /// </summary>
    [JsonPropertyName("LicenseKey")]
    public string? LicenseKey { get; set; }

    /// <summary>
    /// Line number in the original log file
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Indicates if this is an error level log
    /// </summary>
    public bool IsError => Level?.Equals("Error", StringComparison.OrdinalIgnoreCase) == true ||
                          Level?.Equals("Fatal", StringComparison.OrdinalIgnoreCase) == true ||
                          !string.IsNullOrEmpty(Exception);

    /// <summary>
    /// Indicates if this is a warning level log
    /// </summary>
    public bool IsWarning => Level?.Equals("Warning", StringComparison.OrdinalIgnoreCase) == true;
}
