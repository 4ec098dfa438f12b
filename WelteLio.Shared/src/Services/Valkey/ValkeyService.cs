/*
 * Implements key/value, list, key-scan and distributed-lock operations by passing each call to
 * StackExchange.Redis on one database chosen at construction. Locks live under keys with the lock:
 * prefix and are owned by a random token. AcquireLockAsync hands out that token, and
 * ReleaseLockAsync and ExtendLockAsync act only when given the same token back.
 */
using StackExchange.Redis;
using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Services.Valkey;

/// <summary>
/// <see cref="IValkeyService"/> over one StackExchange.Redis connection, on the database of the
/// <c>valkey:</c> configuration. Disposing it closes the connection.
/// </summary>
public class ValkeyService : IValkeyService
{
    private const string LockPrefix = "lock:";

    private readonly IConnectionMultiplexer _connection;
    private readonly IDatabase _database;

    public ValkeyService(IConnectionMultiplexer connection, ValkeyConfiguration configuration)
    {
        _connection = connection;
        // The same database number is the one scanned in GetKeysByPatternAsync, through
        // _database.Database.
        _database = connection.GetDatabase(configuration.Database);
    }

    public Task<bool> SetStringAsync(string key, string value, TimeSpan? expiry = null) =>
        _database.StringSetAsync(key, value, expiry);

    public Task<bool> SetStringIfNotExistsAsync(string key, string value, TimeSpan? expiry = null) =>
        _database.StringSetAsync(key, value, expiry, When.NotExists);

    public async Task<string?> AcquireLockAsync(string resource, TimeSpan expiry)
    {
        // A fresh 32-hex-digit token for each attempt, so one holder cannot release or extend
        // another holder's lock.
        var token = Guid.NewGuid().ToString("N");
        // Null when the lock key already exists, that is, while someone else holds the lock.
        return await _database.LockTakeAsync(LockPrefix + resource, token, expiry) ? token : null;
    }

    public Task<bool> ReleaseLockAsync(string resource, string lockToken) =>
        _database.LockReleaseAsync(LockPrefix + resource, lockToken);

    public Task<bool> ExtendLockAsync(string resource, string lockToken, TimeSpan expiry) =>
        _database.LockExtendAsync(LockPrefix + resource, lockToken, expiry);

    /// <summary>
    /// A missing key gives null through RedisValue's conversion to string.
    /// </summary>
    public async Task<string?> GetStringAsync(string key) => await _database.StringGetAsync(key);

    public Task<bool> DeleteAsync(string key) => _database.KeyDeleteAsync(key);

    public Task<bool> KeyExistsAsync(string key) => _database.KeyExistsAsync(key);

    public Task<TimeSpan?> GetKeyExpiryAsync(string key) => _database.KeyTimeToLiveAsync(key);

    public async Task<List<string>> GetKeysByPatternAsync(string pattern)
    {
        // SCAN on every primary, so the server is never blocked as with KEYS.
        var keys = new List<string>();
        // Replicas hold copies of their primary's keys, so only connected primaries are scanned;
        // keys on a disconnected primary are left out.
        foreach (var server in _connection.GetServers().Where(s => s.IsConnected && !s.IsReplica))
        {
            await foreach (var key in server.KeysAsync(_database.Database, pattern))
            {
                keys.Add(key.ToString());
            }
        }
        return keys;
    }

    public Task<long> ListRightPushAsync(string key, string value) => _database.ListRightPushAsync(key, value);

    /// <summary>
    /// 0 to -1 spans the whole list, since negative indexes count from the end.
    /// </summary>
    public Task<List<string>> ListRangeAsync(string key) => ListRangeAsync(key, 0, -1);

    public async Task<List<string>> ListRangeAsync(string key, long start, long stop) =>
        (await _database.ListRangeAsync(key, start, stop)).Select(v => v.ToString()).ToList();

    public Task<long> ListLengthAsync(string key) => _database.ListLengthAsync(key);

    /// <summary>
    /// Clearing a list deletes its key; the result is false when the key did not exist.
    /// </summary>
    public Task<bool> ListClearAsync(string key) => _database.KeyDeleteAsync(key);

    public async Task<bool> ListTrimAsync(string key, long start, long stop)
    {
        await _database.ListTrimAsync(key, start, stop);
        // LTRIM gives no useful answer, so success is reported whenever the call completes.
        return true;
    }

    public void Dispose()
    {
        _connection.Dispose();
        GC.SuppressFinalize(this);
    }
}
