/*
 * Runs as a hosted background loop that keeps this service known to Sentinel and accepts the
 * tokens Sentinel pushes to it. The loop in ExecuteAsync and the token callback share the assigned
 * id. The loop sets the id when it registers and clears it when a heartbeat is refused.
 * HandleTokenCallback accepts only callbacks addressed to the id currently held. StopAsync first
 * lets the loop end, then unregisters whatever id is still held.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Registers this service with Sentinel once it starts, keeps the id Sentinel assigned, sends a
/// heartbeat every <see cref="HeartbeatInterval"/> (registering again when Sentinel no longer knows
/// the id) and unregisters on shutdown.
/// </summary>
public class SentinelRegistrationService : BackgroundService, ISentinelRegistrationService
{
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(30);

    private readonly ISentinelClient _sentinel;
    private readonly SentinelRegistrationOptions _options;
    private readonly ILogger<SentinelRegistrationService>? _logger;
    /// <summary>
    /// Volatile because the background loop writes it while request threads read it through
    /// ServiceId and HandleTokenCallback; an empty value means not registered.
    /// </summary>
    private volatile string _serviceId = string.Empty;

    public SentinelRegistrationService(ISentinelClient sentinel, IOptions<SentinelRegistrationOptions> options,
        ILogger<SentinelRegistrationService>? logger = null)
    {
        _sentinel = sentinel;
        _options = options.Value;
        _logger = logger;
    }

    /// <summary>The id Sentinel assigned; empty until registered.</summary>
    public string ServiceId => _serviceId;

    public ServiceType? OwnServiceType => _options.ServiceType;

    /// <summary>The last token Sentinel pushed for this service.</summary>
    public Token? LatestToken { get; private set; }

    public Task HandleTokenCallback(TokenCallbackRequest callback)
    {
        // Rejects every callback while unregistered, and any callback naming an id other than the
        // current one, such as an id held before registering again.
        if (string.IsNullOrEmpty(_serviceId) || callback.ServiceId != _serviceId)
        {
            throw new InvalidOperationException($"The callback is for service '{callback.ServiceId}', not this one");
        }

        // Each accepted callback replaces the previous token.
        LatestToken = callback.Token;
        return Task.CompletedTask;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (string.IsNullOrEmpty(_serviceId))
            {
                var registered = await _sentinel.RegisterServiceAsync(new ServiceRegistrationRequest
                {
                    Name = _options.Name,
                    Type = _options.ServiceType.ToString(),
                    Host = Environment.MachineName,
                    Endpoints = _options.Endpoints
                }, stoppingToken);
                // A null answer and an empty id both leave the service unregistered, so the next
                // pass tries again after the usual heartbeat delay.
                _serviceId = registered?.Id ?? string.Empty;
                if (string.IsNullOrEmpty(_serviceId))
                {
                    _logger?.LogWarning("Could not register {Name} with Sentinel; trying again", _options.Name);
                }
            }
            else if (!await _sentinel.ServiceHeartbeatAsync(_serviceId, stoppingToken))
            {
                _logger?.LogWarning("Sentinel refused the heartbeat of {ServiceId}; registering again", _serviceId);
                _serviceId = string.Empty;
                // Skips the delay, so the service registers again at once rather than a full
                // heartbeat interval later.
                continue;
            }

            try
            {
                await Task.Delay(HeartbeatInterval, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                // Shutdown cancels the delay; returning here ends the loop without an exception.
                return;
            }
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // base.StopAsync cancels the stopping token and waits for ExecuteAsync to end, or for the
        // shutdown token to fire, so a registration or heartbeat should not overlap the unregister
        // below.
        await base.StopAsync(cancellationToken);
        if (!string.IsNullOrEmpty(_serviceId))
        {
            await _sentinel.UnregisterServiceAsync(_serviceId, cancellationToken);
        }
    }
}
