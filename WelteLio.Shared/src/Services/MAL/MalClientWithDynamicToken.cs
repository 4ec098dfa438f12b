/*
 * Wraps a generated gRPC client for the MAL service so that the target address and the bearer
 * token can change while the object is alive. The constructor copies the token and endpoint from
 * the options object and builds a channel. UpdateEndpoint tears that channel down and builds a new
 * one, while UpdateToken only replaces the stored string, which each later call reads when it
 * builds its metadata and request. Every RPC method first throws if no client exists and then
 * checks its required arguments. GenerateAsync turns failures into a response with IsSuccess
 * false, GenerateStreamAsync lets exceptions reach the enumerating caller, and GetMalInfoAsync and
 * ValidateTokenAsync log RPC errors and rethrow them.
 */
using Microsoft.Extensions.Logging;
using WelteLio.Grpc;
using Grpc.Core;
using Grpc.Net.Client;

namespace WelteLio.Shared.Services.MAL;

/// <summary>
/// Implementation of MAL gRPC client that supports dynamic token and endpoint updates.
/// This is useful for scenarios where the token is provided by users and can be changed.
/// </summary>
public class MalClientWithDynamicToken : IMalClient, IDisposable
{
    /// <summary>
    /// The same object the caller passed in; UpdateToken and UpdateEndpoint write the new values
    /// back into it, so other holders of these options see the change too.
    /// </summary>
    private readonly MalClientOptions _options;
    /// <summary>
    /// Optional; every log call goes through ?., so a null logger just turns logging off.
    /// </summary>
    private readonly ILogger<MalClient>? _logger;
    /// <summary>
    /// Null when the constructor had no endpoint, after UpdateEndpoint has shut the old channel and
    /// before the new one exists, and after Dispose.
    /// </summary>
    private GrpcChannel? _channel;
    /// <summary>
    /// Set and cleared together with _channel; each RPC method checks it first and throws
    /// InvalidOperationException while it is null.
    /// </summary>
    private MalServiceGrpc.MalServiceGrpcClient? _client;
    /// <summary>
    /// Read at call time by CreateMetadata and the request builders; an empty string means no
    /// authorization header is sent.
    /// </summary>
    private string _currentToken;
    /// <summary>
    /// UpdateEndpoint compares against this to skip needless rebuilds, and CreateChannel reads its
    /// scheme to choose TLS.
    /// </summary>
    private string _currentEndpoint;

    public MalClientOptions Options => _options;
    public string Endpoint => _currentEndpoint;

    public MalClientWithDynamicToken(MalClientOptions options, ILogger<MalClient>? logger = null)
    {
        _options = options;
        _logger = logger;
        // Null option values become empty strings, so later IsNullOrEmpty checks and the endpoint
        // comparison never see null.
        _currentToken = options.Token ?? string.Empty;
        _currentEndpoint = options.Endpoint ?? string.Empty;
        // With an empty endpoint, CreateChannel only logs, so the object is built but every RPC
        // throws until UpdateEndpoint supplies an address; an exception from a malformed address
        // escapes the constructor.
        CreateChannel();
    }

    /// <summary>
    /// Update the token used for authentication.
    /// </summary>
    /// <param name="newToken">The new token to use.</param>
    public void UpdateToken(string newToken)
    {
        // Rejects empty tokens, so this method can never switch off the authorization header; only
        // an empty token from the options at construction leaves it off.
        if (string.IsNullOrEmpty(newToken))
            throw new ArgumentException("Token cannot be null or empty", nameof(newToken));

        // No channel rebuild is needed because the token is read on each call. Calls that have
        // already built their metadata keep the old token.
        _currentToken = newToken;
        _options.Token = newToken;
        _logger?.LogInformation("Updated MAL client token");
    }

    /// <summary>
    /// Update the endpoint for the MAL gRPC service.
    /// </summary>
    /// <param name="newEndpoint">The new endpoint to use.</param>
    public void UpdateEndpoint(string newEndpoint)
    {
        if (string.IsNullOrEmpty(newEndpoint))
            throw new ArgumentException("Endpoint cannot be null or empty", nameof(newEndpoint));

        if (_currentEndpoint != newEndpoint)
        {
            // State is updated before the rebuild, so if CreateChannel throws, Endpoint and the
            // options already show the new address while _client is null.
            _currentEndpoint = newEndpoint;
            _options.Endpoint = newEndpoint;

            // Recreate channel with new endpoint
            if (_channel != null)
            {
                // Blocks the calling thread until the old channel shuts down. Any exception from
                // the shutdown is ignored so the replacement channel still gets built.
                var shutdownTask = _channel.ShutdownAsync();
                try
                {
                    shutdownTask.Wait();
                }
                catch
                {
                }
                // Cleared before CreateChannel so that, if it throws, later RPCs fail with
                // InvalidOperationException instead of using the shut-down channel.
                _channel = null;
                _client = null;
            }

            CreateChannel();
            _logger?.LogInformation("Updated MAL client endpoint to: {Endpoint}", newEndpoint);
        }
    }

