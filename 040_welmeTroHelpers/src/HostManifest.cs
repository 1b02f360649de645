using System.Text;
using System.Text.Json;

namespace welmeTro.Helpers;

/// <summary>
/// Composes the Native Messaging Host manifest that Chrome reads, filling in
/// the relay's path wherever the build left the placeholder.
///
/// <see cref="Compose"/> and <see cref="Verify"/> are split from the file I/O
/// so the logic can be checked against a template without writing a file.
/// </summary>
public static class HostManifest
  {
  /// <summary>Where the build left the relay path this manifest must point at.</summary>
  public const string PathPlaceholder = "__RELAY_EXE_PATH__";

  /// <summary>
  /// The manifest text for a relay at <paramref name="relayExePath"/>:
  /// <paramref name="templateJson"/> with its placeholder replaced by the
  /// JSON-escaped path.  Only the placeholder changes; the JSON is not
  /// reserialized.
  /// </summary>
  /// <exception cref="ArgumentException">
  /// <paramref name="templateJson"/> or <paramref name="relayExePath"/> is null or empty.
  /// </exception>
  /// <exception cref="InvalidDataException">
  /// The template carries no placeholder to fill, so the package is broken.
  /// </exception>
  public static string Compose( string templateJson, string relayExePath )
    {
    ArgumentException.ThrowIfNullOrEmpty( templateJson );
    ArgumentException.ThrowIfNullOrEmpty( relayExePath );

    // Without this check, Replace would hand back the template as it was and the host's path would
    // stay unfilled without any sign.
    if ( !templateJson.Contains( PathPlaceholder, StringComparison.Ordinal ) )
      throw new InvalidDataException(
          $"The relay's host manifest template has no {PathPlaceholder}; the package is broken." );

    // Escaping keeps backslashes and quotes valid inside the JSON string; for example
    // C:\a\relay.exe is written as C:\\a\\relay.exe.
    var escaped = JsonEncodedText.Encode( relayExePath ).ToString();

    return templateJson.Replace( PathPlaceholder, escaped, StringComparison.Ordinal );
    }

  /// <summary>
  /// Writes the template with its placeholder pointed at <paramref name="relayExePath"/>
  /// as UTF-8 without a BOM, then verifies that it reads back as the host it names.
  /// </summary>
  /// <exception cref="ArgumentException">
  /// <paramref name="templatePath"/> or <paramref name="manifestPath"/> is null or empty.
  /// </exception>
  public static void Write( string templatePath, string manifestPath, string relayExePath )
    {
    ArgumentException.ThrowIfNullOrEmpty( templatePath );
    ArgumentException.ThrowIfNullOrEmpty( manifestPath );

    var composed = Compose( File.ReadAllText( templatePath ), relayExePath );

    // The file is written without a BOM, and any manifest already there is overwritten.
    File.WriteAllText( manifestPath, composed, new UTF8Encoding( false ) );

    // The file is read from disk again, not from the composed text, so the check covers what is
    // actually on disk; Verify compares against the unescaped path.
    Verify( File.ReadAllText( manifestPath ), relayExePath, manifestPath );
    }

  /// <summary>
  /// Reads a composed manifest back: the host's name, and its path, which Chrome
  /// starts.
  /// </summary>
  /// <exception cref="ArgumentException">
  /// <paramref name="manifestJson"/> is null or empty.
  /// </exception>
  /// <exception cref="InvalidDataException">
  /// The host's name is not the Task Mining host, or its path is not
  /// <paramref name="relayExePath"/>.
  /// </exception>
  public static void Verify( string manifestJson, string relayExePath, string source )
    {
    ArgumentException.ThrowIfNullOrEmpty( manifestJson );

    using var document = JsonDocument.Parse( manifestJson );

    var name = document.RootElement.TryGetProperty( "name", out var n ) ? n.GetString() : null;
    // A name or path that is missing or null comes through as null and fails the check below; a
    // value that is not a string throws in GetString.
    var path = document.RootElement.TryGetProperty( "path", out var p ) ? p.GetString() : null;

    // The path is compared ordinally, case included, so it must match the argument exactly, not
    // just name the same file.
    if ( name != "com.valdetor.taskmining" || !string.Equals( path, relayExePath, StringComparison.Ordinal ) )
      throw new InvalidDataException(
          $"The host manifest {source} reads back as name '{name}', path '{path}', not com.valdetor.taskmining, {relayExePath}." );
    }
  }
