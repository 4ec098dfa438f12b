using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for token operations.
/// </summary>
public interface ITokenService {
    /// <summary>
    /// Generates an access token from Sentinel.
    /// </summary>
    /// <param name="role">Token role.</param>
    /// <param name="expiration">Optional expiration time.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The generated access token.</returns>
    Task<AccessToken> GenerateTokenAsync(string role, TimeSpan? expiration = null, CancellationToken cancellationToken = default, IReadOnlyList<string>? hosts = null, string? serviceName = null, string? serviceId = null);
}
