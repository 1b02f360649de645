/*
 * Holds process-wide static configuration and helpers: startup code assigns the properties, and
 * the rest of the program reads them directly. IsDesktop steers every name and directory helper,
 * which picks a desktop or enterprise string on each call, so it has to be set before those
 * helpers run. Temp paths sit under the common application data folder and use GUID names to keep
 * them distinct, and the delete helpers remove files or folders while swallowing any error.
 * SetProductVersion fills ProductVersion from file version data, and
 * GetMachineAndEnvironmentInfoAsText builds a text report for diagnostics.
 */
using System;
using System.IO;

namespace valdetor.Studio.Types;

using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

public class CyraNexStaticInfo
{
    /// <summary>
    /// Starts as a ServerSettingInfo with its own defaults, so readers get values even before any
    /// settings are assigned.
    /// </summary>
    public static ServerSettingInfo ServerSettings { get; set; } = new ServerSettingInfo();

    /// <summary>
    /// Read on every call by the name and path helpers below, so changing it later changes their
    /// results; the default false selects the enterprise strings.
    /// </summary>
    public static bool IsDesktop { get; set; }

    public static string? ProductVersion { get; set; }

    public static string? DefaultLoggingLevel { get; set; } = "Information";

    public static string WwwRoot { get; set; } = null!;

    public static string WebBaseUri { get; set; } = "N/A";

    public const int DefaultLicenseMaxUserCount = 5;
    public const int DefaultLicenseMaxAnalystCount = 2;
    public const int DefaultLicenseMaxTenantCount = 2;

    /// <summary>
    /// The idle logout interval (30 minutes) if the user logs in but does not activate the screen for this time they are logged out of the system.
    /// </summary>
    public const int DefaultApplicationTimeoutIntervalMinutes = 30;

    /// <summary>
    /// The minimum allowed Idle timeout period;
    /// </summary>
    public const int DefaultApplicationMinTimeoutIntervalMinutes = 5;

    /// <summary>
    /// The maximum allowed Idle timeout period;
    /// </summary>
    public const int DefaultApplicationMaxTimeoutIntervalMinutes = 240;


    public static bool IsDemo { get; set; }

    public static bool IsValdetorSass { get; set; } = false;

    public static AuthenticationType AuthenticationMethod { get; set; }

    public static string ApiBaseUrl { get; set; } = null!;

    public static bool IsMainServer { get; set; } = false;

    public static string? LocalStorageDirectory { get; set; } = null!;

    public static int MaxLogCases { get; set; }

    public static int DatabaseVersion { get; set; }

    /// <summary>
    /// The vault name used to store the secrets
    /// </summary>
    public static string VaultName { get; set; } = null!;

    /// <summary>
    /// Set to true if this server has local python dependency (not Docker).
    /// </summary>
    public static bool IsLocalPythonAvailable { get; set; }

    public static bool IsDockerAvailable { get; set; }

