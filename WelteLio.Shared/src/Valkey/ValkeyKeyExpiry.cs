/*
 * Lets any IValkeyService set a key's expiry if it also implements IValkeyKeyExpiry, and adds that
 * ability to ValkeyService through ExpiringValkeyService, which uses the configured database.
 */
namespace WelteLio.Shared.Valkey;

using StackExchange.Redis;

using WelteLio.Shared.Services.Valkey;

using WelteLio.Shared.Configuration;

public static class ValkeyKeyExpiryExtensions
{
    /// <summary>
    /// A service without IValkeyKeyExpiry throws NotSupportedException instead of returning false.
    /// </summary>
    public static Task<bool> ExpireAsync(this IValkeyService valkey, string key, TimeSpan expiry) =>
        (valkey as IValkeyKeyExpiry)?.ExpireAsync(key, expiry)
        ?? throw new NotSupportedException($"{valkey.GetType().Name} can't set an expiry on a key; register it with AddServiceValkey");
}

/// <summary>The toolbox's <see cref="ValkeyService"/> with setting an expiry on a key.</summary>
public sealed class ExpiringValkeyService(IConnectionMultiplexer connection, ValkeyConfiguration configuration)
    : ValkeyService(connection, configuration), IValkeyKeyExpiry
{
    private readonly IDatabase _database = connection.GetDatabase(configuration.Database);

    /// <summary>
    /// A null, empty or whitespace key returns false without a call to the server.
    /// </summary>
    public Task<bool> ExpireAsync(string key, TimeSpan expiry) =>
        string.IsNullOrWhiteSpace(key)
            ? Task.FromResult(false)
            : _database.KeyExpireAsync(key, expiry);
}
