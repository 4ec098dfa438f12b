using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for Kagami (WelteLio.Identity) interactive authentication.
/// </summary>
public interface IIdentityAuthService {
    /// <summary>
    /// Runs the interactive sign-in flow and returns the issued tokens.
    /// </summary>
    /// <param name="identityUrl">The Kagami base URL.</param>
    /// <param name="clientId">The Kagami client ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<IdentityTokens> LoginAsync(string identityUrl, string clientId, CancellationToken cancellationToken);

    /// <summary>
    /// Exchanges a refresh token for a fresh token set, rotating it.
    /// </summary>
    /// <param name="identityUrl">The Kagami base URL.</param>
    /// <param name="clientId">The Kagami client ID.</param>
    /// <param name="refreshToken">The refresh token being redeemed.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<IdentityTokens> RefreshAsync(string identityUrl, string clientId, string refreshToken, CancellationToken cancellationToken);
}
