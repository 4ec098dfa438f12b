using System.Security.Claims;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Validates service-management JWTs that Sentinel issues to managed services
/// using its service-signing key.
/// </summary>
public interface ISentinelJwtValidator
{
    /// <summary>
    /// Validates a Sentinel-issued service JWT against the caller's own service id.
    /// </summary>
    /// <param name="token">Raw JWT string.</param>
    /// <param name="ownServiceId">The caller's own service id, used as the audience.</param>
    /// <returns>The resulting service principal.</returns>
    ClaimsPrincipal Validate(string token, string ownServiceId);
}
