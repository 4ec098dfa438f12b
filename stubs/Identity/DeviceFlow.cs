// Stand-in for the product's Identity server: the state of its device flow (RFC 8628), kept in
// memory. Device codes wait for the person at the browser; approved ones are traded once for a
// signed JWT access token and, with offline_access, a refresh token that is traded once again.
using System.Security.Cryptography;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace WelteLio.Stubs.Identity;

/// <summary>The person who approved a user code at the browser.</summary>
public sealed record SignedInUser(string Subject, string Name, string? Email, string[] Roles);

/// <summary>A token response, or the OAuth error code and description that refuse it.</summary>
public sealed record TokenResult(object? Tokens, string? Error = null, string? Description = null);

public sealed class DeviceFlow(IdentitySettings settings)
{
    // RFC 8628 §6.1: consonants only, so no words form and nothing is misread.
    private const string UserCodeLetters = "BCDFGHJKLMNPQRSTVWXZ";

    private sealed class DeviceGrant
    {
        public required string DeviceCode { get; init; }
        public required string UserCode { get; init; }
        public required string ClientId { get; init; }
        public required string Scope { get; init; }
        public required DateTimeOffset ExpiresAt { get; init; }
        public SignedInUser? User { get; set; }
        public bool Denied { get; set; }
    }

    private sealed record RefreshGrant(string ClientId, string Scope, SignedInUser User);

    private readonly object _gate = new();
    private readonly Dictionary<string, DeviceGrant> _devices = new();
    private readonly Dictionary<string, RefreshGrant> _refreshTokens = new();
    private readonly RsaSecurityKey _signingKey = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };

    /// <summary>The public half of the signing key, as a JSON Web Key (RFC 7517).</summary>
    public Dictionary<string, string> PublicKey()
    {
        var key = _signingKey.Rsa.ExportParameters(false);
        return new()
        {
            ["kty"] = "RSA",
            ["use"] = "sig",
            ["alg"] = SecurityAlgorithms.RsaSha256,
            ["kid"] = _signingKey.KeyId,
            ["n"] = Base64UrlEncoder.Encode(key.Modulus),
            ["e"] = Base64UrlEncoder.Encode(key.Exponent),
        };
    }

    public (string DeviceCode, string UserCode) Start(string clientId, string scope)
    {
        var grant = new DeviceGrant
        {
            DeviceCode = RandomToken(),
            UserCode = NewUserCode(),
            ClientId = clientId,
            Scope = scope,
            ExpiresAt = DateTimeOffset.UtcNow + settings.CodeLifetime,
        };
        lock (_gate)
        {
            _devices[grant.DeviceCode] = grant;
        }
        return (grant.DeviceCode, grant.UserCode);
    }

    /// <summary>Approves (user given) or denies (null) a pending user code; false if no pending,
    /// unexpired code matches.</summary>
    public bool Decide(string userCode, SignedInUser? user)
    {
        var wanted = NormalizeUserCode(userCode);
        lock (_gate)
        {
            var grant = _devices.Values.FirstOrDefault(g => NormalizeUserCode(g.UserCode) == wanted);
            if (grant == null || grant.User != null || grant.Denied || DateTimeOffset.UtcNow >= grant.ExpiresAt)
            {
                return false;
            }
            grant.User = user;
            grant.Denied = user == null;
            return true;
        }
    }

    public TokenResult RedeemDeviceCode(string deviceCode, string clientId, string issuer)
    {
        lock (_gate)
        {
            if (!_devices.TryGetValue(deviceCode, out var grant) || grant.ClientId != clientId)
            {
                return new TokenResult(null, "invalid_grant", "Unknown device_code.");
            }
            if (DateTimeOffset.UtcNow >= grant.ExpiresAt)
            {
                _devices.Remove(deviceCode);
                return new TokenResult(null, "expired_token", "The device_code has expired.");
            }
            if (grant.Denied)
            {
                _devices.Remove(deviceCode);
                return new TokenResult(null, "access_denied", "The user denied the request.");
            }
            if (grant.User == null)
            {
                return new TokenResult(null, "authorization_pending", "The user has not yet approved the code.");
            }
            // A device code is traded once.
            _devices.Remove(deviceCode);
            return Issue(clientId, grant.Scope, grant.User, issuer);
        }
    }

    public TokenResult RedeemRefreshToken(string refreshToken, string clientId, string issuer)
    {
        lock (_gate)
        {
            // Refresh tokens rotate: the one presented is spent whether or not it matches.
            if (!_refreshTokens.Remove(refreshToken, out var grant) || grant.ClientId != clientId)
            {
                return new TokenResult(null, "invalid_grant", "Unknown refresh_token.");
            }
            return Issue(clientId, grant.Scope, grant.User, issuer);
        }
    }

    private TokenResult Issue(string clientId, string scope, SignedInUser user, string issuer)
    {
        var now = DateTime.UtcNow;
        var claims = new Dictionary<string, object>
        {
            ["sub"] = user.Subject,
            ["name"] = user.Name,
            ["scope"] = scope,
            ["jti"] = Guid.NewGuid().ToString("N"),
        };
        if (user.Email != null)
        {
            claims["email"] = user.Email;
        }
        if (user.Roles.Length > 0)
        {
            claims["role"] = user.Roles;
        }

        var accessToken = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            // RFC 9068: an access token says so in its header.
            TokenType = "at+jwt",
            Issuer = issuer,
            Audience = clientId,
            IssuedAt = now,
            NotBefore = now,
            Expires = now + settings.TokenLifetime,
            Claims = claims,
            SigningCredentials = new SigningCredentials(_signingKey, SecurityAlgorithms.RsaSha256),
        });

        // Only a grant that asked for offline_access gets a refresh token.
        string? refreshToken = null;
        if (scope.Split(' ').Contains("offline_access"))
        {
            refreshToken = RandomToken();
            _refreshTokens[refreshToken] = new RefreshGrant(clientId, scope, user);
        }

        return new TokenResult(new Dictionary<string, object?>
        {
            ["access_token"] = accessToken,
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)settings.TokenLifetime.TotalSeconds,
            ["refresh_token"] = refreshToken,
            ["scope"] = scope,
        }.Where(p => p.Value != null).ToDictionary());
    }

    private static string RandomToken() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));

    private static string NewUserCode()
    {
        var letters = Enumerable.Range(0, 8).Select(_ => UserCodeLetters[RandomNumberGenerator.GetInt32(UserCodeLetters.Length)]).ToArray();
        return new string(letters, 0, 4) + "-" + new string(letters, 4, 4);
    }

    // The person may type the code in any case and without its dash.
    private static string NormalizeUserCode(string code) => code.Replace("-", "").Trim().ToUpperInvariant();
}
