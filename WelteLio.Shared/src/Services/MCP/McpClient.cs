/*
 * Wraps the generated MCP gRPC client so each remote call carries a bearer token and maps failures
 * to empty lists, error responses or rethrown exceptions, depending on the method. The constructor
 * takes one channel per endpoint from GrpcChannelManager, and Dispose gives it back. Every call
 * first builds metadata through GetValidTokenAsync, which reuses a cached token, asks Sentinel for
 * a new one, or falls back to the configured token. Most calls retry once on an Unauthenticated
 * status after clearing the cached token. CallToolAsync instead derives a time budget from the
 * tool's own JSON arguments.
 */
using System.Text.Json;
using Google.Protobuf;
using Grpc.Net.Client;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Grpc;
using WelteLio.Shared.Grpc.Clients;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Services.MCP;

/// <summary>
/// Client for calling MCP services via gRPC.
/// Implements IMcpClient for testability and mockability.
/// Can optionally request tokens from WelteLio.Sentinel for platform-compliant authentication.
/// </summary>
public class McpClient : IMcpClient, IDisposable
{
    /// <summary>
    /// Read once from IOptions in the constructor; later changes to the options source are not seen
    /// by this instance.
    /// </summary>
    private readonly McpClientOptions _options;
    private readonly GrpcChannelManager _channelManager;
    private readonly ILogger<McpClient>? _logger;
    private readonly ISentinelClient? _sentinelClient;
    private readonly string? _mcpServiceId;
    /// <summary>
    /// Guards _currentToken, _tokenExpiry and _tokenGeneration. A SemaphoreSlim is used so waiting
    /// can be awaited and cancelled. It is never held across the Sentinel request, so concurrent
    /// callers may each request a token, and the last one stored wins.
    /// </summary>
    private readonly SemaphoreSlim _tokenLock = new(1, 1);
    /// <summary>
    /// Serialises channel creation in CreateChannel so that _channel and _client are set together.
    /// </summary>
    private readonly object _channelLock = new();
    private GrpcChannel? _channel;
    private McpServiceGrpc.McpServiceGrpcClient? _client;
    private string? _currentToken;
    /// <summary>
    /// Starts at MinValue so the cache check in GetValidTokenAsync fails until a Sentinel token has
    /// been stored, even though _currentToken is seeded from the options.
    /// </summary>
    private DateTimeOffset _tokenExpiry = DateTimeOffset.MinValue;
    /// <summary>
    /// Holds the OwnCertificate.Generation seen when the token was stored. If that generation has
    /// changed since, the cached token counts as stale even before it expires.
    /// </summary>
    private int _tokenGeneration;
    internal const int DefaultToolExecutionTimeoutSeconds = 60;
    internal const int ToolTimeoutBufferSeconds = 15;

    internal static int ResolveToolCallTimeoutSeconds(IReadOnlyDictionary<string, string> arguments)
    {
        // Examples: {"timeoutSeconds":"120"} and {"timeoutSeconds":120} both give 120 + 15 = 135.
        // Values of "0", "-5", "abc", "12.5" or one too large for int keep the default and give
        // 75.
        int executionTimeout = DefaultToolExecutionTimeoutSeconds;
        if (arguments.TryGetValue("timeoutSeconds", out string? raw) && int.TryParse(raw, out int parsed) && parsed > 0)
            executionTimeout = parsed;

        return executionTimeout + ToolTimeoutBufferSeconds;
    }

    /// <summary>
    /// The top-level members of a tool's JSON arguments as text (strings unquoted, other values as
    /// written), for <see cref="ResolveToolCallTimeoutSeconds"/>. Arguments that are no JSON object
    /// give none.
    /// </summary>
    private static Dictionary<string, string> ArgumentValues(string arguments)
    {
        // Members are copied by name, so a name that appears twice keeps its last value.
        var values = new Dictionary<string, string>();
        try
        {
            // Text that is not valid JSON throws JsonException here and leaves the dictionary
            // empty, which makes the timeout fall back to its default.
            using var document = JsonDocument.Parse(arguments);
            if (document.RootElement.ValueKind == JsonValueKind.Object)
                foreach (var property in document.RootElement.EnumerateObject())
                    values[property.Name] = property.Value.ValueKind == JsonValueKind.String
                        ? property.Value.GetString()!
                        : property.Value.GetRawText();
        }
        catch (JsonException)
        {
        }

        return values;
    }

