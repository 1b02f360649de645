using System;

namespace valdetor.Studio.Types;

/// <summary>
/// Single source of truth for "is this call allowed to leave the network when the server is running
/// without internet access".
///
/// Routing checks through <see cref="IsOffline"/> changes posture without touching individual call
/// sites. The behaviour is opt-in: with the flag unset <see cref="IsAllowed(string)"/> is always
/// true, so this can be adopted one caller at a time without altering connected deployments.
///
/// Only endpoints the application is about to contact on its own should be routed through here.
/// </summary>
public static class OfflineEgressPolicy
{
    /// <summary>
    /// Reads the live static value on each call, with no cached copy.
    /// </summary>
    public static bool IsOffline => CyraNexStaticInfo.IsOfflineMode;

    /// <summary>
    /// True when the request may proceed. A URL that cannot be parsed is treated as blocked when
    /// offline rather than passed through: fails closed.
    /// </summary>
    public static bool IsAllowed(string url)
    {
        if (!IsOffline)
        {
            return true;
        }
        // When offline, an unparseable URL gives false; when online, anything passes, even null.
        return TryCreateUri(url, out var uri) && IsAllowed(uri);
    }

    public static bool IsAllowed(Uri uri)
    {
        if (!IsOffline)
        {
            return true;
        }

        if (uri is null)
        {
            return false;
        }

        // Loopback is accepted before the host check, so it never triggers a DNS lookup.
        if (uri.IsLoopback)
        {
            return true;
        }
        // DnsSafeHost drops the brackets around an IPv6 literal, so the endpoint policy can parse
        // it as an address.
        return OfflineEndpointPolicy.IsHostOfflineSafe(uri.DnsSafeHost);
    }

    /// <summary>
    /// Throws <see cref="InvalidOperationException"/> when the request is not allowed.
    ///
    /// Callers almost always need this shape: they are about to make the call anyway, so the cheap
    /// thing to add is one line at the top rather than a branch around it.
    /// </summary>
    public static void ThrowIfBlocked(string url, string operation)
    {
        if (!IsOffline)
        {
            return;
        }

        // Same rules as IsAllowed(string), but the message quotes the caller's original text.
        if (!TryCreateUri(url, out var uri) || !IsAllowed(uri))
        {
            throw new InvalidOperationException(GetBlockedMessage(operation, url));
        }
    }

    public static void ThrowIfBlocked(Uri uri, string operation)
    {
        if (IsOffline && !IsAllowed(uri))
        {
            // A null uri is blocked, and the message falls back to the generic destination
            // wording.
            throw new InvalidOperationException(GetBlockedMessage(operation, uri?.ToString()));
        }
    }

    public static bool TryCreateUri(string url, out Uri uri)
    {
        // On failure the out value is null despite its non-nullable type.
        uri = null!;

        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out uri)
            && (!string.IsNullOrEmpty(uri.Host) || url.Contains("://")))
        {
            return true;
        }
        // A bare host and port ("files.corp.example:5004") is not an absolute URI because the host
        // would read as a scheme.
        return Uri.TryCreate("http://" + url, UriKind.Absolute, out uri);
    }

    public static string GetBlockedMessage(string operation, string? target)
    {
        // A null or blank target is described as "the requested endpoint".
        var destination = string.IsNullOrWhiteSpace(target) ? "the requested endpoint" : target;

        // Point at the Private hosts field rather than only at the firewall, so the message is the
        // same whichever kind of network the blocked host is in.
        return $"Offline mode blocks {operation} from reaching {destination}. If that address is on your own network, add its host name to Private hosts in Server Settings.";
    }
}
