/*
 * Wraps a gRPC client so that each server-streaming call carries a Sentinel service token.
 * GetValidTokenAsync reuses a cached token until its expiry, and otherwise requests and caches a
 * new one. ExecuteStreamingCallAsync builds each request from that token and streams the
 * responses. When the first response reports a rejected token, it clears the cache and tries
 * again. Derived classes decide how error and completion responses are recognised and build the
 * error responses, which are yielded instead of thrown.
 */
using Grpc.Core;
using Grpc.Net.Client;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
using System.Runtime.CompilerServices;

namespace WelteLio.Shared.Grpc.Clients;



    /// <summary>
    /// Base class for gRPC clients with Sentinel token management
    /// </summary>
    public abstract class TokenManagedClientBase<TClient, TRequest, TResponse> : GrpcClientBase 
        where TClient : class
    {
        /// <summary>
        /// Counts token rejections, not extra attempts, so a stream makes at most two attempts in
        /// total.
        /// </summary>
        protected const int MaxTokenRetries = 2;
        protected TClient _client;
        /// <summary>
        /// Null or empty means no cached token, and it is always cleared together with
        /// _tokenExpiry.
        /// </summary>
        private string _currentToken;
        private DateTimeOffset _tokenExpiry = DateTimeOffset.MinValue;
        
        // Derived classes must implement these
        protected abstract bool IsErrorResponse(TResponse response);
        protected abstract string GetResponseData(TResponse response);
        protected abstract TResponse CreateTokenRejectionError();
        protected abstract TResponse CreateTokenObtainError();
        protected abstract TResponse CreateMaxRetriesError();
        protected abstract bool IsRequestComplete(TResponse response);
        
        // Token configuration (can be overridden)
        protected virtual IReadOnlyList<string> RequiredCapabilities => Array.Empty<string>();
        /// <summary>
        /// Sent as the requested lifetime only; the cache expires at the ExpiresAt value returned
        /// with the token.
        /// </summary>
        protected virtual TimeSpan TokenExpiration => TimeSpan.FromHours(1);
        
        protected TokenManagedClientBase(string address, ISentinelClient? sentinelClient = null, GrpcClientOptions? options = null)
            : base(address, sentinelClient, options)
        {
        }
        
        protected TokenManagedClientBase(GrpcChannel channel, ISentinelClient? sentinelClient = null, GrpcClientOptions? options = null)
            : base(channel, sentinelClient, options)
        {
        }
        
        /// <summary>
        /// Derived classes must assign _client before this is read, or it throws.
        /// </summary>
        public TClient Client => _client ?? throw new InvalidOperationException("Client not initialized");
        
        /// <summary>
        /// Get or request a valid token from Sentinel
        /// </summary>
        protected async Task<string?> GetValidTokenAsync(CancellationToken cancellationToken)
        {
            // Check if current token is still valid
            if (!string.IsNullOrEmpty(_currentToken) && DateTimeOffset.UtcNow < _tokenExpiry)
            {
                // The cached token is reused while the current UTC time is before its expiry.
                return _currentToken;
            }
            
            // Request new token from Sentinel
            if (_sentinelClient != null && !string.IsNullOrEmpty(ServiceId))
            {
                // A token can only be requested when both a sentinel client and a non-empty
                // ServiceId exist; otherwise null is returned.
                try
                {
                    // An empty capability list is sent as null rather than as an empty list.
                    var token = await _sentinelClient.RequestServiceTokenAsync(
                        ServiceId,
                        RequiredCapabilities.Count > 0 ? new List<string>(RequiredCapabilities) : null,
                        TokenExpiration,
                        cancellationToken);
                    
                    // The cache is updated only for a non-null token marked valid; otherwise it
                    // stays unchanged and null is returned.
                    if (token != null && token.IsValid)
                    {
                        _currentToken = token.TokenValue;
                        _tokenExpiry = token.ExpiresAt;
                        return _currentToken;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are written to standard error and swallowed, so the caller sees
                    // null and yields the obtain-error response.
                    Console.Error.WriteLine($"Error getting token: {ex.Message}");
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Check if response indicates token rejection
        /// </summary>
        protected bool IsTokenRejectionError(TResponse response)
        {
            if (IsErrorResponse(response) && !string.IsNullOrEmpty(GetResponseData(response)))
            {
                // Lowercasing makes the match case-insensitive. For example, "Token expired"
                // counts as a rejection, while "invalid input" does not, because it lacks "token".
                var data = GetResponseData(response).ToLower();
                return data.Contains("token") && 
                       (data.Contains("invalid") || data.Contains("expired") || data.Contains("required"));
            }
            return false;
        }
        
        /// <summary>
        /// Invalidate current token (call on rejection)
        /// </summary>
        protected void InvalidateToken()
        {
            // Resetting both fields forces the next GetValidTokenAsync call to request a fresh
            // token.
            _currentToken = null;
            _tokenExpiry = DateTimeOffset.MinValue;
        }
        
        /// <summary>
        /// Execute streaming request with automatic token refresh
        /// </summary>
        protected async IAsyncEnumerable<TResponse> ExecuteStreamingCallAsync(
            Func<string, TRequest> requestFactory,
            Func<TRequest, CallOptions, AsyncServerStreamingCall<TResponse>> callFactory,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // Trace: the first attempt is rejected, so retryCount becomes 1 and a retry follows.
            // If the second attempt is also rejected, retryCount becomes 2, the loop stops and the
            // max-retries error is yielded.
            int retryCount = 0;
            bool shouldRetry;
            
            do
            {
                shouldRetry = false;
                
                // Get valid token for this attempt
                string? validToken = await GetValidTokenAsync(cancellationToken);
                
                if (string.IsNullOrEmpty(validToken))
                {
                    // No server call is made; the stream yields this single error and ends.
                    yield return CreateTokenObtainError();
                    yield break;
                }
                
                // The request is rebuilt on each attempt, so a retry carries the newly obtained
                // token.
                var request = requestFactory(validToken);
                
                // Start streaming call
                using var call = callFactory(request, new CallOptions(cancellationToken: cancellationToken));
                
                bool firstResponse = true;
                
                await foreach (var response in call.ResponseStream.ReadAllAsync(cancellationToken))
                {
                    // Check for token rejection on first response
                    if (firstResponse && IsTokenRejectionError(response))
                    {
                        // The rejecting response is not yielded to the caller. Only the first
                        // response of each attempt is checked.
                        InvalidateToken();
                        shouldRetry = true;
                        retryCount++;
                        firstResponse = false;
                        continue;
                    }
                    
                    firstResponse = false;
                    yield return response;
                    
                    // No retry once the request has completed
                    if (IsRequestComplete(response))
                    {
                        // A completed request cancels any retry scheduled earlier in the same
                        // attempt.
                        shouldRetry = false;
                    }
                }
                
            } while (shouldRetry && retryCount < MaxTokenRetries);
            
            // Max retries exceeded
            if (retryCount >= MaxTokenRetries)
            {
                // This is yielded after any responses already passed to the caller.
                yield return CreateMaxRetriesError();
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The client is disposed only if it implements IDisposable, and any errors are
                    // ignored so that base disposal still runs.
                    if (_client is IDisposable disposableClient)
                    {
                        disposableClient.Dispose();
                    }
                }
                catch
                {
                    // Ignore disposal errors
                }
            }
            
            base.Dispose(disposing);
        }
    }
