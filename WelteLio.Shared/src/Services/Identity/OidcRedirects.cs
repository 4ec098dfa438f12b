using System;
using System.Linq;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Where browsers are sent around the OIDC sign-in and sign-out round trip, and how the address to them is
/// derived from the configured public URL.
/// </summary>
public static class OidcRedirects
{
    /// <summary>
    /// Where Identity returns the browser after sign-in. RedirectUri registers this exact path, so
    /// it must match the path the OIDC handler listens on.
    /// </summary>
    public const string CallbackPath = "/signin-oidc";

    /// <summary>Where Identity sends the browser after logout.</summary>
    public const string SignedOutCallbackPath = "/signout-callback-oidc";

    /// <summary>The path Identity calls to sign out a remote login session.</summary>
    public const string RemoteSignOutPath = "/signout-oidc";

    /// <summary>
    /// Normalises a configured public URL to the origin Identity should send browsers back to: scheme and
    /// authority only, trailing slash and any path/query removed. Null when the value isn't an absolute
    /// http(s) URL, which leaves login unavailable rather than registering something unusable.
    /// </summary>
    public static string? NormalizePublicUrl(string? value)
    {
        // Trimming lets surrounding whitespace in configuration through instead of rejecting the
        // whole value.
        if (string.IsNullOrWhiteSpace(value) ||
            !Uri.TryCreate(value.Trim(), UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https"))
        {
            return null;
        }

        return uri.GetLeftPart(UriPartial.Authority);
    }

    /// <summary>The app's registered redirect URI, given the browser-facing origin.</summary>
    public static string RedirectUri(string publicUrl) => publicUrl + CallbackPath;

    /// <summary>The registered target for Identity's sign-out redirect, given the browser-facing origin.</summary>
    public static string PostLogoutRedirectUri(string publicUrl) => publicUrl + SignedOutCallbackPath;

    /// <summary>
    /// Accepts only paths within this application: a single leading slash and no scheme, host, or backslash,
    /// so the value can't redirect anyone off-site regardless of how it's used afterwards. Browsers treat
    /// "/\evil.example" as a network-path reference, so the second character is checked as well as the first.
    /// </summary>
    public static bool IsLocalReturnUrl(string? returnUrl)
    {
        return !string.IsNullOrEmpty(returnUrl) &&
               returnUrl[0] == '/' &&
               (returnUrl.Length == 1 || (returnUrl[1] != '/' && returnUrl[1] != '\\')) &&
               !returnUrl.Any(c => c == '\\' || char.IsControl(c) || char.IsWhiteSpace(c));
    }
}
