using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using WelteLio.Shared.Extensions;

namespace WelteLio.Shared.Services.Identity {

    /// <summary>
    /// Wiring for the brokered-identity OIDC login ceremony. A consuming service calls
    /// <see cref="AddDynamicOidcRegistration"/> and maps the <see cref="MapOidcLogin"/>/<see cref="MapOidcLogout"/>
    /// endpoints. The cookie scheme is post-configured here, leaving the consumer's own <c>AddAuthentication(...)</c>
    /// chain untouched.
    /// </summary>
    public static class OidcServiceCollectionExtensions {

        /// <summary>Route that bounces an unauthenticated browser over to identity for OIDC sign-in.</summary>
        private const string LoginRoute = "/login-oidc";

        /// <summary>Route the consumer's public sign-out form posts to.</summary>
        private const string LogoutRoute = "/logout-oidc";

        public static IServiceCollection AddDynamicOidcRegistration(this IServiceCollection services, DynamicOidcOptions options) {
            // This is normally registered by AddOpenIdConnect. The scheme is installed at runtime
            // instead, so it is added here. TryAddEnumerable keeps it from running twice when the
            // consumer also adds OIDC.
            services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Extensions.Options.IPostConfigureOptions<OpenIdConnectOptions>, OpenIdConnectPostConfigureOptions>());

            // The brokered-registration calls reach Identity through the Sentinel-discovered identity client.
            services.AddSentinelDiscoveredIdentityClient();
            services.AddHttpClient();
            services.AddSingleton(options);
            services.TryAddSingleton<OidcLoginState>();
            services.AddSingleton<OidcSchemeInstaller>();
            services.AddHostedService<DynamicOidcRegistrationService>();

            // A public URL that is null or fails to normalise counts as not https, so the cookie
            // is not forced Secure.
            bool isHttps = OidcRedirects.NormalizePublicUrl(options.PublicUrl)?.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ?? false;

            services.PostConfigure<CookieAuthenticationOptions>(CookieAuthenticationDefaults.AuthenticationScheme, cookie => {
                cookie.Cookie.Name = options.CookieName;
                cookie.ExpireTimeSpan = options.CookieLifetime;
                cookie.SlidingExpiration = true;
                // Lax still sends the session cookie on top-level navigations arriving from the
                // identity service.
                cookie.Cookie.SameSite = SameSiteMode.Lax;

                if (isHttps) {
                    cookie.Cookie.SecurePolicy = CookieSecurePolicy.Always;
                }

                if (options.AbsoluteLifetime is not null) {
                    // The consumer's existing handler is captured and still runs first.
                    Func<CookieSigningInContext, Task> signingIn = cookie.Events.OnSigningIn;
                    cookie.Events.OnSigningIn = async context => {
                        await signingIn(context);
                        // The sign-in time is recorded only when an absolute lifetime is
                        // configured.
                        AbsoluteSessionLifetime.MarkSignedIn(context.Properties, DateTimeOffset.UtcNow);
                    };
                }

                // Optional absolute lifetime on top of cookie expiry and optional token refresh; both are off unless the
                // consumer opts in.
                Func<CookieValidatePrincipalContext, Task> existing = cookie.Events.OnValidatePrincipal;
                cookie.Events.OnValidatePrincipal = async context => {
                    await existing(context);
                    // An earlier handler may already have rejected the principal. In that case the
                    // lifetime and refresh checks are skipped.
                    if (options.AbsoluteLifetime is { } lifetime && context.Principal is not null) {
                        await AbsoluteSessionLifetime.ValidateAsync(context, lifetime);
                    }
                    if (options.RefreshTokens && context.Principal is not null) {
                        await OidcCookieTokenRefresh.ValidateAsync(context);
                    }
                    // Stamped after the renewal above so the rebuilt ticket carries the current permissions.
                    await SessionPermissions.StampAsync(context);
                };
            });

            return services;
        }

        /// <summary>Maps <c>GET /login-oidc</c>: challenge the OIDC scheme and let it bounce to identity's authorize endpoint.</summary>
        public static IEndpointRouteBuilder MapOidcLogin(this IEndpointRouteBuilder endpoints) {
            // returnUrl is a non-nullable query parameter, so a request without it is rejected
            // with 400.
            endpoints.MapGet(LoginRoute, async (string returnUrl, IAuthenticationSchemeProvider schemes) => {
                // The scheme exists only after the hosted registration service has installed it.
                // Until then the endpoint answers 503 instead of issuing a challenge that would
                // fail.
                if (await schemes.GetSchemeAsync(OidcSchemeInstaller.SchemeName) is null) {
                    return Results.Text("Login is not available right now.", statusCode: StatusCodes.Status503ServiceUnavailable);
                }
                AuthenticationProperties properties = new AuthenticationProperties {
                    RedirectUri = OidcRedirects.IsLocalReturnUrl(returnUrl) ? returnUrl : "/"
                };
                return Results.Challenge(properties, [OidcSchemeInstaller.SchemeName]);
            });
            return endpoints;
        }

        /// <summary>
        /// Maps <c>POST /logout-oidc</c>: ends the local cookie session and, when OIDC is configured, redirects to
        /// identity's end-session endpoint.
        /// </summary>
        public static IEndpointRouteBuilder MapOidcLogout(this IEndpointRouteBuilder endpoints) {
            endpoints.MapPost(LogoutRoute, async context => {
                IResult result = await OidcLogout.HandleAsync(context);
                await result.ExecuteAsync(context);
            }).DisableAntiforgery();
            return endpoints;
        }
    }
}
