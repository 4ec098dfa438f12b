using System.Runtime.CompilerServices;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelteLio.Grpc;
using static WelteLio.Grpc.MalServiceGrpc;

namespace WelteLio.Shared.Services.MAL;

/// <summary>
/// gRPC client for communication with MAL service (Mal.Api C# service)
/// </summary>
public class MalClient : IMalClient, IDisposable
{
    /// <summary>
    /// _options is set once in the constructor. _channel and _client are set together in
    /// CreateChannel and cleared together in Dispose.
    /// </summary>
    private readonly MalClientOptions _options;
    private readonly ILogger<MalClient>? _logger;
    private GrpcChannel? _channel;
    private MalServiceGrpcClient? _client;

    /// <summary>
    /// Gets the client configuration options
    /// </summary>
    public MalClientOptions Options => _options;

    /// <summary>
    /// Gets the configured endpoint address
    /// </summary>
    public string Endpoint => _options.Endpoint;

    /// <summary>
    /// Creates a new MAL client instance
    /// </summary>
    /// <param name="options">Client configuration options</param>
    /// <param name="logger">Optional logger instance</param>
    public MalClient(IOptions<MalClientOptions> options, ILogger<MalClient>? logger = null)
    {
        // Options are read once. Later changes to the options source do not affect this instance
        // or its channel.
        _options = options.Value;
        _logger = logger;

        // Validate endpoint
        if (string.IsNullOrEmpty(_options.Endpoint))
        {
            // A missing endpoint fails at construction rather than on the first call.
            throw new ArgumentException("MalClient requires Endpoint to be configured", nameof(options));
        }

        // Create the channel
        CreateChannel();
    }

    /// <summary>
    /// Creates the gRPC channel to MAL service
    /// </summary>
    private void CreateChannel()
    {
        // The constructor has already rejected an empty endpoint, so this branch is reached only
        // if CreateChannel runs some other way. It leaves _client null, and then every public
        // method throws InvalidOperationException.
        if (string.IsNullOrEmpty(_options.Endpoint))
        {
            _logger?.LogError("Cannot create MAL gRPC channel: Endpoint is not configured");
            return;
        }

        try
        {
            // Configure channel options
            var channelOptions = new GrpcChannelOptions
            {
                Credentials = _options.Endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? ChannelCredentials.SecureSsl
                    : ChannelCredentials.Insecure
            };

            // ForAddress throws on an address it cannot parse. The rethrow below makes the
            // constructor fail instead of producing a client without a channel.
            _channel = GrpcChannel.ForAddress(_options.Endpoint, channelOptions);
            _client = new MalServiceGrpcClient(_channel);

            _logger?.LogInformation("MAL gRPC client created for endpoint: {Endpoint}", _options.Endpoint);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to create MAL gRPC channel for endpoint: {Endpoint}", _options.Endpoint);
            // The exception is rethrown after logging, so construction fails with the original
            // error.
            throw;
        }
    }

    /// <summary>
    /// Generates text using the MAL model
    /// </summary>
    /// <param name="prompt">The prompt to send to the model</param>
    /// <param name="userUid">The user's unique identifier (required)</param>
    /// <param name="sessionId">Session ID for conversation history (optional, defaults to "default")</param>
    /// <param name="userFirstname">User's first name for personalization (optional)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>The generated response</returns>
    public async Task<GrpcGenerateResponse> GenerateAsync(string prompt, string userUid, string sessionId = "default",
        string? userFirstname = null, CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        if (string.IsNullOrEmpty(prompt))
        {
            _logger?.LogError("Prompt is required for text generation");
            // An empty prompt yields an empty Result, while a missing UID yields a message.
            // Callers can rely only on IsSuccess to detect these cases.
            return new GrpcGenerateResponse { Result = string.Empty, IsSuccess = false };
        }

        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for text generation");
            return new GrpcGenerateResponse { Result = "User UID is required", IsSuccess = false };
        }