    /// <summary>
    /// Maximum number of token retry attempts on authentication failure.
    /// This prevents infinite retry loops when tokens become stale or invalid.
    /// </summary>
    private const int MaxTokenRetries = 2;

    public McpClientOptions Options => _options;

    public string Endpoint => _options.Endpoint;

    public string? McpServiceId => _mcpServiceId;

    public McpClient(
        IOptions<McpClientOptions> options,
        GrpcChannelManager channelManager,
        ILogger<McpClient>? logger = null)
        : this(options, channelManager, null, null, logger)
    {
    }

    /// <summary>
    /// AOT-safe constructor with optional Sentinel client for platform-compliant token acquisition.
    /// If sentinelClient and mcpServiceId are provided, tokens are requested from Sentinel on demand.
    /// Otherwise, falls back to the static token in McpClientOptions.
    /// </summary>
    /// <param name="options">MCP client options</param>
    /// <param name="channelManager">Required for stable HTTP/2 connection management</param>
    /// <param name="sentinelClient">Optional Sentinel client for token acquisition</param>
    /// <param name="mcpServiceId">Optional service ID in Sentinel for this MCP service</param>
    /// <param name="logger">Optional logger</param>
    public McpClient(
        IOptions<McpClientOptions> options,
        GrpcChannelManager channelManager,
        ISentinelClient? sentinelClient,
        string? mcpServiceId,
        ILogger<McpClient>? logger = null)
    {
        // The configured token is copied into the cache, but it is only served through the
        // fallback path, because _tokenExpiry is still MinValue.
        _options = options.Value;
        _channelManager = channelManager ?? throw new ArgumentNullException(nameof(channelManager));
        _sentinelClient = sentinelClient;
        _mcpServiceId = mcpServiceId;
        _logger = logger;
        _currentToken = _options.Token;

        // Validated here before CreateChannel runs, so a missing endpoint fails construction
        // instead of leaving _client null.
        if (string.IsNullOrEmpty(_options.Endpoint))
        {
            throw new ArgumentException("McpClient requires Endpoint to be configured", nameof(options));
        }

        // Exceptions from the channel manager are rethrown, so a client that constructs
        // successfully always has _channel and _client set until Dispose.
        CreateChannel();
    }

    private void CreateChannel()
    {
        if (string.IsNullOrEmpty(_options.Endpoint))
        {
            _logger?.LogError("Cannot create MCP gRPC channel: Endpoint is not configured");
            return;
        }

        lock (_channelLock)
        {
            // Repeat calls return early, so an existing channel is never replaced.
            if (_channel is not null && _client is not null)
                return;

            try
            {
                _channel = _channelManager.GetChannel(_options.Endpoint);
                _client = new McpServiceGrpc.McpServiceGrpcClient(_channel);
                _logger?.LogInformation("MCP gRPC client created for endpoint: {Endpoint}", _options.Endpoint);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to create MCP gRPC channel for endpoint: {Endpoint}", _options.Endpoint);
                throw;
            }
        }
    }

    private async Task<Metadata> CreateMetadataAsync(CancellationToken cancellationToken = default)
    {
        // When no token can be obtained, the metadata stays empty and the call is sent without an
        // authorization header.
        var metadata = new Metadata();

        var token = await GetValidTokenAsync(cancellationToken);

        if (!string.IsNullOrEmpty(token))
        {
            metadata.Add("authorization", $"Bearer {token}");
        }

        return metadata;
    }

