using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace welmeTro.Helpers;

/// <summary>
/// The extension id a key makes, and the check that the relay's host
/// manifest allows the extension with that id to connect.
/// </summary>
public static class ExtensionIdentity
  {
  /// <summary>The id Chrome would give an extension with this key.</summary>
  /// <exception cref="ArgumentException">
  /// <c>base64Key</c> is null or empty.
  /// </exception>
  public static string IdFromKey( string base64Key )
    {
    ArgumentException.ThrowIfNullOrEmpty( base64Key );

    // A key that is not valid Base64 throws FormatException here; the hash is over the decoded
    // bytes, not over the text.
    var hash = SHA256.HashData( Convert.FromBase64String( base64Key ) );

    // The first 16 bytes of the hash, each byte's two nibbles spelled a..p.
    var id = new StringBuilder( 32 );
    foreach ( var b in hash.AsSpan( 0, 16 ) )
      {
      // A nibble from 0 to 15 maps to 'a' to 'p'; for example byte 0x3C gives 'd' then 'm', so 16
      // bytes give a 32-letter id.
      id.Append( (char) ( 'a' + ( b >> 4 ) ) );
      id.Append( (char) ( 'a' + ( b & 0xF ) ) );
      }

    return id.ToString();
    }

  /// <summary>
  /// The id a manifest.json's own <c>key</c> gives.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// <c>manifestJson</c> has no <c>key</c>: Chrome would give the extension a
  /// random id the relay does not allow, so the package is broken.
  /// </exception>
  public static string IdFromManifest( string manifestJson )
    {
    ArgumentException.ThrowIfNullOrEmpty( manifestJson );

    using var document = JsonDocument.Parse( manifestJson );

    // A key that is missing, is not a string or is empty is all treated as no key, since none of
    // these gives a fixed id.
    if ( !document.RootElement.TryGetProperty( "key", out var key )
        || key.ValueKind != JsonValueKind.String
        || string.IsNullOrEmpty( key.GetString() ) )
      throw new InvalidDataException(
          "The extension's manifest.json has no \"key\", so Chrome would give it a random id the relay does not allow. The package is broken; download the setup again." );

    return IdFromKey( key.GetString()! );
    }

  /// <summary>
  /// The origins the native host manifest allows to start it, or none when it
  /// has no <c>allowed_origins</c> array.
  /// </summary>
  public static IReadOnlyList<string> AllowedOrigins( string hostManifestJson )
    {
    ArgumentException.ThrowIfNullOrEmpty( hostManifestJson );

    using var document = JsonDocument.Parse( hostManifestJson );

    if ( !document.RootElement.TryGetProperty( "allowed_origins", out var origins )
        || origins.ValueKind != JsonValueKind.Array )
      return [];

    // A non-string entry in the array fails in GetString, while a JSON null entry becomes "" and
    // so never matches an origin.
    return origins.EnumerateArray().Select( o => o.GetString() ?? "" ).ToList();
    }

  /// <summary>
  /// The manifest's id, provided the relay's template allows it.
  /// </summary>
  /// <exception cref="InvalidDataException">
  /// The extension in <c>extensionManifestJson</c> has no key, or answers to an
  /// id the relay's host manifest template does not allow.
  /// </exception>
  public static string CheckRelayAllowsExtension( string extensionManifestJson, string templateJson )
    {
    var id = IdFromManifest( extensionManifestJson );
    // The trailing slash belongs to the origin: Chrome lists allowed_origins in this exact form,
    // and the match below is ordinal.
    var origin = $"chrome-extension://{id}/";

    var allowed = AllowedOrigins( templateJson );
    // An exact, case-sensitive match is needed; a template with no allowed_origins array allows
    // nothing, so it always ends up here.
    if ( !allowed.Contains( origin, StringComparer.Ordinal ) )
      throw new InvalidDataException(
          $"The package's extension has id {id}, but its relay allows only: {string.Join( ", ", allowed )}. " +
          "The extension and the relay come from different builds; the package is broken." );

    return id;
    }
  }
