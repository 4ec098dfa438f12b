using System.Net;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Http;

/// <summary>
/// Which senders are allowed to say what scheme, host and address a request arrived with.
/// <para>
/// <see cref="ForwardedHeadersOptions"/> only honours the forwarded headers when the peer is known.
/// What is believed is a list, not a single address: a cluster ingress needs the pod network; a reverse proxy in front of one instance needs its own address; both belong in configuration.
/// KnownProxies only honours addresses with no prefix, which is why networks are a separate list.
/// </para>
/// </summary>
public static class TrustedProxies
{
	public static bool AddTrustedProxies(this IServiceCollection services, HttpConfiguration configuration, ILogger logger)
	{
		// Returns false without touching the options, so forwarded-header trust is left to the
		// framework defaults.
		if (configuration.TrustedProxies.Count == 0)
		{
			logger.LogWarning(
				"http:trustedProxies is not set: X-Forwarded-For/-Proto/-Host are believed from every sender. List the ingress controller's addresses (or the pod network) there.");
			return false;
		}

		var (proxies, networks) = Parse(configuration.TrustedProxies);

		services.PostConfigure<ForwardedHeadersOptions>(
			options =>
			{
				// Both lists are cleared first so the framework's default entries don't stay
				// alongside the configured ones.
				options.KnownProxies.Clear();
				options.KnownIPNetworks.Clear();

				// Loopback is always believed.
				options.KnownProxies.Add(IPAddress.IPv6Loopback);
				options.KnownIPNetworks.Add(IPNetwork.Parse("127.0.0.0/8"));

				foreach (var address in proxies)
				{
					options.KnownProxies.Add(address);
				}

				foreach (var network in networks)
				{
					options.KnownIPNetworks.Add(network);
				}
			});

		logger.LogInformation("Forwarded headers are believed from {Proxies} and loopback only", string.Join(", ", configuration.TrustedProxies));
		return true;
	}

	public static (List<IPAddress> Proxies, List<IPNetwork> Networks) Parse(IEnumerable<string> entries)
	{
		var proxies = new List<IPAddress>();
		var networks = new List<IPNetwork>();

		foreach (var entry in entries)
		{
			var value = entry.Trim();

			// A prefix first, because TryParse(IPAddress) refuses one and the failure message below should be about the list, not about how this parser works.
			if (value.Contains('/') && IPNetwork.TryParse(value, out var network))
			{
				networks.Add(network);
			}
			else if (IPAddress.TryParse(value, out var address))
			{
				proxies.Add(address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address);
			}
			else
			{
				// The first bad entry aborts the whole list; a partly trusted set is never
				// returned.
				throw new FormatException($"http:trustedProxies: '{entry}' is neither an address nor a network (e.g. 10.42.0.0/16).");
			}
		}

		return (proxies, networks);
	}
}
