using System.Collections.Generic;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace WelteLio.Shared.Services.Identity {

    /// <summary>
    /// Installs the OIDC scheme using settings only known once the service has brokered its identity at startup. It
    /// stores the built options in the options cache, runs every registered post-configuration on them, and adds the
    /// <c>oidc</c> scheme to the scheme provider if it is not there yet.
    /// </summary>
    public sealed class OidcSchemeInstaller {

        public const string SchemeName = "oidc";

        private readonly IAuthenticationSchemeProvider _schemes;
        private readonly IOptionsMonitorCache<OpenIdConnectOptions> _optionsCache;
        private readonly IEnumerable<IPostConfigureOptions<OpenIdConnectOptions>> _postConfigures;

        public OidcSchemeInstaller(IAuthenticationSchemeProvider schemes, IOptionsMonitorCache<OpenIdConnectOptions> optionsCache,
            IEnumerable<IPostConfigureOptions<OpenIdConnectOptions>> postConfigures) {
            _schemes = schemes;
            _optionsCache = optionsCache;
            _postConfigures = postConfigures;
        }

        public void Install(OidcSettings settings) {
            OpenIdConnectOptions options = BuildOptions(settings);

            // Mirror what the options pipeline does for a scheme configured by the app: run every PostConfigure.
            foreach (IPostConfigureOptions<OpenIdConnectOptions> postConfigure in _postConfigures) {
                // Post-configuration has to run before the options are cached.
                // OpenIdConnectPostConfigureOptions fills in defaults that the handler needs and
                // that BuildOptions leaves unset.
                postConfigure.PostConfigure(SchemeName, options);
            }

            // TryAdd never replaces an existing entry, so the old options are removed first.
            // Without this, a second Install would keep serving the previous authority and client.
            _optionsCache.TryRemove(SchemeName);
            _optionsCache.TryAdd(SchemeName, options);

            // AddScheme throws if the name is already registered. A repeat Install therefore only
            // refreshes the cached options.
            if (!IsInstalled) {
                _schemes.AddScheme(new AuthenticationScheme(SchemeName, "OpenID Connect", typeof(OpenIdConnectHandler)));
            }
        }

        public bool IsInstalled => _schemes.GetSchemeAsync(SchemeName).GetAwaiter().GetResult() is not null;

        public static OpenIdConnectOptions BuildOptions(OidcSettings settings) {
            // The redirect URIs are derived once from the public URL and pinned in the events
            // below. The callback then uses the public address instead of the scheme and host of
            // the incoming request.
            string redirectUri = OidcRedirects.RedirectUri(settings.PublicUrl);
            string postLogoutRedirectUri = OidcRedirects.PostLogoutRedirectUri(settings.PublicUrl);
            bool isHttps = settings.PublicUrl.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase);

            OpenIdConnectOptions options = new OpenIdConnectOptions {
                SignInScheme = "Cookies",
                Authority = settings.Authority,
                ClientId = settings.ClientId,
                ClientSecret = settings.ClientSecret,
                ResponseType = "code",
                ResponseMode = "query",
                UsePkce = true,
                CallbackPath = new PathString("/signin-oidc"),
                SignedOutCallbackPath = new PathString("/signout-callback-oidc"),
                RemoteSignOutPath = new PathString("/signout-oidc"),
                SaveTokens = true,
                GetClaimsFromUserInfoEndpoint = true,
                RequireHttpsMetadata = settings.Authority.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase),
                MapInboundClaims = false,
                TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters {
                    NameClaimType = "name",
                    ValidateAudience = true,
                    ValidAudience = settings.ClientId
                }
            };

            // The options start with openid and profile already in Scope. After clearing,
            // settings.Scopes must list openid itself.
            options.Scope.Clear();
            foreach (string scope in settings.Scopes) {
                options.Scope.Add(scope);
            }

            // Keep the provider's own claim types rather than normalising onto .NET's schema-URI names.
            options.ClaimActions.MapJsonKey("sub", "sub");
            options.ClaimActions.MapJsonKey("name", "name");
            options.ClaimActions.MapJsonKey("email", "email");
            options.ClaimActions.MapJsonKey("preferred_username", "preferred_username");

            options.Events = new OpenIdConnectEvents {
                OnRedirectToIdentityProvider = context => {
                    context.ProtocolMessage.RedirectUri = redirectUri;
                    return System.Threading.Tasks.Task.CompletedTask;
                },
                OnAuthorizationCodeReceived = context => {
                    if (context.TokenEndpointRequest is not null) {
                        // The token request must carry the same redirect_uri that was sent to the
                        // authorize endpoint.
                        context.TokenEndpointRequest.RedirectUri = redirectUri;
                    }
                    return System.Threading.Tasks.Task.CompletedTask;
                },
                OnRedirectToIdentityProviderForSignOut = context => {
                    context.ProtocolMessage.PostLogoutRedirectUri = postLogoutRedirectUri;
                    return System.Threading.Tasks.Task.CompletedTask;
                }
            };

            // Secure-only correlation and nonce cookies are set only for an https public URL. Over
            // plain http the browser would drop them and sign-in would fail, so they follow the request
            // and use Lax, which still reaches the query-mode callback.
            if (isHttps) {
                options.CorrelationCookie.SecurePolicy = CookieSecurePolicy.Always;
                options.NonceCookie.SecurePolicy = CookieSecurePolicy.Always;
            } else {
                options.CorrelationCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                options.CorrelationCookie.SameSite = SameSiteMode.Lax;
                options.NonceCookie.SecurePolicy = CookieSecurePolicy.SameAsRequest;
                options.NonceCookie.SameSite = SameSiteMode.Lax;
            }

            return options;
        }
    }
}
