using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace valdetor.Studio.Types;

/// <summary>
/// Checks run in order: allow-list, machine-local name, IP literal, then DNS resolution. The first
/// match wins.
/// </summary>
public static class OfflineEndpointPolicy
{
    /// <summary>
    /// Hostnames an operator has explicitly cleared through Server Settings.
    ///
    /// This is an allow-list by default, on purpose. The check also accepts anything that
    /// resolves to a private or link-local address, but split-horizon corporate DNS is exactly what
    /// offline machines have: a download mirror or model runner behind the firewall but resolvable
    /// inside it resolves to a private address here, so the private-range test alone would wave it
    /// through the egress guard while still being a network call the operator does not want. An
    /// allow-list errs the other way, blocking any corporate host until someone names it, which is
    /// the behaviour the offline guarantee is built on.
    ///
    /// Loopback is not in the list because it never needed adding; localhost is always reachable in
    /// offline mode and resolves to loopback without consulting DNS.
    /// </summary>
    public static IReadOnlySet<string> AdditionalAllowedHosts => _additionalAllowedHosts;

    /// <summary>
    /// Replaces the allow-list from the raw Server Settings text.
    /// </summary>
    public static void SetAdditionalAllowedHosts(string? hostList)
    {
        // Swaps in a freshly built set and never mutates the old one, so a reader sees either the
        // old list or the new one. Null or blank text empties the list.
        _additionalAllowedHosts = ParseHostList(hostList);
    }

