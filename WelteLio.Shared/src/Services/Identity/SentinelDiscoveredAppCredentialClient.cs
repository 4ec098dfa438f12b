using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Grpc.Clients;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// <see cref="IAppCredentialClient"/> that discovers a live Identity instance from Sentinel rather than
/// from configuration, and calls it over HTTP at the endpoint Sentinel advertises for it.
/// </summary>
public class SentinelDiscoveredAppCredentialClient : IAppCredentialClient
{
    /// <summary>
    /// A successful discovery is reused for this long, so calls may keep going to an instance that
    /// went offline within the last minute.
    /// </summary>
    private static readonly TimeSpan DiscoveryCacheTime = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Applies to each attempt separately, so a call that is retried once after a 401 can take
    /// about twice this.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Header carrying the calling service's own token alongside the user's bearer token.
    /// </summary>
    public const string ServiceTokenHeader = "X-Service-Token";

    /// <summary>
    /// Name handed to the factory, so any handler settings registered under this name apply to
    /// every request.
    /// </summary>
    public const string HttpClientName = "identity-client";

    private readonly Func<CancellationToken, Task<(string InstanceId, string BaseUrl)?>> _resolveIdentity;
    private readonly Func<string, CancellationToken, Task<string>> _getServiceToken;
    private readonly Action<string> _invalidateServiceToken;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<SentinelDiscoveredAppCredentialClient>? _logger;

    /// <summary>
    /// The last discovered Identity instance. Updated under <see cref="_discoveryLock"/>.
    /// </summary>
    private (string InstanceId, string BaseUrl)? _cachedIdentity;
    private DateTimeOffset _cachedUntil;
    private readonly SemaphoreSlim _discoveryLock = new(1, 1);

    /// <remarks>
    /// Reuses the service's existing Sentinel client and its <see cref="GrpcTokenManager"/> to find a
    /// working Identity instance and to authenticate the calling service.
    /// </remarks>
    public SentinelDiscoveredAppCredentialClient(
        Sentinel.ISentinelClient sentinelClient,
        GrpcTokenManager tokenManager,
        IHttpClientFactory httpClientFactory,
        ILogger<SentinelDiscoveredAppCredentialClient>? logger = null)
        : this(
            async ct =>
            {
                var registrations = await sentinelClient.GetServicesAsync(
                    Models.Sentinel.ServiceType.Identity.ToString(), ct, false);

                // Only the most recently seen online instance is considered. If it advertises no
                // HTTP endpoint, discovery yields null and the next instance is not tried.
                var identity = registrations
                    .Where(s => s.IsOnline)
                    .OrderByDescending(s => s.LastSeen)
                    .FirstOrDefault();

                var endpoint = identity?.GetServiceHttpEndpoint();
                return identity is not null && endpoint is not null
                    ? (identity.Id, endpoint)
                    : (ValueTuple<string, string>?)null;
            },
            (serviceId, ct) => tokenManager.GetValidTokenAsync(serviceId, null, null, ct),
            tokenManager.InvalidateToken,
            httpClientFactory,
            logger)
    {
    }

