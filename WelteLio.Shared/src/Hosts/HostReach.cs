using System.Net;
using System.Net.Sockets;

namespace WelteLio.Shared.Hosts;

// Whether a URL's host answers here, and whose address it is on: resolve it
// (every address it resolves to - both families, so a dual-stack mirror
// doesn't report a side by the chance of which family comes first; each is
// tried in turn, with the timeout applying to each), then open and close a
// TCP connection to its port at the first that accepts. Nothing of the URL
// but the host: the port defaults by scheme the way Uri defaults it. The
// connection family comes out of the RESOLVED address; the name stays for
// the report.
public sealed record HostReachResult(
    string Name,
    string Url,
    string? Address,
    IReadOnlyList<string> Unreached,
    string? Problem)
{
    public bool Reached => Address is not null;

    // Which kind of network the answering address sits on.
    public string? Network
        => Address is not null && IPAddress.TryParse(Address, out var address)
            ? HostNetwork.IsPrivateAddress(address) ? "private"
                : HostNetwork.IsPublic(address) ? "public"
                : "local"
            : null;

    // The report's line, dressing HostNetwork's prose in the name and the
    // URL. When more than one address was tried, the ones that did NOT answer
    // are named too - what a consumer judging whether the URL is ever usable
    // needs to see ("ok" from one half of a dual-stack mirror is not "it
    // answers everywhere the host runs").
    public string Describe()
    {
        var line = Address is not null
            ? $"{Name} {Url}: reached at {Address} ({Network})"
            : $"{Name} {Url}: not reached - {Problem}";
        return Unreached.Count > 0 && Address is not null
            ? line + ", not at " + string.Join(", ", Unreached)
            : line;
    }
}

public static class HostReach
{
    public static async Task<HostReachResult> CheckAsync(
        string name, string url, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return new HostReachResult(name, url, Address: null, [], Problem: "no URL");

        // The host as a bracketed literal ([::1]) isn't an address literal at
        // all - brackets are URL notation (RFC 3986 s3.2.2: "The host subcomponent
        // of authority is identified by an IP literal encapsulated within square
        // brackets"), not part of the address - so strip them before the literal
        // test or the host falls through to DNS and doesn't resolve.
        IPAddress[] addresses;
        // Trimming the brackets lets Uri's IPv6 host form ("[::1]") parse as an address literal.
        if (IPAddress.TryParse(uri.Host.Trim('[', ']'), out var literal))
            addresses = [literal];
        else
            try
            {
                addresses = await System.Net.Dns.GetHostAddressesAsync(uri.Host, cancellationToken);
            }
            catch (SocketException)
            {
                // A .internal name is Sentinel's DNS - it answers on the
                // private network only, so the report says so.
                return new HostReachResult(
                    name, url, Address: null, [],
                    Problem: uri.Host.EndsWith(".internal", StringComparison.OrdinalIgnoreCase)
                        ? uri.Host + " doesn't resolve here (a .internal name: Sentinel's DNS answers on the private network only)"
                        : uri.Host + " doesn't resolve here");
            }

        var unreached = new List<string>();
        // IPv4-mapped IPv6 results are folded to IPv4 so the same host isn't tried twice under two
        // forms.
        foreach (var address in addresses.Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a).Distinct())
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Each address gets a fresh timeout. With n addresses the check can take up to n times
            // timeout.
            limit.CancelAfter(timeout);
            try
            {
                using var client = new TcpClient(address.AddressFamily);
                await client.ConnectAsync(address, uri.Port, limit.Token);
                // Addresses that failed before this one are returned in Unreached, so Describe can
                // name them.
                return new HostReachResult(name, url, address.ToString(), unreached, Problem: null);
            }
            catch (Exception exception) when (exception is SocketException or OperationCanceledException
                                              && !cancellationToken.IsCancellationRequested)
            {
                unreached.Add(address.ToString());
            }
        }

        return new HostReachResult(name, url, Address: null, unreached,
            Problem: unreached.Count == 0
                ? uri.Host + " has no address"
                : $"no answer on port {uri.Port} at {string.Join(", ", unreached)}");
    }
}
