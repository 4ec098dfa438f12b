/*
 * Talks to a remote registry over HTTP to register services, send heartbeats and unregister them,
 * look up services, nodes, apps, OmniSource and Gateway entries, and request, list and revoke
 * tokens. The constructor sets up one named HttpClient with a base address, a timeout and a
 * default X-Api-Token header. Every public method then sends a path relative to that base and
 * reads the JSON body into ServiceInfo or Token models. The public async methods never let an
 * exception escape: a failure is logged through the optional logger and returned as null, false or
 * an empty list. Private Build...Url helpers assemble filtered query strings, and CreateRequest
 * builds the messages for the calls that go through SendAsync.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

public class SentinelService : ISentinelService
{
    /// <summary>
    /// Taken from the factory's "sentinel" client and configured once in the constructor.
    /// HttpClient throws if BaseAddress or Timeout is changed after its first request, so any
    /// further setup belongs in the constructor.
    /// </summary>
    private readonly HttpClient _httpClient;
    /// <summary>
    /// A snapshot read from IOptions.Value when the object is built, so later configuration changes
    /// do not reach this instance.
    /// </summary>
    private readonly SentinelServiceOptions _options;
    /// <summary>
    /// May be null because the constructor parameter is optional. Every log call uses ?. so the
    /// service runs silently without a logger.
    /// </summary>
    private readonly ILogger<SentinelService>? _logger;
    
    /// <summary>
    /// Exposes the same options snapshot the requests were configured from.
    /// </summary>
    public SentinelServiceOptions Options => _options;

    public SentinelService(
        IOptions<SentinelServiceOptions> options,
        IHttpClientFactory httpClientFactory,
        ILogger<SentinelService>? logger = null)
    {
        // Url, RequestTimeoutSeconds and Token are read right below, so the options must be bound
        // before this service is resolved.
        _options = options.Value;
        _logger = logger;

        _httpClient = httpClientFactory.CreateClient("sentinel");
        // Trailing slashes are stripped and exactly one is added back. For example, a Url whose
        // path ends in /x or /x/// becomes .../x/, so the relative path api/services resolves
        // beneath x. Without the final slash, Uri resolution would replace the x segment.
        _httpClient.BaseAddress = new Uri(_options.Url.TrimEnd('/') + "/");
        // HttpClient rejects a zero or negative TimeSpan, so RequestTimeoutSeconds of 0 throws
        // here. When a request runs past the timeout it throws TaskCanceledException, which each
        // method catches and logs as an error.
        _httpClient.Timeout = TimeSpan.FromSeconds(_options.RequestTimeoutSeconds);

        // Sent with every request on this client, including the GetAsync and PostAsJsonAsync calls
        // that do not go through CreateRequest. Those calls depend on this header alone.
        _httpClient.DefaultRequestHeaders.Add("X-Api-Token", _options.Token);
    }

    /// <summary>
    /// Returns the registry's ServiceInfo for the new registration. A null request, a non-2xx
    /// status or any exception gives null. A 2xx response whose body is JSON null also gives null,
    /// and its log entry shows null fields.
    /// </summary>
    public async Task<ServiceInfo?> RegisterServiceAsync(ServiceRegistrationRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            _logger?.LogError("Service registration request cannot be null");
            return null;
        }

        try
        {
            // The using disposes the message once the method returns, and disposing the message
            // also disposes the JSON content attached below.
            using var requestMsg = CreateRequest(HttpMethod.Post, "api/services/register", _options.Token);
            // The request is serialized when the message is sent, so a serialization error
            // surfaces inside SendAsync and is caught below.
            requestMsg.Content = JsonContent.Create(request);
            
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);
            
            // Covers any 2xx status. Only then is the body treated as a ServiceInfo.
            if (response.IsSuccessStatusCode)
            {
                // Malformed or mismatched JSON throws here, inside the try, so it ends as a logged
                // error and a null result rather than an exception.
                var serviceInfo = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogInformation("Service registered with Sentinel: {ServiceName} (ID: {ServiceId}, Type: {ServiceType})", 
                    serviceInfo?.Name, serviceInfo?.Id, serviceInfo?.Type);
                return serviceInfo;
            }
            
            // Reads the failure body as plain text so that whatever the server sent explains the
            // status code in the log.
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to register service with Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            // This catch also takes OperationCanceledException from the caller's token or from the
            // client timeout, so cancellation comes back as null instead of propagating.
            _logger?.LogError(ex, "Error registering service with Sentinel");
            return null;
        }
    }

    /// <summary>
    /// Returns true only for a 2xx response to POST api/services/{serviceId}/heartbeat. It returns
    /// false for a blank id, any other status or an exception, so callers cannot tell a rejected
    /// heartbeat from an unreachable registry.
    /// </summary>
    public async Task<bool> ServiceHeartbeatAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        // Null, empty and whitespace-only ids are rejected before any request is built.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required for heartbeat");
            return false;
        }

        try
        {
            using var requestMsg = CreateRequest(HttpMethod.Post, $"api/services/{serviceId}/heartbeat", _options.Token);
            // The response body is never read on success, so only the status code decides the
            // result.
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                _logger?.LogDebug("Heartbeat sent for service: {ServiceId}", serviceId);
                return true;
            }
            
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to send heartbeat for service {ServiceId}: {StatusCode} - {Error}", serviceId, response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error sending heartbeat for service: {ServiceId}", serviceId);
            return false;
        }
    }

    /// <summary>
    /// Sends DELETE api/services/{serviceId} and returns true only for a 2xx status. A blank id, an
    /// error status or an exception all give false.
    /// </summary>
    public async Task<bool> UnregisterServiceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required for unregistration");
            return false;
        }

        try
        {
            using var requestMsg = CreateRequest(HttpMethod.Delete, $"api/services/{serviceId}", _options.Token);
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);
            
            if (response.IsSuccessStatusCode)
            {
                _logger?.LogInformation("Service unregistered from Sentinel: {ServiceId}", serviceId);
                return true;
            }
            
            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to unregister service from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error unregistering service from Sentinel: {ServiceId}", serviceId);
            return false;
        }
    }

    /// <summary>
    /// Fetches one service by id with GET. The result is null when the id is blank, when the server
    /// answers 404, for any other non-2xx status, or on an exception.
    /// </summary>
    public async Task<ServiceInfo?> GetServiceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting service from Sentinel: {ServiceId}", serviceId);
            // Uses GetAsync directly rather than CreateRequest, so the only auth header is the
            // client's default X-Api-Token.
            var response = await _httpClient.GetAsync($"api/services/{serviceId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var serviceInfo = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved service from Sentinel: {ServiceId}", serviceId);
                return serviceInfo;
            }

            // A 404 is logged at debug level because a missing service is an expected answer. The
            // caller still gets the same null as for a real failure.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("Service not found: {ServiceId}", serviceId);
                return null;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get service from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting service from Sentinel: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// Lists services, optionally narrowed by type. It never returns null: failures and a JSON null
    /// body both become a new empty list.
    /// </summary>
    public async Task<List<ServiceInfo>> GetServicesAsync(string? type = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Only null omits the filter, so an empty string produces api/services?type= with an
            // empty value. This differs from the Build...Url helpers, which skip blank filters.
            var url = type != null ? $"api/services?type={type}" : "api/services";
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var services = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} services from Sentinel", services?.Count ?? 0);
                // The ?? keeps the non-null contract when the server answers 2xx with a JSON null
                // body.
                return services ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get services from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting services from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Lists nodes, filtered by capability and host through BuildNodesUrl. An error status or
    /// exception gives an empty list, never null.
    /// </summary>
    public async Task<List<ServiceInfo>> GetRegisteredNodesAsync(string? capability = null, string? host = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var url = BuildNodesUrl(capability, host);
            // Logs the full relative URL, so the effective filters are visible at debug level.
            _logger?.LogDebug("Getting registered nodes from Sentinel: {Url}", url);
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var nodes = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} registered nodes from Sentinel", nodes?.Count ?? 0);
                return nodes ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get registered nodes from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting registered nodes from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Looks up one node at api/nodes/{nodeId}. A blank id, a 404, another non-2xx status or an
    /// exception all give null, and only the 404 is logged at debug rather than error.
    /// </summary>
    public async Task<ServiceInfo?> GetRegisteredNodeAsync(string nodeId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(nodeId))
        {
            _logger?.LogError("Node ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting node from Sentinel: {NodeId}", nodeId);
            var response = await _httpClient.GetAsync($"api/nodes/{nodeId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var node = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved node from Sentinel: {NodeId}", nodeId);
                return node;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("Node not found: {NodeId}", nodeId);
                return null;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get node from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting node from Sentinel: {NodeId}", nodeId);
            return null;
        }
    }

    /// <summary>
    /// Lists apps with up to three optional filters built by BuildAppsUrl. As with the other list
    /// methods, failure returns an empty list.
    /// </summary>
    public async Task<List<ServiceInfo>> GetRegisteredAppsAsync(string? capability = null, string? host = null, string? appName = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var url = BuildAppsUrl(capability, host, appName);
            _logger?.LogDebug("Getting registered apps from Sentinel: {Url}", url);
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var apps = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} registered apps from Sentinel", apps?.Count ?? 0);
                return apps ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get registered apps from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting registered apps from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Looks up one app at api/apps/{appId}. A blank id, a 404, another non-2xx status or an
    /// exception all give null, and only the 404 is logged at debug rather than error.
    /// </summary>
    public async Task<ServiceInfo?> GetRegisteredAppAsync(string appId, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(appId))
        {
            _logger?.LogError("App ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting app from Sentinel: {AppId}", appId);
            var response = await _httpClient.GetAsync($"api/apps/{appId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var app = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved app from Sentinel: {AppId}", appId);
                return app;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("App not found: {AppId}", appId);
                return null;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get app from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting app from Sentinel: {AppId}", appId);
            return null;
        }
    }

    /// <summary>
    /// Asks the registry to issue a token for serviceId. Unlike the lookup methods, it does not
    /// check serviceId before sending. It returns the deserialized Token on 2xx, and null on any
    /// other status or an exception.
    /// </summary>
    public async Task<Token?> RequestTokenAsync(string serviceId, TokenType tokenType = TokenType.Access, List<string>? requiredCapabilities = null, TimeSpan? expiration = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // requiredCapabilities and expiration pass through unchanged, so null values reach the
            // server however the JSON serializer writes nulls.
            var request = new TokenRequest
            {
                Type = tokenType,
                ServiceId = serviceId,
                Capabilities = requiredCapabilities,
                Expiration = expiration
            };

            _logger?.LogDebug("Requesting token for service: {ServiceId}, Type: {TokenType}", serviceId, tokenType);
            // PostAsJsonAsync builds its own message, so this call carries only the client's
            // default X-Api-Token header.
            var response = await _httpClient.PostAsJsonAsync("api/tokens/generate", request, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                // The token value itself is not logged. The messages here include only the service
                // id and token type.
                var token = await response.Content.ReadFromJsonAsync<Token>(cancellationToken);
                _logger?.LogInformation("Token retrieved for service: {ServiceId}, Type: {TokenType}", serviceId, tokenType);
                return token;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to request token for service {ServiceId}: {StatusCode} - {Error}", serviceId, response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error requesting token for service: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// PRIVATE: Create a new <see cref="HttpRequestMessage"/> for sentinel with header setup.
    /// </summary>
    private HttpRequestMessage CreateRequest(HttpMethod method, string requestUri, string token)
    {
        var request = new HttpRequestMessage(method, requestUri);
        // Adds the token per message. Every caller here passes _options.Token, which is the same
        // value the constructor already placed in DefaultRequestHeaders.
        request.Headers.Add("X-Api-Token", token);
        return request;
    }

    /// <summary>
    /// PRIVATE: Build URL for registered Nodes query with optional query parameters.
    /// </summary>
    private string BuildNodesUrl(string? capability, string? host)
    {
        // Builds the node list path from its optional filters. For example, capability "gpu
        // compute" with host "a&b" gives api/nodes?capability=gpu%20compute&host=a%26b, and two
        // null filters give plain api/nodes.
        var url = "api/nodes";
        var queryParams = new List<string>();
        
        // Null, empty and whitespace-only values are left out entirely rather than sent as empty
        // parameters.
        if (!string.IsNullOrWhiteSpace(capability))
            queryParams.Add($"capability={Uri.EscapeDataString(capability)}");
        
        if (!string.IsNullOrWhiteSpace(host))
            queryParams.Add($"host={Uri.EscapeDataString(host)}");
        
        // The ? is added only when at least one filter survives, so an unfiltered query has no
        // dangling separator.
        if (queryParams.Count > 0)
            url += "?" + string.Join("&", queryParams);
        
        return url;
    }

    /// <summary>
    /// PRIVATE: Build URL for registered Apps query with optional query parameters.
    /// </summary>
    private string BuildAppsUrl(string? capability, string? host, string? appName)
    {
        // Works like BuildNodesUrl with a third filter. The appName argument is sent under the
        // query key app, and the parameter order is always capability, host, app.
        var url = "api/apps";
        var queryParams = new List<string>();
        
        if (!string.IsNullOrWhiteSpace(capability))
            queryParams.Add($"capability={Uri.EscapeDataString(capability)}");
        
        if (!string.IsNullOrWhiteSpace(host))
            queryParams.Add($"host={Uri.EscapeDataString(host)}");
        
        // The value is escaped, so a name containing & or = cannot split into extra query
        // parameters.
        if (!string.IsNullOrWhiteSpace(appName))
            queryParams.Add($"app={Uri.EscapeDataString(appName)}");
        
        if (queryParams.Count > 0)
            url += "?" + string.Join("&", queryParams);
        
        return url;
    }

    /// <summary>
    /// Get all registered OmniSource services from Sentinel with optional filtering
    /// </summary>
    public async Task<List<ServiceInfo>> GetRegisteredOmniSourcesAsync(string? capability = null, string? host = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // The list path is api/omnisource, and the single-item lookup below uses the same
            // singular segment.
            var url = BuildOmniSourcesUrl(capability, host);
            _logger?.LogDebug("Getting registered OmniSource services from Sentinel: {Url}", url);
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var omniSources = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} registered OmniSource services from Sentinel", omniSources?.Count ?? 0);
                // A JSON null body becomes an empty list, keeping the non-null return that the
                // other list methods also keep.
                return omniSources ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get registered OmniSource services from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting registered OmniSource services from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Get a specific registered OmniSource service by ID from Sentinel
    /// </summary>
    public async Task<ServiceInfo?> GetRegisteredOmniSourceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        // Blank ids return null without contacting the registry.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("OmniSource service ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting OmniSource service from Sentinel: {ServiceId}", serviceId);
            // Requests api/omnisource/{serviceId}. A 404 becomes null and is logged at debug,
            // while other failures are logged as errors.
            var response = await _httpClient.GetAsync($"api/omnisource/{serviceId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var omniSource = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved OmniSource service from Sentinel: {ServiceId}", serviceId);
                return omniSource;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("OmniSource service not found: {ServiceId}", serviceId);
                return null;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get OmniSource service from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting OmniSource service from Sentinel: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// PRIVATE: Build URL for registered OmniSource services query with optional query parameters.
    /// </summary>
    private string BuildOmniSourcesUrl(string? capability, string? host)
    {
        // Same filter rules as BuildNodesUrl: capability first, then host, each escaped and
        // skipped when blank.
        var url = "api/omnisource";
        var queryParams = new List<string>();
        
        if (!string.IsNullOrWhiteSpace(capability))
            queryParams.Add($"capability={Uri.EscapeDataString(capability)}");
        
        if (!string.IsNullOrWhiteSpace(host))
            queryParams.Add($"host={Uri.EscapeDataString(host)}");
        
        if (queryParams.Count > 0)
            url += "?" + string.Join("&", queryParams);
        
        return url;
    }

    /// <summary>
    /// Get all registered Gateway services from Sentinel with optional filtering
    /// </summary>
    public async Task<List<ServiceInfo>> GetRegisteredGatewaysAsync(string? host = null, CancellationToken cancellationToken = default)
    {
        try
        {
            // Gateways can be filtered by host only. There is no capability filter on this path.
            var url = BuildGatewaysUrl(host);
            _logger?.LogDebug("Getting registered Gateway services from Sentinel: {Url}", url);
            var response = await _httpClient.GetAsync(url, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var gateways = await response.Content.ReadFromJsonAsync<List<ServiceInfo>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} registered Gateway services from Sentinel", gateways?.Count ?? 0);
                // A 2xx response with a JSON null body still yields an empty list.
                return gateways ?? new List<ServiceInfo>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get registered Gateway services from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<ServiceInfo>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting registered Gateway services from Sentinel");
            return new List<ServiceInfo>();
        }
    }

    /// <summary>
    /// Get a specific registered Gateway service by ID from Sentinel
    /// </summary>
    public async Task<ServiceInfo?> GetRegisteredGatewayAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        // A blank id short-circuits to null before any request.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Gateway service ID is required");
            return null;
        }

        try
        {
            _logger?.LogDebug("Getting Gateway service from Sentinel: {ServiceId}", serviceId);
            // Requests api/gateways/{serviceId}. A 404 maps to null and is logged at debug level.
            var response = await _httpClient.GetAsync($"api/gateways/{serviceId}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var gateway = await response.Content.ReadFromJsonAsync<ServiceInfo>(cancellationToken);
                _logger?.LogDebug("Retrieved Gateway service from Sentinel: {ServiceId}", serviceId);
                return gateway;
            }

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger?.LogDebug("Gateway service not found: {ServiceId}", serviceId);
                return null;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get Gateway service from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting Gateway service from Sentinel: {ServiceId}", serviceId);
            return null;
        }
    }

    /// <summary>
    /// PRIVATE: Build URL for registered Gateway services query with optional query parameters.
    /// </summary>
    private string BuildGatewaysUrl(string? host)
    {
        // Host is the single optional filter. A blank host leaves the bare api/gateways path.
        var url = "api/gateways";
        var queryParams = new List<string>();
        
        if (!string.IsNullOrWhiteSpace(host))
            queryParams.Add($"host={Uri.EscapeDataString(host)}");
        
        if (queryParams.Count > 0)
            url += "?" + string.Join("&", queryParams);
        
        return url;
    }

    /// <summary>
    /// Get all active tokens from Sentinel
    /// </summary>
    public async Task<List<Token>> GetTokensAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger?.LogDebug("Getting all active tokens from Sentinel");
            // Lists tokens with no filter. The registry decides what the list contains.
            var response = await _httpClient.GetAsync("api/tokens", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var tokens = await response.Content.ReadFromJsonAsync<List<Token>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} active tokens from Sentinel", tokens?.Count ?? 0);
                // A missing list becomes an empty one, so callers can iterate the result without a
                // null check.
                return tokens ?? new List<Token>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get tokens from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return new List<Token>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting tokens from Sentinel");
            return new List<Token>();
        }
    }

    /// <summary>
    /// Get tokens for a specific service from Sentinel
    /// </summary>
    public async Task<List<Token>> GetTokensForServiceAsync(string serviceId, CancellationToken cancellationToken = default)
    {
        // A blank id returns an empty list, consistent with the method's non-null return, instead
        // of null.
        if (string.IsNullOrWhiteSpace(serviceId))
        {
            _logger?.LogError("Service ID is required");
            return new List<Token>();
        }

        try
        {
            _logger?.LogDebug("Getting tokens for service {ServiceId} from Sentinel", serviceId);
            // The id is passed through Uri.EscapeDataString, so characters such as / or spaces
            // stay inside one path segment instead of changing the route.
            var response = await _httpClient.GetAsync($"api/tokens/by-service/{Uri.EscapeDataString(serviceId)}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var tokens = await response.Content.ReadFromJsonAsync<List<Token>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} tokens for service {ServiceId} from Sentinel", tokens?.Count ?? 0, serviceId);
                return tokens ?? new List<Token>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get tokens for service {ServiceId} from Sentinel: {StatusCode} - {Error}", serviceId, response.StatusCode, error);
            return new List<Token>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting tokens for service {ServiceId} from Sentinel", serviceId);
            return new List<Token>();
        }
    }

    /// <summary>
    /// Get tokens by type from Sentinel
    /// </summary>
    public async Task<List<Token>> GetTokensByTypeAsync(TokenType type, CancellationToken cancellationToken = default)
    {
        try
        {
            _logger?.LogDebug("Getting tokens by type {TokenType} from Sentinel", type);
            // The enum name is lowercased for the path, so TokenType.Access requests
            // api/tokens/by-type/access.
            var response = await _httpClient.GetAsync($"api/tokens/by-type/{Uri.EscapeDataString(type.ToString().ToLower())}", cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var tokens = await response.Content.ReadFromJsonAsync<List<Token>>(cancellationToken);
                _logger?.LogDebug("Retrieved {Count} tokens of type {TokenType} from Sentinel", tokens?.Count ?? 0, type);
                // A null list from a 2xx response becomes an empty list.
                return tokens ?? new List<Token>();
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to get tokens by type {TokenType} from Sentinel: {StatusCode} - {Error}", type, response.StatusCode, error);
            return new List<Token>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting tokens by type {TokenType} from Sentinel", type);
            return new List<Token>();
        }
    }

    /// <summary>
    /// Revoke a token using its value
    /// </summary>
    public async Task<bool> RevokeTokenAsync(string tokenValue, CancellationToken cancellationToken = default)
    {
        // Blank token values are refused locally and never sent.
        if (string.IsNullOrWhiteSpace(tokenValue))
        {
            _logger?.LogError("Token value is required for revocation");
            return false;
        }

        try
        {
            // The token being revoked is kept out of the log.
            _logger?.LogDebug("Revoking token from Sentinel");
            
            // Sends DELETE api/tokens with no body. The request carries the client's own
            // X-Api-Token alongside the token to revoke.
            using var requestMsg = CreateRequest(HttpMethod.Delete, "api/tokens", _options.Token);
            // The token to revoke travels as a Bearer Authorization header on this one message
            // only, so the client's default headers are left untouched.
            requestMsg.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenValue);
            
            var response = await _httpClient.SendAsync(requestMsg, cancellationToken);

            // Only the status code decides the result. The body of a success response is not read.
            if (response.IsSuccessStatusCode)
            {
                _logger?.LogInformation("Token revoked successfully");
                return true;
            }

            var error = await response.Content.ReadAsStringAsync(cancellationToken);
            _logger?.LogError("Failed to revoke token from Sentinel: {StatusCode} - {Error}", response.StatusCode, error);
            return false;
        }
        catch (Exception ex)
        {
            // A timeout or cancellation lands here as well, so revocation reports false instead of
            // throwing.
            _logger?.LogError(ex, "Error revoking token from Sentinel");
            return false;
        }
    }
}
