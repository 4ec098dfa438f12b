/*
 * Starts a real redis-server on a Unix socket inside a temporary storage folder, with the files
 * laid out at ValkeyServer's paths, and checks `valkey status` against it in text and JSON, along
 * with its messages for a wrong password and a stopped server. The constructor's order matters.
 * The config and service come first. The ACL file must exist before redis-server reads it with
 * --aclfile. The keys and the refused GET can only be sent once the socket has appeared. Dispose
 * kills the server before it removes the service and deletes the folder.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using WelteLio.Shared.Valkey;

namespace WelteLio.Tests;

/// <summary>
/// `valkey status` as root against Debian's redis-server (.ci/run installs it): module `valkey` is
/// installed by hand as `module install` leaves one, service `valkey` is created for it with a
/// configuration whose storage is this test's own folder, and redis-server listens on that storage's
/// socket with the access list Shared renders, the admin password, a service user and a few keys.
/// </summary>
[Collection(Name)]
[SupportedOSPlatform("linux")]
public sealed class ValkeyTests : IDisposable
{
    /// <summary>
    /// Serves as module name, service name and collection name, matching the CollectionDefinition
    /// below.
    /// </summary>
    private const string Name = "valkey";
    private const string Config = "/etc/weltelio/valkey.yaml";
    private const string Unit = "/etc/systemd/system/weltelio-valkey.service";
    /// <summary>
    /// Written to the admin password file; the status command signs in with whatever that file
    /// holds.
    /// </summary>
    private const string AdminPassword = "admin-password-of-the-test";
    /// <summary>
    /// Exists only in this test's edit of the ACL, for redis-cli to sign in as memory-1.
    /// </summary>
    private const string ServicePassword = "memory-1-password";

    private readonly Cli _cli = new();
    /// <summary>
    /// A fresh folder per test instance, deleted whole in Dispose, log and data included.
    /// </summary>
    private readonly string _storage = Directory.CreateTempSubdirectory("weltelio-valkey-").FullName;
    private readonly Process _server;
    /// <summary>
    /// The certificate's NotAfter in UTC, later compared with both the text and the JSON output.
    /// </summary>
    private readonly DateTime _certificateExpires;

    public ValkeyTests()
    {
        HostSetup.InstallModule(Name, "the shared Valkey", "valkey.sh", "#!/bin/sh\nwhile :; do sleep 1; done\n");
        // The storage path points at this test's folder; the clients map (Memory to memory, MAL to
        // mal) is what status later reports.
        File.WriteAllText(Config,
            $"storage:\n  path: {_storage}\nvalkey:\n  listen: 10.0.0.5:6390\n  maxMemory: 64mb\n  clients:\n    Memory: memory\n    MAL: mal\n");
        var (code, output, error) = _cli.Run("service", "create", Name, "--module", Name);
        Assert.True(code == 0, output + error);

        // The Valkey's files as the module leaves them: the admin password, its access list, and
        // compose.env naming the certificate's folder.
        Directory.CreateDirectory(ValkeyServer.DataDirectory(_storage));
        Directory.CreateDirectory(ValkeyServer.RunDirectory(_storage));
        File.WriteAllText(ValkeyServer.AdminPasswordPath(_storage), AdminPassword + "\n");
        var memory = new ValkeyClientUser("memory-1", "Memory", "memory");
        // Shared's ACL for the admin and memory-1, with a password spliced into memory-1's rule,
        // plus a seed user with every key, channel and command for setting up data.
        File.WriteAllText(ValkeyServer.AclPath(_storage),
            ValkeyServer.RenderAcl(AdminPassword, [memory])
                // Valkey's service users sign in with their certificate; redis-server's with a password.
                .Replace($"user {memory.Name} on ", $"user {memory.Name} on >{ServicePassword} ")
            + "user seed on >seed ~* &* +@all\n");
        var certificates = Path.Combine(_storage, "certs", "valkey");
        Directory.CreateDirectory(certificates);
        using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
        {
            // A self-signed P-256 certificate valid for 30 days, so its expiry time is known to
            // the test.
            using var certificate = new CertificateRequest("CN=valkey", key, HashAlgorithmName.SHA256)
                .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(30));
            File.WriteAllText(Path.Combine(certificates, "cert.crt"), certificate.ExportCertificatePem());
            _certificateExpires = certificate.NotAfter.ToUniversalTime();
        }
        // 64mb here matches the config and --maxmemory, so the expected "of 64 MB" holds whichever
        // source status reads.
        File.WriteAllText(ValkeyServer.EnvFilePath(_storage), $"VALKEY_MAX_MEMORY=64mb\nVALKEY_CERT_DIR={certificates}\n");

        var start = new ProcessStartInfo("redis-server");
        // --port 0 turns off TCP, leaving only the socket, readable by its owner alone; --save ""
        // turns off snapshots.
        foreach (var arg in new[]
                 {
                     "--port", "0", "--unixsocket", ValkeyServer.SocketPath(_storage), "--unixsocketperm", "700",
                     "--aclfile", ValkeyServer.AclPath(_storage), "--dir", ValkeyServer.DataDirectory(_storage),
                     "--save", "", "--maxmemory", "64mb", "--logfile", Path.Combine(_storage, "redis.log")
                 })
            start.ArgumentList.Add(arg);
        _server = Process.Start(start)!;
        var ready = Stopwatch.StartNew();
        // Polls up to 10 seconds for the socket; on timeout the commands below fail instead of the
        // wait.
        while (!File.Exists(ValkeyServer.SocketPath(_storage)) && ready.Elapsed < TimeSpan.FromSeconds(10))
            Thread.Sleep(50);

        // Three memory: keys with no expiry and one mal: key with a 600-second TTL give the
        // expected counts of 4 keys, "memory:3:3" and "mal:1:0".
        for (var i = 1; i <= 3; i++)
            Redis("seed", "seed", "SET", $"memory:chat:{i}", $"message {i}");
        Redis("seed", "seed", "SET", "mal:token", "abc", "EX", "600");
        // A refusal for ACL LOG: the Memory service reaches for MAL's key.
        Assert.Contains("NOPERM", Redis(memory.Name, ServicePassword, "GET", "mal:token"));
    }

    public void Dispose()
    {
        // AStoppedServerEndsInTheProgramsMessage has already shut the server down, so Kill runs
        // only when it is still running.
        if (!_server.HasExited) _server.Kill();
        _server.WaitForExit();
        _server.Dispose();
        Run("systemctl", "stop", "weltelio-valkey.service");
        Run("systemctl", "disable", "weltelio-valkey.service");
        File.Delete(Unit);
        // Unit + ".d" is the unit's drop-in directory.
        if (Directory.Exists(Unit + ".d")) Directory.Delete(Unit + ".d", true);
        File.Delete(Config);
        HostSetup.RemoveModule(Name);
        Directory.Delete(_storage, true);
        _cli.Dispose();
    }

    [Fact]
    public void StatusPrintsTheServersRoleMemoryClientsUsersAndPrefixes()
    {
        var (code, output, error) = _cli.Run("valkey", "status");

        Assert.True(code == 0, output + error);
        Assert.Matches(@"(?m)^Valkey \d+\.\d+\.\d+, master$", output);
        Assert.Matches(@"(?m)^  memory \d+ MB of 64 MB \(\d+ ?%\)$", output);
        Assert.Matches(@"(?m)^  [1-9]\d* client\(s\) connected$", output);
        Assert.Contains($"  certificate expires {_certificateExpires:yyyy-MM-dd HH:mm} UTC", output);
        // A count of 1 is memory-1 alone; the admin and seed users are not among the listed users.
        Assert.Contains("Users (1; from Sentinel and valkey:clients: MAL -> mal, Memory -> memory)", output);
        Assert.Matches(@"(?m)^  Memory +memory-1 +memory:\*$", output);
        // The refusal of the service, not of the admin's own handshake.
        Assert.Matches(@"(?m)^  service memory-1: key mal:token \(1x, ", output);
        Assert.DoesNotContain("weltelio-admin", output);
        // 4 = three memory keys plus one mal key.
        Assert.Contains("Memory per prefix (4 keys)", output);
        Assert.Matches(@"(?m)^  memory +3 key\(s\) +\d+ KB - 3 without an expiry", output);
        Assert.Matches(@"(?m)^  mal +1 key\(s\) +\d+ KB$", output);

        (code, output, error) = _cli.Run("valkey", "status", "-o", "json");

        Assert.True(code == 0, output + error);
        var json = JsonNode.Parse(output)!;
        Assert.Equal("master", (string?)json["status"]!["role"]);
        // 64mb is 64 × 1024 × 1024 = 67,108,864 bytes.
        Assert.Equal(64L * 1024 * 1024, (long)json["status"]!["maxMemory"]!);
        Assert.True((long)json["status"]!["usedMemory"]! > 0);
        Assert.True((long)json["status"]!["connectedClients"]! > 0);
        Assert.Contains(json["status"]!["users"]!.AsArray(),
            u => (string?)u!["serviceId"] == "memory-1" && (string?)u["prefix"] == "memory");
        Assert.Equal(4, (long)json["sample"]!["totalKeys"]!);
        // Each prefix becomes prefix:keys:withoutExpiry, so mal's single key has a TTL and
        // memory's three have none.
        Assert.Equal(new[] { "memory:3:3", "mal:1:0" }, json["sample"]!["prefixes"]!.AsArray()
            .Select(p => $"{p!["prefix"]}:{p["keys"]}:{p["withoutExpiry"]}"));
        // The one-second tolerance absorbs precision lost when the time is written and parsed
        // again.
        Assert.Equal(_certificateExpires, DateTime.Parse((string)json["certificateExpires"]!).ToUniversalTime(), TimeSpan.FromSeconds(1));
        Assert.Equal("mal", (string?)json["clients"]!["MAL"]);
    }

    [Fact]
    public void AWrongAdminPasswordEndsInTheProgramsMessage()
    {
        // Replacing the password makes the CLI's sign-in fail; the expected outcome is the
        // "doesn't answer" message.
        File.WriteAllText(ValkeyServer.AdminPasswordPath(_storage), "not-the-admin-password");

        var (code, output, error) = _cli.Run("valkey", "status");

        Assert.NotEqual(0, code);
        Assert.Contains($"The shared Valkey doesn't answer on {ValkeyServer.SocketPath(_storage)}.", output + error);
    }

    [Fact]
    public void AStoppedServerEndsInTheProgramsMessage()
    {
        // Shuts down through the seed user and waits up to 10 seconds; the expected message then
        // names the socket as missing.
        Redis("seed", "seed", "SHUTDOWN", "NOSAVE");
        _server.WaitForExit(10_000);

        var (code, output, error) = _cli.Run("valkey", "status");

        Assert.NotEqual(0, code);
        Assert.Contains($"The shared Valkey isn't running ({ValkeyServer.SocketPath(_storage)} is missing): " +
                        "`weltelio service start valkey`", output + error);
    }

    /// <summary>One command through redis-cli on the test's socket, as the given ACL user.</summary>
    private string Redis(string user, string password, params string[] command) =>
        Run("redis-cli", ["-s", ValkeyServer.SocketPath(_storage), "--user", user, "--pass", password, "--no-auth-warning", .. command]);

    private static string Run(string program, params string[] args)
    {
        var (_, output, error) = HostSetup.Run(program, args);
        // Joins stdout and stderr, so the constructor's NOPERM check sees redis-cli's reply on
        // either stream.
        return (output + error).Trim();
    }
}

/// <summary>The Valkey tests run alone: the service tests' `--all` would start the `valkey` service too.</summary>
[CollectionDefinition("valkey", DisableParallelization = true)]
public sealed class ValkeyTestsCollection;
