using System.Net;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Grpc.Clients;

namespace WelteLio.Shared.Http.Clients;

/// <summary>
/// Base class for service-to-service HTTP clients that need WelteLio JWT authentication.
/// It centralizes token retrieval and the single refresh-and-retry on an authentication rejection,
/// so subclasses only describe their own operations.
/// </summary>
public abstract class ServiceHttpClientBase
{
    private readonly HttpClient _httpClient;
    private readonly GrpcTokenManager _tokenManager;
    private readonly string _serviceId;
    private readonly ILogger? _logger;
    
    /// <summary>
    /// The typed logger for the derived client, used for logging
    /// </summary>
    protected ILogger? Logger => _logger;

    /// <summary>
    /// The <see cref="HttpClient"/> instance used for the HTTP communication with the associated service
    /// </summary>
    protected HttpClient HttpClient => _httpClient;

    /// <summary>
    /// The identifier of the remote service this client connects to
    /// </summary>
    public string ServiceId => _serviceId;

    /// <summary>
    /// Capabilities requested in the service token.
    /// Defaults to empty meaning all capabilities are granted.
    /// Can be overridden in derived classes if specific capabilities are required for the client's operations.
    /// </summary>
    protected virtual IReadOnlyList<string> RequiredCapabilities => [];

    /// <summary>
    /// How long the minted service token should be valid for.
    /// This is the expiration passed to <see cref="GrpcTokenManager"/> when requesting a token.
    /// Defaults to 1 hour.
    /// Adjust in derived classes if a longer-lived token is needed.
    /// </summary>
    protected virtual TimeSpan TokenExpiration => TimeSpan.FromHours(1);

    /// <summary>
    /// The logger is optional. With null, all logging in this class is skipped.
    /// </summary>
    protected ServiceHttpClientBase(
        HttpClient httpClient,
        GrpcTokenManager tokenManager,
        string serviceId,
        ILogger? logger = null)
    {
        // An empty or blank ID is rejected here because it is the key every token request and
        // invalidation uses.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            throw new ArgumentException("Service ID cannot be null or whitespace.", nameof(serviceId));
        }
        
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _tokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
        _serviceId = serviceId;
        _logger = logger;
    }

    /// <summary>
    /// Sends a request authenticated with a service token.
    /// If the call comes back 401, the token is treated as invalid (expired, or signed by a rotated key),
    /// dropped, a new one is minted, and the request is retried exactly once.
    /// 403 is deliberately not retried: the token is good, but does not grant what was asked for.
    /// Retrying that would just burn another mint for an identical answer.
    /// The returned message must be disposed by the caller.
    /// </summary>
    /// <param name="requestFactory">
    /// Creates a new HTTP request on each invocation.
    /// Requests cannot be resent, so the factory is called once for the initial attempt
    /// and once for the retry.
    /// </param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    protected async Task<HttpResponseMessage> ExecuteWithTokenRetryAsync(
        Func<HttpRequestMessage> requestFactory,
        CancellationToken cancellationToken = default)
    {
        var token = await GetTokenAsync(cancellationToken);
        var response = await SendWithTokenAsync(requestFactory, token, cancellationToken);

        // Only 401 triggers a retry. Every other status, including 403 and 5xx, goes back to the
        // caller untouched.
        if (response.StatusCode != HttpStatusCode.Unauthorized)
        {
            return response;
        }
        
        _logger?.LogWarning(
            "Call to service {ServiceId} rejected the current token as invalid/expired - refreshing and retrying once",
            _serviceId);

        // The rejected response is disposed here because the caller never receives it, and that
        // frees its connection before the second send.
        response.Dispose();
        // The token is dropped before asking again, so the next GetTokenAsync gets a new token
        // instead of the one that was just rejected.
        _tokenManager.InvalidateToken(_serviceId);

        token = await GetTokenAsync(cancellationToken);
        // This second response is returned as-is, even if it is another 401. There is never a
        // third attempt.
        return await SendWithTokenAsync(requestFactory, token, cancellationToken);
    }

    /// <summary>
    /// Returns a valid service token from the token manager.
    /// If the token cannot be retrieved, the exception propagates to the caller.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    private Task<string> GetTokenAsync(CancellationToken cancellationToken) =>
        _tokenManager.GetValidTokenAsync(
            _serviceId,
            RequiredCapabilities,
            TokenExpiration,
            cancellationToken);

    /// <summary>
    /// Sends a request with the Authorization header set to the given token.
    /// This is used for both the initial attempt and the retry after a potential token refresh.
    /// </summary>
    /// <param name="requestFactory">
    /// Creates a new HTTP request on each invocation.
    /// Requests cannot be resent, so the factory is called once for the initial attempt
    /// and once for the retry.
    /// </param>
    /// <param name="token">The token to use</param>
    /// <param name="cancellationToken">The cancellation token for the operation.</param>
    private async Task<HttpResponseMessage> SendWithTokenAsync(
        Func<HttpRequestMessage> requestFactory,
        string token,
        CancellationToken cancellationToken)
    {
        // A new request is built on every call because an HttpRequestMessage cannot be sent twice.
        // The factory must not hand back the same instance.
        var request = requestFactory();
        
        // This replaces any Authorization header the factory set, so the request always carries
        // the current token.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The response is not disposed here. Ownership passes to the caller.
        return await _httpClient.SendAsync(request, cancellationToken);
    }
}
