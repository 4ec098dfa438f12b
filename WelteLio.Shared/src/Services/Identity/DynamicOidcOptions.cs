/*
 * Immutable OIDC settings: display name, public URL, scopes, cookie name and lifetime, refresh
 * flag, optional absolute lifetime.
 */
namespace WelteLio.Shared.Services.Identity;

public sealed record DynamicOidcOptions(
    string DisplayName,
    string PublicUrl,
    IReadOnlyList<string> Scopes,
    string CookieName,
    TimeSpan CookieLifetime,
    bool RefreshTokens,
    TimeSpan? AbsoluteLifetime = null);
