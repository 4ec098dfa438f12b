using WelteLio.Shared.Models.Identity;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Null pattern implementation of <see cref="IIdentityClient"/> for services without Identity service.
/// Always returns null — services that don't use Identity skip OIDC setup.
/// </summary>
public class NullIdentityClient : IIdentityClient
{
    public Task<OidcClientRegistrationResponse?> RegisterOidcClientAsync(
        string serviceToken,
        OidcClientRegistrationRequest request,
        CancellationToken cancellationToken = default)
    {
        // This is the same null a failed IdentityClient registration returns, so callers cannot
        // tell the two apart.
        return Task.FromResult<OidcClientRegistrationResponse?>(null);
    }
}
