using System.Security.Claims;

namespace WelteLio.Shared.Services.Identity;

/// <summary>A user token checked by Identity's validator and held to the service it was issued for.</summary>
public static class VerifiedUser
{
    /// <summary>
    /// The token's principal when Identity validates it and its audience (<c>aud</c>) names
    /// <paramref name="serviceType"/>; null otherwise.
    /// </summary>
    public static async Task<ClaimsPrincipal?> ValidateAsync(IIdentityJwtValidator validator, string token, string serviceType,
        CancellationToken cancellationToken = default)
    {
        ClaimsPrincipal? principal;
        try
        {
            principal = await validator.ValidateAsync(token, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return null;
        }

        return principal is not null
            && principal.FindAll("aud").Any(a => string.Equals(a.Value, serviceType, StringComparison.OrdinalIgnoreCase))
            ? principal
            : null;
    }

    /// <summary>The permissions the token grants: its <c>role</c> claims.</summary>
    public static IReadOnlyList<string> PermissionsOf(ClaimsPrincipal principal) =>
        principal.FindAll("role").Select(c => c.Value).ToList();
}
