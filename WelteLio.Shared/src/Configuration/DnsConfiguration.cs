/*
 * Holds the settings of the cluster's DNS service and checks its listen address. TryParseListen
 * accepts one IP endpoint and puts in port 53 when none is given. It turns away a missing value,
 * text that is no endpoint, a wildcard address and any address that ValkeyServer.IsPrivate does
 * not accept, each with a message naming the problem.
 */
using System.Net;
using System.Collections.Concurrent;
using WelteLio.Shared.Valkey;

namespace WelteLio.Shared.Configuration;

/// Settings of the cluster's DNS service.
public class DnsConfiguration
{
    public const int DefaultPort = 53;

    /// An IP, with or without the port. Bare, the port is 53.
    [ConfigurationValue("dns:listen")]
    public string Listen { get; set; }

    [ConfigurationValue("dns:privateNetworks")]
    public List<string> PrivateNetworks { get; set; } = [];

    [ConfigurationValue("dns:rateLimit")]
    public int RateLimit { get; set; } = 50;

    /// Parses the listen address: a single private address, with port 53 when none is given.
    public static bool TryParseListen(string listen, out IPEndPoint endpoint, out string problem)
    {
        // The out endpoint is given a placeholder first, so a caller gets a value even when false
        // is returned.
        endpoint = new IPEndPoint(IPAddress.None, 0);
        problem = null;
        if (string.IsNullOrWhiteSpace(listen))
        {
            problem = "dns:listen is not set: give the host's private address, e.g. 10.0.0.5 or 10.0.0.5:53.";
            return false;
        }
        if (!IPEndPoint.TryParse(listen.Trim(), out var parsed))
        {
            problem = $"dns:listen '{listen}' is no address (and port), e.g. 10.0.0.5, 10.0.0.5:53 or [fd00::5]:53.";
            return false;
        }
        if (parsed.Port == 0) parsed.Port = DefaultPort;
        // Both the IPv4 and IPv6 wildcards are refused.
        if (parsed.Address.Equals(IPAddress.Any) || parsed.Address.Equals(IPAddress.IPv6Any))
        {
            problem = $"dns:listen '{listen}' is every address: give the host's private one.";
            return false;
        }
        if (!ValkeyServer.IsPrivate(parsed.Address))
        {
            problem = $"dns:listen '{listen}' is a public address: Sentinel's DNS answers on the private network only.";
            return false;
        }
        endpoint = parsed;
        return true;
    }
}
