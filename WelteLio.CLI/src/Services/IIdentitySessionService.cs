using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.CLI.Services;

/// <summary>
/// Keeps the interactive (use-time) Kagami session current by refreshing the cached access
/// token over the loopback token endpoint before it goes stale.
/// </summary>
public interface IIdentitySessionService {
    /// <summary>
    /// Returns once a usable access token is cached, refreshing it (and rotating the refresh
    /// token) when the cached one is near expiry. A no-op when the access token is still fresh.
    /// </summary>
    /// <param name="cancellationToken">Propagates cancellation from the calling command.</param>
    Task EnsureFreshAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Forces a refresh of the access token and mints a new loopback secret, re-establishing a
    /// usable grant after the Kagami authority restarted (which drops its in-memory grant).
    /// </summary>
    /// <param name="cancellationToken">Propagates cancellation from the calling command.</param>
    Task<bool> ForceRefreshAsync(CancellationToken cancellationToken = default);
}