    /// <remarks>
    /// Public so the discovery and the calling-service authentication can each be replaced in a test
    /// without standing up Sentinel or an Identity instance.
    /// </remarks>
    public SentinelDiscoveredAppCredentialClient(
        Func<CancellationToken, Task<(string InstanceId, string BaseUrl)?>> resolveIdentity,
        Func<string, CancellationToken, Task<string>> getServiceToken,
        Action<string> invalidateServiceToken,
        IHttpClientFactory httpClientFactory,
        ILogger<SentinelDiscoveredAppCredentialClient>? logger = null)
    {
        _resolveIdentity = resolveIdentity;
        _getServiceToken = getServiceToken;
        _invalidateServiceToken = invalidateServiceToken;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public async Task<AppCredentialFetch> GetAsync(
        string app,
        string userToken,
        CancellationToken cancellationToken = default)
    {
        // For app "a b" the request goes to "{BaseUrl}/connections/a%20b/credential".
        var (status, body) = await PostAsync(app, "credential", userToken, cancellationToken);

        if (status == (int)HttpStatusCode.OK && body is not null)
        {
            var credential = Deserialize<Models.Identity.AppCredentialResponse>(body);
            // A 200 whose body is unparsable or has an empty credential is not a success. It falls
            // through and, with no usable error object, ends as "unavailable".
            if (credential is { Credential.Length: > 0 })
            {
                return new AppCredentialFetch(credential, null, null);
            }
        }

        var error = body is null ? null : Deserialize<Models.Identity.AppCredentialError>(body);
        // Identity's own error code is passed on only for these statuses. Any other status, a (0,
        // null) from an unreachable instance, or a non-error body ends as "unavailable".
        if (error is not null && status is 404 or 409 or 503)
        {
            return new AppCredentialFetch(null, error.Error, error.Message);
        }

        _logger?.LogWarning(
            "Identity answered {Status} to a credential request for app {App}", status, app);

        return new AppCredentialFetch(
            null,
            "unavailable",
            "The user's credential could not be obtained from Identity right now.");
    }

    public async Task ReportRejectedAsync(
        string app,
        string userToken,
        CancellationToken cancellationToken = default)
    {
        // Reporting is best-effort: failures are logged and dropped, but cancellation still
        // reaches the caller.
        try
        {
            await PostAsync(app, "credential/rejected", userToken, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogInformation(
                "Could not report a rejected credential for app {App}: {Reason}", app, ex.Message);
        }
    }

    /// <returns>The HTTP status and the response body, or <c>(0, null)</c> when nothing could be reached.</returns>
    private async Task<(int Status, string? Body)> PostAsync(
        string app,
        string path,
        string userToken,
        CancellationToken cancellationToken)
    {
        // At most two passes. The second runs only after a first-pass 401 whose body names
        // invalid_service_token.
        for (var attempt = 0; ; attempt++)
        {
            var identity = await ResolveAsync(cancellationToken);
            if (identity is null)
            {
                return (0, null);
            }

            try
            {
                // Service tokens are requested per Identity instance id, so an instance found by
                // rediscovery gets its own token.
                var serviceToken = await _getServiceToken(identity.Value.InstanceId, cancellationToken);

                using var request = new HttpRequestMessage(
                    HttpMethod.Post,
                    $"{identity.Value.BaseUrl.TrimEnd('/')}/connections/{Uri.EscapeDataString(app)}/{path}");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
                request.Headers.TryAddWithoutValidation(ServiceTokenHeader, serviceToken);
                request.Content = new StringContent(string.Empty);

                using var http = _httpClientFactory.CreateClient(HttpClientName);
                // CreateClient hands out a new HttpClient each time, so setting the timeout here
                // touches no other caller.
                http.Timeout = RequestTimeout;

                using var response = await http.SendAsync(request, cancellationToken);
                var body = await response.Content.ReadAsStringAsync(cancellationToken);

                // A 401 caused by a stale token of ours is retried once with a fresh token;
                // one caused by the user's token is not, and comes straight back as a 401.
                if (response.StatusCode == HttpStatusCode.Unauthorized
                    && attempt == 0
                    && body.Contains("invalid_service_token", StringComparison.Ordinal))
                {
                    // Drops this instance's token before the second pass asks for one again.
                    _invalidateServiceToken(identity.Value.InstanceId);
                    continue;
                }

                return ((int)response.StatusCode, body);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException)
            {
                // Unreachable rather than insecure: the caller gets "the store is unavailable", not a
                // claim that the user has no credential.
                _logger?.LogWarning(
                    "Identity could not be reached for a credential request: {Reason}", ex.Message);
                return (0, null);
            }
        }
    }

    private async Task<(string InstanceId, string BaseUrl)?> ResolveAsync(CancellationToken cancellationToken)
    {
        // Only a successful discovery is served from the cache.
        if (_cachedIdentity is not null && DateTimeOffset.UtcNow < _cachedUntil)
        {
            return _cachedIdentity;
        }

        // Cancellation while waiting for the lock is outside the try below and propagates to the
        // caller.
        await _discoveryLock.WaitAsync(cancellationToken);
        try
        {
            // Re-check under the lock rather than discovering once per caller.
            if (_cachedIdentity is not null && DateTimeOffset.UtcNow < _cachedUntil)
            {
                return _cachedIdentity;
            }

            _cachedIdentity = await _resolveIdentity(cancellationToken);
            // A failed discovery gets a short expiry rather than the full minute.
            _cachedUntil = DateTimeOffset.UtcNow + (_cachedIdentity is null
                ? TimeSpan.FromSeconds(5)
                : DiscoveryCacheTime);

            return _cachedIdentity;
        }
        finally
        {
            _discoveryLock.Release();
        }
    }

    /// <summary>
    /// Web options match property names case-insensitively in camelCase. Malformed JSON and a JSON
    /// null both give null.
    /// </summary>
    private static T? Deserialize<T>(string json) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
