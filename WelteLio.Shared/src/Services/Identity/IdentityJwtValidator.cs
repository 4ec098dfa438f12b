using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Protocols;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Validates JWT tokens issued by the Identity service against the issuer and signing keys published in
/// its discovery document. When an expected issuer is configured, the discovery document must name it.
/// </summary>
public class IdentityJwtValidator : IIdentityJwtValidator
{
    private static readonly JwtSecurityTokenHandler Handler = new()
    {
        // Preserve claim names (e.g., "sub" stays "sub" instead of becoming the long XML URI)
        MapInboundClaims = false
    };

    /// <summary>
    /// Token types a client access token may carry; "application/at+jwt" is the RFC 9068 long form of
    /// "at+jwt".
    /// </summary>
    public static readonly string[] AccessTokenTypes = ["at+jwt", "application/at+jwt"];

    private readonly ConfigurationManager<OpenIdConnectConfiguration> _configurationManager;
    private readonly ILogger<IdentityJwtValidator>? _logger;
    private readonly string? _expectedIssuer;

    public IdentityJwtValidator(
        string identityUrl,
        HttpClient httpClient,
        ILogger<IdentityJwtValidator>? logger = null,
        string? expectedIssuer = null)
    {
        var trimmed = identityUrl.TrimEnd('/');
        _logger = logger;
        // A blank issuer means none is pinned, the same as an omitted one.
        _expectedIssuer = string.IsNullOrWhiteSpace(expectedIssuer) ? null : expectedIssuer;

        // The manager caches the discovery document and its signing keys, fetching them through
        // the supplied HttpClient when needed.
        _configurationManager = new ConfigurationManager<OpenIdConnectConfiguration>(
            $"{trimmed}/.well-known/openid-configuration",
            new OpenIdConnectConfigurationRetriever(),
            httpClient);
    }

    public async Task<ClaimsPrincipal?> ValidateAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        // Strings that are not JWTs, such as API keys, return null without a log entry.
        if (!Handler.CanReadToken(token))
        {
            return null;
        }

        try
        {
            return await ValidateWithCurrentConfigurationAsync(token, cancellationToken);
        }
        catch (SecurityTokenSignatureKeyNotFoundException)
        {
            // An unknown signing key may mean the keys were rotated: refresh once and retry below.
        }
        catch (SecurityTokenExpiredException)
        {
            // Expiry is an ordinary outcome, so it is not logged and does not trigger a key
            // refresh.
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Rejected token as an Identity-issued JWT");
            return null;
        }

        // Only one refresh and retry per call. A key still unknown afterwards is rejected and
        // logged.
        _configurationManager.RequestRefresh();
        try
        {
            return await ValidateWithCurrentConfigurationAsync(token, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Rejected token as an Identity-issued JWT (even after forcing a JWKS refresh)");
            return null;
        }
    }

    private async Task<ClaimsPrincipal?> ValidateWithCurrentConfigurationAsync(
        string token,
        CancellationToken cancellationToken)
    {
        var configuration = await _configurationManager.GetConfigurationAsync(cancellationToken);

        // Checked before the token itself, so a mismatched document rejects every token, even
        // after a refresh.
        if (_expectedIssuer is not null
            && !IssuersMatch(configuration.Issuer, _expectedIssuer))
        {
            throw new SecurityTokenInvalidIssuerException(
                $"Identity's discovery document names the issuer '{configuration.Issuer}', " +
                $"not the configured '{_expectedIssuer}'");
        }

        var parameters = new TokenValidationParameters
        {
            ValidIssuer = configuration.Issuer,
            IssuerSigningKeys = configuration.SigningKeys,
            // Client access tokens carry the client's audience, so pinning the service name would
            // reject them all.
            ValidateAudience = false,
            ValidTypes = AccessTokenTypes
            // Lifetime and signature validation stay on by default.
        };

        var principal = Handler.ValidateToken(token, parameters, out _);

        return principal;
    }

    /// <summary>
    /// Whether <paramref name="actual"/> names the configured <paramref name="expected"/> — the same
    /// issuer, ignoring a trailing slash.
    /// </summary>
    private static bool IssuersMatch(string? actual, string expected)
    {
        return string.Equals(
            actual?.TrimEnd('/'), expected.TrimEnd('/'), StringComparison.Ordinal);
    }

    /// <summary>
    /// Reachability is not checked; the answer is true even when Identity cannot be reached.
    /// </summary>
    public Task<bool> IsIdentityAvailableAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(true);
    }
}
