using Grpc.Core;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;
using WelteLio.Grpc;
using Bellemex.Toolbox.Configuration;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Grpc.Services;

/// <summary>
/// Provides token validation utilities for gRPC services.
/// Eliminates code duplication across service implementations that need
/// to validate tokens against the SentinelServer's TokenStore.
/// </summary>
public class TokenServiceHelper
{
    private readonly TokenStore _tokenStore;
    private readonly BellemexConfiguration _configuration;
    private readonly SentinelRegistrationService? _sentinelRegistrationService;
    private readonly ILogger? _logger;

    // ==================== INITIALIZATION ====================

    /// <summary>
    /// Initializes a new TokenServiceHelper.
    /// </summary>
    /// <param name="tokenStore">The token store to validate against.</param>
    /// <param name="configuration">The service configuration.</param>
    /// <param name="sentinelRegistrationService">Optional registration service for service ID.</param>
    /// <param name="logger">Optional logger for validation results.</param>
    public TokenServiceHelper(
        TokenStore tokenStore,
        BellemexConfiguration configuration,
        SentinelRegistrationService? sentinelRegistrationService = null,
        ILogger? logger = null)
    {
        _tokenStore = tokenStore;
        _configuration = configuration;
        _sentinelRegistrationService = sentinelRegistrationService;
        _logger = logger;
    }

    // ==================== TOKEN HASHING ====================

