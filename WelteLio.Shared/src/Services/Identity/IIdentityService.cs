using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Identity;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Service for validating tokens with the Identity service
/// </summary>
public interface IIdentityService
{
    /// <summary>
    /// Exposes the bound options so callers can read the URL and timeout in use.
    /// </summary>
    IdentityServiceOptions Options { get; }
    /// <summary>
    /// Resolves to null on any failure instead of throwing.
    /// </summary>
    Task<TokenValidationResult?> ValidateTokenAsync(string token, CancellationToken cancellationToken = default);
}
