using System.Net;
using System.Net.Sockets;

using WelteLio.Shared.Dns;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// Reading and writing the host's <c>.internal</c> plumbing: the systemd-resolved drop-in owned
/// by <c>weltelio host dns</c>, and the local stub's general configuration that must not be
/// disturbed (plan/Plan-internal-dns.md). Every transformation is pure and unit-testable; the
/// file I/O wrappers are thin and live here beside them.
/// </summary>
public static class InternalDns
{
    /// <summary>
    /// The drop-in's path. Its own file, not <c>/etc/systemd/resolved.conf</c>: a drop-in is
    /// added and removed as a whole and nothing else of the host's is parsed around.
    /// </summary>
    public const string DropIn = "/etc/systemd/resolved.conf.d/weltelio.conf";

    /// <summary>
    /// First line of every file this tool writes. The write path's ownership test: a file without
    /// it is not this tool's.
    /// </summary>
    public const string Marker = "# WelteLio: .internal resolves through Sentinel (weltelio host dns) - plan/Plan-internal-dns.md";

    /// <summary>The hosts file the static route is written to.</summary>
    public const string HostsFile = "/etc/hosts";

    /// <summary>The system resolver configuration, for the stub heuristic and the write notice.</summary>
    public const string ResolvConf = "/etc/resolv.conf";

    /// <summary>The systemd-resolved configuration the preflight inspects.</summary>
    public const string ResolvedConf = "/etc/systemd/resolved.conf";

    /// <summary>Drop-in directories systemd-resolved reads, in its own precedence order.</summary>
    public static readonly string[] ResolvedDropInDirectories = ["/etc/systemd/resolved.conf.d", "/run/systemd/resolved.conf.d", "/usr/local/lib/systemd/resolved.conf.d", "/usr/lib/systemd/resolved.conf.d"];

    // The zone test used by every parse below: the name itself and anything beneath it.
    private static bool InZone(string name) => name.EndsWith(".internal", StringComparison.OrdinalIgnoreCase) || name.Equals("internal", StringComparison.OrdinalIgnoreCase);

    /// <summary>The drop-in's content: the marker, then the sentinels as the <c>~internal</c> routing domain's servers.</summary>
    public static string Render(IEnumerable<IPAddress> sentinels)
        => $"""
            {Marker}
            [Resolve]
            DNS={string.Join(' ', sentinels.Select(a => a.ToString()))}
            Domains=~internal

            """;

    /// <summary>True when the content carries this tool's marker; the write path's only ownership test.</summary>
    public static bool IsOwn(string? content) => content?.Contains(Marker, StringComparison.Ordinal) == true;

    /// <summary>
    /// The ordered name servers of a drop-in this tool owns; empty for any other content. IP
    /// literals only - resolved.conf's DNS= carries no hostname syntax at all.
    /// </summary>
    public static IReadOnlyList<IPAddress> Sentinels(string dropIn)
        => !IsOwn(dropIn) ? [] : dropIn.Split('\n')
            .Select(l => l.Trim())
            .Where(l => l.StartsWith("DNS=", StringComparison.Ordinal))
            .SelectMany(l => l[4..].Split([' '], StringSplitOptions.RemoveEmptyEntries))
            .Select(a => IPAddress.TryParse(a, out var address) ? address : null)
            .OfType<IPAddress>()
            .ToList();

