using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// What <c>bellemex host dns</c> gathers about a machine's DNS state: one reading of each source, so the decisions above it are testable without
/// root or a machine like the admin's.
/// </summary>
public sealed record ResolverFacts(
    /// <summary>Whether anything named /etc/resolv.conf is there at all.</summary>
    bool ResolvConfExists,
    /// <summary>What it is a symbolic link to (null when it isn't one).</summary>
    string? ResolvConfLink,
    /// <summary>The other resolver services running on the host (<see cref="ResolvedSetup.OtherResolvers"/>).</summary>
    IReadOnlyList<string> ActiveResolvers,
    /// <summary>Whether ifupdown brings the network up (/etc/network/interfaces and ifup).</summary>
    bool Ifupdown,
    /// <summary>The stanzas of /etc/network/interfaces and of what it sources.</summary>
    IReadOnlyList<IfupdownStanza> Stanzas,
    /// <summary>The interface of the default route (null without one).</summary>
    string? DefaultInterface);

/// <summary>One <c>iface</c> line: the interface, its address family and its method.</summary>
public sealed record IfupdownStanza(string Interface, string Family, string Method);

/// <summary>
/// The way DNS is set up on a machine whose resolver state is in resolvconf's place: the refusal (what a machine must not
/// have before the change, decided from what it has), and what the change writes.
/// </summary>
/// <remarks>
/// <para>
/// With resolvconf gone, nothing gives systemd-resolved the interface's servers any more. The change links /etc/resolv.conf to resolved's stub
/// (<see cref="StubTarget"/>), installs an ifupdown hook (<see cref="RenderHook"/>) that hands resolved the servers /etc/resolv.conf listed, and a oneshot
/// unit (<see cref="RenderUnit"/>) that runs the hook again once resolved runs. .internal goes to Sentinel.
/// </para>
/// <para>
/// When resolved doesn't resolve, a static resolv.conf naming the servers directly (<see cref="RenderStaticResolvConf"/>) takes its place; the old file is
/// kept at <see cref="ResolvConfBackup"/>.
/// </para>
/// </remarks>
public static partial class ResolvedSetup
{
    /// <summary>The package the change installs.</summary>
    public const string Package = "systemd-resolved";

    /// <summary>The unit that runs the hook once resolved runs.</summary>
    public const string UnitName = "weltelio-dns-links.service";
    /// <summary>That unit's file.</summary>
    public const string Unit = "/etc/systemd/system/weltelio-dns-links.service";

    /// <summary>A well-known public name.</summary>
    public const string PublicName = "deb.debian.org";

    /// <summary>resolved's cached stub, as the resolv.conf symbolic link must point at it.</summary>
    public const string StubTarget = "../run/systemd/resolve/stub-resolv.conf";

    /// <summary>Where the file written before the change goes.</summary>
    public const string ResolvConfBackup = "/etc/resolv.conf.weltelio-backup";

    /// <summary>The interfaces file ifupdown brings up.</summary>
    public const string Interfaces = "/etc/network/interfaces";

    /// <summary>ifupdown's sourced-files directory.</summary>
    public const string InterfacesDirectory = "/etc/network/interfaces.d";

    /// <summary>What resolv.conf names when resolvconf's symbolic link is there.</summary>
    private const string ResolvconfFile = "/run/resolvconf/resolv.conf";

    /// <summary>What resolv.conf names when systemd-resolved's own symbolic link is there.</summary>
    private const string StubFile = "/run/systemd/resolve/stub-resolv.conf";

    /// <summary>The file a resolv.conf symbolic link names, normalized, or null when the target is no symbolic link.</summary>
    /// <remarks>
    /// <paramref name="target"/> is the raw symbolic link as readlink prints it - possibly relative. Classifying on it would call /etc/resolv.conf ->
    /// ../run/resolvconf/resolv.conf (what sits there) "some file of its own" - the one alternative the change refuses in the end - so the normalized form is
    /// what is classified: relative targets are relative to /etc, as the kernel reads them (and the change names the stub as such, one component higher).
    /// </remarks>
    private static string? Resolve(string? target) =>
        string.IsNullOrWhiteSpace(target) ? null
            : Path.GetFullPath(target, Path.GetDirectoryName("/etc/resolv.conf")!);

    /// <summary>Whether resolv.conf is the symbolic link resolvconf puts above /run/resolvconf/resolv.conf.</summary>
    public static bool IsResolvconfLink(string? target) => Resolve(target) is ResolvconfFile;

    /// <summary>Whether resolv.conf is the symbolic link systemd-resolved's own service puts above its stub file.</summary>
    public static bool IsStubLink(string? target) => Resolve(target) is StubFile;

