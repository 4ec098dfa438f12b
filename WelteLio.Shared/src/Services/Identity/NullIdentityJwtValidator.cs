using System.Security.Claims;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Null pattern implementation of <see cref="IIdentityJwtValidator"/> for services without Identity service.
/// Always returns null -- validation falls through to the local API key/OIDC providers.
/// </summary>
public class NullIdentityJwtValidator : IIdentityJwtValidator
{
    public Task<ClaimsPrincipal?> ValidateAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult<ClaimsPrincipal?>(null);
    }

    public Task<bool> IsIdentityAvailableAsync(CancellationToken cancellationToken = default)
    {
        // Reports no Identity, unlike IdentityJwtValidator, which always returns true without
        // contacting Identity.
        return Task.FromResult(false);
    }
}
