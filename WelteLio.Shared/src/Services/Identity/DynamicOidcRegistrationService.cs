using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Models.Identity;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Registers this application as an OIDC login client with Identity and installs the login scheme once it
/// has succeeded, retrying until it does.
///
/// The scheme's authority and client credentials come back from Identity, which is found via Sentinel and
/// authenticated to with a Sentinel service token. That happens here, asynchronously, once this service's
/// own Sentinel registration has completed - <see cref="DynamicOidcOptions.PublicUrl"/> being the one input
/// read from configuration. Login is unavailable until it does: <see cref="OidcLoginState"/> records that.
/// </summary>
public sealed class DynamicOidcRegistrationService : BackgroundService
{
    /// <summary>
    /// A fixed wait with no backoff. The first attempts can fail simply because this service's own
    /// Sentinel registration hasn't finished.
    /// </summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(15);

    private readonly ISentinelClient sentinelClient;
    private readonly ISentinelRegistrationService sentinelRegistration;
    private readonly IIdentityClient identityClient;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly OidcSchemeInstaller installer;
    private readonly OidcLoginState loginState;
    private readonly DynamicOidcOptions options;
    private readonly ILogger<DynamicOidcRegistrationService> logger;

    public DynamicOidcRegistrationService(
        ISentinelClient sentinelClient,
        ISentinelRegistrationService sentinelRegistration,
        IIdentityClient identityClient,
        IHttpClientFactory httpClientFactory,
        OidcSchemeInstaller installer,
        OidcLoginState loginState,
        DynamicOidcOptions options,
        ILogger<DynamicOidcRegistrationService> logger)
    {
        this.sentinelClient = sentinelClient;
        this.sentinelRegistration = sentinelRegistration;
        this.identityClient = identityClient;
        this.httpClientFactory = httpClientFactory;
        this.installer = installer;
        this.loginState = loginState;
        this.options = options;
        this.logger = logger;
    }

    /// <summary>
    /// Returns after the first successful registration. The authority and credentials are fixed
    /// from then until the process restarts.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The one input that may be wrong rather than merely late: without a valid public URL there is no
        // redirect URI to register, so login stays disabled.
        var publicUrl = OidcRedirects.NormalizePublicUrl(options.PublicUrl);
        // Not retried: the URL comes from options read once, so another attempt would get the same
        // result.
        if (publicUrl is null)
        {
            loginState.MarkUnavailable("no valid public URL is configured (it must be an absolute http(s) URL)");
            logger.LogWarning(
                "Login is disabled: {Reason}. Set it to the address browsers use to reach this app (e.g. https://app.example.com).",
                "no valid public URL is configured (it must be an absolute http(s) URL)");

            return;
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await RegisterAsync(publicUrl, stoppingToken);
                return;
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                // The exception message becomes the Reason that login endpoints can report. This
                // is why the messages thrown in RegisterAsync are worded as reasons.
                loginState.MarkUnavailable(ex.Message);
                logger.LogWarning(
                    "Could not set up login yet: {Message}. Retrying in {Delay}s.", ex.Message, RetryDelay.TotalSeconds);
                logger.LogDebug(ex, "OIDC registration failure details");
            }

            try
            {
                // Throws on shutdown, which ends the service without waiting out the delay.
                await Task.Delay(RetryDelay, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    private async Task RegisterAsync(string publicUrl, CancellationToken cancellationToken)
    {
        // Empty until Sentinel registration completes. Throwing turns that wait into an ordinary
        // retried failure.
        var serviceId = sentinelRegistration.ServiceId;
        if (string.IsNullOrEmpty(serviceId))
        {
            throw new InvalidOperationException("this service's own Sentinel registration hasn't completed yet");
        }

        // Pick the most recently seen online Identity instance.
        var identities = await sentinelClient.GetServicesAsync(ServiceType.Identity.ToString(), cancellationToken, false);
        // The newest LastSeen among online instances is chosen. If none is online, this throws and
        // the attempt is retried.
        var identityService = identities
                                  .Where(s => s.IsOnline)
                                  .OrderByDescending(s => s.LastSeen)
                                  .FirstOrDefault() ??
                              throw new InvalidOperationException("Identity was not found via Sentinel");

        var httpUrl = identityService.GetEndpoint("http") ?? throw new InvalidOperationException("Identity advertises no HTTP endpoint");
        // The issuer is resolved before a service token is requested, so a discovery failure only
        // changes the authority and never stops registration.
        var authority = await ResolveIssuerAsync(httpUrl, cancellationToken);

        // The token is requested for the chosen instance's Id, matching the instance whose
        // endpoint was used above.
        var serviceToken = await sentinelClient.RequestServiceTokenAsync(identityService.Id, cancellationToken: cancellationToken) ??
                           throw new InvalidOperationException("Sentinel did not issue a service token for Identity");

        var response = await identityClient.RegisterOidcClientAsync(serviceToken.TokenValue, new OidcClientRegistrationRequest
        {
            ServiceId = serviceId,
            DisplayName = options.DisplayName,
            RedirectUris = [OidcRedirects.RedirectUri(publicUrl)],
            PostLogoutRedirectUris = [OidcRedirects.PostLogoutRedirectUri(publicUrl)],
            Scopes = options.Scopes.ToList()
        }, cancellationToken) ?? throw new InvalidOperationException("Identity rejected the OIDC client registration");

        // Installing before MarkAvailable means the endpoints never offer login while the scheme
        // still lacks its real configuration.
        installer.Install(new OidcSettings(authority, response.ClientId, response.ClientSecret, publicUrl, options.Scopes));
        loginState.MarkAvailable();

        logger.LogInformation(
            "Login enabled: OIDC client {ClientId} registered with Identity ({Authority})",
            response.ClientId, authority);
    }

    /// <summary>
    /// The issuer string the tokens Identity mints will carry. Taken from Identity's discovery document rather
    /// than assumed to equal the endpoint it's reached at; the address Sentinel gave us is only the fallback.
    /// </summary>
    private async Task<string> ResolveIssuerAsync(string identityEndpoint, CancellationToken cancellationToken)
    {
        try
        {
            var httpClient = httpClientFactory.CreateClient("identity-client");
            var document = await httpClient.GetFromJsonAsync<DiscoveryDocument>(
                identityEndpoint.TrimEnd('/') + "/.well-known/openid-configuration", cancellationToken);
            if (!string.IsNullOrWhiteSpace(document?.Issuer))
            {
                return document.Issuer.TrimEnd('/');
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogDebug(ex, "Could not read Identity's discovery document; using its advertised address as authority");
        }

        return identityEndpoint.TrimEnd('/');
    }

    /// <summary>Just the one field read from Identity's discovery document.</summary>
    private sealed record DiscoveryDocument([property: JsonPropertyName("issuer")] string? Issuer);
}