    /// <summary>Why the current machine can't be set up this way, or null when it can (what <c>bellemex host dns</c> says and where it stops).</summary>
    public static string? Refusal(ResolverFacts facts)
    {
        // The order is the order of the refusal reasons: another resolver service is reported
        // ahead of any problem with resolv.conf or the network.
        if (facts.ActiveResolvers.Count > 0)
            return string.Join(", ", facts.ActiveResolvers) + " runs here and hands the resolver its servers";
        if (!facts.ResolvConfExists)
            return "there is no /etc/resolv.conf";
        string? link = facts.ResolvConfLink;
        // A link that isn't resolvconf's is refused. No link at all (null) passes, so a plain file
        // of its own is accepted.
        if (link != null && !IsResolvconfLink(link))
            return "/etc/resolv.conf points at " + link + " - neither resolvconf's nor a file of its own";
        if (!facts.Ifupdown)
            return "ifupdown doesn't bring the network up (/etc/network/interfaces and ifup)";
        string? name = facts.DefaultInterface;
        if (name == null)
            return "there is no default route to tell the interface by";
        // This is checked before the name reaches RenderHook or RenderUnit, which would throw on
        // it.
        if (!IsInterfaceName(name))
            return "the default route's interface '" + name + "' is no interface name";
        // The stanza may be of either family; only the name has to match for the if-up hook to be
        // called for it.
        if (!facts.Stanzas.Any(s => s.Interface == name))
            return "ifupdown doesn't bring up " + name
                + ", the interface of the default route - a hook of its would never run";
        return null;
    }

    /// <summary>Whether the interface is brought up over DHCP (IPv4).</summary>
    public static bool IsDhcp(IEnumerable<IfupdownStanza> stanzas, string name) =>
        stanzas.Any(s => s.Interface == name && s.Family == "inet" && s.Method == "dhcp");

