using WelteLio.Shared.Models.Identity;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Shared Identity HTTPS client abstraction consumed by Platform Management
/// configuration mutation flows.
/// </summary>
public interface IIdentityClient
{
    /// <summary>
    /// Creates an Identity-owned OAuth 2.0 client row for a newly registered P-state.
    /// </summary>
    /// <param name="serviceToken">Service-management token for the P-state owner.</param>
    /// <param name="request">Client display name and owner identity.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    Task<OidcClientRegistrationResponse?> RegisterOidcClientAsync(
        string serviceToken,
        OidcClientRegistrationRequest request,
        CancellationToken cancellationToken = default);
}
