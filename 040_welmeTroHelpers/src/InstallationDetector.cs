using System.Diagnostics;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// Finds a previous install by its registry record, falling back to
/// <see cref="AgentInstallLayout.Default"/> when the record names no folder
/// holding the agent.
/// </summary>
public static class InstallationDetector
  {
  public static InstallationInfo? Detect()
    {
    var record = RegistryHelper.ReadInstallInfo();

    // A record is used only when its folder still holds the agent exe; otherwise it is passed over
    // but still feeds the choices below.
    if ( record != null && File.Exists( new AgentInstallLayout( record.InstallPath ).AgentExe ) )
      {
      // The version may be null when the exe carries no file version.
      var layout = new AgentInstallLayout( record.InstallPath );
      return new InstallationInfo( layout, ReadFileVersion( layout.AgentExe ), InstallChoices.From( record ) );
      }

    // An install can be left behind without a record; an agent in the
    // default folder is taken to be that install.
    var fallback = AgentInstallLayout.Default;
    if ( File.Exists( fallback.AgentExe ) )
      {
      Log.Information( $"No install record, but an agent is in the default folder {fallback.InstallRoot}" );

      // Here the record, if there is one, names a folder without the agent, yet its choices are
      // still carried over; with no record the defaults apply.
      return new InstallationInfo( fallback, ReadFileVersion( fallback.AgentExe ), InstallChoices.From( record ) );
      }

    return null;
    }

  /// <summary>
  /// The exe's file version, or <c>null</c> when it carries none.
  /// </summary>
  public static string? ReadFileVersion( string exePath )
    {
    ArgumentException.ThrowIfNullOrEmpty( exePath );

    // GetVersionInfo throws FileNotFoundException for a missing file, so callers check the file
    // exists first.
    var version = FileVersionInfo.GetVersionInfo( exePath ).FileVersion;

    return string.IsNullOrWhiteSpace( version ) ? null : version;
    }
  }