    /// <summary>
    /// The <c>.internal</c> entries of a hosts file: blank lines and comments dropped, the first
    /// field kept whatever it is, names after an inline comment ignored. A v6-only entry must
    /// survive the rewrite exactly as written.
    /// </summary>
    public static IReadOnlyList<string> HostsFileEntries(string? hosts)
        => (hosts ?? string.Empty).Split('\n')
            .Select(l => l.Trim())
            .Where(l => l.Length > 0 && !l.StartsWith('#'))
            .Where(l => (l.Contains('#') ? l[..l.IndexOf('#')] : l).Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries).Skip(1).Any(name => InZone(name.TrimEnd('.'))))
            .ToList();

    /// <summary>
    /// True when resolv.conf reads as systemd-resolved's stub: a name server at 127.0.0.53.
    /// </summary>
    public static bool UsesResolvedStub(string? resolvConf)
        => (resolvConf ?? string.Empty).Split('\n')
            .Select(l => l.Trim())
            .Any(l => l.StartsWith("nameserver", StringComparison.Ordinal) && l.EndsWith("127.0.0.53", StringComparison.Ordinal));

    /// <summary>
    /// The selected sentinel's address for an endpoint string - the literal itself, or the first
    /// private record the system resolver returns. Null when a hostname does not resolve: an
    /// immediate, legible failure.
    /// </summary>
    public static async Task<IPAddress?> SentinelAddressAsync(string host, CancellationToken cancellationToken = default)
    {
        IPAddress[] records;
        // Brackets are stripped so a bracketed IPv6 endpoint such as [fd00::53] parses as a
        // literal; a literal skips the resolver entirely.
        if (IPAddress.TryParse(host.Trim('[', ']'), out var literal))
        {
            records = [literal];
        }
        else
        {
            try
            {
                // Only a SocketException means "did not resolve"; a cancellation propagates to the
                // caller rather than reading as a missing host.
                records = await System.Net.Dns.GetHostAddressesAsync(host, cancellationToken);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        return records.Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).FirstOrDefault(HostNetwork.IsPrivateAddress);
    }

    /// <summary>
    /// True when an address answers an SOA question for <c>internal</c> without error, with a
    /// non-empty authoritative answer. One query per sentinel, no retries: the preflight decides
    /// what an absence means.
    /// </summary>
    public static async Task<bool> AnswersAsync(IPAddress server, TimeSpan timeout, int port = 53)
    {
        const ushort StartOfAuthority = 6;
        // Next's upper bound is exclusive, so the id falls in 0..65534. It ties the reply to this
        // query, since stray datagrams on the socket are skipped.
        var id = (ushort)Random.Shared.Next(ushort.MaxValue);
        try
        {
            using var client = new UdpClient(server.AddressFamily);
            // One deadline covers both the send and every receive. A server that keeps sending
            // unrelated datagrams still ends in a timeout, never an endless loop.
            using var cancel = new CancellationTokenSource(timeout);
            await client.SendAsync(DnsQuery.Create(id, "internal", StartOfAuthority), new IPEndPoint(server, port), cancel.Token);

            while (true)
            {
                var message = (await client.ReceiveAsync(cancel.Token)).Buffer;
                // Replies that do not parse or carry another id are ignored; only the first
                // matching reply decides.
                if (!DnsQuery.TryReadAnswer(message, id, out var code, out var answerCount, out var authoritative))
                {
                    continue;
                }

                // An error code, an empty answer or a non-authoritative (cached or forwarded)
                // answer all count as not answering.
                return code == DnsResponseCode.NoError && answerCount > 0 && authoritative;
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// The host's systemd-resolved configuration as <c>(file, content)</c> in precedence order:
    /// the main file first, then the drop-in directories' files by file name, first directory
    /// winning a clash - the order resolved.conf(5) documents.
    /// </summary>
    public static IReadOnlyList<(string Path, string Content)> ReadResolvedConfiguration()
    {
        List<(string Path, string Content)> configuration = [];
        if (System.IO.File.Exists(ResolvedConf))
        {
            configuration.Add((ResolvedConf, System.IO.File.ReadAllText(ResolvedConf)));
        }

        // Keyed by file name, so a file in an earlier directory shadows the same name in a later
        // one.
        Dictionary<string, string> dropIns = new(StringComparer.Ordinal);
        foreach (var directory in ResolvedDropInDirectories.Where(Directory.Exists))
        {
            foreach (var path in Directory.GetFiles(directory, "*.conf"))
            {
                // TryAdd keeps the first directory's path, which is the one with precedence.
                dropIns.TryAdd(System.IO.Path.GetFileName(path), path);
            }
        }

        // Ordinal name order across all directories, not per directory: a/10-x.conf and
        // b/05-y.conf read as 05-y, then 10-x.
        foreach (var (_, path) in dropIns.OrderBy(d => d.Key, StringComparer.Ordinal))
        {
            configuration.Add((path, System.IO.File.ReadAllText(path)));
        }

        return configuration;
    }

    /// <summary>
    /// The servers the configuration leaves active in the global scope, in precedence order, as
    /// (file, server) pairs - a DNS= line only applies from inside the [Resolve] section, and an
    /// empty DNS= resets the list. Anything this tool owns never counts.
    /// </summary>
    public static IReadOnlyList<(string Path, string Server)> OtherGlobalServers(IEnumerable<(string Path, string Content)> configuration, IReadOnlyList<IPAddress> sentinels)
    {
        List<(string Path, string Server)> servers = [];
        // The marker check skips this tool's own drop-in wholesale, whatever servers it lists.
        foreach (var (path, content) in configuration.Where(f => !IsOwn(f.Content)))
        {
            var inResolveSection = false;
            foreach (var trimmed in content.Split('\n').Select(l => l.Trim()))
            {
                if (trimmed.StartsWith('['))
                {
                    // Any section header ends [Resolve]; a DNS= under another header is ignored.
                    inResolveSection = trimmed == "[Resolve]";
                }
                else if (inResolveSection && trimmed.StartsWith("DNS=", StringComparison.Ordinal))
                {
                    // An empty DNS= drops everything collected so far, from earlier files too, so
                    // a later file can reset the global list.
                    if (trimmed[4..].Trim().Length == 0)
                    {
                        servers.Clear();
                    }
                    else
                    {
                        servers.AddRange(trimmed[4..].Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries).Select(server => (path, server)));
                    }
                }
            }
        }

        return servers.Where(s =>
        {
            var address = ServerAddress(s.Server);
            // Values that are not IP literals are kept, since they cannot be shown to be a
            // sentinel.
            return address == null || !sentinels.Contains(address);
        }).ToList();
    }

    /// <summary>
    /// The DNS servers systemd-resolved reports per link: <c>resolvectl dns</c>'s
    /// <c>Link 2 (enp7s0): 10.1.0.24</c> lines, links without servers dropped. Servers are kept
    /// verbatim - an IPv6 server may carry an interface-name suffix or a port.
    /// </summary>
    public static IReadOnlyList<(string Link, IReadOnlyList<string> Servers)> LinkServers(string resolvectlDns)
        => (resolvectlDns ?? string.Empty).Split('\n')
            .Select(l => l.Trim())
            .Where(l => l.StartsWith("Link ", StringComparison.Ordinal) && l.Contains("):", StringComparison.Ordinal))
            .Select(l => (
                Link: l[(l.IndexOf('(') + 1)..l.IndexOf("):", StringComparison.Ordinal)],
                Servers: (IReadOnlyList<string>)l[(l.IndexOf("):", StringComparison.Ordinal) + 2)..].Split([' '], StringSplitOptions.RemoveEmptyEntries)))
            .Where(l => l.Servers.Count > 0)
            .ToList();

    // An IP literal's address within a DNS= value: [2001:db8::53]:55, 10.1.0.24#54, fe80::53%3.
    private static IPAddress? ServerAddress(string server)
    {
        var value = server.Split('#')[0];
        // A bracketed form takes what lies between the brackets: [2001:db8::53]:55 gives
        // 2001:db8::53.
        if (value.StartsWith('[') && value.IndexOf(']') is var close and > 0)
        {
            value = value[1..close];
        }
        else if (value.Count(c => c == ':') == 1)
        {
            value = value[..value.IndexOf(':')];
        }

        // The zone suffix is removed last, so fe80::53%3 parses as fe80::53.
        value = value.Split('%')[0];
        return IPAddress.TryParse(value, out var address) ? address : null;
    }
}
