/*
 * Registers an OIDC client with the Identity service over HTTP, authenticating each call with the
 * service token the caller passes in. The constructor fixes the HttpClient's base address, so the
 * relative registration path resolves under the Identity URL. Any failure, whether a non-success
 * status or an exception from sending or reading, is logged and returned as null, so callers never
 * see an exception.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using WelteLio.Shared.Models.Identity;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// HTTP implementation of <see cref="IIdentityClient"/>.
/// Authenticates with Identity using the calling service's token.
/// </summary>
public class IdentityClient : IIdentityClient
{
    private readonly HttpClient _httpClient;
    private readonly ILogger<IdentityClient>? _logger;

    public IdentityClient(
        string identityUrl,
        HttpClient httpClient,
        ILogger<IdentityClient>? logger = null)
    {
        _httpClient = httpClient;
        // The trailing slash keeps the URL's last segment: a URL ending in /auth becomes
        // .../auth/, so the request goes to .../auth/api/oidc/clients/register rather than
        // replacing "auth".
        _httpClient.BaseAddress = new Uri(identityUrl.TrimEnd('/') + "/");
        _logger = logger;
    }

    public async Task<OidcClientRegistrationResponse?> RegisterOidcClientAsync(
        string serviceToken,
        OidcClientRegistrationRequest request,
        CancellationToken cancellationToken = default)
    {
        try
        {
            using var message = new HttpRequestMessage(HttpMethod.Post, "api/oidc/clients/register")
            {
                Content = JsonContent.Create(request)
            };
            // The token goes on this message, not on the client's default headers, so each call
            // carries only the token passed to it.
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", serviceToken);

            var response = await _httpClient.SendAsync(message, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<OidcClientRegistrationResponse>(
                    cancellationToken: cancellationToken);
                _logger?.LogInformation(
                    "Registered OIDC client for service {ServiceId}",
                    request.ServiceId);
                return result;
            }

            // The error body is read as text only so it can be logged beside the status code.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError(
                "Failed to register OIDC client for service {ServiceId}: {StatusCode} - {Error}",
                request.ServiceId, response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error registering OIDC client for service: {ServiceId}", request.ServiceId);
            return null;
        }
    }
}
