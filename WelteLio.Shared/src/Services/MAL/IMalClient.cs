using WelteLio.Grpc;

namespace WelteLio.Shared.Services.MAL;

/// <summary>
/// Interface for Model Abstraction Layer gRPC client
/// </summary>
public interface IMalClient
{
    /// <summary>
    /// MAL client options (non-generic)
    /// </summary>
    MalClientOptions Options { get; }

    /// <summary>
    /// MAL gRPC endpoint URL
    /// </summary>
    string Endpoint { get; }

    /// <summary>
    /// Generates a response using the MAL's configured model and provider
    /// </summary>
    /// <param name="prompt">The prompt to send</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session ID for context continuity</param>
    /// <param name="userFirstname">User's first name (optional)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Generate response</returns>
    Task<GrpcGenerateResponse> GenerateAsync(
        string prompt,
        string userUid,
        string sessionId = "default",
        string? userFirstname = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a streaming response using the MAL's configured model and provider
    /// </summary>
    /// <param name="prompt">The prompt to send</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session ID for context continuity</param>
    /// <param name="userFirstname">User's first name (optional)</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Async enumerable of generate stream responses</returns>
    IAsyncEnumerable<GrpcGenerateStreamResponse> GenerateStreamAsync(
        string prompt,
        string userUid,
        string sessionId = "default",
        string? userFirstname = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets MAL information including configured model and provider status
    /// </summary>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>MAL information</returns>
    Task<GrpcMalInfoResponse> GetMalInfoAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates a token with the MAL
    /// </summary>
    /// <param name="token">JWT token to validate</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Token validation response</returns>
    Task<GrpcTokenValidationResponse> ValidateTokenAsync(string token, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets chat history for a specific user and session
    /// </summary>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session ID for context continuity</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Chat history response</returns>
    Task<GrpcChatHistoryResponse> GetChatHistoryAsync(
        string userUid,
        string sessionId = "default",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears chat history for a specific user and session
    /// </summary>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session ID for context continuity</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Clear history response</returns>
    Task<GrpcGenerateResponse> ClearChatHistoryAsync(
        string userUid,
        string sessionId = "default",
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new chat session
    /// </summary>
    /// <param name="token">JWT token for authentication</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="sessionId">Session identifier</param>
    /// <param name="model">Model to use for this session (optional, uses default if empty)</param>
    /// <param name="name">Session name (optional)</param>
    /// <param name="metadata">Additional session metadata</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session creation response</returns>
    Task<GrpcSessionResponse> CreateSessionAsync(
        string token,
        string userUid,
        string sessionId,
        string model = "",
        string name = "",
        Dictionary<string, string>? metadata = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets session information
    /// </summary>
    /// <param name="token">JWT token for authentication</param>
    /// <param name="sessionId">Session identifier</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session information response</returns>
    Task<GrpcSessionResponse> GetSessionAsync(
        string token,
        string sessionId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists sessions for a user
    /// </summary>
    /// <param name="token">JWT token for authentication</param>
    /// <param name="userUid">User's unique identifier</param>
    /// <param name="activeOnly">Only return active sessions</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>List of sessions response</returns>
    Task<GrpcListSessionsResponse> ListSessionsAsync(
        string token,
        string userUid,
        bool activeOnly = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Ends a session
    /// </summary>
    /// <param name="token">JWT token for authentication</param>
    /// <param name="sessionId">Session identifier to end</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Session end response</returns>
    Task<GrpcSessionResponse> EndSessionAsync(
        string token,
        string sessionId,
        CancellationToken cancellationToken = default);
}
