using System.Security.Cryptography;
using System.Text;

namespace WelteLio.Shared.Rest;

/// <summary>
/// Configuration options for REST API hosting with security and performance settings
/// </summary>
public class RestApiHostingOptions
{
    /// <summary>
    /// Holds the plain tokens as given. Only their hashes are compared when a request comes in.
    /// </summary>
    private List<string> _accessTokens;
    /// <summary>
    /// Lazily built from _accessTokens. It is null until the first GetAccessTokenHashes call, and
    /// set back to null whenever the tokens are reassigned.
    /// </summary>
    private HashSet<string> _accessTokenHashes;
    /// <summary>
    /// Gets or sets the rate limit value (default: 100 requests per minute)
    /// </summary>
    public int RateLimit { get; init; } = 100;
    /// <summary>
    /// Gets or sets the queue limit for rate limiting (default: 2 requests)
    /// </summary>
    public int QueueLimit { get; init; } = 2;
    /// <summary>
    /// Gets or sets the maximum allowed request body size in bytes (default: 1MB)
    /// </summary>
    public long MaxRequestBodySize { get; init; } = (1024 * 1024);
    /// <summary>
    /// Gets or sets the media type configuration for API responses
    /// </summary>
    public RestApiMediaType MediaType { get; init; } = new();
    /// <summary>
    /// Gets or sets whether token authentication is enabled (default: true)
    /// </summary>
    public bool IsTokenAuthenticationEnabled { get; init; } = true;
    /// <summary>
    /// Gets the list of valid access tokens (immutable)
    /// </summary>
    public IReadOnlyList<string> AccessTokens 
    { 
        // When nothing was assigned, this creates and keeps an empty list, so callers never get
        // null.
        get => _accessTokens ?? (_accessTokens = []);
        init
        {
            // Copies the incoming sequence, so later changes to the caller's collection do not
            // reach this list.
            _accessTokens = [.. value];
            // Dropping the cache makes the next GetAccessTokenHashes call hash the new tokens.
            _accessTokenHashes = null; // Invalidate cache
        }
    }
    /// <summary>
    /// Gets or computes the cached hash set of access tokens for O(1) lookup
    /// </summary>
    public IReadOnlyCollection<string> GetAccessTokenHashes()
    {
        if (_accessTokenHashes != null) return _accessTokenHashes;
        
        var hashes = new HashSet<string>();
        // If no tokens were set, the result is an empty set, and no bearer token will match.
        if (_accessTokens != null)
        {
            foreach (var token in _accessTokens)
            {
                // Duplicate tokens collapse into one entry.
                hashes.Add(ComputeTokenHash(token));
            }
        }
        // There is no lock here. Two threads calling this for the first time may both build the
        // set. The contents come out the same, and the last assignment stays.
        return _accessTokenHashes = hashes;
    }
    /// <summary>
    /// Validates the configuration options
    /// </summary>
    public void Validate()
    {
        if (RateLimit <= 0)
            throw new ArgumentException("RateLimit must be positive.", nameof(RateLimit));
        // Zero is allowed and means requests over the limit are rejected at once instead of
        // waiting.
        if (QueueLimit < 0)
            throw new ArgumentException("QueueLimit cannot be negative.", nameof(QueueLimit));
        if (MaxRequestBodySize <= 0)
            throw new ArgumentException("MaxRequestBodySize must be positive.", nameof(MaxRequestBodySize));
    }
    /// <summary>
    /// Computes SHA256 hash of a token
    /// </summary>
    public static string ComputeTokenHash(string token)
    {
        using var sha256 = SHA256.Create();
        var bytes = Encoding.UTF8.GetBytes(token);
        var hash = sha256.ComputeHash(bytes);
        // Gives 64 lowercase hex characters for the 32-byte digest. Stored hashes and request
        // hashes must both come from this method to compare equal.
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
}
