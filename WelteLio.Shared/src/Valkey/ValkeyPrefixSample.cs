using StackExchange.Redis;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// What a bounded keyspace scan can say: one <see cref="ValkeyPrefixMemory"/> per key
/// prefix, and two totals that have to sit beside that breakdown.
/// </summary>
/// <remarks>
/// <para>
/// <c>Sampled</c> is how many keys the scan measured before its ceiling; <c>Prefixes</c> are
/// exact for exactly those keys. <c>TotalKeys</c> is <c>DBSIZE</c> of the scanned server,
/// where the breakdown is only as complete as the slice that was read, so a sample that
/// could not see everything says so.
/// </para>
/// </remarks>
public sealed record ValkeyPrefixSample(IReadOnlyList<ValkeyPrefixMemory> Prefixes, long Sampled, long TotalKeys)
{
    /// <summary>Ten thousand keys - enough for per-prefix figures; small enough for a bounded cost.</summary>
    public const int DefaultSize = 10_000;

    /// <summary>SCAN's COUNT is per STEP, not per call, so one step IS one network round trip.</summary>
    private const int PageSize = 500;

    /// <summary>
    /// Reads up to <paramref name="size"/> keys from the first server of the connection. <para>
    /// <c>SCAN</c>, never <c>KEYS</c>: on a server holding millions of keys, <c>KEYS</c>
    /// would stall every client - including this one. Call it inside your own timeout
    /// (<c>CancellationTokenSource.CancelAfter</c>).
    /// </para>
    /// </summary>
    /// <param name="admin">An <c>allowAdmin=true</c> connection to the server.</param>
    /// <param name="size">The most keys to visit; the rest stop being counted.</param>
    public static async Task<ValkeyPrefixSample> ReadAsync(IConnectionMultiplexer admin, int size = DefaultSize)
    {
        var server = admin.GetServers()
            .First();
        var database = admin.GetDatabase();
        // DBSIZE is read before the scan, so keys written during the scan are not in TotalKeys.
        var total = await server.DatabaseSizeAsync();
        var keys = new List<(string Name, long Bytes, bool Expiring)>();
        var page = new List<RedisKey>(PageSize);
        await foreach (var key in server.KeysAsync(pageSize: PageSize))
        {
            page.Add(key);
            // Checked before measuring, so the key just added is still measured after the break
            // and the sample stops at exactly size keys.
            if (keys.Count + page.Count >= size)
            {
                break;
            }
            // Measures a full page at a time, so at most PageSize MEMORY USAGE and PTTL calls are
            // in flight together.
            if (page.Count == PageSize)
            {
                keys.AddRange(await MeasureAsync(database, page));
                page.Clear();
            }
        }
        // Measures the partial last page, or the page cut short by the size limit; an empty page
        // adds nothing.
        keys.AddRange(await MeasureAsync(database, page));
        // Sampled counts only keys still present when measured, so it can be below size even when
        // the scan stopped at the ceiling.
        return new ValkeyPrefixSample(Summarize(keys), keys.Count, total);
    }

    private static async Task<IEnumerable<(string Name, long Bytes, bool Expiring)>> MeasureAsync(
        IDatabase database, IReadOnlyList<RedisKey> keys)
    {
        var sizes = await Task.WhenAll(keys.Select(async key =>
        {
            // A key that vanished before MEMORY USAGE returns null, and it is counted as zero
            // bytes here.
            var bytes = await database.ExecuteAsync("MEMORY", "USAGE", key);
            // PTTL is -1 for a key without expiry, which becomes a persistent key below.
            var ttl = (long)(await database.ExecuteAsync("PTTL", key))!;
            return (Name: key.ToString(), Bytes: bytes.IsNull ? 0L : (long)bytes, Ttl: ttl);
        }));
        // A key gone between SCAN and PTTL reports -2 and is left out of the sample.
        return sizes.Where(k => k.Ttl != -2)
            .Select(k => (k.Name, k.Bytes, k.Ttl >= 0));
    }

    /// <summary>Everything before the first <c>:</c>, or the whole key when there is none.</summary>
    public static string PrefixOf(string key)
    {
        var cut = key.IndexOf(':');
        // A leading colon does not count as a cut: ":x" stays whole, while "user:42:name" gives
        // "user".
        return cut > 0 ? key[..cut] : key;
    }

    /// <summary>Groups measured keys by prefix, largest first.</summary>
    internal static IReadOnlyList<ValkeyPrefixMemory> Summarize(IEnumerable<(string Name, long Bytes, bool Expiring)> keys) =>
        keys.GroupBy(k => PrefixOf(k.Name), StringComparer.Ordinal)
            .Select(g => new ValkeyPrefixMemory(
                Prefix: g.Key,
                Keys: g.LongCount(),
                Bytes: g.Sum(k => k.Bytes),
                WithoutExpiry: g.LongCount(k => !k.Expiring)))
            .OrderByDescending(p => p.Bytes)
            .ThenBy(p => p.Prefix, StringComparer.Ordinal)
            .ToList();
}