    /// <summary>
    /// Update both endpoint and token.
    /// </summary>
    /// <param name="newEndpoint">The new endpoint to use.</param>
    /// <param name="newToken">The new token to use.</param>
    public void UpdateConnection(string newEndpoint, string newToken)
    {
        // The endpoint goes first: an empty endpoint throws before the token is touched, but an
        // empty token throws only after the endpoint has already been switched.
        UpdateEndpoint(newEndpoint);
        UpdateToken(newToken);
    }

    private void CreateChannel()
    {
        // Only the constructor can reach this with an empty endpoint, because UpdateEndpoint
        // rejects empty input. _channel and _client stay null.
        if (string.IsNullOrEmpty(_currentEndpoint))
        {
            _logger?.LogError("Cannot create MAL gRPC channel: Endpoint is not configured");
            return;
        }

        try
        {
            var useTls = _currentEndpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            var channelOptions = new GrpcChannelOptions
            {
                Credentials = useTls ? ChannelCredentials.SecureSsl : ChannelCredentials.Insecure,
            };

            // A malformed address makes ForAddress throw; the catch below logs it and rethrows to
            // the constructor or UpdateEndpoint.
            _channel = GrpcChannel.ForAddress(_currentEndpoint, channelOptions);
            _client = new MalServiceGrpc.MalServiceGrpcClient(_channel);
            _logger?.LogInformation("MAL gRPC client created for endpoint: {Endpoint} (TLS: {UseTls})", 
                _currentEndpoint, useTls);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to create MAL gRPC channel for endpoint: {Endpoint}", _currentEndpoint);
            throw;
        }
    }

    /// <summary>
    /// Built fresh for each call from the current token, so a call made after UpdateToken carries
    /// the new value.
    /// </summary>
    private Metadata CreateMetadata()
    {
        var metadata = new Metadata();
        // An empty token gives empty metadata; a token "abc" gives the header authorization:
        // Bearer abc.
        if (!string.IsNullOrEmpty(_currentToken))
        {
            metadata.Add("authorization", $"Bearer {_currentToken}");
        }
        return metadata;
    }

    /// <inheritdoc/>
    public async Task<GrpcGenerateResponse> GenerateAsync(
        string prompt,
        string userUid,
        string sessionId = "default",
        string? userFirstname = null,
        CancellationToken cancellationToken = default)
    {
        // Thrown before any argument check, so a missing endpoint outranks bad arguments.
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Prompt is checked before userUid, so a call missing both gets this response, with an
        // empty Result and no RPC made.
        if (string.IsNullOrEmpty(prompt))
        {
            _logger?.LogError("Prompt is required for text generation");
            return new GrpcGenerateResponse
            {
                Result = string.Empty,
                IsSuccess = false
            };
        }

        // Unlike the prompt case, Result carries a readable message.
        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for text generation");
            return new GrpcGenerateResponse
            {
                Result = "User UID is required",
                IsSuccess = false
            };
        }