    private async Task<string?> GetValidTokenAsync(CancellationToken cancellationToken)
    {
        // Honours cancellation while waiting. A cancelled wait throws before the lock is taken, so
        // the finally below only releases a lock that was acquired.
        await _tokenLock.WaitAsync(cancellationToken);
        try
        {
            // The cached token is reused only if it is non-empty, unexpired and stored under the
            // current certificate generation. Otherwise control falls through to a fresh request.
            if (!string.IsNullOrEmpty(_currentToken) &&
                DateTimeOffset.UtcNow < _tokenExpiry &&
                _tokenGeneration == OwnCertificate.Generation)
            {
                return _currentToken;
            }
        }
        finally
        {
            _tokenLock.Release();
        }

        // The Sentinel path runs only when both a client and a service ID were supplied. Otherwise
        // every call that misses the cache ends up returning the configured token.
        if (_sentinelClient is not null && !string.IsNullOrEmpty(_mcpServiceId))
        {
            try
            {
                _logger?.LogDebug("Requesting new MCP access token for service: {ServiceId}", _mcpServiceId);
                // Awaited outside the lock, so a slow Sentinel request does not block cache hits
                // from other callers.
                var token = await _sentinelClient.RequestServiceTokenAsync(_mcpServiceId, cancellationToken: cancellationToken);

                // Only a token whose IsValid is true is cached. Its ExpiresAt becomes the cache
                // deadline, and the current generation is recorded alongside it.
                if (token is { IsValid: true })
                {
                    await _tokenLock.WaitAsync(cancellationToken);
                    try
                    {
                        _currentToken = token.TokenValue;
                        _tokenExpiry = token.ExpiresAt;
                        _tokenGeneration = OwnCertificate.Generation;
                        _logger?.LogDebug("Obtained new MCP token, expires at: {Expiry}", _tokenExpiry);
                        return _currentToken;
                    }
                    finally
                    {
                        _tokenLock.Release();
                    }
                }
                else
                {
                    _logger?.LogWarning("Failed to obtain valid MCP token from Sentinel, falling back to configured token");
                }
            }
            catch (Exception ex)
            {
                // Failures from Sentinel, apart from cancellation during the later lock waits, are
                // logged and swallowed so that the call can proceed with the configured token.
                _logger?.LogError(ex, "Error requesting MCP token from Sentinel, falling back to configured token");
            }
        }

        await _tokenLock.WaitAsync(cancellationToken);
        try
        {
            // Returns the options token as it is, even if it is empty. Callers treat an empty
            // result as "no token".
            return _options.Token;
        }
        finally
        {
            _tokenLock.Release();
        }
    }

    /// <summary>
    /// Invalidates the current token to force a fresh token request.
    /// Called when authentication fails with Unauthenticated.
    /// </summary>
    private async Task InvalidateTokenAsync()
    {
        // Takes no cancellation token, so invalidation always completes once the lock is free.
        await _tokenLock.WaitAsync();
        try
        {
            // Clearing the token and resetting the expiry forces the next GetValidTokenAsync call
            // past the cache. Without Sentinel, the retry after this still sends the same
            // configured token.
            _currentToken = null;
            _tokenExpiry = DateTimeOffset.MinValue;
            _logger?.LogDebug("MCP token invalidated");
        }
        finally
        {
            _tokenLock.Release();
        }
    }

