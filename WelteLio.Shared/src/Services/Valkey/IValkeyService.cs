namespace WelteLio.Shared.Services.Valkey;

/// <summary>
/// Interface for Valkey cache interactions.
/// </summary>
public interface IValkeyService : IDisposable
{
    /// <summary>
    /// Sets a string value in cache with optional expiry.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <param name="value">Value to cache.</param>
    /// <param name="expiry">Optional time until cache expires.</param>
    /// <returns>True if the value was cached successfully, otherwise false.</returns>
    Task<bool> SetStringAsync(string key, string value, TimeSpan? expiry = null);

    /// <summary>
    /// Sets a string value only when the key doesn't exist yet.
    /// </summary>
    /// <returns>True if the value was set, false if the key already existed.</returns>
    Task<bool> SetStringIfNotExistsAsync(string key, string value, TimeSpan? expiry = null);

    /// <summary>
    /// Takes the lock on a resource for the given time.
    /// </summary>
    /// <returns>The token that releases or extends the lock, or null when another holder has it.</returns>
    Task<string?> AcquireLockAsync(string resource, TimeSpan expiry);

    /// <summary>
    /// Releases a lock taken with <see cref="AcquireLockAsync"/>, if the token still holds it.
    /// </summary>
    Task<bool> ReleaseLockAsync(string resource, string lockToken);

    /// <summary>
    /// Extends a lock taken with <see cref="AcquireLockAsync"/> to the given time from now, if the token still holds it.
    /// </summary>
    Task<bool> ExtendLockAsync(string resource, string lockToken, TimeSpan expiry);

    /// <summary>
    /// Gets a cached string value.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <returns>The cached value, or null if not found.</returns>
    Task<string?> GetStringAsync(string key);

    /// <summary>
    /// Removes a key from the cache.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <returns>True if the key was removed successfully, otherwise false.</returns>
    Task<bool> DeleteAsync(string key);

    /// <summary>
    /// Checks if a key exists in the cache.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <returns>True if the key exists, otherwise false.</returns>
    Task<bool> KeyExistsAsync(string key);

    /// <summary>
    /// Returns the time until expiration for a key.
    /// </summary>
    /// <param name="key">Cache key.</param>
    /// <returns>Time until expiration, or null if key doesn't exist or has no expiry.</returns>
    Task<TimeSpan?> GetKeyExpiryAsync(string key);

    /// <summary>
    /// Gets all keys matching a specific pattern.
    /// </summary>
    /// <param name="pattern">Search pattern (e.g., "dev*" for all keys starting with "dev").</param>
    /// <returns>List of matching keys.</returns>
    Task<List<string>> GetKeysByPatternAsync(string pattern);

    /// <summary>
    /// Adds a string value to the end of a list.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <param name="value">Value to add.</param>
    /// <returns>The length of the list after the push operation.</returns>
    Task<long> ListRightPushAsync(string key, string value);

    /// <summary>
    /// Gets all values in a list.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <returns>List of values.</returns>
    Task<List<string>> ListRangeAsync(string key);

    /// <summary>
    /// Gets a range of values from a list.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <param name="start">Start index (inclusive, zero-based).</param>
    /// <param name="stop">Stop index (inclusive, zero-based).</param>
    /// <returns>List of values in the specified range.</returns>
    Task<List<string>> ListRangeAsync(string key, long start, long stop);

    /// <summary>
    /// Gets the length of a list.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <returns>The length of the list.</returns>
    Task<long> ListLengthAsync(string key);

    /// <summary>
    /// Clears all values in a list.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <returns>True if the list was cleared successfully, otherwise false.</returns>
    Task<bool> ListClearAsync(string key);

    /// <summary>
    /// Trims a list to the specified range, keeping only the elements within the range and removing all others.
    /// </summary>
    /// <param name="key">List key.</param>
    /// <param name="start">Start index (inclusive, zero-based).</param>
    /// <param name="stop">Stop index (inclusive, zero-based).</param>
    /// <returns>True if the list was trimmed successfully, otherwise false.</returns>
    Task<bool> ListTrimAsync(string key, long start, long stop);
}
