/*
 * Calls a remote identity service over HTTP to validate a token. The constructor fixes the named
 * client's base address, timeout and API token header from the options, once per instance.
 * ValidateTokenAsync posts the token, hands back the deserialized reply on success, and turns
 * every other outcome into null after logging it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Models.Identity;

namespace WelteLio.Shared.Services.Identity;

public class IdentityService : IIdentityService
{
    private readonly HttpClient _httpClient;
    private readonly IdentityServiceOptions _options;
    private readonly ILogger<IdentityService>? _logger;

    public IdentityServiceOptions Options => _options;

    public IdentityService(
        IOptions<IdentityServiceOptions> options,
        IHttpClientFactory httpClientFactory,
        ILogger<IdentityService>? logger = null)
    {
        _options = options.Value;
        _logger = logger;
        // Uses the "identity" named client from the factory, so handlers registered under that
        // name apply.
        _httpClient = httpClientFactory.CreateClient("identity");
        // Url ends with a single trailing slash here, so relative paths like "api/token/validate"
        // are appended to any base path. A null or empty Url gives an empty Uri, which HttpClient
        // rejects as a base address.
        _httpClient.BaseAddress = new Uri(string.IsNullOrEmpty(_options.Url) ? string.Empty : _options.Url.TrimEnd('/') + "/");
        _httpClient.Timeout = TimeSpan.FromSeconds(_options.RequestTimeoutSeconds);
        // A null option Token still adds the header, with an empty value.
        _httpClient.DefaultRequestHeaders.Add("X-Api-Token", _options.Token ?? string.Empty);
    }

    public async Task<TokenValidationResult?> ValidateTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        // Rejects null, empty or whitespace input without making any request.
        if (string.IsNullOrWhiteSpace(token))
        {
            _logger?.LogError("Token is required for validation");
            return null;
        }

        try
        {
            // Serialized as a JSON object with a single "token" property.
            var request = new { token = token };
            _logger?.LogDebug("Validating token with Identity service");
            
            var response = await _httpClient.PostAsJsonAsync("api/token/validate", request, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                // May itself be null if the body is the JSON literal null.
                var result = await response.Content.ReadFromJsonAsync<TokenValidationResult>(cancellationToken: cancellationToken);
                _logger?.LogDebug("Token validated successfully");
                return result;
            }
            else
            {
                // The error body is read only to include it in the log.
                var error = await response.Content.ReadAsStringAsync(cancellationToken);
                _logger?.LogError("Failed to validate token: {StatusCode} - {Error}", response.StatusCode, error);
                return null;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error validating token with Identity service");
            return null;
        }
    }
}