    /// <summary>
    /// Starts as an empty array, so callers can enumerate it without a null check.
    /// </summary>
    public static string[] DockerImages { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Indicates whether the telemetry is enabled. Default is true.
    /// </summary>
    public static bool IsTelemetryEnabled { get; set; } = true;

    /// <summary>
    ///  Indicates whether the Advance Uploader is disabled. Default is false.
    /// </summary>
    public static bool AdvanceUploaderDisabled { get; set; }

    public static bool LocalLlmDisabled { get; set; }


    /// <summary>
    /// The path where the installer is downloaded from the update and can be run to update
    /// </summary>
    public static string? UpdateInstallerPath
    {
        get;
        set;
    } = null;

    public static string ValdetorDataDesignerBaseUrl { get; set; } = null!;
    
    public static bool LowDiskSpace { get; set; } = false;

    public static bool IsOfflineMode { get; set; }

    public static string GetProductName()
    {
        return IsDesktop ? "Desktop" : "Enterprise";
    }

    public static string GetcyraNexModuleName()
    {
        return IsDesktop ? "galviZa" : "cyraNexEnterprise";
    }

    public static string GetcyraNexModuleDisplayName()
    {
        return IsDesktop ? "valdetor Studio Desktop" : "valdetor Studio Enterprise";
    }

    public static string GetDataDesignerModuleName()
    {
        return IsDesktop ? "valdetorDataDesignerDesktop" : "valdetorDataDesignerEnterprise";
    }

    public static string GetDataDesignerModuleDisplayName()
    {
        return IsDesktop ? "valdetor Data Designer Desktop" : "valdetor Data Designer Enterprise";
    }

    /// <summary>
    /// Picks the module folder with its own literals instead of calling GetcyraNexModuleName, so
    /// the two choices must be changed together.
    /// </summary>
    public static string GetDefaultStorageDirectory()
    {
        var moduleName = IsDesktop ? "galviZa" : "cyraNexEnterprise";
        // Example: a desktop build gives CommonApplicationData followed by
        // valdetor\galviZa\storage, with no trailing separator.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor\\" + moduleName + "\\storage");
    }

    public static string GetValdetorTempDirectory()
    {
        var moduleName = IsDesktop ? "galviZa" : "cyraNexEnterprise";
        // Unlike the storage path, this one ends with a separator; the helpers below pass it to
        // Path.Combine, which adds no second separator.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "valdetor\\" + moduleName + "\\temp\\");
    }

    /// <summary>
    /// Each call makes a new GUID and so a different path; the directory is not created here, so
    /// the caller must create it before use.
    /// </summary>
    public static string GetTempDirectoryFromRAndomGuid()
    {
        Guid newSubdirId = Guid.NewGuid();
        return GetTempDirectoryFromGuid(newSubdirId);
    }

    public static string GetTempDirectoryFromGuid(Guid newSubdirId)
    {
        return Path.Combine(GetValdetorTempDirectory(), newSubdirId.ToString());
    }

    public static string GetTempFilename(string extension)
    {
        // The extension is appended as given, so it needs its leading dot: ".csv" gives a name
        // such as "<guid>.csv" in the temp folder.
        return Path.Combine(GetValdetorTempDirectory(), Guid.NewGuid().ToString() + extension);
    }

    /// <summary>
    /// A missing file is a no-op, and any failure is swallowed, so callers get no sign that the
    /// file is still there.
    /// </summary>
    public static void SafelyDeleteFile(string filename)
    {
        try
        {
            if (File.Exists(filename))
                File.Delete(filename);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Deletes recursively; a failure partway is swallowed, so part of the tree may remain with no
    /// error raised.
    /// </summary>
    public static void SafelyDeleteDirector(string directoryName)
    {
        try
        {
            if (Directory.Exists(directoryName))
                Directory.Delete(directoryName, true);
        }
        catch
        {
        }
    }

    /// <summary>
    /// gets basic system text for debugging
    /// </summary>
    public static string GetMachineAndEnvironmentInfoAsText()
    {
        var builder = new StringBuilder();

        // Any exception discards the partial report and returns the exception text instead.
        try
        {
            builder.AppendLine($"Machine Name: {Environment.MachineName}");
            builder.AppendLine($"Operating System: {Environment.OSVersion}");

            var memoryInfo = GC.GetGCMemoryInfo();
            // Bytes divided by 1024³ give GB: 4294967296 bytes prints as 4.00.
            var physicalUsedMemoryGb = (memoryInfo.MemoryLoadBytes) / (1024.0 * 1024.0 * 1024.0);
            var totalAvailableMemoryGb = memoryInfo.TotalAvailableMemoryBytes / (1024.0 * 1024.0 * 1024.0);


            builder.AppendLine($"Used Memory (GC view): {physicalUsedMemoryGb:F2} GB");
            builder.AppendLine($"Total Available Memory (GC limit): {totalAvailableMemoryGb:F2} GB");

            var currentProcess = Process.GetCurrentProcess();
            var processName = currentProcess.ProcessName;
            // Cumulative CPU time since the process started, printed as a TimeSpan, not a usage
            // percentage.
            var cpuUsage = currentProcess.TotalProcessorTime;
            // Bytes divided by 1024² give MB: 524288000 bytes prints as 500.00.
            var processMemoryUsageMb = currentProcess.WorkingSet64 / (1024.0 * 1024.0);

            builder.AppendLine($"Process Name: {processName}");
            builder.AppendLine($"CPU Time Used: {cpuUsage}");
            builder.AppendLine($"Memory Usage: {processMemoryUsageMb:F2} MB");


            return builder.ToString();
        }
        catch (Exception exception)
        {
            return $"{exception}";
        }
    }

    // Method to override the product version property

    public static void SetProductVersion()
    {
        // First tries the file of the assembly holding this class; Location is empty when the
        // assembly was not loaded from a file, as in a single-file bundle, and that case skips
        // this step.
        var assembly = System.Reflection.Assembly.GetAssembly(typeof(CyraNexStaticInfo));

        if (assembly != null && !string.IsNullOrEmpty(assembly.Location))
        {
            ProductVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
        }

        // The fallback runs only while ProductVersion is null, so a value set earlier survives
        // whenever the assembly step gives nothing; a null FileVersion from that step also leads
        // here.
        if (ProductVersion == null)
        {
            // Falls back to the host executable, whose file version can differ from this
            // assembly's.
            var location = Process.GetCurrentProcess()?.MainModule?.FileName;
            if (!string.IsNullOrEmpty(location))
            {
                FileVersionInfo? versionInfo = FileVersionInfo.GetVersionInfo(location);
                if (versionInfo != null)
                {
                    ProductVersion = versionInfo.FileVersion;
                }
            }
        }
    }
}