    /// <summary>
    /// Reads one hostname per line, commas and semicolons also accepted. Anything that is not a
    /// hostname (a URL, an IP literal, free text) is simply left out.
    /// </summary>
    public static IReadOnlySet<string> ParseHostList(string? hostList)
    {
        // Case-insensitive, so "Files.Corp" and "files.corp" collapse into one entry.
        var hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var entry in Entries(hostList).Where(IsHostName))
        {
            hosts.Add(entry);
        }
        return hosts;
    }

    /// <summary>
    /// The entries of the list that are not valid hostnames. Surfaced next to the field so an operator
    /// whose entry is ignored, typically because it carries a scheme or a port by habit, sees why
    /// rather than concluding that offline mode has stopped being offline.
    /// </summary>
    public static IReadOnlyList<string> NotHostNames(string? hostList)
    {
        // Repeats are reported once, ignoring case, in their first-seen order.
        return Entries(hostList).Where(entry => !IsHostName(entry)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    // CheckHostName rather than a regex. It applies the real DNS syntax rules. An IP literal is
    // deliberately not a member here.
    private static bool IsHostName(string entry) => Uri.CheckHostName(entry) == UriHostNameType.Dns;

    private static IEnumerable<string> Entries(string? hostList)
    {
        if (string.IsNullOrWhiteSpace(hostList))
        {
            yield break;
        }

        foreach (var entry in hostList.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // Trailing dots appear by habit on internal names and are not part of the name.
            var trimmed = entry.Trim().TrimEnd('.');

            // An entry made only of dots trims to nothing and is skipped.
            if (trimmed.Length > 0)
            {
                yield return trimmed;
            }
        }
    }

    private static IReadOnlySet<string> _additionalAllowedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns true when the base URL points at this machine, at an allow-listed host or at an
    /// address on a private or loopback network. Anything that resolves outside the local network
    /// still counts as external, so DNS cannot turn a remote host into an "internal" one.
    /// </summary>
    public static bool IsOfflineSafe(string baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return false;
        }

        // A bare "host:port" or a relative URL fails to parse here and is reported as not safe.
        if (!Uri.TryCreate(baseUrl.Trim(), UriKind.Absolute, out var uri))
        {
            return false;
        }
        return IsHostOfflineSafe(uri.Host);
    }

    /// <summary>
    /// Host-only form of <see cref="IsOfflineSafe(string)"/>, for checks that have no base URL to
    /// parse. A reverse proxy supplies only a hostname, not a scheme or a port, so handing it to the
    /// URL form would either need a fabricated scheme or fail to parse.
    /// </summary>
    public static bool IsHostOfflineSafe(string? host)
    {
        if (string.IsNullOrWhiteSpace(host))
        {
            return false;
        }

        // Trailing dots are removed the same way as for parsed entries, so "server." matches an
        // allow-listed "server".
        var hostName = host.Trim().TrimEnd('.');

        if (hostName.Length == 0)
        {
            return false;
        }

        // The operator has named this host themselves, so it is offline-safe by declaration.
        // Checked first because it is the only way to reach an internal name the heuristics below
        // would reject, such as "files.corp.example".
        if (AdditionalAllowedHosts.Contains(hostName))
        {
            return true;
        }

        // Checked before DNS, so localhost never costs a lookup.
        if (IsMachineLocalName(hostName))
        {
            return true;
        }

        // An IP literal is classified directly and never resolved. The allow-list holds no IPs, so
        // a public literal is always rejected.
        if (IPAddress.TryParse(hostName, out var address))
        {
            return IsPrivateOrLoopbackAddress(address);
        }
        return IsResolvedHostOfflineSafe(hostName);
    }

    /// <summary>
    /// Resolves a hostname and requires every address it returns to be private. Resolving rather than
    /// pattern-matching is what stops a public name from slipping through as "internal".
    ///
    /// A name that does not resolve is treated as internal when it looks like one. A name that
    /// looks external and does not resolve stays external.
    /// </summary>
    private static bool IsResolvedHostOfflineSafe(string host)
    {
        try
        {
            // A synchronous lookup on every call, which can block for the resolver timeout.
            var addresses = Dns.GetHostAddresses(host);

            if (addresses.Length == 0)
            {
                return IsPrivateHostName(host);
            }
            return addresses.All(IsPrivateOrLoopbackAddress);
        }
        catch (SocketException)
        {
            // The name did not resolve, so only its shape decides.
            return IsPrivateHostName(host);
        }
        catch (ArgumentException)
        {
            // The name was rejected as invalid, and the host is treated as external.
            return false;
        }
    }

    private static bool IsMachineLocalName(string host)
    {
        // A fully qualified form of the machine name does not match here and goes through DNS
        // instead.
        if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // The machine's own name resolves to loopback.
        return host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Names that only exist inside a corporate network carry an internal suffix, or are a single
    /// DNS label such as "selfhosted-valdetor-download". Deliberately not an exhaustive statement
    /// about internal DNS: it decides what is made of a server that cannot be resolved.
    /// </summary>
    private static bool IsPrivateHostName(string host)
    {
        // Example: "buildbox" and "nas.lan" count as internal, while "files.corp.example" does
        // not.
        if (host.EndsWith(".local", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".internal", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".lan", StringComparison.OrdinalIgnoreCase)
            || host.EndsWith(".intranet", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return !host.Contains('.');
    }

    private static bool IsPrivateOrLoopbackAddress(IPAddress ip)
    {
        if (IPAddress.IsLoopback(ip))
        {
            return true;
        }

        // ::ffff:10.0.0.5 names an IPv4 address and routes like one, so it is classified as one.
        // Without this it falls through to the IPv6 branches below and looks like an ordinary
        // internet address.
        if (ip.IsIPv4MappedToIPv6)
        {
            ip = ip.MapToIPv4();
        }

        if (ip.AddressFamily == AddressFamily.InterNetwork)
        {
            return IsPrivateIPv4(ip.GetAddressBytes());
        }
        // Any other address family counts as external.
        return ip.AddressFamily == AddressFamily.InterNetworkV6 && IsPrivateIPv6(ip);
    }

    private static bool IsPrivateIPv4(byte[] bytes)
    {
        if (bytes.Length != 4)
        {
            return false;
        }

        if (bytes[0] == 10)
        {
            return true;
        }

        if (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
        {
            return true;
        }

        if (bytes[0] == 192 && bytes[1] == 168)
        {
            return true;
        }

        // Link-local: no route, so egress cannot leave the network either.
        return bytes[0] == 169 && bytes[1] == 254;
    }

    /// <summary>
    /// Example: fd12::1 gives 0xFD &amp; 0xFE = 0xFC, which is private. fe80:: addresses return
    /// true through the link-local check.
    /// </summary>
    private static bool IsPrivateIPv6(IPAddress ip)
    {
        if (ip.IsIPv6LinkLocal)
        {
            return true;
        }

        var bytes = ip.GetAddressBytes();

        if (bytes.Length != 16)
        {
            return false;
        }

        // fc00::/7 is the unique-local block (the IPv6 counterpart of RFC1918).
        return (bytes[0] & 0xFE) == 0xFC;
    }
}
