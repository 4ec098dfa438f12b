using WelteLio.Shared.Models.Auditor;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Sends audit entries to the Auditor gRPC service.
/// </summary>
public interface IAuditorService
{
    /// <summary>
    /// Sends audit entries through Auditor Enqueue.
    /// </summary>
    Task LogBatchAsync(
        IReadOnlyCollection<AuditLogEntry> entries,
        CancellationToken cancellationToken = default);
}
