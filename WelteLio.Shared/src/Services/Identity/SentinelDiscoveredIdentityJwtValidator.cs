/*
 * Validates JWTs against an Identity service located through Sentinel. Each call first resolves
 * Identity's URL, which is cached for 60 seconds and falls back to the last known URL when
 * Sentinel offers none. It then hands the token to an IdentityJwtValidator built for that URL,
 * which is kept and reused until the URL changes.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Services.Identity;

public class SentinelDiscoveredIdentityJwtValidator : IIdentityJwtValidator
{
    private readonly ISentinelClient _sentinelClient;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly Lazy<bool> _outsidePrivateNetwork;
    /// <summary>
    /// Paired with _cachedValidator: the validator was built for this URL and is reused only while
    /// the resolved URL equals it.
    /// </summary>
    private string? _cachedUrl;
    private IIdentityJwtValidator? _cachedValidator;
    /// <summary>
    /// The last URL Sentinel yielded, kept so that an empty Sentinel answer still returns an
    /// address.
    /// </summary>
    private string? _resolvedUrl;
    private DateTimeOffset _resolvedAt;
    private static readonly TimeSpan ResolutionCacheDuration = TimeSpan.FromSeconds(60);
    private readonly object _lock = new();

    public SentinelDiscoveredIdentityJwtValidator(
        ISentinelClient sentinelClient,
        IHttpClientFactory httpClientFactory,
        ILoggerFactory? loggerFactory = null,
        Func<bool>? outsidePrivateNetwork = null)
    {
        _sentinelClient = sentinelClient;
        _httpClientFactory = httpClientFactory;
        _loggerFactory = loggerFactory;
        // Probed lazily and at most once, so the probe is never per-use
        _outsidePrivateNetwork = new Lazy<bool>(outsidePrivateNetwork ?? HasNoPrivateAddress);
    }

    /// <summary>
    /// True only when none of the host's interface addresses is private.
    /// </summary>
    private static bool HasNoPrivateAddress()
        => HostNetwork.PrivateAddresses(HostNetwork.InterfaceAddresses()).Count == 0;

    public async Task<ClaimsPrincipal?> ValidateAsync(string token, CancellationToken cancellationToken = default)
    {
        var identityUrl = await ResolveIdentityUrlAsync(cancellationToken);
        // A null URL means Sentinel found no instance and none was ever resolved, so the token is
        // rejected with a null principal rather than an exception.
        return identityUrl == null
            ? null
            : await GetOrCreateValidator(identityUrl).ValidateAsync(token, cancellationToken);
    }

    public async Task<bool> IsIdentityAvailableAsync(CancellationToken cancellationToken = default)
        => await ResolveIdentityUrlAsync(cancellationToken) != null;

    private async Task<string?> ResolveIdentityUrlAsync(CancellationToken cancellationToken)
    {
        // For example, a URL resolved at 12:00:00 is returned as-is until 12:00:59, and from
        // 12:01:00 Sentinel is asked again.
        if (_resolvedUrl != null && DateTimeOffset.UtcNow - _resolvedAt < ResolutionCacheDuration)
        {
            return _resolvedUrl;
        }

        var instances = await _sentinelClient.GetServicesAsync(ServiceType.Identity.ToString(), cancellationToken);
        var instance = instances
            .Where(s => s.IsOnline)
            .OrderByDescending(s => s.LastSeen)
            .FirstOrDefault();

        // A host with no private interface prefers the instance's direct `http`
        // endpoint and falls back to the service endpoint; every other host uses
        // the service endpoint. The last resolved URL is kept when nothing is found.
        var resolved = _outsidePrivateNetwork.Value
            ? instance?.GetEndpoint("http") ?? instance?.GetServiceHttpEndpoint()
            : instance?.GetServiceHttpEndpoint();
        // _resolvedAt only moves on success, so after a miss every later call queries Sentinel
        // again while still returning the stale URL.
        if (resolved != null)
        {
            _resolvedUrl = resolved;
            _resolvedAt = DateTimeOffset.UtcNow;
        }

        return resolved ?? _resolvedUrl;
    }

    private IIdentityJwtValidator GetOrCreateValidator(string identityUrl)
    {
        lock (_lock)
        {
            // When the URL changes, a new validator with a fresh "identity-jwt-validator" client
            // replaces the old one.
            if (_cachedValidator != null && _cachedUrl == identityUrl)
            {
                return _cachedValidator;
            }
            _cachedValidator = new IdentityJwtValidator(
                identityUrl,
                _httpClientFactory.CreateClient("identity-jwt-validator"),
                _loggerFactory?.CreateLogger<IdentityJwtValidator>());
            _cachedUrl = identityUrl;
            return _cachedValidator;
        }
    }
}