    private void InvalidateToken()
    {
        InvalidateTokenAsync().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Checks if an error response indicates a token rejection that can be retried with a fresh token.
    /// </summary>
    /// <param name="response">The tool response to check</param>
    /// <returns>True if the error appears to be token-related</returns>
    private static bool IsTokenRejectionError(GrpcCallToolResponse response)
    {
        if (!response.IsError || string.IsNullOrEmpty(response.ErrorMessage))
            return false;

        // Common error messages that indicate token problems
        var lowerError = response.ErrorMessage.ToLower();
        return lowerError.Contains("token") &&
               (lowerError.Contains("invalid") ||
                lowerError.Contains("expired") ||
                lowerError.Contains("required"));
    }

    /// <inheritdoc />
    public async Task<List<GrpcToolInfo>> ListToolsAsync(
        string? userToken = null,
        CancellationToken cancellationToken = default)
    {
        // Only null after Dispose, because the constructor throws if the channel cannot be
        // created.
        if (_client is null)
        {
            _logger?.LogError("MCP gRPC client is not initialized. Check that Endpoint is configured.");
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Allows exactly one refresh-and-retry. For example, a first Unauthenticated status clears
        // the token and loops. A second one falls into the general RpcException handler and
        // returns an empty list.
        var retried = false;
        while (true)
        {
            try
            {
                _logger?.LogDebug("Calling MCP ListTools at endpoint: {Endpoint}", _options.Endpoint);

                var metadata = await CreateMetadataAsync(cancellationToken);
                // The token is read a second time for the request body. The first read has just
                // refreshed the cache if needed, so this read normally hits the cache or the same
                // fallback.
                var token = await GetValidTokenAsync(cancellationToken);

                if (string.IsNullOrEmpty(token))
                {
                    _logger?.LogError("Failed to obtain token for MCP ListTools");
                    // Returning an empty list here is indistinguishable, for the caller, from a
                    // server that offers no tools.
                    return [];
                }

                var request = new GrpcListToolsRequest
                {
                    Token = token,
                    UserToken = userToken ?? string.Empty
                };

                // Logs at most the first eight characters, so a token shorter than eight
                // characters is logged whole.
                _logger?.LogDebug("Using token: {TokenPrefix}...", token[..Math.Min(8, token.Length)]);

                var response = await _client.ListToolsAsync(request, metadata, cancellationToken: cancellationToken);

                _logger?.LogDebug("ListTools response received with {ToolCount} tools", response.Tools.Count);

                // Copies the repeated field into a new List the caller owns.
                return new List<GrpcToolInfo>(response.Tools);
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried)
            {
                retried = true;
                _logger?.LogWarning(ex, "MCP token rejected as {StatusCode} - refreshing token and retrying once", ex.StatusCode);
                await InvalidateTokenAsync();
            }
            catch (RpcException rpcEx)
            {
                _logger?.LogError(rpcEx,
                    "RPC error calling MCP ListTools at {Endpoint}: {StatusCode} - {Detail}",
                    _options.Endpoint,
                    rpcEx.StatusCode,
                    rpcEx.Status.Detail);
                // Non-authentication RPC failures, and any other exception below, are logged and
                // reported as an empty list rather than thrown.
                return [];
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error calling MCP ListTools at {Endpoint}: {ErrorMessage}", _options.Endpoint, ex.Message);
                return [];
            }
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<GrpcResourceInfo> ListResourcesAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Retries the whole stream once, but only if the rejection arrives before any item has
        // been yielded. A restart after items were handed out would yield them a second time.
        var retried = false;
        while (true)
        {
            // Declared per attempt so the finally block can dispose whatever the attempt managed
            // to create.
            Metadata? metadata = null;
            AsyncServerStreamingCall<GrpcResourceInfo>? call = null;
            IAsyncEnumerator<GrpcResourceInfo>? enumerator = null;
            var sawRejection = false;
            var yieldedAny = false;

            try
            {
                metadata = await CreateMetadataAsync(cancellationToken);
                var token = await GetValidTokenAsync(cancellationToken);

                if (string.IsNullOrEmpty(token))
                {
                    _logger?.LogError("Failed to obtain token for MCP ListResources");
                    // Ends the sequence without items when no token is available. Errors other
                    // than the handled rejection are not caught and reach the consumer's
                    // enumeration.
                    yield break;
                }

                var request = new GrpcListResourcesRequest { Token = token };

                _logger?.LogDebug("Calling MCP ListResources");
                call = _client.ListResources(request, metadata, cancellationToken: cancellationToken);

                // The enumerator is driven by hand because C# forbids yield return inside a try
                // that has a catch. Only MoveNextAsync is wrapped, and a rejection is recorded in
                // a flag instead of being handled in place.
                enumerator = call.ResponseStream.ReadAllAsync(cancellationToken).GetAsyncEnumerator(cancellationToken);
                while (true)
                {
                    GrpcResourceInfo? item;
                    try
                    {
                        if (!await enumerator.MoveNextAsync())
                            break;

                        item = enumerator.Current;
                    }
                    catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried && !yieldedAny)
                    {
                        // Only the first Unauthenticated status before any item is caught. On the
                        // retried attempt, or after items were yielded, the exception propagates
                        // to the consumer.
                        sawRejection = true;
                        break;
                    }

                    if (item is null)
                        break;

                    yieldedAny = true;
                    yield return item;
                }
            }
            finally
            {
                // Runs on normal completion, on early exit by the consumer and on exceptions, so
                // each attempt releases its stream before a retry opens a new one.
                if (enumerator is not null)
                    await enumerator.DisposeAsync();
                if (call is not null)
                    call.Dispose();
            }

            // Handled after the finally block, so the old call is already disposed when the token
            // is cleared and the loop reopens the stream.
            if (sawRejection)
            {
                retried = true;
                _logger?.LogWarning("MCP ListResources token rejected - refreshing token and retrying once");
                await InvalidateTokenAsync();
                continue;
            }

            yield break;
        }
    }

    /// <inheritdoc />
    public async Task<List<GrpcPromptInfo>> ListPromptsAsync(
        CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        var retried = false;
        while (true)
        {
            try
            {
                var metadata = await CreateMetadataAsync(cancellationToken);
                var token = await GetValidTokenAsync(cancellationToken);

                // As in ListToolsAsync, a missing token and any failure other than the first
                // rejection both give an empty list.
                if (string.IsNullOrEmpty(token))
                {
                    _logger?.LogError("Failed to obtain token for MCP ListPrompts");
                    return [];
                }

                var request = new GrpcListPromptsRequest { Token = token };

                _logger?.LogDebug("Calling MCP ListPrompts");

                var response = await _client.ListPromptsAsync(request, metadata, cancellationToken: cancellationToken);
                return new List<GrpcPromptInfo>(response.Prompts);
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried)
            {
                retried = true;
                _logger?.LogWarning(ex, "MCP token rejected as {StatusCode} - refreshing token and retrying once", ex.StatusCode);
                await InvalidateTokenAsync();
            }
            catch (RpcException ex)
            {
                _logger?.LogError(ex, "RPC error calling MCP ListPrompts: {StatusCode}", ex.StatusCode);
                return [];
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error calling MCP ListPrompts");
                return [];
            }
        }
    }

    /// <inheritdoc />
    public async Task<GrpcMcpInfoResponse> GetMcpInfoAsync(CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        var retried = false;
        while (true)
        {
            try
            {
                // GetMcpInfoAsync sends the token only in the header, with no request body token
                // and no empty-token check. Without a token the call goes out unauthenticated and
                // the server decides.
                var metadata = await CreateMetadataAsync(cancellationToken);

                var response = await _client.GetMcpInfoAsync(
                    new GrpcMcpInfoRequest(),
                    metadata,
                    cancellationToken: cancellationToken);

                return response;
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried)
            {
                retried = true;
                _logger?.LogWarning(ex, "MCP token rejected as {StatusCode} - refreshing token and retrying once", ex.StatusCode);
                await InvalidateTokenAsync();
            }
            catch (RpcException ex)
            {
                _logger?.LogError(ex, "RPC error calling MCP GetMcpInfo: {StatusCode}", ex.StatusCode);
                // Unlike the list methods, RPC failures are rethrown. Exceptions that are not
                // RpcException are not caught at all.
                throw;
            }
        }
    }

    /// <inheritdoc />
    public async Task<GrpcTokenValidationResponse> ValidateTokenAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        var retried = false;
        while (true)
        {
            try
            {
                // The header carries this client's own token. The token being validated is the
                // argument, sent in the request body.
                var metadata = await CreateMetadataAsync(cancellationToken);

                var request = new GrpcTokenValidationRequest { Token = token };

                var response = await _client.ValidateTokenAsync(request, metadata, cancellationToken: cancellationToken);

                return response;
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried)
            {
                retried = true;
                _logger?.LogWarning(ex, "MCP token rejected as {StatusCode} - refreshing token and retrying once", ex.StatusCode);
                await InvalidateTokenAsync();
            }
            catch (RpcException ex)
            {
                _logger?.LogError(ex, "RPC error calling MCP ValidateToken: {StatusCode}", ex.StatusCode);
                // A second Unauthenticated status also lands here and is rethrown to the caller.
                throw;
            }
        }
    }

    /// <inheritdoc />
    public async Task<GrpcCallToolResponse> CallToolAsync(
        string toolName,
        string arguments,
        string? userToken = null,
        CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            _logger?.LogError("MCP gRPC client is not initialized. Check that Endpoint is configured.");
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // The tool's own "timeoutSeconds" argument sets this budget (default 60 + 15 = 75 seconds),
        // plus ReconnectHelper.GracePeriodSeconds.
        var budgetSeconds = McpClient.ResolveToolCallTimeoutSeconds(ArgumentValues(arguments)) + ReconnectHelper.GracePeriodSeconds;
        // Fires after the budget even if the caller never cancels. Linked with the caller's token,
        // it also bounds the token acquisition below, not only the RPC.
        using var rpcCancellation = new CancellationTokenSource(TimeSpan.FromSeconds(budgetSeconds));
        using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, rpcCancellation.Token);

        try
        {
            _logger?.LogDebug("Calling MCP CallTool {ToolName} at endpoint: {Endpoint}", toolName, _options.Endpoint);

            var metadata = await CreateMetadataAsync(linkedCancellation.Token);
            var token = await GetValidTokenAsync(linkedCancellation.Token);

            // There is no retry loop in CallToolAsync. Any failure, including a first
            // Unauthenticated status, is converted once into an error response.
            if (string.IsNullOrEmpty(token))
            {
                _logger?.LogError("Failed to obtain token for MCP CallTool");
                return new GrpcCallToolResponse
                {
                    Content = "Error: Failed to obtain access token",
                    IsError = true,
                    ErrorMessage = "Failed to obtain access token"
                };
            }

            var request = new GrpcCallToolRequest
            {
                Token = token,
                ToolName = toolName,
                Arguments = arguments,
                UserToken = userToken ?? string.Empty
            };
            // The same budget is passed as the gRPC deadline, so the server sees the limit as well
            // as the local cancellation source.
            var deadline = DateTime.UtcNow.AddSeconds(budgetSeconds);

            var response = await _client.CallToolAsync(request, metadata, deadline, linkedCancellation.Token);

            _logger?.LogDebug("CallTool response received: IsError={IsError}, ContentLength={ContentLength}",
                response.IsError, response.Content.Length);

            return response;
        }
        catch (RpcException rpcEx)
        {
            // Both a deadline expiry and a cancelled call arrive here as RPC errors. The status
            // detail becomes ErrorMessage, and Content is left empty.
            _logger?.LogError(rpcEx, "RPC error calling MCP CallTool {ToolName}: {StatusCode}", toolName, rpcEx.StatusCode);
            return new GrpcCallToolResponse
            {
                Content = string.Empty,
                IsError = true,
                ErrorMessage = rpcEx.Status.Detail
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MCP CallTool {ToolName}", toolName);
            // Catches every other exception, including cancellation during token acquisition, so
            // CallToolAsync only throws for a disposed client.
            return new GrpcCallToolResponse
            {
                Content = $"Error: {ex.Message}",
                IsError = true,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <inheritdoc />
    public async Task<GrpcReadResourceResponse> ReadResourceAsync(
        string resourceUri,
        CancellationToken cancellationToken = default)
    {
        if (_client is null)
        {
            throw new InvalidOperationException("MCP gRPC client is not initialized. Check that Endpoint is configured.");
        }

        var retried = false;
        while (true)
        {
            try
            {
                var metadata = await CreateMetadataAsync(cancellationToken);
                var token = await GetValidTokenAsync(cancellationToken);

                // Failures here are reported inside the response with empty content, so callers
                // must check IsError rather than rely on an exception.
                if (string.IsNullOrEmpty(token))
                {
                    _logger?.LogError("Failed to obtain token for MCP ReadResource");
                    return new GrpcReadResourceResponse
                    {
                        Content = ByteString.Empty,
                        IsError = true,
                        ErrorMessage = "Failed to obtain access token"
                    };
                }

                var request = new GrpcReadResourceRequest
                {
                    Token = token,
                    Uri = resourceUri
                };

                _logger?.LogDebug("Reading MCP resource: {Uri}", resourceUri);

                var response = await _client.ReadResourceAsync(request, metadata, cancellationToken: cancellationToken);

                return response;
            }
            catch (RpcException ex) when (ex.StatusCode == StatusCode.Unauthenticated && !retried)
            {
                retried = true;
                _logger?.LogWarning(ex, "MCP token rejected as {StatusCode} - refreshing token and retrying once", ex.StatusCode);
                await InvalidateTokenAsync();
            }
            catch (RpcException ex)
            {
                // After the single retry, a repeated Unauthenticated status is also reported
                // through this error response.
                _logger?.LogError(ex, "RPC error calling MCP ReadResource: {StatusCode}", ex.StatusCode);
                return new GrpcReadResourceResponse
                {
                    Content = ByteString.Empty,
                    IsError = true,
                    ErrorMessage = ex.Status.Detail
                };
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error calling MCP ReadResource");
                return new GrpcReadResourceResponse
                {
                    Content = ByteString.Empty,
                    IsError = true,
                    ErrorMessage = ex.Message
                };
            }
        }
    }

    public void Dispose()
    {
        // Returns the channel at most once. Clearing both fields makes a second Dispose do
        // nothing, and later calls throw InvalidOperationException from their _client null check.
        if (_channel is not null && !string.IsNullOrEmpty(_options.Endpoint))
        {
            _logger?.LogInformation("Returning MCP gRPC channel");
            _channelManager.ReturnChannel(_options.Endpoint);
            _channel = null;
            _client = null;
        }
    }
}
