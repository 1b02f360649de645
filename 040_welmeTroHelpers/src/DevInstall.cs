using System.Text.Json;
using Microsoft.Win32;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// Takes a developer install back down before the setup puts down its own:
/// the relay's registration comes off HKCU, the start-at-sign-in value goes,
/// and the folder is deleted.  <see cref="CheckInstallRoot"/> first makes sure
/// the record's <c>install_root</c> names the folder it was read from.
/// </summary>
public static class DevInstall
  {
  /// <summary>
  /// The record a developer install writes, at the top level of its install root.
  /// </summary>
  public const string RecordFileName = "install.json";

  /// <summary>
  /// Where a developer install is put when no other folder is given.
  /// </summary>
  public static string DefaultRoot => Path.Combine(
      Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
      "valdetor", "TaskMiningDev" );

  /// <summary>
  /// The developer install record in <paramref name="installRoot" />, or null
  /// when that folder does not exist.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// The folder exists but holds no record, or the record is unreadable.
  /// </exception>
  public static DevInstallRecord? ReadRecord( string installRoot )
    {
    // An empty string is refused rather than read as the current folder, so the setup never goes
    // looking for a record in whatever folder it was started from.
    ArgumentException.ThrowIfNullOrEmpty( installRoot );
    if ( !Directory.Exists( installRoot ) )
      return null;

    // The record is looked for only at the top level of the root; one kept in a subfolder counts
    // as missing.
    var recordPath = Path.Combine( installRoot, RecordFileName );
    if ( !File.Exists( recordPath ) )
      throw new InvalidDataException(
          $"{installRoot} exists but holds no {RecordFileName}, so the setup cannot tell what the dev install wrote. " +
          $"Look at what is in {installRoot}, delete it by hand if it is not needed, then run the setup again." );

    // A record that cannot be read, or is not a dev install record, throws as well, so no caller
    // can take a bad record for no install.
    return ParseRecord( File.ReadAllText( recordPath ), recordPath );
    }

  /// <summary>
  /// The record in its JSON, naming <paramref name="source" /> when it is bad.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// The JSON is empty, or is not a Task Mining dev install record.
  /// </exception>
  public static DevInstallRecord ParseRecord( string json, string source )
    {
    ArgumentException.ThrowIfNullOrEmpty( json );
    ArgumentException.ThrowIfNullOrEmpty( source );

    var record = JsonSerializer.Deserialize<DevInstallRecord>( json )
        ?? throw new InvalidDataException( $"{source} is empty." );

    // Both checks must pass: a record for another host, or one naming no folder, would leave
    // Remove without the evidence it needs to act.
    if ( record.HostName != "com.valdetor.taskmining" || string.IsNullOrEmpty( record.InstallRoot ) )
      throw new InvalidDataException(
          $"{source} is not a Task Mining dev install record. Check what is in its folder and remove it by hand." );

    return record;
    }

  /// <summary>
  /// The subkey under HKEY_CURRENT_USER for a PowerShell-style path such as
  /// <c>HKCU:\Software\Google\Chrome\NativeMessagingHosts\com.valdetor.taskmining</c>,
  /// which is how the record names each key.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// The path is not a <c>HKCU:</c> one, so the setup will not touch it.
  /// </exception>
  public static string CurrentUserSubKey( string powerShellPath )
    {
    ArgumentException.ThrowIfNullOrEmpty( powerShellPath );

    const string prefix = @"HKCU:\";
    // The prefix is matched without regard to case, so "hkcu:\" is taken too; any other hive is
    // refused before a key is opened.
    if ( !powerShellPath.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) )
      throw new InvalidDataException(
          $"The dev install record names '{powerShellPath}', which is not under HKCU; the setup touches nothing outside HKCU." );

    // For "HKCU:\Software\X" this gives "Software\X", the path relative to Registry.CurrentUser.
    return powerShellPath[ prefix.Length.. ];
    }

  /// <summary>
  /// Takes the developer install back down: its relay registration and
  /// start-at-sign-in value go, and its folder is deleted.
  /// </summary>
  /// <param name="record">The install record, as <see cref="ReadRecord"/> parsed it.</param>
  /// <param name="recordFolder">The folder the record was read from.</param>
  /// <param name="progress">Where each step is written for the user; may be null.</param>
  /// <returns>
  /// A line for the user: it names the folder whose card they should remove
  /// in chrome://extensions before loading the new one.
  /// </returns>
  /// <exception cref="InvalidDataException">
  /// The record names another folder than the one it was read from, so the
  /// setup does not know whose folder this is.
  /// </exception>
  /// <exception cref="InvalidOperationException">
  /// The relay is registered for some other manifest, or the folder is still
  /// there afterwards.
  /// </exception>
  public static string Remove( DevInstallRecord record, string recordFolder, IProgress<string>? progress )
    {
    ArgumentNullException.ThrowIfNull( record );
    ArgumentException.ThrowIfNullOrEmpty( recordFolder );

    // This comes before anything is stopped or deleted, so a record naming another folder leaves
    // the machine untouched.
    var folder = CheckInstallRoot( record, recordFolder );

    progress?.Report( $"Removing the developer install at {folder}..." );

    // Processes holding files in the folder are dealt with first, so the Directory.Delete further
    // down can succeed.
    AgentProcesses.ReleaseFolder( folder, progress );

    // The registration goes only if it still points at the dev install's
    // manifest: one written since by another install is left alone.
    if ( !string.IsNullOrEmpty( record.HostKey ) )
      {
      var subKey = CurrentUserSubKey( record.HostKey );
      using ( var key = Registry.CurrentUser.OpenSubKey( subKey ) )
        {
        // The key's default value holds the manifest path; a key that is missing, or has no
        // default value, counts as nothing to guard and the delete goes ahead.
        var current = key?.GetValue( "" ) as string;
        if ( current != null && !string.Equals( current, record.HostManifest, StringComparison.OrdinalIgnoreCase ) )
          throw new InvalidOperationException(
              $"HKCU\\{subKey} now points at '{current}', not at the dev install's '{record.HostManifest}'. " +
              "Another install registered the relay since. Uninstall that one first, or delete the key by hand, then run the setup again." );
        }

      // With throwOnMissingSubKey false, a key that is already gone is not an error.
      Registry.CurrentUser.DeleteSubKeyTree( subKey, false );
      }

    // The value is removed only when the record names both the key and the value; with either
    // missing, the Run key is not touched.
    if ( !string.IsNullOrEmpty( record.RunValue ) && !string.IsNullOrEmpty( record.RunKey ) )
      {
      using var run = Registry.CurrentUser.OpenSubKey( CurrentUserSubKey( record.RunKey ), true );
      // A value that is already gone is skipped, since DeleteValue would throw on it.
      if ( run?.GetValue( record.RunValue ) != null )
        run.DeleteValue( record.RunValue );
      }

    Directory.Delete( folder, true );
    // This check stays because a failed delete is reported to the user with advice, instead of the
    // removal going on as if it had worked.
    if ( Directory.Exists( folder ) )
      throw new InvalidOperationException(
          $"The dev install folder {folder} is still there after removal. Close Chrome and the agent, then run the setup again." );

    Log.Information( $"Removed the dev install {record}" );

    return $"The developer install at {folder} was removed first (its Chrome registration and start-at-sign-in value too). " +
        $"In Chrome, open chrome://extensions and remove the card loaded from {folder} before loading the new one.";
    }

  /// <summary>
  /// The folder <see cref="Remove"/> will delete, refusing a record whose
  /// <c>install_root</c> names another folder than the one the record was read
  /// from, so nothing outside <paramref name="recordFolder" /> is touched.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// The record names no folder, or names another one.
  /// </exception>
  public static string CheckInstallRoot( DevInstallRecord record, string recordFolder )
    {
    ArgumentNullException.ThrowIfNull( record );
    ArgumentException.ThrowIfNullOrEmpty( recordFolder );

    var recordFile = Path.Combine( recordFolder, RecordFileName );

    if ( string.IsNullOrEmpty( record.InstallRoot ) )
      throw new InvalidDataException(
          $"{recordFile} names no install_root, so the setup will not remove anything. Remove {recordFolder} by hand." );

    // Both sides are made full and lose any trailing separator, so "C:\a\" and "c:\A" match, and a
    // relative install_root is resolved against the current directory.
    var root = Path.TrimEndingDirectorySeparator( Path.GetFullPath( record.InstallRoot ) );
    var folder = Path.TrimEndingDirectorySeparator( Path.GetFullPath( recordFolder ) );
    // The comparison ignores case, matching how Windows treats paths.
    if ( !string.Equals( root, folder, StringComparison.OrdinalIgnoreCase ) )
      throw new InvalidDataException(
          $"{recordFile} says the dev install is in '{root}', but the record was read from '{folder}'. " +
          $"The setup removes nothing on a record that names another folder. Check both folders, remove the dev install at {folder} by hand, then run the setup again." );

    return folder;
    }
  }
