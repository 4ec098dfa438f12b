using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Grpc.Clients;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Locates Auditor through Sentinel, and obtains the credential it is
/// reached with.
///
/// The address is cached only briefly, because relocating Auditor changes
/// it, and the token is obtained for the service id of the instance that
/// was located.
/// </summary>
public class SentinelAuditorConnection : IAuditorConnection
{
    /// <summary>
    /// The address is trusted for 1 minute, and each ServiceToken is requested with a 15-minute
    /// lifetime.
    /// </summary>
    private static readonly TimeSpan AddressCacheDuration = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(15);

    private readonly ISentinelClient _sentinelClient;
    private readonly GrpcTokenManager _tokenManager;
    private readonly ILogger<SentinelAuditorConnection>? _logger;
    private readonly TimeProvider _time;
    private readonly SemaphoreSlim _lock = new(1, 1);

    private (Uri BaseAddress, string ServiceId)? _known;
    private DateTimeOffset _knownAt;

    public SentinelAuditorConnection(
        ISentinelClient sentinelClient,
        GrpcTokenManager tokenManager,
        ILogger<SentinelAuditorConnection>? logger = null,
        TimeProvider? timeProvider = null)
    {
        _sentinelClient = sentinelClient;
        _tokenManager = tokenManager;
        _logger = logger;
        _time = timeProvider ?? TimeProvider.System;
    }

    public async Task<AuditorTarget?> GetTargetAsync(CancellationToken cancellationToken = default)
    {
        // Null only when neither Sentinel nor the cache has an address.
        var known = await ResolveAsync(cancellationToken);
        if (known == null)
        {
            return null;
        }

        try
        {
            var token = await _tokenManager.GetValidTokenAsync(
                known.Value.ServiceId, null, TokenLifetime, cancellationToken);
            return new AuditorTarget(known.Value.BaseAddress, token);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A failure on the token path only - the address stays cached, so
            // the next batch can try again without waiting out the location cache
            _logger?.LogWarning(ex, "Could not get a ServiceToken for Auditor {ServiceId} from Sentinel", known.Value.ServiceId);
            return null;
        }
    }

    public void Invalidate()
    {
        // Both: the rejection is what proves the cached state is wrong, and
        // re-resolving is what would reveal Auditor has moved
        _knownAt = DateTimeOffset.MinValue;
        if (_known?.ServiceId is { } serviceId)
        {
            // With nothing resolved yet there is no service id, so no token is dropped.
            _tokenManager.InvalidateToken(serviceId);
        }
    }

    private async Task<(Uri BaseAddress, string ServiceId)?> ResolveAsync(CancellationToken cancellationToken)
    {
        // The address is trusted only while fresh. On a Sentinel failure the
        // last known value is handed back instead, so a Sentinel outage does
        // not stop audit delivery
        var cached = _known;
        // Fast path without the lock. It is checked again once the lock is held, so callers that
        // queued behind a lookup reuse its result instead of each asking Sentinel.
        if (cached != null && _time.GetUtcNow() - _knownAt < AddressCacheDuration)
        {
            return _known;
        }

        await _lock.WaitAsync(cancellationToken);
        try
        {
            cached = _known;
            if (cached != null && _time.GetUtcNow() - _knownAt < AddressCacheDuration)
            {
                return _known;
            }

            var instances = await _sentinelClient.GetAuditorServicesAsync(cancellationToken);
            var instance = instances
                .Where(s => s.IsOnline && s.GetServiceHttpEndpoint() != null)
                .OrderByDescending(s => s.LastSeen)
                .FirstOrDefault();

            // An endpoint that is not an absolute URI is handled as if no instance were found.
            if (instance != null && Uri.TryCreate(instance.GetServiceHttpEndpoint(), UriKind.Absolute, out var address))
            {
                // Logged only when the located instance's id changes, not on every refresh.
                if (_known?.ServiceId != instance.Id)
                {
                    _logger?.LogInformation("Auditor located through Sentinel: {Address}", address);
                }
                _known = (address, instance.Id);
                _knownAt = _time.GetUtcNow();
            }
            else if (_known == null)
            {
                // The expected answer when Auditor is simply not running -
                // nothing has been registered - so a warning here would fire
                // constantly on an ordinary deployment
                _logger?.LogDebug("No Auditor is registered with Sentinel (or Sentinel is unreachable)");
            }
            else
            {
                // Keep the last known address, but do not mistake it for a
                // fresh answer: Sentinel is asked again shortly, so audit
                // delivery resumes as soon as it recovers rather than waiting
                // out the cache
                _logger?.LogDebug("Sentinel returned no Auditor - keeping the last known address {Address}", _known.Value.BaseAddress);
                // Backdated so that only 10 seconds of freshness remain. With the 1-minute cache,
                // _knownAt becomes now − 50s, so Sentinel is asked again 10 seconds later.
                _knownAt = _time.GetUtcNow() - AddressCacheDuration + TimeSpan.FromSeconds(10);
            }

            return _known;
        }
        finally
        {
            _lock.Release();
        }
    }
}
