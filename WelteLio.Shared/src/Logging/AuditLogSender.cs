using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Models.Auditor;
using WelteLio.Shared.Services.Auditor;

namespace WelteLio.Shared.Logging;

/// <summary>
/// Sends the queued audit entries to Auditor in batches of <see cref="AuditorLoggerOptions.MaxBatchSize"/>,
/// every <see cref="AuditorLoggerOptions.FlushInterval"/> and once more on shutdown. A batch that
/// fails stays queued for the next round.
/// </summary>
public class AuditLogSender : BackgroundService
{
    private readonly AuditLogQueue _queue;
    private readonly IAuditorService _auditor;
    private readonly IOptions<AuditorLoggerOptions> _options;
    private readonly ILogger<AuditLogSender>? _logger;

    public AuditLogSender(AuditLogQueue queue, IAuditorService auditor, IOptions<AuditorLoggerOptions> options,
        ILogger<AuditLogSender>? logger = null)
    {
        _queue = queue;
        _auditor = auditor;
        _options = options;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(_options.Value.FlushInterval, stoppingToken);
                await FlushAsync(stoppingToken);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        await FlushAsync(cancellationToken);
    }

    /// <summary>Sends batches until the queue is empty or a send fails.</summary>
    public async Task FlushAsync(CancellationToken cancellationToken)
    {
        while (_queue.Peek(Math.Max(1, _options.Value.MaxBatchSize)) is { Count: > 0 } batch)
        {
            try
            {
                await _auditor.LogBatchAsync(batch, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger?.LogWarning(ex, "Could not send {Count} audit entries; they stay queued", batch.Count);
                return;
            }
            _queue.Remove(batch.Count);
        }
    }
}
