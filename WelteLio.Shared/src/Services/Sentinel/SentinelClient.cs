/*
 * Wraps the Sentinel's HTTP API in typed calls for service registration and discovery,
 * certificates and signing keys, heartbeats, access tokens, host reports and the maintenance
 * draft, signing and publishing workflow. Every call goes through one HttpClient that the
 * constructor sets up with a base address, a timeout and an X-Api-Token default header, so
 * requests built by CreateRequest, by DraftRequest or by the GetAsync and PostAsJsonAsync helpers
 * all carry the configured token. Most service and token calls log a failure and turn it into
 * null, false or an empty list, while those given throwOnError rethrow instead. The maintenance
 * calls report HTTP failures as a "status: body" string built by ErrorOf or throw
 * HttpRequestException, and those without a try block let transport errors reach the caller.
 * FindAsync and FindOneAsync back the typed lookups for runners, app proxies, omni sources and
 * gateways.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Talks to the Sentinel's HTTP API.
/// </summary>
public class SentinelClient : ISentinelClient
{
    /// <summary>
    /// The client from the factory's "sentinel" entry, given its base address, timeout and token
    /// header once in the constructor and then shared by every request this class sends.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// The value taken from IOptions when the client is built; Url, RequestTimeoutSeconds and Token
    /// are read from it, so later option changes do not reach an existing instance.
    /// </summary>
    private readonly SentinelClientOptions _options;
    /// <summary>
    /// Holds null when the constructor got no logger, which is why every use goes through ?. and
    /// logging is then skipped.
    /// </summary>
    private readonly ILogger<SentinelClient> _logger;

    /// <summary>
    /// The options the client is configured with.
    /// </summary>
    public SentinelClientOptions Options => _options;

    /// <summary>
    /// Builds the configured HttpClient; the logger parameter may be left out, in which case the
    /// instance runs without logging.
    /// </summary>
    public SentinelClient(
        IOptions<SentinelClientOptions> options,
        IHttpClientFactory httpClientFactory,
        ILogger<SentinelClient>? logger = null)
    {
        // Read before the client is configured, because the base address, timeout and token header
        // below all come from it.
        _options = options.Value;
        _logger = logger!;

        // Configure HttpClient
        _httpClient = httpClientFactory.CreateClient("sentinel");
        _httpClient.BaseAddress = new Uri(_options.Url.TrimEnd('/') + "/");
        // A request that runs past this many seconds is cancelled by HttpClient with a
        // TaskCanceledException, which the catch blocks of the wrapping methods turn into their
        // failure value.
        _httpClient.Timeout = TimeSpan.FromSeconds(_options.RequestTimeoutSeconds);
        // A default header, so calls that use _httpClient.GetAsync, PostAsJsonAsync or
        // GetFromJsonAsync without CreateRequest also send the token.
        _httpClient.DefaultRequestHeaders.Add("X-Api-Token", _options.Token);
    }

    /// <summary>
    /// Registers a service or worker with Sentinel.
    /// </summary>
    public async Task<ServiceInfo?> RegisterServiceAsync(
        ServiceRegistrationRequest request,
        CancellationToken cancellationToken = default)
    {
        // A null request is refused before any HTTP call and reported like any other failure, as
        // null.
        if (request == null)
        {
            _logger?.LogError("Service registration request cannot be null");
            return null;
        }

        // Every exception below, whether from the connection, a timeout or a body that fails to
        // deserialize, ends in the catch block and yields null, so callers only see null for every
        // kind of failure.
        try
        {
            // The message is disposed when the method returns; it carries the token header from
            // CreateRequest along with the client's default headers.
            using var requestMsg = CreateRequest(HttpMethod.Post, "api/services/register", _options.Token);
            // The registration request goes out as a JSON body.
            requestMsg.Content = JsonContent.Create(request);

            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            // Any 2xx status counts as success; the body is then expected to be a ServiceInfo.
            if (response.IsSuccessStatusCode)
            {
                // A body of JSON null deserializes to null, in which case the log below prints
                // empty values and the method still returns null.
                var serviceInfo = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogInformation(
                    "Service registered with Sentinel: {ServiceName} (ID: {ServiceId}, Type: {ServiceType})",
                    serviceInfo?.Name,
                    serviceInfo?.Id,
                    serviceInfo?.Type);
                return serviceInfo;
            }

            // The error body is read only so it can be logged; the method still returns null.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to register service with Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            // Exceptions are logged with their stack trace and swallowed.
            _logger?.LogError(ex, "Error registering service with Sentinel");
            return null;
        }
    }

    /// <summary>
    /// Requests a certificate for a service from Sentinel.
    /// </summary>
    public async Task<CertificateIssueResponse?> RequestCertificateAsync(
        string serviceId,
        string csrPem,
        CancellationToken cancellationToken = default)
    {
        // Both values must be non-blank; either being null, empty or only whitespace stops the
        // call before any request is made.
        if (string.IsNullOrWhiteSpace(serviceId) || string.IsNullOrWhiteSpace(csrPem))
        {
            _logger?.LogError("Service ID and CSR are required to request a certificate");
            return null;
        }

        try
        {
            // The service id forms part of the route, so a different service id addresses a
            // different certificate endpoint.
            using var requestMsg = CreateRequest(HttpMethod.Post, $"api/services/{serviceId}/certificate", _options.Token);
            // The PEM text is wrapped in a CertificateIssueRequest so the body is an object with a
            // CsrPem field rather than a bare string.
            requestMsg.Content = JsonContent.Create(new CertificateIssueRequest { CsrPem = csrPem });

            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The expiry from the response is only logged; the whole response, or null for a
                // JSON null body, goes back to the caller.
                var certificate = await response.Content.ReadFromJsonAsync<CertificateIssueResponse>(cancellationToken);
                _logger?.LogInformation(
                    "Certificate issued for service {ServiceId}, expires {ExpiresAt}",
                    serviceId, certificate?.ExpiresAt);
                return certificate;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to request certificate from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error requesting certificate from Sentinel for service {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// Requests the public keys Sentinel signs service tokens with, to validate them locally.
    /// </summary>
    /// <returns>The signing keys, or <c>null</c> when the request fails.</returns>
    public async Task<SentinelSigningKeys?> RequestSigningKeysAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // A GET with no body; the returned keys are meant for validating service tokens
            // without another round trip to Sentinel.
            using var requestMsg = CreateRequest(HttpMethod.Get, "api/services/signing-keys", _options.Token);
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // Success is returned without logging, unlike registration.
                return await response.Content.ReadFromJsonAsync<SentinelSigningKeys>(cancellationToken);
            }

            // On a non-success status the body is read just for the error log.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to request signing keys from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error requesting signing keys from Sentinel");
            return null;
        }
    }

    /// <summary>
    /// Sends heartbeat for a service.
    /// </summary>
    public async Task<bool> ServiceHeartbeatAsync(
        string serviceId,
        CancellationToken cancellationToken = default)
    {
        // A blank id returns false without sending anything.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required for heartbeat");
            return false;
        }

        try
        {
            // The heartbeat is a bodiless POST to the service's own route.
            using var requestMsg = CreateRequest(HttpMethod.Post, $"api/services/{serviceId}/heartbeat", _options.Token);
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // Any 2xx status means success; the response body is never read on this path.
                _logger?.LogDebug("Heartbeat sent for service: {ServiceId}", serviceId);
                return true;
            }

            // The body of a refused heartbeat is read only so it can be logged next to the status.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to send heartbeat for service {ServiceId}: {StatusCode} - {Error}",
                serviceId, response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error sending heartbeat for service: {ServiceId}", serviceId);
            return false;
        }
    }

    /// <summary>
    /// Unregisters a service from Sentinel.
    /// </summary>
    public async Task<bool> UnregisterServiceAsync(
        string serviceId,
        CancellationToken cancellationToken = default)
    {
        // A blank id returns false without sending anything.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required for unregistration");
            return false;
        }

        try
        {
            // Unregistering is a DELETE on the service resource.
            using var requestMsg = CreateRequest(HttpMethod.Delete, $"api/services/{serviceId}", _options.Token);
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // Any 2xx status means success; the response body is not read.
                _logger?.LogInformation("Service unregistered from Sentinel: {ServiceId}", serviceId);
                return true;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to unregister service from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error unregistering service from Sentinel: {ServiceId}", serviceId);
            return false;
        }
    }

    /// <summary>
    /// Gets service information from Sentinel.
    /// </summary>
    public async Task<ServiceInfo?> GetServiceAsync(
        string serviceId,
        CancellationToken cancellationToken = default)
    {
        // A blank id yields null before any request, the same value returned for a missing
        // service.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting service from Sentinel: {ServiceId}", serviceId);

            // Sent through GetAsync, so the token comes from the client's default header only.
            var response = await _httpClient.GetAsync($"api/services/{serviceId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var serviceInfo = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved service from Sentinel: {ServiceId}", serviceId);
                return serviceInfo;
            }

            // A 404 is logged at debug level rather than as an error, but the caller still
            // receives null, the same value as for every other failure.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("Service not found: {ServiceId}", serviceId);
                return null;
            }

            // Other non-success statuses are logged with their body.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get service from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting service from Sentinel: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// Gets all registered services, optionally filtered by type.
    /// </summary>
    /// <param name="type">Optional service type filter (e.g., "auditor")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="throwOnError">If true, throws exception on error instead of returning empty list. Use true for critical operations like worker discovery.</param>
    /// <returns>List of service info records</returns>
    public async Task<List<ServiceInfo>> GetServicesAsync(
        string? type = null,
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        // Two catch blocks split the failure handling: with throwOnError any exception, including
        // the HttpRequestException thrown below, propagates unchanged; without it, exceptions are
        // logged and an empty list is returned.
        try
        {
            // Without a type the full list is requested; with one, the value is added as given,
            // for example type "auditor" gives "api/services?type=auditor".
            var url = type == null ? "api/services" : $"api/services?type={type}";
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body is counted as 0 in the log and returned as an empty list.
                var services = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} services from Sentinel", services?.Count ?? 0);
                return services ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            // The thrown exception carries the status code and a message such as "Failed to get
            // services from Sentinel: 503 ServiceUnavailable - body", and the filtered catch below
            // passes it on without logging it.
            if (throwOnError)
            {
                throw new HttpRequestException($"Failed to get services from Sentinel: {(int)response.StatusCode} {response.StatusCode} - {error}",
                    null, response.StatusCode);
            }

            // Reached only when throwOnError is false, so a failed call looks like an empty
            // registry to the caller.
            _logger?.LogError("Failed to get services from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception) when (throwOnError)
        {
            // Re-throw if throwOnError is true
            throw;
        }
        catch (Exception ex)
        {
            // Only reached when throwOnError is false, because the filtered catch above claims
            // every exception otherwise.
            _logger?.LogError(ex, "Error getting services from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Returns the Auditor services the Sentinel currently knows about.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <param name="throwOnError">
    /// Defaults to <c>false</c>: a failed request yields an empty list. Pass <c>true</c> so that a
    /// failed request throws instead of looking like no Auditor is registered.
    /// </param>
    public async Task<List<ServiceInfo>> GetAuditorServicesAsync(
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        try
        {
            // A dedicated route rather than the type filter of GetServicesAsync.
            var response = await _httpClient.GetAsync("api/services/auditor", cancellationToken);

            // A JSON null body becomes an empty list.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken)
                    ?? new List<ServiceInfo>();

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            // With throwOnError the status and body go into an HttpRequestException that the
            // filtered catch rethrows without logging.
            if (throwOnError)
                throw new HttpRequestException(
                    $"Failed to get the Auditor from Sentinel: {(int)response.StatusCode} {response.StatusCode} - {error}",
                    null, response.StatusCode);

            // Reached only when throwOnError is false.
            _logger?.LogError("Failed to get the Auditor from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception) when (throwOnError)
        {
            // Rethrows with the original stack trace, so the caller sees the exact
            // HttpRequestException or transport error.
            throw;
        }
        catch (Exception ex)
        {
            // Without throwOnError, transport and deserialization errors also end as an empty
            // list.
            _logger?.LogError(ex, "Error getting the Auditor from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Requests a service JWT for inter-service authentication.
    /// </summary>
    /// <param name="serviceId">The ID of the service requesting the token</param>
    /// <param name="requiredCapabilities">List of required capabilities</param>
    /// <param name="expiration">Optional expiration time</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Service token response if successful, null otherwise</returns>
    public async Task<ServiceToken?> RequestServiceTokenAsync(
        string serviceId,
        List<string>? requiredCapabilities = null,
        TimeSpan? expiration = null,
        CancellationToken cancellationToken = default)
    {
        // No input is checked here; a null or blank serviceId is sent to Sentinel as it is.
        try
        {
            // Null capabilities and a null expiration are sent as they are, leaving Sentinel to
            // apply its own handling of them.
            var request = new ServiceTokenRequest
            {
                ServiceId = serviceId,
                RequiredCapabilities = requiredCapabilities,
                Expiration = expiration
            };

            _logger?.LogDebug("Requesting service token for service: {ServiceId}", serviceId);

            // PostAsJsonAsync builds the request itself, so only the client's default header
            // carries the token.
            var response = await _httpClient.PostAsJsonAsync("api/tokens/service-token", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body gives a null token while the success message is still logged.
                var tokenResponse = await response.Content.ReadFromJsonAsync<ServiceToken>(cancellationToken);
                _logger?.LogInformation("Service token retrieved for service: {ServiceId}", serviceId);
                return tokenResponse;
            }

            // The body of a refused request is logged with the service id and status, and the
            // caller gets null.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to request service token for service {ServiceId}: {StatusCode} - {Error}",
                serviceId, response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, giving null.
            _logger?.LogError(ex, "Error requesting service token for service: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// Creates an HTTP request with the specified method, URI, and authentication token.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string requestUri, string token)
    {
        // The URI is relative and resolved against the base address set in the constructor.
        var request = new HttpRequestMessage(method, requestUri);
        // Each caller in this class passes _options.Token, the same value the client already sends
        // as a default header.
        request.Headers.Add("X-Api-Token", token);
        return request;
    }

    /// <inheritdoc />
    public async Task<bool> ReportHostAsync(
        Models.Hosts.HostReport report,
        CancellationToken cancellationToken = default)
    {
        // Failures here are logged as warnings rather than errors, and any exception yields false.
        try
        {
            // The report is posted as JSON, with the token coming from the default header.
            var response = await _httpClient.PostAsJsonAsync("api/hosts/report", report, cancellationToken);

            if (response.IsSuccessStatusCode)
                return true;

            // The refusal body is read inline as the last log argument.
            _logger?.LogWarning(
                "Sentinel refused the report of {Host}: {StatusCode} - {Error}",
                report.Host,
                response.StatusCode,
                await response.Content.ReadAsStringAsync(cancellationToken));
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Could not send the report of {Host} to Sentinel", report.Host);
            return false;
        }
    }

    /// <inheritdoc />
    public async Task<List<Models.Hosts.HostReport>> GetHostReportsAsync(
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException for a non-success status, so HTTP
            // refusals and transport errors share one path; a JSON null body gives an empty list.
            return await _httpClient.GetFromJsonAsync<List<Models.Hosts.HostReport>>("api/hosts", cancellationToken)
                ?? new List<Models.Hosts.HostReport>();
        }
        catch (Exception ex) when (!throwOnError)
        {
            // The filter means that with throwOnError no exception is caught or logged here and
            // all of them reach the caller.
            _logger?.LogWarning(ex, "Could not read the host reports from Sentinel");
            return new List<Models.Hosts.HostReport>();
        }
    }

    /// <inheritdoc />
    public async Task<(bool Accepted, string? Error)> PutMaintenanceDocumentAsync(
        Maintenance.SignedDocument document,
        CancellationToken cancellationToken = default)
    {
        // There is no try block: transport errors and timeouts propagate, while HTTP refusals come
        // back as the error string. The route is chosen by the document's Kind.
        var response = await _httpClient.PutAsJsonAsync(
            $"api/maintenance/{document.Kind}", document, cancellationToken);

        if (response.IsSuccessStatusCode)
            return (true, null);

        var error = await response.Content.ReadAsStringAsync(cancellationToken);
        // Quotes are trimmed so a JSON string body reads cleanly: a 409 with body "\"stale\""
        // gives "409: stale".
        return (false, $"{(int)response.StatusCode}: {error.Trim('"')}");
    }

    /// <inheritdoc />
    public async Task<Maintenance.SignedDocument?> GetMaintenanceDocumentAsync(
        string kind,
        CancellationToken cancellationToken = default)
    {
        // Three outcomes: 404 yields null, other failures throw, success yields the document;
        // transport errors also propagate.
        var response = await _httpClient.GetAsync($"api/maintenance/{kind}", cancellationToken);

        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        // The exception carries only the numeric status, not the response body.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(
                $"Sentinel didn't hand out the {kind}: {(int)response.StatusCode}", null, response.StatusCode);

        // A JSON null body also gives null, the same as a 404.
        return await response.Content.ReadFromJsonAsync<Maintenance.SignedDocument>(cancellationToken);
    }

    /// <summary>
    /// A request that carries the acting maintainer's headers and, when given, a JSON body.
    /// </summary>
    private HttpRequestMessage DraftRequest(HttpMethod method, string path,
        Maintenance.MaintenanceActor? actor, object? body = null)
    {
        // Unlike CreateRequest, no token header is added here; the client's default header
        // supplies it.
        var request = new HttpRequestMessage(method, path);

        // Serializing with the runtime type writes every property of the object's actual type
        // rather than only those of the declared object parameter.
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType());

        // The actor writes its own headers onto the request; with no actor only the default
        // headers are sent.
        actor?.Apply(request.Headers);

        return request;
    }

    /// <summary>
    /// Formats a refusal as "status: body" with surrounding quotes trimmed, for example "403: not a
    /// maintainer"; the status text name is not included.
    /// </summary>
    private static async Task<string> ErrorOf(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var error = await response.Content.ReadAsStringAsync(cancellationToken);
        return $"{(int)response.StatusCode}: {error.Trim('"')}";
    }

    /// <inheritdoc />
    public async Task<List<Maintenance.MaintenanceDraft>> GetMaintenanceDraftsAsync(
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // The response is disposed on return, after its body has been read; none of these draft
        // calls catch exceptions, so transport errors reach the caller.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Get, "api/maintenance/drafts", actor), cancellationToken);

        // A refusal throws with the ErrorOf text and the status code, so callers can tell it apart
        // from an empty list.
        if (!response.IsSuccessStatusCode)
        {
            var error = await ErrorOf(response, cancellationToken);
            throw new HttpRequestException(
                $"Sentinel didn't list the drafts: {error}", null, response.StatusCode);
        }

        // A JSON null body becomes an empty list.
        return await response.Content.ReadFromJsonAsync<List<Maintenance.MaintenanceDraft>>(cancellationToken)
               ?? new List<Maintenance.MaintenanceDraft>();
    }

    /// <inheritdoc />
    public async Task<Maintenance.MaintenanceDraft?> GetMaintenanceDraftAsync(
        string id,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // Escaping keeps the id a single path segment: an id of "a/b" is sent as "a%2Fb".
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Get, $"api/maintenance/drafts/{Uri.EscapeDataString(id)}", actor),
            cancellationToken);

        // A 404 means no such draft and yields null rather than an exception.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return null;

        // Any other refusal throws with the status text from ErrorOf.
        if (!response.IsSuccessStatusCode)
        {
            var error = await ErrorOf(response, cancellationToken);
            throw new HttpRequestException(
                $"Sentinel didn't hand out draft {id}: {error}", null, response.StatusCode);
        }

        return await response.Content.ReadFromJsonAsync<Maintenance.MaintenanceDraft>(cancellationToken);
    }

    /// <inheritdoc />
    public async Task<(Maintenance.MaintenanceDraft? Draft, string Error)> PutMaintenanceDraftAsync(
        Maintenance.SignedDocument document,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // The signed document is PUT as the draft body, with the actor's headers attached by
        // DraftRequest.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Put, "api/maintenance/drafts", actor, document), cancellationToken);

        // On success the error part is null and the draft is whatever Sentinel returned; on
        // failure the draft is null and the error holds the ErrorOf text.
        if (response.IsSuccessStatusCode)
            return (await response.Content.ReadFromJsonAsync<Maintenance.MaintenanceDraft>(cancellationToken), null);

        return (null, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<(Maintenance.MaintenanceDraft? Draft, string Error)> SignMaintenanceDraftAsync(
        string id,
        Maintenance.DocumentSignature signature,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // The signature is posted to the draft's signatures sub-resource; the returned draft is
        // Sentinel's updated copy.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Post, $"api/maintenance/drafts/{Uri.EscapeDataString(id)}/signatures", actor,
                signature), cancellationToken);

        // On success the error slot of the tuple is null.
        if (response.IsSuccessStatusCode)
            return (await response.Content.ReadFromJsonAsync<Maintenance.MaintenanceDraft>(cancellationToken), null);

        // A refusal yields a null draft and the ErrorOf text.
        return (null, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<(bool Accepted, string? Error)> PublishMaintenanceDraftAsync(
        string id,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // Publishing is a bodiless POST, so only the status decides the result.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Post, $"api/maintenance/drafts/{Uri.EscapeDataString(id)}/publish", actor),
            cancellationToken);

        // Any 2xx status counts as accepted; the response body is not read.
        if (response.IsSuccessStatusCode)
            return (true, null);

        // A refusal yields false and the ErrorOf text.
        return (false, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<(bool Accepted, string? Error)> DiscardMaintenanceDraftAsync(
        string id,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // Discarding is a DELETE on the draft resource.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Delete, $"api/maintenance/drafts/{Uri.EscapeDataString(id)}", actor),
            cancellationToken);

        // Any 2xx status counts as accepted.
        if (response.IsSuccessStatusCode)
            return (true, null);

        // A refusal yields false and the ErrorOf text.
        return (false, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<Maintenance.MaintenanceDelivery?> GetMaintenanceDeliveryAsync(
        string host,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // GetFromJsonAsync throws HttpRequestException on a non-success status, so refusals,
            // connection errors, bad JSON and timeouts all become null through the filter below;
            // other exception types still propagate.
            return await _httpClient.GetFromJsonAsync<Maintenance.MaintenanceDelivery>(
                $"api/maintenance/delivery/{Uri.EscapeDataString(host)}", cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
        {
            // TaskCanceledException is in the filter, so a cancellation by the caller's token also
            // ends here as null rather than as an exception.
            _logger?.LogWarning(ex,
                "Could not fetch the maintenance documents for {Host} from Sentinel", host);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<Maintenance.MaintenanceDelivery?> GetMaintenanceOrdersAsync(
        string host,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Same pattern as the delivery fetch on the orders route, with failures logged only at
            // debug level.
            return await _httpClient.GetFromJsonAsync<Maintenance.MaintenanceDelivery>(
                $"api/maintenance/orders/{Uri.EscapeDataString(host)}", cancellationToken);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException or TaskCanceledException)
        {
            // A missing, refused or unreadable answer all yield null.
            _logger?.LogDebug(ex, "Could not fetch the orders for {Host} from Sentinel", host);
            return null;
        }
    }

    /// <inheritdoc />
    public async Task<List<Maintenance.MaintenanceOrderRecord>> GetMaintenanceOrderRecordsAsync(
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // The order records are listed with the actor's headers, and a refusal throws rather than
        // returning an empty list.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Get, "api/maintenance/orders", actor), cancellationToken);

        // A refusal throws with the ErrorOf text and the status code.
        if (!response.IsSuccessStatusCode)
        {
            var error = await ErrorOf(response, cancellationToken);
            throw new HttpRequestException(
                $"Sentinel didn't list the orders: {error}", null, response.StatusCode);
        }

        // A JSON null body becomes an empty list.
        return await response.Content.ReadFromJsonAsync<List<Maintenance.MaintenanceOrderRecord>>(cancellationToken)
               ?? new List<Maintenance.MaintenanceOrderRecord>();
    }

    /// <inheritdoc />
    public async Task<(Maintenance.HostsStatus? Status, string Error)> GetHostsStatusAsync(
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // Host status is read with the actor's headers; refusals return the ErrorOf text rather
        // than throwing, while transport errors propagate.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Get, "api/maintenance/status", actor), cancellationToken);

        if (response.IsSuccessStatusCode)
        {
            // A JSON null body gives a null status with a null error.
            var status = await response.Content.ReadFromJsonAsync<Maintenance.HostsStatus>(cancellationToken);
            return (status, null);
        }

        // A refusal yields a null status and the ErrorOf text.
        return (null, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<(Maintenance.MaintenanceDraft? Draft, string Error)> ProposeMaintenanceAsync(
        Maintenance.MaintenanceProposal proposal,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // The proposal is PUT as the body and Sentinel answers with the draft it produced from it.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Put, "api/maintenance/proposals", actor, proposal), cancellationToken);

        if (response.IsSuccessStatusCode)
        {
            // A JSON null body gives a null draft with a null error.
            var draft = await response.Content.ReadFromJsonAsync<Maintenance.MaintenanceDraft>(cancellationToken);
            return (draft, null);
        }

        // A refusal yields a null draft and the ErrorOf text.
        return (null, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public async Task<(Maintenance.ProposalProgress? Progress, string Error)> GetProposalProgressAsync(
        string draftId,
        Maintenance.MaintenanceActor? actor = null,
        CancellationToken cancellationToken = default)
    {
        // An id that IsDraftId rejects returns an error without any request; an accepted id goes
        // into the path without escaping.
        if (!Maintenance.MaintenanceSigning.IsDraftId(draftId))
            return (null, "That is no draft id (16 hex characters).");

        // The progress of a proposal is read with the actor's headers.
        using var response = await _httpClient.SendAsync(
            DraftRequest(HttpMethod.Get, $"api/maintenance/proposals/{draftId}", actor), cancellationToken);

        if (response.IsSuccessStatusCode)
        {
            // A JSON null body gives a null progress with a null error.
            var progress = await response.Content.ReadFromJsonAsync<Maintenance.ProposalProgress>(cancellationToken);
            return (progress, null);
        }

        // A refusal yields a null progress and the ErrorOf text.
        return (null, await ErrorOf(response, cancellationToken));
    }

    /// <inheritdoc />
    public Task<List<ServiceInfo>> GetRegisteredNodesAsync(
        string? capability = null,
        string? host = null,
        CancellationToken cancellationToken = default)
        => FindAsync(ServiceType.Runner, capability, host, null, cancellationToken);

    /// <inheritdoc />
    public Task<ServiceInfo?> GetRegisteredNodeAsync(
        string nodeId,
        CancellationToken cancellationToken = default)
        => FindOneAsync(ServiceType.Runner, nodeId, cancellationToken);

    /// <inheritdoc />
    public Task<List<ServiceInfo>> GetRegisteredAppsAsync(
        string? capability = null,
        string? host = null,
        string? appName = null,
        CancellationToken cancellationToken = default)
        => FindAsync(ServiceType.AppProxy, capability, host, appName, cancellationToken);

    /// <inheritdoc />
    public Task<ServiceInfo?> GetRegisteredAppAsync(
        string appId,
        CancellationToken cancellationToken = default)
        => FindOneAsync(ServiceType.AppProxy, appId, cancellationToken);

    /// <inheritdoc />
    public Task<List<ServiceInfo>> GetRegisteredOmniSourcesAsync(
        string? capability = null,
        string? host = null,
        CancellationToken cancellationToken = default)
        => FindAsync(ServiceType.OmniSource, capability, host, null, cancellationToken);

    /// <inheritdoc />
    public Task<List<ServiceInfo>> GetRegisteredGatewaysAsync(
        string? host = null,
        CancellationToken cancellationToken = default)
        => FindAsync(ServiceType.Gateway, null, host, null, cancellationToken);

    /// <summary>
    /// The filtered `/api/services` query for any service type.
    /// </summary>
    private async Task<List<ServiceInfo>> FindAsync(
        ServiceType type,
        string? capability,
        string? host,
        string? app,
        CancellationToken cancellationToken)
    {
        // The type filter is always present and uses the enum name; for Runner with capability
        // "gpu x" and no host or app the URL becomes
        // "api/services?type=Runner&capability=gpu%20x".
        var query = new List<string> { $"type={type}" };

        // Null, empty or whitespace-only filters are left out of the query instead of being sent
        // empty.
        if (!string.IsNullOrWhiteSpace(capability))
            query.Add($"capability={Uri.EscapeDataString(capability)}");

        // The host is escaped so characters such as & or = cannot split the query.
        if (!string.IsNullOrWhiteSpace(host))
            query.Add($"host={Uri.EscapeDataString(host)}");

        // The app filter is escaped in the same way.
        if (!string.IsNullOrWhiteSpace(app))
            query.Add($"app={Uri.EscapeDataString(app)}");

        // Parameters are joined with &, and the query always holds at least the type.
        var url = $"api/services?{string.Join("&", query)}";

        // Every failure below ends as an empty list, so a caller cannot tell a failed lookup from
        // a lookup that matched nothing.
        try
        {
            // Sent through GetAsync, so the token comes from the default header.
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body becomes an empty list.
                return await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken)
                    ?? new List<ServiceInfo>();
            }

            // The error log names the service type and includes the response body.
            _logger?.LogError("Failed to find {Type} services in Sentinel: {StatusCode} - {Error}",
                type, response.StatusCode, await response.Content.ReadAsStringAsync(cancellationToken));
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            // Exceptions are logged with the type and swallowed.
            _logger?.LogError(ex, "Error finding {Type} services in Sentinel", type);
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Gets a single service by id, but only when it is of the asked type.
    /// </summary>
    private async Task<ServiceInfo?> FindOneAsync(
        ServiceType type,
        string serviceId,
        CancellationToken cancellationToken)
    {
        // A blank id returns null before GetServiceAsync is called.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required");
            return null;
        }

        // GetServiceAsync supplies the failure handling, so a 404, a refusal or an exception all
        // arrive here as null.
        var service = await GetServiceAsync(serviceId, cancellationToken);

        // The type match ignores case, so a service whose Type is "runner" matches
        // ServiceType.Runner; a service of another type yields null as if it did not exist.
        return service is not null &&
               string.Equals(service.Type, type.ToString(), StringComparison.OrdinalIgnoreCase)
            ? service
            : null;
    }

    /// <summary>
    /// Gets all currently active (non-expired, non-revoked) access tokens from Sentinel.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="throwOnError">If true, throws exception on error instead of returning empty list. Use true for critical operations like worker discovery.</param>
    /// <returns>List of access tokens</returns>
    public async Task<List<AccessToken>> GetTokensAsync(
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        // Follows the same throwOnError scheme as GetServicesAsync, and the filtered catch
        // rethrows the HttpRequestException built below unlogged.
        try
        {
            _logger?.LogDebug("Getting all active access tokens from Sentinel");

            // Sent through GetAsync with the default token header.
            var response = await _httpClient.GetAsync("api/tokens", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body is logged as 0 and returned as an empty list.
                var tokens = await response.Content.ReadFromJsonAsync<List<AccessToken>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} active access tokens from Sentinel", tokens?.Count ?? 0);
                return tokens ?? new List<AccessToken>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            // With throwOnError the status and body become an HttpRequestException that reaches
            // the caller.
            if (throwOnError)
            {
                throw new HttpRequestException($"Failed to get tokens from Sentinel: {(int)response.StatusCode} {response.StatusCode} - {error}",
                    null, response.StatusCode);
            }

            // Reached only when throwOnError is false.
            _logger?.LogError("Failed to get tokens from Sentinel: {StatusCode} - {Error}",
                response.StatusCode, error);
            return new List<AccessToken>();
        }
        catch (Exception) when (throwOnError)
        {
            // Re-throw if throwOnError is true
            throw;
        }
        catch (Exception ex)
        {
            // Only reached when throwOnError is false.
            _logger?.LogError(ex, "Error getting tokens from Sentinel");
            return new List<AccessToken>();
        }
    }

    /// <summary>
    /// Gets all currently active access tokens issued for a specific service.
    /// </summary>
    /// <param name="serviceId">The service ID to get tokens for</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="throwOnError">If true, throws exception on error instead of returning empty list. Use true for critical operations like worker discovery.</param>
    /// <returns>List of access tokens for the service</returns>
    public async Task<List<AccessToken>> GetTokensForServiceAsync(
        string serviceId,
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        // The check runs before the try block, so with throwOnError the ArgumentException goes
        // straight to the caller, after being logged on the line below.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required");
            if (throwOnError)
            {
                throw new ArgumentException("Service ID is required", nameof(serviceId));
            }
            return new List<AccessToken>();
        }

        try
        {
            _logger?.LogDebug("Getting tokens for service {ServiceId} from Sentinel", serviceId);

            // The id is escaped so it stays one path segment.
            var response = await _httpClient.GetAsync($"api/tokens/by-service/{Uri.EscapeDataString(serviceId)}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body is logged as 0 and returned as an empty list.
                var tokens = await response.Content.ReadFromJsonAsync<List<AccessToken>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} tokens for service {ServiceId} from Sentinel", tokens?.Count ?? 0, serviceId);
                return tokens ?? new List<AccessToken>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            // With throwOnError the status and body become an HttpRequestException that the
            // filtered catch rethrows.
            if (throwOnError)
            {
                throw new HttpRequestException($"Failed to get tokens for service {serviceId} from Sentinel: {(int)response.StatusCode} {response.StatusCode} - {error}",
                    null, response.StatusCode);
            }

            // Reached only when throwOnError is false.
            _logger?.LogError("Failed to get tokens for service {ServiceId} from Sentinel: {StatusCode} - {Error}",
                serviceId, response.StatusCode, error);
            return new List<AccessToken>();
        }
        catch (Exception) when (throwOnError)
        {
            // Re-throw if throwOnError is true
            throw;
        }
        catch (Exception ex)
        {
            // Only reached when throwOnError is false.
            _logger?.LogError(ex, "Error getting tokens for service {ServiceId} from Sentinel", serviceId);
            return new List<AccessToken>();
        }
    }

    /// <summary>
    /// Gets all currently active access tokens that have a specific role.
    /// </summary>
    /// <param name="role">The role to filter tokens by</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <param name="throwOnError">If true, throws exception on error instead of returning empty list. Use true for critical operations like worker discovery.</param>
    /// <returns>List of access tokens with the specified role</returns>
    public async Task<List<AccessToken>> GetTokensByRoleAsync(
        string role,
        CancellationToken cancellationToken = default,
        bool throwOnError = false)
    {
        // The role is not checked before the request; it is escaped into the path as given.
        try
        {
            _logger?.LogDebug("Getting tokens by role {Role} from Sentinel", role);

            var response = await _httpClient.GetAsync($"api/tokens/by-role/{Uri.EscapeDataString(role)}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // A JSON null body is logged as 0 and returned as an empty list.
                var tokens = await response.Content.ReadFromJsonAsync<List<AccessToken>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} tokens with role {Role} from Sentinel", tokens?.Count ?? 0, role);
                return tokens ?? new List<AccessToken>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);

            // With throwOnError the status and body become an HttpRequestException that the
            // filtered catch rethrows.
            if (throwOnError)
            {
                throw new HttpRequestException($"Failed to get tokens by role {role} from Sentinel: {(int)response.StatusCode} {response.StatusCode} - {error}",
                    null, response.StatusCode);
            }

            // Reached only when throwOnError is false.
            _logger?.LogError("Failed to get tokens by role {Role} from Sentinel: {StatusCode} - {Error}",
                role, response.StatusCode, error);
            return new List<AccessToken>();
        }
        catch (Exception) when (throwOnError)
        {
            // Re-throw if throwOnError is true
            throw;
        }
        catch (Exception ex)
        {
            // Only reached when throwOnError is false.
            _logger?.LogError(ex, "Error getting tokens by role {Role} from Sentinel", role);
            return new List<AccessToken>();
        }
    }

    /// <summary>
    /// Immediately revokes a JWT access token.
    /// </summary>
    /// <param name="tokenValue">The JWT token value to revoke</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True if token was successfully revoked</returns>
    public async Task<bool> RevokeTokenAsync(
        string tokenValue,
        CancellationToken cancellationToken = default)
    {
        // A blank value returns false before anything is trimmed or sent.
        if (string.IsNullOrWhiteSpace(tokenValue))
        {
            _logger?.LogError("Token value is required for revocation");
            return false;
        }

        // The value is sent as given (a whole token or its preview), so Sentinel can tell apart
        // tokens that begin alike; only its first 8 characters go into the log.
        var identifier = tokenValue.Trim();

        // The log label keeps at most 8 characters of the trimmed value: "abc" stays "abc", a
        // 40-character token shows only its first 8.
        return await SendRevocationAsync(
            $"api/tokens/{Uri.EscapeDataString(identifier)}",
            HttpMethod.Delete,
            $"token {identifier[..Math.Min(8, identifier.Length)]}",
            cancellationToken);
    }

    /// <summary>
    /// Revokes a service (soft delete).
    /// </summary>
    /// <param name="serviceId">The service ID to revoke</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>True if service was successfully revoked</returns>
    public Task<bool> RevokeServiceAsync(
        string serviceId,
        CancellationToken cancellationToken = default)
    {
        // Revoking a service is a POST to its revoke route; the id is escaped into the path and
        // also used unshortened in the log label.
        return SendRevocationAsync(
            $"api/services/{Uri.EscapeDataString(serviceId)}/revoke",
            HttpMethod.Post,
            $"service {serviceId}",
            cancellationToken);
    }

    /// <summary>
    /// Every service registered in valkey.
    /// </summary>
    public Task<List<ServiceInfo>?> GetValkeyServicesAsync(CancellationToken cancellationToken = default)
        => GetOrNullAsync<List<ServiceInfo>>("api/services/valkey", "the shared Valkey", cancellationToken);

    /// <summary>
    /// Signed services Sentinel has registered.
    /// </summary>
    public Task<List<CertifiedService>?> GetCertifiedServicesAsync(CancellationToken cancellationToken = default)
        => GetOrNullAsync<List<CertifiedService>>("api/services/certified", "the certified services", cancellationToken);

    /// <summary>
    /// The read shared by the Sentinel listings: a body on success, <c>null</c> any way failing.
    /// </summary>
    private async Task<T?> GetOrNullAsync<T>(string path, string what, CancellationToken cancellationToken)
        where T : class
    {
        // Any failure, from the connection, a timeout or the JSON, ends as null, so callers cannot
        // tell a failed read from an empty answer only by the value.
        try
        {
            // Both message and response are disposed on return, after the body has been read.
            using var requestMsg = CreateRequest(HttpMethod.Get, path, _options.Token);
            using var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The class constraint on T lets null stand for failure; a JSON null body also
                // yields null.
                return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
            }

            // Only the status is logged; the response body is not read.
            _logger?.LogWarning("Could not get {What} from Sentinel: {StatusCode}", what, response.StatusCode);
            return null;
        }
        catch (Exception ex)
        {
            // Exceptions are logged as warnings and swallowed, giving null.
            _logger?.LogWarning(ex, "Could not get {What} from Sentinel", what);
            return null;
        }
    }

    /// <summary>
    /// The certificates the Sentinel has stopped trusting. None when the read fails.
    /// </summary>
    public async Task<List<string>?> GetRevokedCertificatesAsync(CancellationToken cancellationToken = default)
    {
        // Any exception gives null and is logged only at debug level.
        try
        {
            // The list is read with the token header from CreateRequest.
            using var requestMsg = CreateRequest(HttpMethod.Get, "api/services/revoked-certificates", _options.Token);
            using var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            // A non-success status also gives null, without any log entry.
            return response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync<List<string>>(cancellationToken)
                : null;
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Could not fetch the revoked certificates from Sentinel");
            return null;
        }
    }

    /// <summary>
    /// Shared by RevokeTokenAsync and RevokeServiceAsync: the method and path come from the caller,
    /// and what is the label used in every log line.
    /// </summary>
    private async Task<bool> SendRevocationAsync(
        string path,
        HttpMethod method,
        string what,
        CancellationToken cancellationToken)
    {
        try
        {
            // The request has no body; the token travels in the header CreateRequest adds.
            using var requestMsg = CreateRequest(method, path, _options.Token);
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            // Any 2xx status counts as revoked; the response body is not read.
            if (response.IsSuccessStatusCode)
            {
                _logger?.LogInformation("Revoked {What}", what);
                return true;
            }

            // A refusal is logged with its body and gives false.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to revoke {What}: {StatusCode} - {Error}", what, response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            // Exceptions are logged with the label and swallowed, giving false.
            _logger?.LogError(ex, "Error revoking {What}", what);
            return false;
        }
    }
}
