namespace WelteLio.Shared.Http;

/// <summary>
/// Per-app-class defaults for HTTP rate limiting. They are applied only where
/// the corresponding setting was left unset, so an explicit setting always wins
/// over the defaults below.
/// </summary>
public sealed record HttpAppDefaults(bool RateLimiting, IReadOnlyList<string> RateLimitPaths)
{
    /// <summary>
    /// Shared by every Blazor app, so it is copied rather than handed out.
    /// </summary>
    public static readonly IReadOnlyList<string> BlazorDynamicPaths =
    [
        "/login-oidc",
        "/logout-oidc",
        "/session/refresh",
        "/_blazor/negotiate",
    ];

    public static readonly HttpAppDefaults BlazorApp = new(
        RateLimiting: true,
        RateLimitPaths: BlazorDynamicPaths);
}
