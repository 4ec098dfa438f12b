using System.Security.Claims;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Abstraction the shared gRPC interceptor depends on so the
/// per-RPC validator can be stubbed in unit tests.
/// </summary>
public interface IIdentityJwtValidator
{
    /// <summary>
    /// Validate a JWT's signature + expiry against the upstream Identity
    /// JWKS and return the resulting user principal on success.
    /// </summary>
    /// <param name="token">Raw <c>Bearer</c>-less JWT string.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The principal whose claims back the JWT.</returns>
    Task<ClaimsPrincipal> ValidateAsync(string token, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lightweight reachability probe Sentinel uses during startup
    /// upstream-dependency tracking. Returns <c>true</c> when Identity
    /// is available.
    /// </summary>
    /// <param name="cancellationToken">Cancellation.</param>
    Task<bool> IsIdentityAvailableAsync(CancellationToken cancellationToken = default);
}
