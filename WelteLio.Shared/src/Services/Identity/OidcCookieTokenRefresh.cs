using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Keeps the user's Identity access token fresh for the lifetime of the authentication session. This is wired
/// as the cookie scheme's <c>OnValidatePrincipal</c> event: on each request where the stored access token is
/// about to expire, it exchanges the stored refresh token at Identity's token endpoint, replaces the tokens
/// persisted in the cookie, and asks the cookie middleware to renew it. When the grant is rejected, or no
/// refresh token is available, the session is ended.
/// </summary>
public static class OidcCookieTokenRefresh
{
    /// <summary>Access tokens within this margin of expiry are refreshed: a one-minute buffer covers request
    /// latency and clock skew between this machine and Identity.</summary>
    private static readonly TimeSpan RefreshMargin = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Runs on every request that carries the cookie. It changes the session only when the stored
    /// access token is within RefreshMargin of expiry or already past it.
    /// </summary>
    public static async Task ValidateAsync(CookieValidatePrincipalContext context)
    {
        var services = context.HttpContext.RequestServices;
        // Named options for the scheme called "oidc". Under any other name the options have no
        // configuration manager, so every request returns at the check below.
        var oidcOptions = services.GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>().Get("oidc");

        // Without a configuration manager or client id there is nothing to validate against yet.
        if (oidcOptions.ConfigurationManager is null || string.IsNullOrEmpty(oidcOptions.ClientId))
        {
            return;
        }

        // Tokens exist only if the sign-in saved them. A cookie without any is left as it is.
        var tokens = context.Properties.GetTokens()?.ToList();
        if (tokens is null || tokens.Count == 0)
        {
            return;
        }

        var expiresAtText = tokens.FirstOrDefault(t => t.Name == "expires_at")?.Value;
        if (string.IsNullOrEmpty(expiresAtText) ||
            !DateTimeOffset.TryParse(expiresAtText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var expiresAt))
        {
            return; // Nothing recorded to judge by, and nothing trustworthy to refresh with.
        }

        // Example: if the token expires at 12:00:30 and it is 11:59:00, then 12:00:00 is earlier,
        // so this returns. From 11:59:31 on, the token is refreshed.
        if (expiresAt > DateTimeOffset.UtcNow + RefreshMargin)
        {
            return; // Still within its lifetime.
        }

        var logger = services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(OidcCookieTokenRefresh).FullName!);
        var refreshToken = tokens.FirstOrDefault(t => t.Name == OpenIdConnectParameterNames.RefreshToken)?.Value;
        if (string.IsNullOrEmpty(refreshToken))
        {
            logger.LogInformation("Access token expired and no refresh token is available - signing out");
            await RejectAsync(context);
            return;
        }

        // The token endpoint is read from the discovery configuration held by the scheme's
        // configuration manager.
        var configuration = await oidcOptions.ConfigurationManager.GetConfigurationAsync(context.HttpContext.RequestAborted);
        using var httpClient = services.GetRequiredService<IHttpClientFactory>().CreateClient();

        HttpResponseMessage response;
        try
        {
            response = await httpClient.PostAsync(configuration.TokenEndpoint, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = OpenIdConnectParameterNames.RefreshToken,
                ["refresh_token"] = refreshToken,
                ["client_id"] = oidcOptions.ClientId,
                ["client_secret"] = oidcOptions.ClientSecret ?? string.Empty,
            }), context.HttpContext.RequestAborted);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Could be a blip rather than a dead grant, so leave the cookie untouched: a user never gets
            // signed out by a transient network error.
            logger.LogWarning(ex, "Failed to reach Identity's token endpoint to refresh the access token");
            return;
        }

        if (!response.IsSuccessStatusCode)
        {
            // The grant was revoked, or is otherwise dead, so end the session here and now.
            logger.LogInformation("Refresh token grant was rejected ({StatusCode}) - signing out", response.StatusCode);
            await RejectAsync(context);
            return;
        }

        var refreshed = await response.Content.ReadFromJsonAsync<TokenRefreshResponse>(context.HttpContext.RequestAborted);
        // A success status without a token leaves the cookie unchanged. The old expiry stays, so
        // the next request tries again.
        if (string.IsNullOrEmpty(refreshed?.AccessToken))
        {
            logger.LogWarning("Token endpoint returned a success status but no access_token");
            return;
        }

        context.Properties.UpdateTokenValue(OpenIdConnectParameterNames.AccessToken, refreshed.AccessToken);

        // Rotate the refresh token when one came back.
        if (!string.IsNullOrEmpty(refreshed.RefreshToken))
        {
            context.Properties.UpdateTokenValue(OpenIdConnectParameterNames.RefreshToken, refreshed.RefreshToken);
        }

        if (!string.IsNullOrEmpty(refreshed.IdToken))
        {
            context.Properties.UpdateTokenValue(OpenIdConnectParameterNames.IdToken, refreshed.IdToken);
        }

        // Example: expires_in 300 received at 12:00:00 gives 12:05:00, so refreshing starts again
        // at 12:04:00. If expires_in is missing it reads as 0, which makes the expiry "now" and
        // causes a refresh on the next request.
        context.Properties.UpdateTokenValue("expires_at",
            DateTimeOffset.UtcNow.AddSeconds(refreshed.ExpiresIn).ToString("o", CultureInfo.InvariantCulture));

        // Persist the rewritten properties back into the cookie, sliding it forward.
        context.ShouldRenew = true;
    }

    /// <summary>Ends the authentication session: rejects the principal and clears the cookie, so every
    /// request is treated as anonymous from here on.</summary>
    private static async Task RejectAsync(CookieValidatePrincipalContext context)
    {
        // Rejecting affects only this request. Signing out deletes the cookie, so later requests
        // don't retry the dead grant.
        context.RejectPrincipal();
        await context.HttpContext.SignOutAsync(context.Scheme.Name);
    }

    private sealed class TokenRefreshResponse
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonPropertyName("id_token")]
        public string? IdToken { get; set; }

        /// <summary>
        /// An int, so a missing field deserialises as 0 rather than failing.
        /// </summary>
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
