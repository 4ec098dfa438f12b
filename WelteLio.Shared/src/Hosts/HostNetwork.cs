using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using WelteLio.Shared.Valkey;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// What listens on a host, and what interfaces and networks it has — read for an agent's own use, off
/// <c>/proc</c> and the runtime's interface list, with no Docker socket and no child process. The files read
/// here are read-only and world-readable, so a sandboxed unprivileged process can use every one of them.
/// </summary>
public static class HostNetwork
{
    private const string Tcp = "/proc/net/tcp";
    private const string Tcp6 = "/proc/net/tcp6";
    private const string Route = "/proc/net/route";

    /// <summary>
    /// Ports currently listening on a non-loopback address, IPv4 and IPv6, ascending and de-duplicated: a
    /// dual-stack socket's port is reported once.
    /// </summary>
    public static IReadOnlyList<int> ListeningPorts() =>
        ListeningPorts(new[] { Tcp, Tcp6 }.Where(File.Exists).Select(File.ReadAllText));

    /// <summary>
    /// Listening ports from the given <c>/proc/net/tcp</c>-format tables (a test seam). State <c>0A</c> is
    /// <c>LISTEN</c>; the local address's port is the hex field after the colon. Listeners on the IPv4
    /// <c>127.0.0.0/8</c> or the IPv6 <c>::1</c> loopback are skipped.
    /// </summary>
    public static IReadOnlyList<int> ListeningPorts(IEnumerable<string> tables)
    {
        // A SortedSet gives ascending order and drops duplicates, so a port found in both tcp and
        // tcp6 is listed once.
        var ports = new SortedSet<int>();
        foreach (var table in tables)
        {
            // Skip(1) drops the column header; a trailing empty line has fewer than 4 fields and
            // is skipped below.
            foreach (var line in table.Split('\n').Skip(1))
            {
                var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Field 3 is the socket state; only LISTEN rows count.
                if (fields.Length < 4 || fields[3] != "0A") continue;
                // The local address is "ADDR:PORT", with the port in hex: "00000000:1F90" is port
                // 8080.
                var local = fields[1].Split(':');
                if (local.Length != 2 || IsLoopback(local[0])) continue;
                ports.Add(Convert.ToInt32(local[1], 16));
            }
        }
        return [.. ports];
    }

    /// <summary>
    /// A little-endian <c>/proc/net/tcp</c> address of one of the loopback ranges: all of IPv4
    /// <c>127.0.0.0/8</c> (first byte <c>7F</c>, which is the last two of the eight characters) or the
    /// IPv6 <c>::1</c>.
    /// </summary>
    private static bool IsLoopback(string address) =>
        address.Length == 8
            ? address.EndsWith("7F", StringComparison.Ordinal)
            : address == "00000000000000000000000001000000";

    /// <summary>Addresses of the host's live network interfaces, excluding loopback.</summary>
    public static IReadOnlyList<InterfaceAddress> InterfaceAddresses() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(i => i.GetIPProperties().UnicastAddresses
                .Select(a => new InterfaceAddress(i.Name, a.Address, a.PrefixLength)))
            .ToList();

    /// <summary>
    /// The host-network subset of <paramref name="addresses"/>, each once, in enumeration order. Bridge
    /// interfaces, loopback and link-local addresses are omitted; what bridges carry is container traffic.
    /// </summary>
    public static IReadOnlyList<IPAddress> PrivateAddresses(IEnumerable<InterfaceAddress> addresses) =>
        addresses.Where(IsPrivateNetworkAddress).Select(a => a.Address).Distinct().ToList();

    /// <summary>
    /// The host-network CIDRs: every private prefix on an interface that is neither a container bridge nor
    /// loopback, masked to its network address, plus the private routes of <paramref name="routeTable"/>
    /// (<c>/proc/net/route</c> format) through those same interfaces. Host addresses without a wider prefix,
    /// default routes and host routes are skipped.
    /// </summary>
    public static IReadOnlyList<string> PrivateNetworks(
        IEnumerable<InterfaceAddress> addresses, string? routeTable)
    {
        var kept = addresses.Where(IsPrivateNetworkAddress).ToList();
        var networks = new List<string>();

        foreach (var address in kept)
        {
            var bits = address.Address.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
            // Prefix 0 would cover everything, and a full-length prefix (/32, /128) is a lone host
            // with no wider network, so both are skipped.
            if (address.PrefixLength <= 0 || address.PrefixLength >= bits) continue;
            networks.Add(Cidr(address.Address, address.PrefixLength));
        }

        // Routes count only through interfaces that passed the bridge and loopback filter.
        var named = kept.Select(a => a.Interface).ToHashSet(StringComparer.Ordinal);
        foreach (var row in (routeTable ?? "").Split('\n').Skip(1))
        {
            // Columns used: 0 is the interface, 1 the destination, 7 the mask.
            var fields = row.Split(['\t', ' '], StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length < 8 || !named.Contains(fields[0])) continue;
            if (!uint.TryParse(fields[1], NumberStyles.HexNumber, null, out var destination)) continue;
            if (!uint.TryParse(fields[7], NumberStyles.HexNumber, null, out var mask)) continue;
            // Destination 0 is the default route.
            if (destination == 0) continue;

            // The destination is little-endian hex; on a little-endian host GetBytes restores
            // network order: "0000A8C0" gives 192.168.0.0.
            var address = new IPAddress(BitConverter.GetBytes(destination));
            // The prefix is the count of set mask bits: "00FFFFFF" gives 24.
            var prefix = BitOperations.PopCount(mask);
            if (!ValkeyServer.IsPrivate(address) || IPAddress.IsLoopback(address) || prefix is <= 0 or >= 32) continue;
            networks.Add(Cidr(address, prefix));
        }
        // An interface prefix and its connected route often give the same CIDR, and it is kept
        // once.
        return networks.Distinct().ToList();
    }

