/*
 * Reads a Valkey server's state over a management connection into one record: version, role,
 * memory, client count, ACL denial counters, users and recent refusals. AdminOptions builds
 * connection options for the server's Unix socket. ReadAsync runs INFO, ACL LIST and ACL LOG on a
 * connection and folds the replies into the record. ParseDenial turns each ACL LOG entry into a
 * denial.
 */
using System.Globalization;
using System.Net.Sockets;
using StackExchange.Redis;

namespace WelteLio.Shared.Valkey;

public sealed record ValkeyServerStatus(
    string Version,
    string Role,
    long UsedMemory,
    long MaxMemory,
    long ConnectedClients,
    long DeniedTlsCertificates,
    long DeniedKeys,
    long DeniedCommands,
    IReadOnlyList<ValkeyServerUser> Users,
    IReadOnlyList<ValkeyAclDenial> Denials
)
{
    /// <summary>A management connection over the server's Unix domain socket.</summary>
    public static ConfigurationOptions AdminOptions(string storagePath, string password) =>
        new()
        {
            EndPoints = { new UnixDomainSocketEndPoint(ValkeyServer.SocketPath(storagePath)) },
            User = "weltelio-admin",
            Password = password,
            AllowAdmin = true,
            AbortOnConnectFail = false,
            ConnectTimeout = 5000,
            SyncTimeout = 5000,
            // The handshake sends only what AdminRules allows, so its own refusals stay out of ACL LOG.
            CommandMap = CommandMap.Create(["CLIENT", "CONFIG", "CLUSTER", "SELECT", "SUBSCRIBE"], available: false),
            TieBreaker = "",
        };

    /// <summary>The server's state as the module sees it.</summary>
    public static async Task<ValkeyServerStatus> ReadAsync(IConnectionMultiplexer admin, int denials = 20)
    {
        // Only the first server is read; First throws if the multiplexer reports none.
        var server = admin.GetServers().First();
        var database = admin.GetDatabase();
        // INFO replies in sections, so they are flattened first; DistinctBy keeps the first
        // occurrence of a key, which stops ToDictionary throwing on a name repeated across
        // sections.
        var info = (await server.InfoAsync())
            .SelectMany(g => g)
            .DistinctBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);

        // The live ACL — as the server reports it, not as the binary intended it.
        var list = (RedisResult[]?)await database.ExecuteAsync("ACL", "LIST");
        // OfType drops any null that Parse returns, so unreadable ACL lines are skipped rather
        // than failing the read.
        List<ValkeyServerUser> users = [.. list!
            .Select(u => ValkeyServerUser.Parse(u.ToString() ?? ""))
            .OfType<ValkeyServerUser>()];

        // What it has refused — counted, and worded.
        var log = (RedisResult[]?)await database.ExecuteAsync("ACL", "LOG", denials.ToString());

        // Version tries valkey_version, then redis_version, and shows "?" when neither is
        // reported.
        return new ValkeyServerStatus(
            Version: info.GetValueOrDefault("valkey_version") ?? info.GetValueOrDefault("redis_version") ?? "?",
            Role: info.GetValueOrDefault("role") ?? "?",
            UsedMemory: Number("used_memory"),
            MaxMemory: Number("maxmemory"),
            ConnectedClients: Number("connected_clients"),
            DeniedTlsCertificates: Number("acl_access_denied_tls_cert"),
            DeniedKeys: Number("acl_access_denied_key"),
            DeniedCommands: Number("acl_access_denied_cmd"),
            Users: users,
            Denials: [.. log!.Select(ParseDenial)]);

        // A missing or non-numeric field reads as 0; for example, used_memory "1048576" gives
        // 1048576, while an absent key gives 0.
        long Number(string key) => info.TryGetValue(key, out var value) && long.TryParse(value, out var number)
            ? number
            : 0;
    }

    internal static ValkeyAclDenial ParseDenial(RedisResult entry)
    {
        // An ACL LOG entry is a flat name/value list, turned here into a lookup by field name.
        var fields = entry.ToDictionary();
        string Text(string key) => fields.TryGetValue(key, out var value) ? value.ToString() ?? "" : "";

        // age-seconds is parsed with the invariant culture so a value such as "1.5" keeps its
        // decimal point under any locale; unparseable numbers become 0.
        return new ValkeyAclDenial(
            User: Text("username"),
            Reason: Text("reason"),
            Object: Text("object"),
            Count: long.TryParse(Text("count"), out var count) ? count : 0,
            AgeSeconds: double.TryParse(Text("age-seconds"), CultureInfo.InvariantCulture, out var age) ? age : 0);
    }

    /// <summary>The share of the configured maximum that is in use.</summary>
    public double MemoryShare => MaxMemory > 0 ? (double)UsedMemory / MaxMemory : 0;
}

public sealed record ValkeyPrefixMemory(string Prefix, long Keys, long Bytes, long WithoutExpiry);
