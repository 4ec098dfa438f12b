using System;
using WelteLio.Shared.Models.Auditor;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace WelteLio.Shared.Logging;

/// <summary>
/// Configuration for the Auditor logger provider: the service identity and source messages are tagged with, the minimum
/// log level (Default: Information), whether exceptions are included, the enabled/disabled state of the logger, and the
/// batching limits. Bound through the IOptions pattern.
/// </summary>
public class AuditorLoggerOptions
{
    public string ServiceId { get; set; } = "unknown";
    public string Source { get; set; } = "logging";
    public LogLevel MinLogLevel { get; set; } = LogLevel.Information;
    public bool IncludeExceptions { get; set; } = true;
    public bool Enabled { get; set; } = true;
    public TimeSpan FlushInterval { get; set; } = TimeSpan.FromSeconds(60);
    public int MaxBatchSize { get; set; } = 200;
    public int MaxQueueSize { get; set; } = 5000;

}

/// <summary>
/// Every logger this provider creates shares the one injected queue, and Options reads through
/// IOptions on each access rather than copying the value in the constructor.
/// </summary>
public class AuditorLoggerProvider : ILoggerProvider
{
    private readonly AuditLogQueue _queue;
    private readonly IOptions<AuditorLoggerOptions> _configuration;

    public AuditorLoggerProvider(AuditLogQueue queue, IOptions<AuditorLoggerOptions> options)
    {
        _queue = queue;
        _configuration = options;
    }

    public AuditorLoggerOptions Options => _configuration.Value;

    public ILogger CreateLogger(string categoryName)
    {
        return new AuditorLogger(_queue, this, categoryName);
    }

    public void Dispose() { /* nothing to dispose for the provider itself */ }
}

/// <summary>
/// Creates audit log entries and enqueues them for batch delivery.
/// </summary>
public class AuditRecorder
{
    private readonly AuditLogQueue _queue;
    private readonly ILogger? _logger;

    public AuditRecorder(AuditLogQueue queue, ILogger? logger = null)
    {
        _queue = queue;
        _logger = logger;
    }

    /// <summary>
    /// Records an audit log entry and queues it for batch delivery.
    /// </summary>
    public void Record(AuditLogEntry entry)
    {
        // Recording never throws to the caller: an enqueue failure is only logged, and with no
        // logger it is dropped without trace.
        try
        {
            _queue.Enqueue(entry);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to enqueue the {Action} audit entry", entry.ActionType);
        }
    }

    /// <summary>
    /// Records an audit log entry built by a factory method.
    /// Failures while building the entry are logged like failures while enqueuing it.
    /// </summary>
    public void Record(Func<AuditLogEntry> createEntry)
    {
        // The factory runs inside the try, so an exception while building the entry is swallowed
        // and logged exactly like a failed enqueue, and the caller's own work carries on.
        try
        {
            var entry = createEntry();
            _queue.Enqueue(entry);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to build or enqueue an audit entry");
        }
    }
}