        // The token is sent twice: in the request body, as an empty string when unset because
        // protobuf string fields reject null, and in the authorization header, which is added only
        // when a token is set.
        try
        {
            // Create metadata with token (if configured)
            var headers = CreateMetadata();

            // Only the prompt length is logged, never the prompt text.
            _logger?.LogDebug("Calling MAL Generate with prompt length: {PromptLength}, userUid: {UserUid}", prompt.Length, userUid);

            // Call the MAL service with userUid included in request
            var response = await _client.GenerateAsync(
                new GrpcGenerateRequestWithToken
                {
                    Token = _options.Token ?? string.Empty,
                    Prompt = prompt,
                    UserUid = userUid,
                    TimelineId = sessionId,
                    UserFirstname = userFirstname ?? string.Empty
                },
                headers,
                cancellationToken: cancellationToken);

            // IsSuccess comes from the server and is returned unchanged.
            _logger?.LogDebug("MAL Generate response received, success: {IsSuccess}", response.IsSuccess);
            return response;
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL Generate: {StatusCode}", ex.StatusCode);
            // Every RpcException, including the Cancelled status that Grpc.Net.Client raises by
            // default when the token is cancelled, comes back as IsSuccess false with the status
            // detail in Result. It is not thrown.
            return new GrpcGenerateResponse { Result = ex.Status.Detail, IsSuccess = false };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error calling MAL Generate");
            // Any other failure is also returned rather than thrown, so GenerateAsync throws only
            // when the client is missing.
            return new GrpcGenerateResponse { Result = ex.Message, IsSuccess = false };
        }
    }

    /// <summary>
    /// Generates text using streaming from MAL model
    /// </summary>
    /// <param name="prompt">The prompt to send to the model</param>
    /// <param name="userUid">The user's unique identifier (required)</param>
    /// <param name="sessionId">Session ID for conversation history (optional, defaults to "default")</param>
    /// <param name="userFirstname">User's first name for personalization (optional)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Async enumerable of response chunks</returns>
    public async IAsyncEnumerable<GrpcGenerateStreamResponse> GenerateStreamAsync(string prompt, string userUid, string sessionId = "default",
        string? userFirstname = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // This method is an async iterator, so this throw and the checks below run on the first
        // MoveNextAsync, not when GenerateStreamAsync is called.
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // An empty prompt or user UID gives an empty sequence with no error item. Callers cannot
        // tell this apart from a stream the server ended at once, except through the log.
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

        var headers = CreateMetadata();

        _logger?.LogDebug("Calling MAL GenerateStream with prompt length: {PromptLength}, userUid: {UserUid}", prompt.Length, userUid);

        // The call is disposed when the loop ends, when the consumer stops early, or when an
        // exception escapes. The same token is passed to the call and to ReadAllAsync, so
        // cancelling it stops both the RPC and the read.
        using var call = _client.GenerateStream(
            new GrpcGenerateRequestWithToken
            {
                Token = _options.Token ?? string.Empty,
                Prompt = prompt,
                UserUid = userUid,
                TimelineId = sessionId,
                UserFirstname = userFirstname ?? string.Empty
            },
            headers,
            cancellationToken: cancellationToken);

        // C# does not allow yield return inside a try that has a catch, so RpcException from the
        // stream reaches the consumer directly. This differs from GenerateAsync, which turns it
        // into a failure response.
        await foreach (var response in call.ResponseStream.ReadAllAsync(cancellationToken))
        {
            _logger?.LogDebug("MAL GenerateStream chunk received, complete: {IsComplete}, error: {IsError}",
                response.IsComplete, response.IsError);
            // Chunks are passed on as received, including ones with IsError set. The loop ends
            // only when the server closes the stream; IsComplete does not stop it.
            yield return response;
        }

        _logger?.LogDebug("MAL GenerateStream completed");
    }

    /// <summary>
    /// Gets MAL model information
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Model information</returns>
    public async Task<GrpcMalInfoResponse> GetMalInfoAsync(CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Unlike GenerateAsync, this method logs and rethrows RpcException. Other exceptions
        // propagate without being logged.
        try
        {
            // Create metadata with token (if configured)
            var headers = CreateMetadata();

            // Call the MAL service
            var response = await _client.GetMalInfoAsync(
                new GrpcMalInfoRequest(),
                headers,
                cancellationToken: cancellationToken);

            return response;
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL GetMalInfo: {StatusCode}", ex.StatusCode);
            throw;
        }
    }

    /// <summary>
    /// Validates MAL service token
    /// </summary>
    /// <param name="token">Token to validate</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Token validation result</returns>
    public async Task<GrpcTokenValidationResponse> ValidateTokenAsync(string token, CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // Same error contract as GetMalInfoAsync. The token being checked goes in the body, while
        // the header carries the configured token.
        try
        {
            // Create metadata with token (if configured)
            var headers = CreateMetadata();

            // Call the MAL service
            var response = await _client.ValidateTokenAsync(
                new GrpcTokenValidationRequest { Token = token },
                headers,
                cancellationToken: cancellationToken);

            return response;
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL ValidateToken: {StatusCode}", ex.StatusCode);
            throw;
        }
    }

    /// <summary>
    /// Gets chat history for a user session
    /// </summary>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session identifier (defaults to "default")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Chat history response</returns>
    public async Task<GrpcChatHistoryResponse> GetChatHistoryAsync(string userUid, string sessionId = "default", CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // No RPC is made here. The result is always IsSuccess false with "Not implemented",
        // whatever the arguments.
        try
        {
            // Note: MAL service may not have GetChatHistory implemented yet
            _logger?.LogWarning("GetChatHistory is not yet implemented in MAL gRPC service");

            return new GrpcChatHistoryResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL GetChatHistory: {StatusCode}", ex.StatusCode);
            return new GrpcChatHistoryResponse();
        }
    }

    /// <summary>
    /// Clears chat history for a user session
    /// </summary>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session identifier (defaults to "default")</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Result of the clear operation</returns>
    public async Task<GrpcGenerateResponse> ClearChatHistoryAsync(string userUid, string sessionId = "default", CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        // No RPC is made. The request is built but not sent, so the result is always IsSuccess
        // false with "Not implemented" in Result.
        try
        {
            // Create metadata with token (if configured)
            var headers = CreateMetadata();

            var request = new GrpcChatHistoryRequest
            {
                Token = _options.Token ?? string.Empty,
                UserUid = userUid,
                SessionId = sessionId
            };

            // Note: MAL service may not have ClearChatHistory implemented yet
            _logger?.LogWarning("ClearChatHistory is not yet implemented in MAL gRPC service");

            return new GrpcGenerateResponse
            {
                IsSuccess = false,
                Result = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL ClearChatHistory: {StatusCode}", ex.StatusCode);
            return new GrpcGenerateResponse { Result = ex.Status.Detail, IsSuccess = false };
        }
    }

    /// <summary>
    /// Creates gRPC metadata with authentication token
    /// </summary>
    private Metadata CreateMetadata()
    {
        var metadata = new Metadata();
        // A null or empty token sends no authorization header at all, rather than an empty "Bearer
        // " value.
        if (!string.IsNullOrEmpty(_options.Token))
        {
            // gRPC metadata keys are lowercase. The value uses the "Bearer <token>" form.
            metadata.Add("authorization", $"Bearer {_options.Token}");
        }
        return metadata;
    }

    #region Session Management

    /// <summary>
    /// Creates a new chat session
    /// </summary>
    /// <param name="token">Authentication token</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session identifier</param>
    /// <param name="model">Model to use for this session</param>
    /// <param name="name">Session name/title</param>
    /// <param name="metadata">Additional metadata</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session response</returns>
    public async Task<GrpcSessionResponse> CreateSessionAsync(string token, string userUid, string sessionId, 
        string model = "", string name = "", Dictionary<string, string>? metadata = null, 
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for CreateSession");
            return new GrpcSessionResponse { IsSuccess = false, ErrorMessage = "User UID is required" };
        }

        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for CreateSession");
            return new GrpcSessionResponse { IsSuccess = false, ErrorMessage = "SessionId is required" };
        }

        // No RPC is made. After input validation, the result is always IsSuccess false with "Not
        // implemented".
        try
        {
            var headers = CreateMetadata();

            var request = new GrpcCreateSessionRequest
            {
                Token = token,
                UserUid = userUid,
                SessionId = sessionId,
                Model = model,
                Name = name
            };

            // Null metadata adds no entries. Keys come from a Dictionary, so they are unique when
            // copied into the protobuf map.
            if (metadata != null)
            {
                foreach (var kvp in metadata)
                {
                    request.Metadata.Add(kvp.Key, kvp.Value);
                }
            }

            // Note: MAL service CreateSession may not be implemented yet
            _logger?.LogWarning("CreateSession is not yet implemented in MAL gRPC service");

            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL CreateSession: {StatusCode}", ex.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Status.Detail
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
    /// Gets session details
    /// </summary>
    /// <param name="token">Authentication token</param>
    /// <param name="sessionId">Session identifier</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session response</returns>
    public async Task<GrpcSessionResponse> GetSessionAsync(string token, string sessionId, CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for GetSession");
            return new GrpcSessionResponse { IsSuccess = false, ErrorMessage = "SessionId is required" };
        }

        // After the sessionId check, the result is always "Not implemented", because the request
        // is not sent.
        try
        {
            var headers = CreateMetadata();

            var request = new GrpcGetSessionRequest
            {
                Token = token,
                SessionId = sessionId
            };

            // Note: MAL service GetSession may not be implemented yet
            _logger?.LogWarning("GetSession is not yet implemented in MAL gRPC service");

            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL GetSession: {StatusCode}", ex.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Status.Detail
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
    /// Lists all sessions for a user
    /// </summary>
    /// <param name="token">Authentication token</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="activeOnly">If true, only return active sessions</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List sessions response</returns>
    public async Task<GrpcListSessionsResponse> ListSessionsAsync(string token, string userUid, bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        if (string.IsNullOrEmpty(userUid))
        {
            _logger?.LogError("User UID is required for ListSessions");
            return new GrpcListSessionsResponse { IsSuccess = false, ErrorMessage = "User UID is required" };
        }

        // After the userUid check, the result is always "Not implemented". activeOnly has no
        // effect on the result.
        try
        {
            var headers = CreateMetadata();

            var request = new GrpcListSessionsRequest
            {
                Token = token,
                UserUid = userUid,
                ActiveOnly = activeOnly
            };

            // Note: MAL service ListSessions may not be implemented yet
            _logger?.LogWarning("ListSessions is not yet implemented in MAL gRPC service");

            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL ListSessions: {StatusCode}", ex.StatusCode);
            return new GrpcListSessionsResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Status.Detail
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
    /// Ends a session
    /// </summary>
    /// <param name="token">Authentication token</param>
    /// <param name="sessionId">Session identifier</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session response</returns>
    public async Task<GrpcSessionResponse> EndSessionAsync(string token, string sessionId, CancellationToken cancellationToken = default)
    {
        if (_client == null)
        {
            throw new InvalidOperationException("MAL gRPC client is not initialized. Check that Endpoint is configured.");
        }

        if (string.IsNullOrEmpty(sessionId))
        {
            _logger?.LogError("SessionId is required for EndSession");
            return new GrpcSessionResponse { IsSuccess = false, ErrorMessage = "SessionId is required" };
        }

        // After the sessionId check, the result is always "Not implemented".
        try
        {
            var headers = CreateMetadata();

            var request = new GrpcEndSessionRequest
            {
                Token = token,
                SessionId = sessionId
            };

            // Note: MAL service EndSession may not be implemented yet
            _logger?.LogWarning("EndSession is not yet implemented in MAL gRPC service");

            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = "Not implemented"
            };
        }
        catch (RpcException ex)
        {
            _logger?.LogError(ex, "RPC error calling MAL EndSession: {StatusCode}", ex.StatusCode);
            return new GrpcSessionResponse
            {
                IsSuccess = false,
                ErrorMessage = ex.Status.Detail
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

    #endregion

    #region IDisposable

    /// <summary>
    /// Releases resources used by the client
    /// </summary>
    public void Dispose()
    {
        if (_channel != null)
        {
            _logger?.LogInformation("Disposing MAL gRPC channel");
            // Blocks until the channel has shut down, so Dispose returns only after in-flight
            // calls on it have been torn down.
            var shutdownTask = _channel.ShutdownAsync();
            try
            {
                // Any exception from shutdown is swallowed, so Dispose never throws.
                shutdownTask.Wait();
            }
            catch
            {
                // Suppress any exceptions during disposal
            }
            // Clearing both fields makes a second Dispose a no-op. Every public method checks
            // _client first, so any use after Dispose throws InvalidOperationException instead of
            // touching a closed channel.
            _channel = null;
            _client = null;
        }
    }

    #endregion
}
