using Microsoft.Extensions.Logging;
using WelteLio.Shared.Models.Auditor;

namespace WelteLio.Shared.Logging;

/// <summary>
/// A logger whose messages become audit entries in the provider's queue, tagged with the service
/// id and source of <see cref="AuditorLoggerOptions"/>.
/// </summary>
public class AuditorLogger : ILogger
{
    /// <summary>
    /// Categories whose messages are not audited: the delivery itself logs through them, and each
    /// send would otherwise queue new entries.
    /// </summary>
    private static readonly string[] DeliveryCategories =
        ["WelteLio.Shared.Services.Auditor", "WelteLio.Shared.Logging", "System.Net.Http.HttpClient.auditor"];

    private readonly AuditLogQueue _queue;
    private readonly AuditorLoggerProvider _provider;
    private readonly string _category;

    public AuditorLogger(AuditLogQueue queue, AuditorLoggerProvider provider, string category)
    {
        _queue = queue;
        _provider = provider;
        _category = category;
    }

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

    public bool IsEnabled(LogLevel logLevel) =>
        _provider.Options.Enabled && logLevel != LogLevel.None && logLevel >= _provider.Options.MinLogLevel
        && !DeliveryCategories.Any(c => _category.StartsWith(c, StringComparison.Ordinal));

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
        {
            return;
        }

        var options = _provider.Options;
        try
        {
            _queue.Enqueue(new AuditLogEntry
            {
                ServiceId = options.ServiceId,
                Source = options.Source,
                ActionType = logLevel.ToString(),
                Category = _category,
                Message = formatter(state, exception),
                Exception = options.IncludeExceptions ? exception?.ToString() : null
            });
        }
        catch (InvalidOperationException)
        {
            // A full queue drops the message: logging must not fail the caller.
        }
    }
}
