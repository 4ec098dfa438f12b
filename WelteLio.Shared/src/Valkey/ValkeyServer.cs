using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Everything every host agrees on about the shared Valkey that the Sentinel runs for the whole
/// network: the pinned image, the files under its storage path, the accounts of the Sentinel
/// and of every client service, and what a client is told to connect with. Pure logic and no
/// container runtime.
/// </summary>
public static class ValkeyServer
{
    /// <summary>The pinned image, by tag and digest.</summary>
    public const string Image = "valkey/valkey:9.1.3-alpine@sha256:bf09d58e96d6b4524a15396b65b242bbe18beebbcc15a04d8ee75ddac62fae0b";

    /// <summary>Used when the host does not say otherwise.</summary>
    public const int DefaultPort = 6390;

    /// <summary>Used when 'valkey:maxMemory' is left out.</summary>
    public const string DefaultMaxMemory = "512mb";

    /// <summary>The name of the compose project and of the directory under the storage path.</summary>
    public const string ComposeProjectName = "valkey";

    /// <summary>
    /// Lower case only and at most 32 characters, so every prefix drops into an ACL line as one
    /// word; "billing_2" matches, "Billing" and "-x" do not.
    /// </summary>
    private static readonly Regex PrefixPattern = new("^[a-z0-9][a-z0-9_-]{0,31}$", RegexOptions.CultureInvariant);
    /// <summary>
    /// No leading zero, at most 13 digits and an optional unit in either case, so "0" and "0512mb"
    /// are refused before ContainerMemoryLimitMiB reads the value.
    /// </summary>
    private static readonly Regex MemoryPattern = new("^[1-9][0-9]{0,12}(b|kb|mb|gb|k|m|g)?$",
                                                      RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>The account only the Sentinel uses.</summary>
    public const string AdminUser = "weltelio-admin";

    /// <summary>What the Sentinel's own account may do: read every key, reach no channel, and
    /// run only the listed commands.</summary>
    public const string AdminRules =
        "%R~* resetchannels -@all +acl|load +acl|list +acl|log +info +ping +echo +scan +dbsize +memory|usage +pttl";

    /// <summary>The rules every service account has, beside its prefix and its channels: the
    /// whole command set minus the dangerous ones, the scripts, key scans, <c>SELECT</c> and the
    /// Pub/Sub and memory introspection; <c>INFO</c> stays.</summary>
    public const string ServiceRules =
        "+@all -@dangerous +info -scan -randomkey -@scripting " +
        "-pubsub|channels -pubsub|numsub -pubsub|numpat -pubsub|shardchannels -pubsub|shardnumsub " +
        "-dbsize -memory|stats -memory|doctor -select";

    /// <summary>The directory of this installation's Valkey under the storage path.</summary>
    public static string BaseDirectory(string storagePath) => Path.Combine(storagePath, ComposeProjectName);

    /// <summary>The saved data directory, mounted into the container.</summary>
    public static string DataDirectory(string storagePath) => Path.Combine(BaseDirectory(storagePath), "data");

    /// <summary>The directory holding the listening socket.</summary>
    public static string RunDirectory(string storagePath) => Path.Combine(BaseDirectory(storagePath), "run");

    /// <summary>The Valkey socket.</summary>
    public static string SocketPath(string storagePath) => Path.Combine(RunDirectory(storagePath), "valkey.sock");

    /// <summary>The access list file.</summary>
    public static string AclPath(string storagePath) => Path.Combine(DataDirectory(storagePath), "users.acl");

    /// <summary>The file holding the Sentinel's account password.</summary>
    public static string AdminPasswordPath(string storagePath) =>
        Path.Combine(BaseDirectory(storagePath), "admin-password");

    /// <summary>The compose environment.</summary>
    public static string EnvFilePath(string storagePath) => Path.Combine(BaseDirectory(storagePath), "compose.env");

    /// <summary>The Sentinel's account password: the saved one when there is one, otherwise a
    /// new one written for the owner only.</summary>
    public static string GetOrCreateAdminPassword(string storagePath)
    {
        // A saved password is kept, so the hash rendered into the access list stays the one the
        // Sentinel logs in with across restarts.
        var path = AdminPasswordPath(storagePath);
        if (File.Exists(path))
        {
            var existing = File.ReadAllText(path).Trim();
            // An empty or whitespace-only file counts as missing, and a new password overwrites
            // it.
            if (existing.Length > 0)
                return existing;
        }

        // The directory has to exist before the file can be written into it.
        OwnerOnlyFile.CreateDirectory(BaseDirectory(storagePath));

        // 256 bits, URL-safe, no padding.
        var password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
                          .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        OwnerOnlyFile.WriteAllText(path, password);
        return password;
    }

    /// <summary>The account of one service codename.</summary>
    public static string UserOf(string serviceId) => "urn:weltelio:service:" + Uri.EscapeDataString(serviceId);

    /// <summary>The codename behind an account, or null when the name is not one's.</summary>
    public static string? ServiceIdOf(string user) => user.StartsWith("urn:weltelio:service:", StringComparison.Ordinal)
        ? Uri.UnescapeDataString(user["urn:weltelio:service:".Length..])
        : null;

    /// <summary>What is wrong with the configured Valkey as it stands, or null when it could be
    /// set up.</summary>
    public static string? ConfigurationProblem(ValkeyServerConfiguration configuration)
    {
        // Checked first, so a bad address is reported before the other settings.
        if (!TryParseListen(configuration.Listen, out _, out var problem))
            return problem;
        // A missing size fails here as the empty string.
        if (!MemoryPattern.IsMatch(configuration.MaxMemory ?? ""))
            return "valkey:maxMemory '" + configuration.MaxMemory + "' is no size, e.g. 512mb or 2gb.";
        // Both ends are allowed: 5 and 3600 pass, 4 and 3601 fail.
        if (configuration.RefreshSeconds is < 5 or > 3600)
            return "valkey:refreshSeconds is between 5 and 3600.";
        return ClientsProblem(configuration.Clients);
    }

    /// <summary>What is wrong with the service prefixes as they stand, or null when the access
    /// list can be rendered with them: every key names a service type, every prefix is well
    /// formed, and no two services share a prefix.</summary>
    public static string? ClientsProblem(IReadOnlyDictionary<string, string> clients)
    {
        // A missing map counts as no clients, which is valid.
        foreach (var (type, prefix) in clients ?? new Dictionary<string, string>())
        {
            // Enum.TryParse also takes numbers such as "3", so digit keys are turned away as well,
            // and only named types are accepted.
            if (!Enum.TryParse<ServiceType>(type, true, out _) || int.TryParse(type, out _))
                return $"valkey:clients names '{type}', which is no service type " +
                       $"({string.Join(", ", Enum.GetNames<ServiceType>())}).";
            // The same pattern RenderAcl checks, so whatever passes here renders without throwing.
            if (string.IsNullOrEmpty(prefix) || !PrefixPattern.IsMatch(prefix))
                return $"valkey:clients gives {type} the prefix '{prefix}': lower-case letters, digits, '-' and '_' only, at most 32.";
        }

        // Prefixes are compared exactly; two types mapped to "cache" are both named in the
        // message.
        if (clients?.GroupBy(c => c.Value, StringComparer.Ordinal).FirstOrDefault(g => g.Count() > 1) is { } shared)
            return $"valkey:clients gives {string.Join(" and ", shared.Select(c => c.Key))} the same prefix '{shared.Key}'.";
        return null;
    }

    /// <summary>The services allowed onto that Valkey: every certified one whose type is one of
    /// the shared types, with its account name and the key prefix reserved for it. A service
    /// listed more than once is taken once.</summary>
    public static IReadOnlyList<ValkeyClientUser> Users(
        IEnumerable<CertifiedService> certified,
        IReadOnlyDictionary<string, string> clients)
    {
        // Service types are matched in any case, the way ClientsProblem reads them.
        var prefixes = new Dictionary<string, string>(clients ?? new Dictionary<string, string>(),
                                                      StringComparer.OrdinalIgnoreCase);
        // Services without an id are skipped, and the first of each id wins. Sorting by name keeps
        // the rendered list in the same order from one call to the next.
        return certified
            .Where(s => !string.IsNullOrWhiteSpace(s.Id) && prefixes.ContainsKey(s.Type))
            .DistinctBy(s => s.Id, StringComparer.Ordinal)
            .Select(s => new ValkeyClientUser(s.Id, s.Type, prefixes[s.Type]))
            .OrderBy(u => u.Name, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>The access list the shared Valkey loads: its own account that cannot log in,
    /// the Sentinel's account with its rules, and one account per service with the access that
    /// keeps it off every other service's keys and channels.</summary>
    public static string RenderAcl(string adminPassword, IEnumerable<ValkeyClientUser> users)
    {
        // Order matters: the default account is switched off and loses all rights before any named
        // account is listed.
        var acl = new StringBuilder();
        // Nobody can connect without naming an account.
        acl.AppendLine("user default off resetkeys resetchannels -@all");
        // Only the SHA-256 of the password goes into the file, written as lower-case hex after
        // '#'.
        acl.AppendLine($"user {AdminUser} on #{Convert.ToHexStringLower(
            SHA256.HashData(Encoding.UTF8.GetBytes(adminPassword)))} {AdminRules}");

        foreach (var user in users)
        {
            // A whitespace in the name or a bad prefix would split or widen the rule, so the whole
            // list is refused instead of being written wrong.
            if (!PrefixPattern.IsMatch(user.Prefix) || user.Name.Any(char.IsWhiteSpace))
                throw new ArgumentException($"No ACL rule for {user.Name} with the prefix '{user.Prefix}'.");
            // Keys and channels both have to begin with the prefix and a colon: "billing" reaches
            // "billing:x" but not "billingx".
            acl.AppendLine($"user {user.Name} on resetkeys resetchannels ~{user.Prefix}:* &{user.Prefix}:* {ServiceRules}");
        }

        return acl.ToString();
    }

    /// <summary>The dump the service saves.</summary>
    public static string DumpPath(string storagePath) => Path.Combine(DataDirectory(storagePath), "dump.rdb");

    /// <summary>The container's memory limit in MiB for a Valkey memory size: the size and half
    /// of it again, plus 64 MiB.</summary>
    public static long ContainerMemoryLimitMiB(string maxMemory)
    {
        // Parsed again here because the caller may pass an unchecked string. Units are read in
        // lower case.
        var match = Regex.Match(maxMemory.Trim().ToLowerInvariant(), "^([0-9]+)(b|kb|mb|gb|k|m|g)?$");
        if (!match.Success)
            throw new ArgumentException("'" + maxMemory + "' is no size.", nameof(maxMemory));

        // The short units count in powers of ten and the two-letter units in powers of 1024; with
        // no unit the number is bytes.
        long unit = match.Groups[2].Value switch
        {
            "k" => 1000L,
            "kb" => 1024L,
            "m" => 1_000_000L,
            "mb" => 1024L * 1024,
            "g" => 1_000_000_000L,
            "gb" => 1024L * 1024 * 1024,
            _ => 1L,
        };
        var bytes = long.Parse(match.Groups[1].Value) * unit;
        // Integer arithmetic: 512mb gives 536870912 + 268435456 bytes, that is 768 MiB, plus 64 =
        // 832.
        return (bytes + bytes / 2) / (1024 * 1024) + 64;
    }

    /// <summary>Reads the configured listen address: a private address with a port.</summary>
    public static bool TryParseListen(string? listen, out IPEndPoint endpoint, out string? problem)
    {
        // The out value is set even when parsing fails, as the language requires.
        endpoint = new IPEndPoint(IPAddress.None, 0);
        problem = null;
        if (string.IsNullOrWhiteSpace(listen))
        {
            problem = "valkey:listen is not set: give the host's private address and a port, e.g. 10.0.0.5:6390.";
            return false;
        }

        // Port 0 is refused because the listener needs a fixed port.
        if (!IPEndPoint.TryParse(listen.Trim(), out var parsed) || parsed.Port == 0)
        {
            problem = "valkey:listen '" + listen + "' is no address and port, e.g. 10.0.0.5:6390 or [fd00::5]:6390.";
            return false;
        }

        // The any-address is refused on its own with a clearer message than the public-address
        // check would give.
        if (parsed.Address.Equals(IPAddress.Any) || parsed.Address.Equals(IPAddress.IPv6Any))
        {
            problem = "valkey:listen '" + listen + "' is every address: give the host's private one.";
            return false;
        }

        if (!IsPrivate(parsed.Address))
        {
            problem = "valkey:listen '" + listen + "' is a public address: the shared Valkey listens on the private network only.";
            return false;
        }

        endpoint = parsed;
        return true;
    }

    /// <summary>Whether the address lies in one of the private networks.</summary>
    public static bool IsPrivate(IPAddress address)
    {
        if (address.IsIPv4MappedToIPv6)
            address = address.MapToIPv4();
        // Only networks of the same family are tried, so the byte arrays in InNetwork are always
        // the same length.
        return CaBuilder.PrivateNetworks.Any(n => n.Item1.AddressFamily == address.AddressFamily
                                                  && InNetwork(address, n.Item1, n.Item2));
    }

    private static bool InNetwork(IPAddress address, IPAddress network, IPAddress mask)
    {
        var addressBytes = address.GetAddressBytes();
        var networkBytes = network.GetAddressBytes();
        var maskBytes = mask.GetAddressBytes();
        for (var i = 0; i < addressBytes.Length; i++)
        {
            if ((addressBytes[i] & maskBytes[i]) != (networkBytes[i] & maskBytes[i]))
                return false;
        }

        return true;
    }

    /// <summary>What a client is told to connect with.</summary>
    public static ServiceEndpoint Endpoint(string host, int port)
    {
        // A bare IPv6 literal needs brackets before ":port"; names and IPv4 addresses are written
        // as they are.
        var bracketed = IPAddress.TryParse(host, out var address) && address.AddressFamily == AddressFamily.InterNetworkV6
            ? "[" + host + "]"
            : host;
        return new ServiceEndpoint
        {
            Type = ComposeProjectName,
            Endpoint = $"rediss://{bracketed}:{port}",
        };
    }

    /// <summary>The contents of the compose environment file.</summary>
    public static string EnvFile(string storagePath, string certificateDirectory, IPEndPoint listen, string maxMemory,
                                 string adminPassword)
    {
        // The same bracketing for the compose listen value, e.g. [fd00::5]:6390.
        var address = listen.AddressFamily == AddressFamily.InterNetworkV6
            ? $"[{listen.Address}]"
            : listen.Address.ToString();
        // Lines are joined with '\n' and end with a newline on every platform.
        return string.Join('\n',
                   $"VALKEY_LISTEN={address}:{listen.Port}",
                   "VALKEY_MAX_MEMORY=" + maxMemory,
                   $"VALKEY_MEM_LIMIT={ContainerMemoryLimitMiB(maxMemory)}m",
                   "VALKEY_ADMIN_PASSWORD=" + adminPassword,
                   "VALKEY_DATA_DIR=" + DataDirectory(storagePath),
                   "VALKEY_RUN_DIR=" + RunDirectory(storagePath),
                   "VALKEY_CERT_DIR=" + certificateDirectory) + "\n";
    }
}
