using System.Net.Security;
using System.Security.Cryptography.X509Certificates;


namespace WelteLio.Shared.Http;

/// <summary>
/// A <see cref="HttpClientHandler"/> that validates server certificates against a pinned root when the machine's trust store doesn't accept them.
/// Used where the upstream is served by the private CA rather than a public site. No hostname verification is overridden by hand - <see cref="CertificateChainValidator"/> checks the chain and the peer's identity.
/// When no fingerprint is configured, every certificate the machine doesn't already trust is rejected: there is no path that quietly accepts anything.
/// </summary>
public static class PinnedRootHttpHandler
{
	public static HttpClientHandler Create(Func<string?> fingerprint)
	{
		return new HttpClientHandler
		{
			ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
			{
				return Validate(request.RequestUri, certificate, chain, errors, fingerprint(), out _);
			},
		};
	}

	/// <summary>
	/// The check itself, separate from the handler so it can be tested without standing up HTTPS: <paramref name="server"/> is what the request is for, and only its host is used.
	/// A peer whose certificate leads to the pinned CA is accepted; anything else is rejected, and <paramref name="failure"/> says why.
	/// </summary>
	public static bool Validate(
		Uri? server,
		X509Certificate2? certificate,
		X509Chain? chain,
		SslPolicyErrors errors,
		string? fingerprint,
		out string? failure)
	{
		var host = server?.Host; // Uri.Host, so a bracketed IPv6 literal ([::1]) compares and parses as the address it names
		failure = null;

		// The machine's own trust store is consulted first; the pin only comes into play once that
		// has already failed.
		if (errors == SslPolicyErrors.None)
		{
			return true;
		}

		// With no pin there is nothing to fall back to, so every certificate that the trust store
		// refused is rejected here.
		if (string.IsNullOrWhiteSpace(fingerprint))
		{
			failure = "the certificate isn't trusted by this machine, and no root fingerprint of Sentinel's CA is configured";
			return false;
		}

		// The certificates of the chain built for the server are what may lead to the root.
		var extra = new X509Certificate2Collection();
		if (chain != null)
		{
			foreach (var element in chain.ChainElements)
			{
				extra.Add(element.Certificate);
			}
		}

		// A server certificate delivered without its issuer has nothing to match the pin against; the root is then fetched from the server itself.
		if (CaFingerprint.FindRoot(extra, fingerprint) == null && server != null)
		{
			// Only scheme, host and port are kept, so /ca.crt is fetched from the same authority
			// whatever path the request had.
			var fetched = SentinelRootFetcher.Get(new Uri(server.GetLeftPart(UriPartial.Authority)), fingerprint);
			if (fetched != null)
			{
				extra.AddRange(fetched);
			}
		}

		// Checked again after the fetch, because the fetch can return null or fail and then extra
		// holds nothing leading to the pin.
		if (CaFingerprint.FindRoot(extra, fingerprint) == null)
		{
			failure = "the server's certificate doesn't lead to the root " + CaFingerprint.Normalize(fingerprint);
			return false;
		}

		// Reaching this point only shows that the pinned root is present among the certificates;
		// the chain and the host still have to be checked here. An empty host passes null, so no
		// peer identity is expected.
		return CertificateChainValidator.ValidateAgainstCa(
			certificate,
			extra,
			string.IsNullOrEmpty(host) ? null : new PeerExpectation(host, null),
			out failure);
	}
}

/// <summary>Sentinel's root, fetched once per fingerprint and pinned.</summary>
public static class SentinelRootFetcher
{
	private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, X509Certificate2Collection> Cache = new();

	/// <summary>
	/// The root Sentinel actually holds, or null.
	/// Fetched over HTTPS from the endpoint the request is already going to, and accepted only when what it sent matches the pinned fingerprint. That check is the whole of what makes it safe to take the response at its word.
	/// </summary>
	public static X509Certificate2Collection? Get(Uri server, string fingerprint)
	{
		// Cache key and comparison both use the normalized fingerprint, so differently formatted
		// spellings of one fingerprint share an entry.
		var key = CaFingerprint.Normalize(fingerprint);
		if (Cache.TryGetValue(key, out var held))
		{
			return held;
		}

		try
		{
			using var handler = new HttpClientHandler
			{
				// The certificate that answers here is the one that can't be trusted yet - it's what chains to the root - so nothing else can be checked; that's the fingerprint's job, just below.
				ServerCertificateCustomValidationCallback = (_, _, _, _) => true,
			};
			using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };

			// Sync-over-async inside a certificate callback: it blocks the calling thread for up
			// to the 10-second timeout.
			var pem = client.GetStringAsync(new Uri(server, "/ca.crt")).GetAwaiter().GetResult();
			var collection = new X509Certificate2Collection();
			collection.ImportFromPem(pem.AsSpan());

			if (CaFingerprint.FindRoot(collection, key) == null)
			{
				return null;
			}

			// Only a collection that matched the pin is cached; a miss or a failure is not cached
			// and is fetched again on the next call.
			Cache[key] = collection;
			return collection;
		}
		catch (Exception)
		{
			return null;
		}
	}
}