        try
        {
            var metadata = CreateMetadata();

            _logger?.LogDebug("Calling MAL Generate with prompt length: {PromptLength}, userUid: {UserUid}", 
                prompt.Length, userUid);

            // The token is sent in the request body as well as in the header. sessionId travels as
            // TimelineId, and a null first name becomes empty because protobuf string fields
            // reject null.
            var request = new GrpcGenerateRequestWithToken
            {
                Token = _currentToken,
                Prompt = prompt,
                UserUid = userUid,
                TimelineId = sessionId, 
                UserFirstname = userFirstname ?? string.Empty
            };

            // A cancellation or server error that arrives as RpcException is caught below, and its
            // status detail becomes Result.
            var response = await _client.GenerateAsync(request, metadata, cancellationToken: cancellationToken);
            _logger?.LogDebug("MAL Generate response received, success: {IsSuccess}", response.IsSuccess);
            return response;
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL Generate: {StatusCode}", rpcEx.StatusCode);
            return new GrpcGenerateResponse
            {
                Result = rpcEx.Status.Detail,
                IsSuccess = false
            };
        }
        catch (Exception ex)
        {
            // Any other exception, including one thrown while building the request, comes back as
            // a failure response with its message as Result.
            _logger?.LogError(ex, "Error calling MAL Generate");
            return new GrpcGenerateResponse
            {
                Result = ex.Message,
                IsSuccess = false
            };
        }
    }

    /// <inheritdoc/>
    public async IAsyncEnumerable<GrpcGenerateStreamResponse> GenerateStreamAsync(
        string prompt,
        string userUid,
        string sessionId = "default",
        string? userFirstname = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // In an async iterator this throw happens at the caller's first MoveNextAsync, not when
        // GenerateStreamAsync is called.
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Missing prompt or userUid gives an empty sequence with no RPC. The caller sees the same
        // thing as a stream that produced no chunks; only the log tells them apart.
        if (string.IsNullOrEmpty(prompt))
        {
            _logger?.LogError("Prompt is required for streaming text generation");
            yield break;
        }

        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for streaming text generation");
            yield break;
        }

        // There is no catch in this method: RPC and transport errors, including cancellation,
        // reach the caller during enumeration, unlike in GenerateAsync.
        var metadata = CreateMetadata();
        AsyncServerStreamingCall<GrpcGenerateStreamResponse>? call = null;

        try
        {
            _logger?.LogDebug("Calling MAL GenerateStream with prompt length: {PromptLength}, userUid: {UserUid}", 
                prompt.Length, userUid);

            var request = new GrpcGenerateRequestWithToken
            {
                Token = _currentToken,
                Prompt = prompt,
                UserUid = userUid,
                TimelineId = sessionId,
                UserFirstname = userFirstname ?? string.Empty
            };

            // Starts the server-streaming call and returns its handle at once; chunks are read
            // below as they arrive.
            call = _client.GenerateStream(request, metadata, cancellationToken: cancellationToken);

            // Each chunk is yielded as it arrives, with its IsComplete and IsError flags passed
            // through unchanged. The loop ends when the server closes the stream, not when a chunk
            // reports IsComplete.
            await foreach (var response in call.ResponseStream.ReadAllAsync(cancellationToken))
            {
                _logger?.LogDebug("MAL GenerateStream chunk received, complete: {IsComplete}, error: {IsError}", 
                    response.IsComplete, response.IsError);
                yield return response;
            }

            _logger?.LogDebug("MAL GenerateStream completed");
        }
        finally
        {
            // Runs on normal completion, on an exception, and when the consumer stops enumerating
            // early. Disposing an unfinished call cancels it, so the server stream does not keep
            // running.
            call?.Dispose();
        }
    }

    /// <inheritdoc/>
    public async Task<GrpcMalInfoResponse> GetMalInfoAsync(
        CancellationToken cancellationToken = default)
    {
        // Only RpcException is logged here, and it is rethrown. Other exceptions reach the caller
        // without a log entry.
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcMalInfoRequest();

            var response = await _client.GetMalInfoAsync(request, metadata, cancellationToken: cancellationToken);
            return response;
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL GetMalInfo: {StatusCode}", rpcEx.StatusCode);
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task<GrpcTokenValidationResponse> ValidateTokenAsync(
        string token,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        try
        {
            var metadata = CreateMetadata();
            // The token to check goes in the request body, while the authorization header still
            // carries the stored _currentToken, if one is set.
            var request = new GrpcTokenValidationRequest { Token = token };

            var response = await _client.ValidateTokenAsync(request, metadata, cancellationToken: cancellationToken);
            return response;
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL ValidateToken: {StatusCode}", rpcEx.StatusCode);
            throw;
        }
    }

    /// <summary>
    /// Get chat history (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcChatHistoryResponse> GetChatHistoryAsync(
        string userUid,
        string sessionId = "default",
        CancellationToken cancellationToken = default)
    {
        // GetChatHistoryAsync does not validate userUid or sessionId; only the client guard runs.
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcChatHistoryRequest
            {
                Token = _currentToken,
                UserUid = userUid,
                SessionId = sessionId
            };

            _logger?.LogWarning("GetChatHistory is not yet implemented in MAL gRPC service");
            return new GrpcChatHistoryResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL GetChatHistory: {StatusCode}", rpcEx.StatusCode);
            return new GrpcChatHistoryResponse();
        }
    }

    /// <summary>
    /// Clear chat history (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcGenerateResponse> ClearChatHistoryAsync(
        string userUid,
        string sessionId = "default",
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcChatHistoryRequest
            {
                Token = _currentToken,
                UserUid = userUid,
                SessionId = sessionId
            };

            _logger?.LogWarning("ClearChatHistory is not yet implemented in MAL gRPC service");
            return new GrpcGenerateResponse
            {
                IsSuccess = false,
                Result = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL ClearChatHistory: {StatusCode}", rpcEx.StatusCode);
            return new GrpcGenerateResponse
            {
                Result = rpcEx.Status.Detail,
                IsSuccess = false
            };
        }
    }

    /// <summary>
    /// Create a new session (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcSessionResponse> CreateSessionAsync(
        string token,
        string userUid,
        string sessionId,
        string model = "",
        string name = "",
        Dictionary<string, string>? metadata = null,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // userUid is checked before sessionId, so a call missing both reports the user UID error.
        // Neither check throws.
        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for CreateSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "User UID is required"
            };
        }

        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for CreateSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "SessionId is required"
            };
        }

        try
        {
            var meta = CreateMetadata();
            var createSessionRequest = new GrpcCreateSessionRequest
            {
                Token = token,
                UserUid = userUid,
                SessionId = sessionId,
                Model = model,
                Name = name
            };

            // Add metadata
            if (metadata != null)
            {
                // Dictionary keys are unique, so each Add inserts a new entry into the request's
                // protobuf map.
                foreach (var kvp in metadata)
                {
                    createSessionRequest.Metadata.Add(kvp.Key, kvp.Value);
                }
            }

            _logger?.LogWarning("CreateSession is not yet implemented in MAL gRPC service");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL CreateSession: {StatusCode}", rpcEx.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = rpcEx.Status.Detail
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MAL CreateSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Get session information (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcSessionResponse> GetSessionAsync(
        string token,
        string sessionId,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Here an empty sessionId returns a failure response instead of throwing. The token
        // argument is not checked.
        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for GetSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "SessionId is required"
            };
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcGetSessionRequest
            {
                Token = token,
                SessionId = sessionId
            };

            _logger?.LogWarning("GetSession is not yet implemented in MAL gRPC service");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL GetSession: {StatusCode}", rpcEx.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = rpcEx.Status.Detail
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MAL GetSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// List sessions for a user (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcListSessionsResponse> ListSessionsAsync(
        string token,
        string userUid,
        bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Only userUid is required. activeOnly defaults to false, which the request field receives
        // as given.
        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for ListSessions");
            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = "User UID is required"
            };
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcListSessionsRequest
            {
                Token = token,
                UserUid = userUid,
                ActiveOnly = activeOnly
            };

            _logger?.LogWarning("ListSessions is not yet implemented in MAL gRPC service");
            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL ListSessions: {StatusCode}", rpcEx.StatusCode);
            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = rpcEx.Status.Detail
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MAL ListSessions");
            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// End a session (not yet implemented in MAL service).
    /// </summary>
    public async Task<GrpcSessionResponse> EndSessionAsync(
        string token,
        string sessionId,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Same guard as GetSessionAsync: an empty sessionId gives a failure response with
        // ErrorMessage set.
        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for EndSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "SessionId is required"
            };
        }

        try
        {
            var metadata = CreateMetadata();
            var request = new GrpcEndSessionRequest
            {
                Token = token,
                SessionId = sessionId
            };

            _logger?.LogWarning("EndSession is not yet implemented in MAL gRPC service");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException rpcEx)
        {
            _logger?.LogError(rpcEx, "RPC error calling MAL EndSession: {StatusCode}", rpcEx.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = rpcEx.Status.Detail
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MAL EndSession");
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Blocks until the channel shuts down and ignores any shutdown error. A second call finds
    /// _channel null and does nothing. Afterwards every RPC throws InvalidOperationException;
    /// UpdateEndpoint with a different address builds a new channel, but the same address is a
    /// no-op and the client stays closed.
    /// </summary>
    public void Dispose()
    {
        if (_channel != null)
        {
            _logger?.LogInformation("Disposing MAL gRPC channel");
            var shutdownTask = _channel.ShutdownAsync();
            try
            {
                shutdownTask.Wait();
            }
            catch
            {
            }
            _channel = null;
            _client = null;
        }
    }
}
