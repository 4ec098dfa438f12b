using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Keeps the service tokens this service calls other services with: one per target service and
/// capability set, requested from Sentinel and renewed shortly before it expires.
/// </summary>
public class GrpcTokenManager
{
    /// <summary>A token this close to its expiry is renewed rather than handed out.</summary>
    private static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(1);

    private readonly ISentinelClient _sentinelClient;
    private readonly ILogger<GrpcTokenManager>? _logger;
    private readonly ConcurrentDictionary<string, (string ServiceId, string Token, DateTimeOffset ExpiresAt)> _tokens = new();

    public GrpcTokenManager(ISentinelClient sentinelClient, ILogger<GrpcTokenManager>? logger = null)
    {
        _sentinelClient = sentinelClient;
        _logger = logger;
    }

    /// <summary>
    /// A valid token for <paramref name="serviceId"/>, from the cache or newly requested; throws when
    /// Sentinel gives none.
    /// </summary>
    public async Task<string> GetValidTokenAsync(string serviceId, IReadOnlyList<string>? requiredCapabilities,
        TimeSpan? expiration, CancellationToken cancellationToken = default)
    {
        var capabilities = requiredCapabilities is { Count: > 0 } ? requiredCapabilities.ToList() : null;
        var key = serviceId + "|" + string.Join(",", capabilities ?? []);
        if (_tokens.TryGetValue(key, out var cached) && DateTimeOffset.UtcNow < cached.ExpiresAt - RenewBefore)
        {
            return cached.Token;
        }

        var token = await _sentinelClient.RequestServiceTokenAsync(serviceId, capabilities, expiration, cancellationToken);
        if (token is null || !token.IsValid || string.IsNullOrEmpty(token.TokenValue))
        {
            throw new InvalidOperationException($"Sentinel issued no valid service token for {serviceId}");
        }

        _tokens[key] = (serviceId, token.TokenValue, token.ExpiresAt);
        _logger?.LogDebug("Got a service token for {ServiceId}, valid until {ExpiresAt}", serviceId, token.ExpiresAt);
        return token.TokenValue;
    }

    /// <summary>Drops every cached token for <paramref name="serviceId"/>, so the next call requests a new one.</summary>
    public void InvalidateToken(string serviceId)
    {
        foreach (var entry in _tokens.Where(e => e.Value.ServiceId == serviceId).ToList())
        {
            _tokens.TryRemove(entry.Key, out _);
        }
    }
}
