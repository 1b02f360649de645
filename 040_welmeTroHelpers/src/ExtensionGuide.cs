using System.Diagnostics;
using System.Net;
using System.Text;
using valdetor.SuperLogging;

namespace welmeTro.Helpers;

/// <summary>
/// The guide the finished install leaves the user, written to
/// <see cref="AgentInstallLayout.ExtensionGuide"/> and opened: where the
/// unpacked extension is, its id and version, and where recordings go.
///
/// The page is an HTML template embedded in the setup; every value filled in
/// is HTML-encoded.
/// </summary>
public static class ExtensionGuide
  {
  /// <summary>
  /// The name is the default namespace plus the file name; moving or renaming the embedded file
  /// means changing this to match.
  /// </summary>
  private const string ResourceName = "welmeTro.ExtensionGuide.html";

  /// <summary>
  /// The page text: <paramref name="template"/> with the tokens filled.
  /// </summary>
  /// <exception cref="ArgumentException">
  /// <paramref name="template"/> is null or empty.
  /// </exception>
  /// <exception cref="ArgumentException">
  /// <paramref name="extensionId"/> or <paramref name="version"/> is null or empty.
  /// </exception>
  /// <exception cref="ArgumentNullException">
  /// <paramref name="layout"/> is null.
  /// </exception>
  public static string Compose(
      string template,
      AgentInstallLayout layout,
      string extensionId,
      string version )
    {
    ArgumentException.ThrowIfNullOrEmpty( template );
    ArgumentNullException.ThrowIfNull( layout );
    ArgumentException.ThrowIfNullOrEmpty( extensionId );
    ArgumentException.ThrowIfNullOrEmpty( version );

    // Every token is replaced ordinally wherever it appears; a token the template lacks is skipped
    // without an error, and a misspelt one stays in the page.
    return template
        .Replace( "{{EXTENSION_FOLDER}}", WebUtility.HtmlEncode( layout.ExtensionFolder ), StringComparison.Ordinal )
        .Replace( "{{EXTENSION_ID}}", WebUtility.HtmlEncode( extensionId ), StringComparison.Ordinal )
        .Replace( "{{VERSION}}", WebUtility.HtmlEncode( version ), StringComparison.Ordinal )
        .Replace( "{{RECORDINGS_FOLDER}}", WebUtility.HtmlEncode( AgentInstallLayout.RecordingsFolder ), StringComparison.Ordinal )
        .Replace( "{{GUIDE_PATH}}", WebUtility.HtmlEncode( layout.ExtensionGuide ), StringComparison.Ordinal );
    }

  /// <summary>
  /// Writes the guide to <see cref="AgentInstallLayout.ExtensionGuide"/>.
  /// </summary>
  public static void Write( AgentInstallLayout layout, string extensionId, string version )
    {
    ArgumentNullException.ThrowIfNull( layout );

    // The setup folder may not exist yet on a first install, and the write would fail without it.
    Directory.CreateDirectory( layout.SetupFolder );

    // The template is read on every call; the page is written without a BOM and replaces any guide
    // already there.
    File.WriteAllText( layout.ExtensionGuide, Compose( ReadTemplate(), layout, extensionId, version ), new UTF8Encoding( false ) );

    Log.Information( $"Wrote the extension guide {layout.ExtensionGuide}" );
    }

  /// <summary>
  /// Opens the guide in the user's default HTML handler.
  /// </summary>
  public static void Open( AgentInstallLayout layout )
    {
    ArgumentNullException.ThrowIfNull( layout );

    // UseShellExecute hands the path to the shell, so the handler registered for .html opens it;
    // without it, starting a .html file would fail.
    var start = new ProcessStartInfo( layout.ExtensionGuide )
      {
      UseShellExecute = true
      };

    // The returned Process may be null when an already running handler takes the file; it is
    // disposed either way and not waited for.
    using var process = Process.Start( start );
    Log.Information( $"Opened the extension guide {layout.ExtensionGuide}" );
    }

  private static string ReadTemplate()
    {
    using var stream = typeof( ExtensionGuide ).Assembly.GetManifestResourceStream( ResourceName )
        ?? throw new InvalidOperationException( "The setup has no embedded welmeTro.ExtensionGuide.html; it was built wrongly." );

    using var reader = new StreamReader( stream, Encoding.UTF8 );
    return reader.ReadToEnd();
    }
  }
