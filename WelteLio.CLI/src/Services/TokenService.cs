/*
 * Asks Sentinel to mint an access token over HTTP. The Sentinel client supplies only the base URL
 * and the API token. The request goes through a named "sentinel" HttpClient from the factory,
 * POSTing the role, optional lifetime, hosts and service identifiers as JSON and reading back an
 * AccessToken. Configuration, transport, rejection and empty-response failures each surface as the
 * CLI's own exception types.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Services;

public class TokenService : ITokenService
{
    private readonly ISentinelClient _sentinelClient;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<TokenService>? _logger;

    public TokenService(
        ISentinelClient sentinelService,
        IHttpClientFactory httpClientFactory,
        ILogger<TokenService>? logger = null)
    {
        _sentinelClient = sentinelService;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Generates a new access token through Sentinel's <c>/api/tokens/generate</c> endpoint.
    /// </summary>
    /// <param name="role">The role the token is issued for.</param>
    /// <param name="expiration">Optional token validity. Null lets Sentinel use its default.</param>
    /// <param name="cancellationToken">Cancellation for the HTTP request.</param>
    /// <param name="hosts">The hosts a service token is for.</param>
    /// <param name="serviceName">The service the token is for.</param>
    /// <param name="serviceId">The service ID the token is for.</param>
    public async Task<AccessToken> GenerateTokenAsync(
        string role,
        TimeSpan? expiration = null,
        CancellationToken cancellationToken = default,
        IReadOnlyList<string>? hosts = null,
        string? serviceName = null,
        string? serviceId = null)
    {
        // Only the URL is required; a blank API token sends the request without the X-Api-Token
        // header.
        var sentinelUrl = _sentinelClient.Options.Url;
        var token = _sentinelClient.Options.Token;
        if (string.IsNullOrWhiteSpace(sentinelUrl))
        {
            throw new ConfigurationException("Sentinel URL is not configured.");
        }

        var httpClient = _httpClientFactory.CreateClient("sentinel");
        // This is set on each created client; a request that runs past 30 seconds ends in a
        // TaskCanceledException, which the cancellation filter below passes through unwrapped.
        httpClient.Timeout = TimeSpan.FromSeconds(30);

        var url = sentinelUrl.TrimEnd('/') + "/api/tokens/generate";

        var request = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = JsonContent.Create(
                new AccessTokenRequest
                {
                    Role = role,
                    Expiration = expiration,
                    Hosts = hosts?.ToList(),
                    ServiceName = serviceName,
                    ServiceId = serviceId
                })
        };

        if (!string.IsNullOrWhiteSpace(token))
        {
            request.Headers.Add("X-Api-Token", token);
        }

        _logger?.LogDebug("Sending token generation request to {Url} for role {Role}", url, role);

        HttpResponseMessage response;
        // Transport failures become a SystemErrorException that names the URL; cancellation is
        // excluded by the filter and propagates unchanged.
        try
        {
            response = await httpClient.SendAsync(request, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new SystemErrorException($"Failed to reach Sentinel at {sentinelUrl}: {ex.Message}", ex);
        }

        // A non-success status puts the response body into the message, e.g. "(401 Unauthorized):
        // ...", so that Sentinel's reason reaches the user.
        if (!response.IsSuccessStatusCode)
        {
            var errorBody = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new SystemErrorException(
                $"Sentinel rejected the token request ({(int)response.StatusCode} {response.StatusCode}): {errorBody}");
        }

        // A JSON null body deserializes to null, which is turned into an error here rather than
        // returned to the caller.
        return await response.Content.ReadFromJsonAsync<AccessToken>(cancellationToken: cancellationToken)
               ?? throw new SystemErrorException("Sentinel returned an empty response for the token request.");
    }
}
