/*
 * Each registration call asks Sentinel for Identity instances, takes an endpoint from the chosen
 * one, then hands the call to an IdentityClient for that URL. The URL and client are cached as a
 * pair and shared across calls under a lock. When no usable instance is found, the call returns
 * null and Identity is never contacted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Models.Identity;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Services.Identity {

    /// <summary>
    /// An <see cref="IIdentityClient"/> that resolves the Identity service URL from Sentinel discovery on
    /// each call, picking the most recently seen online Identity instance. The identity client built for a
    /// URL is cached and reused until Identity's advertised endpoint changes.
    /// </summary>
    public class SentinelDiscoveredIdentityClient : IIdentityClient {

        private readonly ISentinelClient _sentinelClient;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILoggerFactory? _loggerFactory;

        /// <summary>
        /// Written only together with _cachedClient inside _lock, so the pair always describes the
        /// same endpoint.
        /// </summary>
        private string? _cachedUrl;
        private IIdentityClient? _cachedClient;
        private readonly object _lock = new();

        public SentinelDiscoveredIdentityClient(ISentinelClient sentinelClient, IHttpClientFactory httpClientFactory, ILoggerFactory? loggerFactory = null) {
            _sentinelClient = sentinelClient;
            _httpClientFactory = httpClientFactory;
            _loggerFactory = loggerFactory;
        }

        public async Task<OidcClientRegistrationResponse?> RegisterOidcClientAsync(string serviceToken, OidcClientRegistrationRequest request, CancellationToken cancellationToken = default) {
            string? identityUrl = await ResolveIdentityUrlAsync(cancellationToken);
            // Null here means no online instance, or no HTTP endpoint on the chosen one.
            if (identityUrl is null) {
                return null;
            }

            IIdentityClient client = GetOrCreateClient(identityUrl);
            return await client.RegisterOidcClientAsync(serviceToken, request, cancellationToken);
        }

        private async Task<string?> ResolveIdentityUrlAsync(CancellationToken cancellationToken) {
            IReadOnlyList<ServiceInfo> identities = await _sentinelClient.GetServicesAsync(ServiceType.Identity.ToString(), cancellationToken, false);
            // Offline instances are dropped first, so an offline instance seen later never beats
            // an online one. Of two online instances, the one with the later LastSeen wins.
            ServiceInfo? identity = identities.Where(s => s.IsOnline).OrderByDescending(s => s.LastSeen).FirstOrDefault();

            return identity?.GetServiceHttpEndpoint();
        }

        private IIdentityClient GetOrCreateClient(string identityUrl) {
            lock (_lock) {
                // Plain ordinal string equality, so a URL that changes only in case or trailing
                // slash builds a new client.
                if (_cachedClient is not null && _cachedUrl == identityUrl) {
                    return _cachedClient;
                }

                // Reached only on the first call or after the endpoint changes; the new client
                // replaces the cached one.
                HttpClient httpClient = _httpClientFactory.CreateClient("identity-client");
                _cachedClient = new IdentityClient(identityUrl, httpClient, _loggerFactory?.CreateLogger<IdentityClient>());
                _cachedUrl = identityUrl;
                return _cachedClient;
            }
        }
    }
}
