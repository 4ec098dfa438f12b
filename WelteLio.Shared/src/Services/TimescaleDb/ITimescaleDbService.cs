using System.Collections.Generic;
using WelteLio.Shared.Models.Auditor;

namespace WelteLio.Shared.Services.TimescaleDb;

/// <summary>
/// Interface for TimescaleDB service providing PostgreSQL operations.
/// </summary>
public interface ITimescaleDbService
{
    /// <summary>
    /// Asynchronously initializes the service and ensures the database schema is properly maintained.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a single log entry to the database.
    /// </summary>
    /// <param name="log">The audit log to add.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddLogAsync(AuditLog log, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds multiple log entries to the database in a single batch operation.
    /// </summary>
    /// <param name="logs">The audit logs to add.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddLogsAsync(IReadOnlyCollection<AuditLog> logs, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a log entry by its ID.
    /// </summary>
    /// <param name="id">The log ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The log entry or null if not found.</returns>
    Task<AuditLog?> GetLogByIdAsync(string id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries logs with optional filtering and pagination.
    /// </summary>
    /// <param name="filter">Filter criteria.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Paginated list of logs.</returns>
    Task<AuditLogPage> GetLogsAsync(AuditLogFilter filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total number of logs in the database.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Total count.</returns>
    Task<long> GetTotalCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets statistics about stored logs.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Statistics object.</returns>
    Task<AuditStatistics> GetStatisticsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Tests the database connection.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if connection is successful.</returns>
    Task<bool> TestConnectionAsync(CancellationToken cancellationToken = default);
}