    /// <summary>The <c>iface</c> stanzas of ifupdown's files, comments stripped (ifupdown itself wouldn't read a comment as configuration).</summary>
    public static IReadOnlyList<IfupdownStanza> Stanzas(IEnumerable<string> files) =>
        [.. files.SelectMany(f => f.Split('\n'))
                 .Select(line => (line.Contains('#') ? line[..line.IndexOf('#')] : line).Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries))
                 .Where(w => w is [var keyword, _, _, _, ..] && keyword == "iface")
                 .Select(w => new IfupdownStanza(w[1], w[2], w[3]))];

    /// <summary>The interface of the default route, per <c>ip -json route show default</c> for both families (the IPv4 route wins).</summary>
    public static string? DefaultRouteInterface(string? ipv4Json, string? ipv6Json) =>
        RouteDevice(ipv4Json) ?? RouteDevice(ipv6Json);

    /// <summary>The default route's device from one family's <c>ip -json route show default</c> output: the device of the first entry that names one.</summary>
    private static string? RouteDevice(string? json)
    {
        // Empty output means no default route for that family, and the IPv6 reading is then asked
        // instead.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Array) return null;
            foreach (var element in document.RootElement.EnumerateArray())
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty("dev", out var dev)
                    && dev.GetString() is { Length: > 0 } named)
                    return named;
            return null;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>The upstreams a resolv.conf names, excluding the ones that would route a server's own names back at itself (<paramref name="sentinels"/>) and those that aren't recursing servers (loopback, the unspecified addresses).</summary>
    /// <remarks>
    /// Arguments after an address are ignored, addresses that don't parse are dropped, and v4-mapped IPv6 is folded into what it pretends to be,
    /// so the sentinel match sees the address the kernel asks.
    /// </remarks>
    public static IReadOnlyList<IPAddress> UpstreamServers(string? resolvConf, IEnumerable<IPAddress> sentinels)
    {
        // The exclusion set is built after the mapping, so a sentinel given as v4-mapped won't
        // match; sentinels are compared exactly as passed.
        var excluded = sentinels.ToHashSet();
        return [.. (resolvConf ?? "").Split('\n')
                   .Select(l => l.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries))
                   .Where(w => w is [var k, _, ..] && k == "nameserver")
                   .Select(w => IPAddress.TryParse(w[1], out var address) ? address : null)
                   .OfType<IPAddress>()
                   .Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a)
                   .Where(a => !IPAddress.IsLoopback(a) && !a.Equals(IPAddress.Any) && !a.Equals(IPAddress.IPv6Any) && !excluded.Contains(a))
                   .Distinct()];
    }

    /// <summary>The ifupdown hook that gives resolved the interface's servers as it comes up.</summary>
    public const string Hook = "/etc/network/if-up.d/weltelio-dns";

    /// <summary>The first line of every hook installed to steer resolved - what a hook already in place must be for the change to count it.</summary>
    public const string HookMarker = "# Written by weltelio host dns (plan/Plan-internal-dns.md, step 5).";

    /// <summary>Every program ifupdown can be run as: where the Debian package keeps it (on a <c>usr</c>-merged system /sbin is the very same place), whatever is really on this machine.</summary>
    public static readonly string[] Ifup = ["/usr/sbin/ifup", "/sbin/ifup"];

    /// <summary>The services a machine must not run for the change to make sense: the point is to leave resolv.conf to resolved alone, and a service that writes it doesn't qualify.</summary>
    public static readonly string[] OtherResolvers = ["NetworkManager", "systemd-networkd", "dnsmasq", "unbound"];

    /// <summary>The hook for an interface: hands resolved the given servers for it by resolvectl, as the route for every domain.</summary>
    public static string RenderHook(string name, IEnumerable<IPAddress> servers)
    {
        // The name is spliced unquoted into shell lines and the unit, so it is validated here and
        // not left to the caller.
        if (!IsInterfaceName(name)) throw new ArgumentException($"'{name}' is no interface name.", nameof(name));
        // The trailing empty line ends the script with a newline. The domain "~." makes this link
        // the route for every domain, and its quotes stop the shell from touching it.
        return $"""
            #!/bin/sh
            {HookMarker}
            # systemd-resolved took resolvconf's place, and resolvconf's ifupdown and dhclient hooks went with it: nothing else gives
            # resolved {name}'s servers. These are the ones /etc/resolv.conf listed when it was written. .internal goes to Sentinel
            # through /etc/systemd/resolved.conf.d/weltelio.conf.
            [ "$IFACE" = {name} ] || exit 0
            command -v resolvectl >/dev/null || exit 0
            resolvectl dns {name} {string.Join(' ', servers)}
            resolvectl domain {name} '~.'
            
            """;
    }

    /// <summary>The oneshot unit that runs <see cref="Hook"/> once resolved runs (at boot and across a resolved restart).</summary>
    /// <remarks>
    /// At boot ifupdown runs the hook too early for resolved, and resolvectl's settings live in /run only, so the unit ties the hook to resolved's lifetime.
    /// </remarks>
    public static string RenderUnit(string name)
    {
        if (!IsInterfaceName(name)) throw new ArgumentException($"'{name}' is no interface name.", nameof(name));
        // The marker line goes first, so IsOwnHook also recognises this unit file; it starts with
        // '#', so systemd reads it as a comment.
        return $"""
            {HookMarker} It runs {Hook} once resolved runs:
            # at boot, ifupdown runs it too early for resolved, and resolvectl's settings live in /run only.
            [Unit]
            Description=WelteLio: the upstream DNS servers on {name} for systemd-resolved (.internal goes to Sentinel)
            Requires=systemd-resolved.service
            After=systemd-resolved.service network.target

            [Service]
            Type=oneshot
            Environment=IFACE={name}
            ExecStart={Hook}
            RemainAfterExit=yes

            [Install]
            WantedBy=multi-user.target

            """;
    }

    /// <summary>Whether <c>resolvectl dns</c> output has a global entry and no link servers - every query goes to Sentinel.</summary>
    public static bool EverythingToSentinel(string resolvectlDns) =>
        (resolvectlDns ?? "").Split('\n').Any(l => l.TrimStart().StartsWith("Global:", StringComparison.Ordinal)) &&
        InternalDns.LinkServers(resolvectlDns).Count == 0;

    /// <summary>Whether <paramref name="content"/> is a hook <c>host dns</c> wrote - it carries the marker - and may be overwritten.</summary>
    public static bool IsOwnHook(string? content) => content?.Contains(HookMarker, StringComparison.Ordinal) ?? false;

    /// <summary>A resolv.conf that names the servers directly, for when systemd-resolved doesn't resolve.</summary>
    public static string RenderStaticResolvConf(IEnumerable<IPAddress> servers)
    {
        var text = new StringBuilder();
        text.Append("# Written by weltelio host dns: systemd-resolved didn't resolve, so these servers are asked directly.\n");
        text.Append("# What was here before: /etc/resolv.conf.weltelio-backup.\n");
        foreach (var server in servers)
            text.Append($"nameserver {server}\n");
        return text.ToString();
    }

    /// <summary>Interface names resolvectl and ifupdown accept without shell quoting: what goes into hooks and unit files.</summary>
    /// <remarks>An interface name goes into a shell line unquoted, so an accepted name must be one that expands to exactly itself.</remarks>
    public static bool IsInterfaceName(string name) =>
        name.Length is > 0 and <= 15 && InterfaceName().IsMatch(name);

    [GeneratedRegex("^[A-Za-z0-9_][A-Za-z0-9_.@-]*$")]
    private static partial Regex InterfaceName();
}