    /// <summary>
    /// Computes the SHA256 hash of a token for validation.
    /// </summary>
    /// <param name="token">The token to hash.</param>
    /// <returns>The lowercase hex string of the SHA256 hash.</returns>
    public static string ComputeTokenHash(string token)
    {
        // Produces 64 lowercase hex characters, two per byte of the 32-byte digest.
        using var sha256 = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(token);
        var hash = sha256.ComputeHash(bytes);
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    /// <summary>
    /// Gets all valid token hashes for validation.
    /// </summary>
    /// <returns>A HashSet of valid token hashes.</returns>
    private HashSet<string> GetValidTokenHashes()
    {
        // The set is rebuilt and every stored key rehashed on each call, so validation cost grows
        // with the number of stored tokens.
        var hashes = new HashSet<string>();
        var validTokens = _tokenStore.ValidTokens;
        
        // A null ValidTokens yields an empty set, so every token is then rejected.
        if (validTokens != null)
        {
            foreach (var kvp in validTokens)
            {
                // Only the keys are hashed; the values play no part in validation.
                hashes.Add(ComputeTokenHash(kvp.Key));
            }
        }
        
        return hashes;
    }

    // ==================== TOKEN VALIDATION ====================

    /// <summary>
    /// Validates a token against the SentinelServer's TokenStore.
    /// </summary>
    /// <param name="token">The token to validate (can be null or empty).</param>
    /// <returns>True if the token is valid, false otherwise.</returns>
    public bool ValidateToken(string token)
    {
        // Checked before hashing because UTF-8 encoding of a null string would throw.
        if (string.IsNullOrEmpty(token))
        {
            _logger?.LogDebug("Token validation failed: token is null or empty");
            return false;
        }

        try
        {
            var tokenHash = ComputeTokenHash(token);
            var isValid = GetValidTokenHashes().Contains(tokenHash);

            if (isValid)
            {
                _logger?.LogDebug("Token validation succeeded");
            }
            else
            {
                _logger?.LogDebug("Token validation failed: hash not found in valid tokens");
            }

            return isValid;
        }
        catch (Exception ex)
        {
            // Any failure while reading the store or hashing is logged and treated as an invalid
            // token, never rethrown.
            _logger?.LogError(ex, "Error during token validation");
            return false;
        }
    }

    // ==================== RESPONSE BUILDING ====================

    /// <summary>
    /// Creates a GrpcTokenValidationResponse for token validation RPCs.
    /// Eliminates the need to duplicate this logic in each service.
    /// </summary>
    /// <param name="request">The token validation request containing the token.</param>
    /// <returns>A Task containing the GrpcTokenValidationResponse.</returns>
    public Task<GrpcTokenValidationResponse> CreateTokenValidationResponseAsync(GrpcTokenValidationRequest request)
    {
        var response = new GrpcTokenValidationResponse
        {
            IsValid = false
        };

        // An empty token returns IsValid false with the service fields left unset.
        if (string.IsNullOrEmpty(request.Token))
        {
            return Task.FromResult(response);
        }

        // This path uses the store's IsTokenValid rather than the hash set used by ValidateToken.
        response.IsValid = _tokenStore.IsTokenValid(request.Token);

        if (response.IsValid)
        {
            // If the server also provides service info, include it in the response
            if (_sentinelRegistrationService?.ServiceId != null)
            {
                response.ServiceId = _sentinelRegistrationService.ServiceId;
                response.Host = Environment.MachineName;
                response.Port = _configuration.Get<GlobalConfiguration>().Port;
            }
        }

        return Task.FromResult(response);
    }

    /// <summary>
    /// Writes an error response to the stream.
    /// Generic method that works with any service's stream type.
    /// </summary>
    /// <typeparam name="TResponse">Response type of the stream.</typeparam>
    /// <param name="responseStream">The response stream to write to.</param>
    /// <param name="message">Error message to write.</param>
    /// <param name="statusCode">HTTP status code for the error.</param>
    /// <param name="responseFactory">Factory function to create response with error info.</param>
    public async Task WriteTokenErrorAsync<TResponse>(
        IServerStreamWriter<TResponse> responseStream,
        string message,
        int statusCode,
        Func<string, int, bool, TResponse> responseFactory)
    {
        // The message is wrapped as "Error: " plus text plus a newline, e.g. "Error: Token is
        // required\n", and the flag passed to the factory is always true.
        var response = responseFactory($"Error: {message}\n", statusCode, true);
        await responseStream.WriteAsync(response);
    }

    /// <summary>
    /// Validates a token and returns true if valid, or writes error to stream and returns false.
    /// </summary>
    /// <typeparam name="TResponse">Response type of the stream.</typeparam>
    /// <param name="responseStream">The response stream to write error to.</param>
    /// <param name="token">The token to validate.</param>
    /// <param name="statusCode">HTTP status code for the error.</param>
    /// <param name="responseFactory">Factory function to create response with error info.</param>
    /// <returns>True if token is valid, false if invalid (error already written).</returns>
    public async Task<bool> ValidateAndWriteErrorIfInvalidAsync<TResponse>(
        IServerStreamWriter<TResponse> responseStream,
        string token,
        int statusCode,
        Func<string, int, bool, TResponse> responseFactory)
    {
        // The message depends only on statusCode, not on which check failed. 401 gives "Invalid or
        // expired token" and any other code "Token is required", even for a present but invalid
        // token.
        if (string.IsNullOrEmpty(token) || !_tokenStore.IsTokenValid(token))
        {
            await WriteTokenErrorAsync(responseStream, 
                statusCode == 401 ? "Invalid or expired token" : "Token is required", 
                statusCode, 
                responseFactory);
            // The error is already on the stream, so the caller must stop writing its normal
            // response.
            return false;
        }
        return true;
    }

    /// <summary>
    /// Validates a token and, if valid, gets the service info for the token validation response.
    /// </summary>
    /// <param name="token">The token to validate.</param>
    /// <param name="serviceId">Output: The service ID.</param>
    /// <param name="host">Output: The host name.</param>
    /// <param name="port">Output: The port number.</param>
    /// <returns>True if the token is valid.</returns>
    public bool ValidateTokenAndGetResponseInfo(
        string token,
        out string serviceId,
        out string host,
        out int port)
    {
        // Outputs are defaulted first so they are always assigned. Empty strings and port 0 mean
        // no service info, which also happens for a valid token without a ServiceId.
        serviceId = string.Empty;
        host = string.Empty;
        port = 0;

        if (string.IsNullOrEmpty(token))
        {
            return false;
        }

        var isValid = _tokenStore.IsTokenValid(token);

        if (isValid)
        {
            if (_sentinelRegistrationService?.ServiceId != null)
            {
                serviceId = _sentinelRegistrationService.ServiceId;
                host = Environment.MachineName;
                port = _configuration.Get<GlobalConfiguration>().Port;
            }
        }

        return isValid;
    }
}
