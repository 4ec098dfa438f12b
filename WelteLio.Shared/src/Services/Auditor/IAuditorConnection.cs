using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Locates Auditor through Sentinel, and obtains the credential it is
/// reached with.
///
/// Both are resolved here rather than once at startup, because Auditor's
/// address changes when it is relocated and its credential expires.
/// </summary>
public interface IAuditorConnection
{
    /// <summary>
    /// The Auditor and a credential for it, or null when no Auditor is
    /// registered or no credential can be obtained.
    /// </summary>
    Task<AuditorTarget?> GetTargetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Forgets what was previously resolved, so the next request
    /// re-discovers Auditor and re-mints its credential. For an unexpected
    /// rejection, which means either has changed - the cached credential has
    /// expired or been revoked, the cached address has gone stale, or both.
    /// </summary>
    void Invalidate();
}
