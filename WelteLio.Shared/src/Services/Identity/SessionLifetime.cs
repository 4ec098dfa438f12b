using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// An upper bound on a cookie session, however often it is renewed: the sign-in time is kept in
/// the session's properties, and a session older than the lifetime is ended.
/// </summary>
public static class AbsoluteSessionLifetime
{
    private const string SignedInAtKey = ".signedInAt";

    public static void MarkSignedIn(AuthenticationProperties properties, DateTimeOffset now) =>
        properties.Items[SignedInAtKey] = now.ToString("o", CultureInfo.InvariantCulture);

    /// <summary>Ends the session when it began more than <paramref name="lifetime"/> ago, or carries no sign-in time.</summary>
    public static async Task ValidateAsync(CookieValidatePrincipalContext context, TimeSpan lifetime)
    {
        if (context.Properties.Items.TryGetValue(SignedInAtKey, out var text)
            && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var signedInAt)
            && DateTimeOffset.UtcNow - signedInAt <= lifetime)
        {
            return;
        }

        context.RejectPrincipal();
        await context.HttpContext.SignOutAsync(context.Scheme.Name);
    }
}

/// <summary>
/// Keeps the session's permissions (the <c>role</c> claims of its principal) equal to those of the
/// access token the session holds, so a shared UI can read them with <see cref="PermissionMatcher"/>.
/// </summary>
public static class SessionPermissions
{
    public static Task StampAsync(CookieValidatePrincipalContext context)
    {
        var accessToken = context.Properties.GetTokenValue(OpenIdConnectParameterNames.AccessToken);
        if (context.Principal?.Identity is not ClaimsIdentity identity || string.IsNullOrEmpty(accessToken))
        {
            return Task.CompletedTask;
        }

        var permissions = UnvalidatedJwtClaims.ExtractPermissions(accessToken);
        if (identity.FindAll("role").Select(c => c.Value).SequenceEqual(permissions))
        {
            return Task.CompletedTask;
        }

        var stamped = new ClaimsIdentity(identity.Claims.Where(c => c.Type != "role"), identity.AuthenticationType, identity.NameClaimType, "role");
        stamped.AddClaims(permissions.Select(p => new Claim("role", p)));
        context.ReplacePrincipal(new ClaimsPrincipal(stamped));
        context.ShouldRenew = true;
        return Task.CompletedTask;
    }
}

/// <summary>Ends a signed-in session: the cookie always, and Identity's session too once the OIDC scheme is installed.</summary>
public static class OidcLogout
{
    public static async Task<IResult> HandleAsync(HttpContext context)
    {
        var schemes = context.RequestServices.GetService(typeof(IAuthenticationSchemeProvider)) as IAuthenticationSchemeProvider;
        if (schemes is not null && await schemes.GetSchemeAsync(OidcSchemeInstaller.SchemeName) is not null)
        {
            // Signing out of the OIDC scheme redirects to Identity's end-session endpoint.
            return Results.SignOut(new AuthenticationProperties { RedirectUri = "/" },
                [CookieAuthenticationDefaults.AuthenticationScheme, OidcSchemeInstaller.SchemeName]);
        }

        await context.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
        return Results.Redirect("/");
    }
}
