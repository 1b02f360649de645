using System.Text.Json.Serialization;

namespace welmeTro.Helpers;

/// <summary>
/// The <c>install.json</c> a developer install writes at its root: which host it registered, where, and the
/// start-at-sign-in value it set. Registry keys are PowerShell-style <c>HKCU:\...</c> paths.
/// </summary>
public sealed record DevInstallRecord
{
    [JsonPropertyName("host_name")]
    public string? HostName { get; init; }

    [JsonPropertyName("install_root")]
    public string? InstallRoot { get; init; }

    /// <summary>The relay's registration key, e.g. <c>HKCU:\Software\Google\Chrome\NativeMessagingHosts\com.valdetor.taskmining</c>.</summary>
    [JsonPropertyName("host_key")]
    public string? HostKey { get; init; }

    /// <summary>The host manifest the registration pointed at.</summary>
    [JsonPropertyName("host_manifest")]
    public string? HostManifest { get; init; }

    [JsonPropertyName("run_key")]
    public string? RunKey { get; init; }

    [JsonPropertyName("run_value")]
    public string? RunValue { get; init; }
}