    /// <summary>This host's private CIDRs, from its interfaces and its own route table.</summary>
    public static IReadOnlyList<string> PrivateNetworks() =>
        PrivateNetworks(InterfaceAddresses(), File.Exists(Route) ? File.ReadAllText(Route) : null);

    /// <summary>
    /// Parses an IPv4/IPv6 prefix in CIDR form (<c>address/prefix</c>). Returns a masked CIDR (the address's
    /// own network, not the host address it was spelled with); <c>null</c> for a malformed or out-of-range
    /// prefix.
    /// </summary>
    public static string? NormalizeCidr(string text)
    {
        var halves = text.Trim().Split('/');
        if (halves.Length != 2 || !IPAddress.TryParse(halves[0], out var address)
            || !int.TryParse(halves[1], out var prefix)) return null;
        var bits = address.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
        // && binds tighter than ||, so each range test pairs with its own family.
        return prefix is < 0 or > 32 && bits == 32 || prefix is < 0 or > 128 && bits == 128
            ? null
            : Cidr(address, prefix);
    }

    private static string Cidr(IPAddress address, int prefix)
    {
        var bytes = address.GetAddressBytes();
        for (var i = 0; i < bytes.Length; i++)
        {
            var keep = Math.Clamp(prefix - i * 8, 0, 8);
            // When keep is 0, 0xFF << 8 truncates to byte 0 and clears the byte.
            bytes[i] &= (byte)(0xFF << (8 - keep));
        }
        return $"{new IPAddress(bytes)}/{prefix}";
    }

    /// <summary>
    /// An address that will answer on a private network: private by <see cref="ValkeyServer.IsPrivate"/>, and
    /// neither loopback nor link-local.
    /// </summary>
    public static bool IsPrivateAddress(IPAddress address)
    {
        // An IPv4-mapped IPv6 address is tested as the IPv4 address it carries.
        address = Unmapped(address);
        return !IPAddress.IsLoopback(address) && !IsLinkLocal(address) && ValkeyServer.IsPrivate(address);
    }

    public static bool IsPublic(IPAddress address)
    {
        address = Unmapped(address);
        if (ValkeyServer.IsPrivate(address) || IPAddress.IsLoopback(address) || IsLinkLocal(address)) return false;
        var b = address.GetAddressBytes();
        return address.AddressFamily switch
        {
            AddressFamily.InterNetwork => b[0] != 0 && b[0] < 224 && !(b[0] == 100 && (b[1] & 0xC0) == 0x40),
            AddressFamily.InterNetworkV6 => (b[0] & 0xE0) == 0x20, // Global Unicast 2000::/3
            _ => false
        };
    }

    /// <summary>
    /// The one public address a host should advertise: the configured one (validated), else the public
    /// address the sentinel listens on or that an interface holds. No guessing and no lookup service — an
    /// address a host broadcasts wrongly sends every caller the wrong way, so an ambiguous choice is none at
    /// all.
    /// </summary>
    public static IPAddress? PublicAddress(
        string? configured, IEnumerable<IPEndPoint> listeners, IEnumerable<IPAddress> hostAddresses, out string? problem)
    {
        problem = null;
        if (!string.IsNullOrWhiteSpace(configured))
        {
            // A configured value always wins. If it is not public, the result is null with a
            // problem, never a discovered fallback.
            if (IPAddress.TryParse(configured.Trim(), out var address) && IsPublic(address))
                return Unmapped(address);
            problem = $"sentinel:publicAddress '{configured}' is no public address; none is reported";
            return null;
        }

        // Candidates are compared unmapped, so an IPv4-mapped listener matches its IPv4 interface
        // address.
        var candidates = hostAddresses.Select(Unmapped).Where(IsPublic).Distinct().ToList();
        foreach (var listener in listeners)
        {
            var bound = Unmapped(listener.Address);
            // A listener bound to one public host address advertises exactly that address.
            if (candidates.Contains(bound)) return bound;

            // A wildcard listener publishes wherever its host answers publicly; one interface can only
            // be that at one address per family.
            if (bound.Equals(IPAddress.Any)
                && candidates.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) is { } first)
                return first;
            // An IPv6 wildcard takes the first candidate of either family.
            if (bound.Equals(IPAddress.IPv6Any) && candidates.Count > 0) return candidates[0];
        }
        // When nothing matches, the result is null with no problem set: an unanswered question,
        // not an error.
        return null;
    }

    private static IPAddress Unmapped(IPAddress address) => address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;

    private static bool IsLinkLocal(IPAddress address) => address.AddressFamily == AddressFamily.InterNetworkV6
        ? address.IsIPv6LinkLocal
        : address.GetAddressBytes() is [169, 254, ..];

    /// <summary>Bridge interfaces whose addresses name containers, not this host's network.</summary>
    private static readonly string[] LocalBridges = [
        "docker", "br-", "veth", "virbr", "lxc", "cni", "flannel", "podman", "kube", "cali", "tunl", "vxlan", "cilium"
    ];

    /// <summary>
    /// Bridge names match by prefix, ordinally, so "docker0" and "veth1" are both excluded.
    /// </summary>
    private static bool IsPrivateNetworkAddress(InterfaceAddress address) =>
        !LocalBridges.Any(b => address.Interface.StartsWith(b, StringComparison.Ordinal))
        && !IPAddress.IsLoopback(address.Address) && !address.Address.IsIPv6LinkLocal
        && ValkeyServer.IsPrivate(address.Address);
    public sealed record InterfaceAddress(string Interface, IPAddress Address, int PrefixLength);
}
