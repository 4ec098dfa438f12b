using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Auditor;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Delivers audit log entries to Auditor's HTTP API.
/// </summary>
public interface IAuditorService
{
    /// <summary>
    /// Writes a batch of audit entries in a single round trip.
    /// </summary>
    Task LogBatchAsync(IReadOnlyCollection<AuditLogEntry> entries, CancellationToken cancellationToken = default);
}
