using System.CommandLine;
using System.CommandLine.Parsing;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;
using Logger = Bellemex.Toolbox.Logging.LogMessage;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>
/// Sets Sentinel up on a host: generates its intermediate CA key (which never leaves the host) and
/// emits the CSR to be signed by the root.
/// </summary>
public class SentinelInitCommand : BaseCommand
{
    /// <summary>
    /// The default binds to loopback only, so Sentinel is not reachable off the host unless --bind
    /// says so.
    /// </summary>
    private const string DefaultBind = "127.0.0.1:5385";

    /// <summary>How long to wait for Valkey to connect and to answer.</summary>
    private static readonly TimeSpan ValkeyCheckTimeout = TimeSpan.FromSeconds(3);

    /// <summary>How long to wait for the local Registry to mirror Sentinel from its upstream, before saying so.</summary>
    private static readonly TimeSpan MirrorTimeout = TimeSpan.FromMinutes(3);

    public SentinelInitCommand() : base("init",
        "Set Sentinel up on this host: its intermediate CA's key and the CSR to sign")
    {
        Option<string> bind = new("--bind") { Description =
            "The address Sentinel listens on (its private IP in production, never 0.0.0.0 by accident)"
        };
        bind.DefaultValueFactory = _ => DefaultBind;
        _bind = bind;
        Option<string[]> hosts = new("--host")
        {
            Description = "Sentinel's names, internal and external (repeat it); the first is the one the CLI uses",
            Arity = ArgumentArity.ZeroOrMore,
            AllowMultipleArgumentsPerToken = false
        };
        _hosts = hosts;
        Add(_hosts);
        Add(_bind);
        Add(new ValkeyEndpointOption());
    }

    private readonly Option<string> _bind;
    private readonly Option<string[]> _hosts;

    protected override async Task ExecuteAsync()
    {
        IStorageService storage = GetRequiredService<IStorageService>();

        string bind = ParseResult.GetValue(_bind)!;
        // Port 0 is rejected because Sentinel needs a fixed port that clients can be told about.
        if (!IPEndPoint.TryParse(bind, out IPEndPoint? endpoint) || endpoint.Port == 0)
            throw new UserErrorException($"--bind '{bind}' isn't an IP:port.");

        // The names Sentinel will be reached by: the --host values, or else its bind address
        // (localhost for a loopback address).
        List<string> hosts = (ParseResult.GetValue(_hosts) ?? [])
            .Select(h => h.Trim().ToLowerInvariant()).Where(h => h.Length > 0).Distinct().ToList();
        // Host names are trimmed, lower-cased and de-duplicated above, so one given as both "A"
        // and "a" counts once.
        if (hosts.Count == 0)
            hosts.Add(IPAddress.IsLoopback(endpoint.Address) ? "localhost" : endpoint.Address.ToString());

        // Sentinel keeps its state in Valkey: its own by default, or the one --valkey-endpoint names.
        (string valkeyHost, int valkeyPort)? valkey = ParseValkeyEndpoint(GetValue<string, ValkeyEndpointOption>());
        if (valkey is { } v)
            await EnsureValkeyAnswersAsync(v.valkeyHost, v.valkeyPort);
        else
            Logger.AsInfo("Sentinel runs a Valkey of its own (rootless Docker for the weltelio user: "
                          + "`weltelio host install-docker`, as root, if it isn't installed yet).");

        // Sentinel is a module: it is installed from the Registry, so this host needs that Registry
        // set up first.
        await EnsureSentinelInstalledAsync();

        string caDir = SentinelSetup.CaDirectory(storage);
        Directory.CreateDirectory(caDir);
        // Safe to run again: an existing key is reused, so the CSR stays valid for a root that may
        // already have signed it.
        string csr = await EnsureKeyAndCsrAsync(caDir);

        new SentinelSetup
        {
            Bind = bind, Hosts = hosts, ValkeyHost = valkey?.valkeyHost, ValkeyPort = valkey?.valkeyPort
        }.Save(storage);
        // The CA directory's parent goes to the weltelio user, which Sentinel runs as. Without
        // this, files written as root here could be unreadable to it.
        await storage.FixOwnershipAsync(Path.GetDirectoryName(caDir)!, "weltelio:weltelio", true);

        // The CSR copy is written to the current working directory, where the printed sign command
        // expects it.
        string csrPath = Path.GetFullPath("sentinel-intermediate.csr");
        await File.WriteAllTextAsync(csrPath, csr);

        Logger.AsSuccess($"Sentinel's intermediate CA key is at {Path.Combine(caDir, "intermediate.key")} "
                         + "(it never leaves this host).");
        Logger.AsInfo($"Sentinel will listen on {bind} as {string.Join(", ", hosts)}. Its CSR is at {csrPath}:");
        Console.WriteLine(csr);
        Logger.AsInfo("Sign it on the admin machine that holds the root bundle:");
        Logger.AsInfo($"  weltelio ca sign sentinel-intermediate.csr --bundle root-bundle.json "
                      + string.Join(" ", DomainsOf(hosts).Select(d => $"--domain {d}")));
        Logger.AsInfo("then bring intermediate-bundle.json here and run:");
        Logger.AsInfo("  weltelio sentinel activate intermediate-bundle.json");
    }

    /// <summary>
    /// Parses `--valkey-endpoint` into the host and port the CLI dials.
    /// Split on the LAST colon so a bracketed IPv6 host ( `[::1]:6379` ) keeps its own.
    /// </summary>
    internal static (string valkeyHost, int valkeyPort)? ParseValkeyEndpoint(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // Splitting on the last colon, "[::1]:6379" gives host "::1" and port 6379. A missing
        // host, missing port or non-numeric port is rejected.
        int colon = raw.LastIndexOf(':');
        if (colon <= 0 || colon == raw.Length - 1 || !int.TryParse(raw[(colon + 1)..], out int port))
            throw new UserErrorException(
                $"Invalid --valkey-endpoint '{raw}' - expected 'host:port', e.g. 127.0.0.1:6379.");
        return (raw[..colon].Trim('[', ']'), port);
    }

    /// <summary>
    /// Confirms a Valkey answers there (PING -> PONG) before Sentinel is configured to use it.
    /// </summary>
    internal static async Task EnsureValkeyAnswersAsync(string valkeyHost, int valkeyPort)
    {
        string failureMessage =
            $"Sentinel needs the Valkey at {valkeyHost}:{valkeyPort}, but none responded. Start it first (or leave out "
            + "--valkey-endpoint for Sentinel's own) - Sentinel is only ever configured to reach it over loopback.";
        try
        {
            using TcpClient client = new();
            Task connect = client.ConnectAsync(valkeyHost, valkeyPort);
            // The connect task is raced against a 3-second delay. A timeout or a failed connection
            // gives the same message as no answer.
            if (await Task.WhenAny(connect, Task.Delay(ValkeyCheckTimeout)) != connect || !client.Connected)
                throw new SystemErrorException(failureMessage);

            await using NetworkStream stream = client.GetStream();
            // A raw RESP inline PING. A reply starting with "+PONG" proves a Valkey-compatible
            // server is there, not just any open port.
            await stream.WriteAsync(Encoding.ASCII.GetBytes("PING\r\n"));

            byte[] buffer = new byte[64];
            Task<int> read = stream.ReadAsync(buffer).AsTask();
            // The read is also bounded, so a server that accepts connections but never replies
            // cannot hang init.
            if (await Task.WhenAny(read, Task.Delay(ValkeyCheckTimeout)) != read)
                throw new SystemErrorException(failureMessage);
            if (!Encoding.ASCII.GetString(buffer, 0, await read).StartsWith("+PONG",
                    StringComparison.OrdinalIgnoreCase))
                throw new SystemErrorException(failureMessage);
        }
        catch (SystemErrorException)
        {
            // Rethrown unchanged so that timeouts are not wrapped a second time by the catch-all
            // below.
            throw;
        }
        catch (Exception exception)
        {
            throw new SystemErrorException(failureMessage, exception);
        }

        Logger.AsSuccess($"Valkey is reachable at {valkeyHost}:{valkeyPort}.");
    }

    /// <summary>
    /// Installs Sentinel from the Registry, unless it is installed already.
    /// </summary>
    private async Task EnsureSentinelInstalledAsync()
    {
        // An installed sentinel module means no Registry is needed at all.
        if (GetRequiredService<IModuleManifestService>().GetModule("sentinel") is not null)
            return;

        if (string.IsNullOrWhiteSpace(GetRequiredService<ICliConfigService>().Load().RegistryUrl))
            throw new UserErrorException(
                "This host has no Registry to install Sentinel from: `weltelio registry init --upstream ...` "
                + "starts one here, `weltelio registry use <url> --token ...` uses one elsewhere.");

        await WaitForMirrorAsync();

        Logger.AsInfo("Installing sentinel ...");
        Module module = await GetRequiredService<IModuleService>().InstallModuleAsync("sentinel");
        Logger.AsSuccess($"Installed sentinel {module.Version}.");
    }

    /// <summary>
    /// A local Registry (`registry init --upstream`) mirrors its upstream and may not have Sentinel
    /// yet: wait until it has the release (or say why). Any other Registry is not waited for.
    /// </summary>
    private async Task WaitForMirrorAsync()
    {
        // Only the local Registry address is polled; any other URL is assumed to already hold the
        // release.
        if (GetRequiredService<ICliConfigService>().Load().RegistryUrl != "http://localhost:5384")
            return;

        IRegistryService registry = GetRequiredService<IRegistryService>();
        DateTimeOffset deadline = DateTimeOffset.UtcNow + MirrorTimeout;
        bool announced = false;
        // Polls every 3 seconds until the 3-minute deadline, and announces the wait once rather
        // than on every poll.
        while (await registry.GetModuleAsync("sentinel") is null)
        {
            if (DateTimeOffset.UtcNow > deadline)
                throw new UserErrorException(
                    $"The local Registry hasn't mirrored sentinel from its upstream within "
                    + $"{MirrorTimeout.TotalMinutes:F0} minutes - it mirrors only releases signed by a key it "
                    + "trusts (`weltelio service logs registry`). Run this again once it has.");
            if (!announced)
            {
                Logger.AsInfo("Waiting for the local Registry to mirror sentinel from its upstream ...");
                announced = true;
            }
            await Task.Delay(TimeSpan.FromSeconds(3));
        }
    }

    /// <summary>
    /// Returns the CSR, creating the intermediate key only when there is none yet - once the key is
    /// encrypted for Sentinel, the CSR the host wrote before is returned.
    /// </summary>
    private static async Task<string> EnsureKeyAndCsrAsync(string caDir)
    {
        string keyPath = Path.Combine(caDir, "intermediate.key");
        string keptCsrPath = Path.Combine(caDir, "sentinel-intermediate.csr");

        // The plain key is gone but a protected copy exists. A new key must not be made, because
        // the root may be signing the old CSR, so the kept CSR is reused.
        if (!File.Exists(keyPath) && ProtectedKeyFile.IsProtected(keyPath))
        {
            if (File.Exists(keptCsrPath))
                return await File.ReadAllTextAsync(keptCsrPath);
            throw new UserErrorException(
                $"The intermediate key at {keyPath} is encrypted for Sentinel already, and its CSR "
                + $"({keptCsrPath}) is gone: sign the CSR this host wrote before.");
        }

        RSA key;
        // An existing plain key is reloaded rather than replaced, so repeated runs produce a CSR
        // for the same public key.
        if (File.Exists(keyPath))
        {
            key = RSA.Create();
            key.ImportFromPem(await File.ReadAllTextAsync(keyPath));
        }
        else
        {
            key = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA").Item1;
            // Written readable by the owner only, because this is the CA private key.
            OwnerOnlyFile.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
        }

        string csr;
        using (key)
        {
            csr = new CertificateRequest("CN=WelteLio Sentinel CA", key, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1).CreateSigningRequestPem();
            await File.WriteAllTextAsync(Path.Combine(caDir, "intermediate.pub"), key.ExportSubjectPublicKeyInfoPem());
        }
        // The CSR is kept beside the key, for runs after the key has been protected.
        await File.WriteAllTextAsync(keptCsrPath, csr);
        return csr;
    }

    /// <summary>The domains of Sentinel's host names (IP addresses left out), or "internal" if there are none.</summary>
    public static IReadOnlyList<string> DomainsOf(IEnumerable<string> hosts)
    {
        // The first label is dropped, so "sentinel.corp.example" becomes "corp.example". A name
        // without an inner dot, like "localhost", is kept whole. IP addresses are skipped.
        List<string> domains = hosts.Where(h => !IPAddress.TryParse(h, out _))
            .Select(h => { int dot = h.IndexOf('.'); return dot > 0 && dot < h.Length - 1 ? h[(dot + 1)..] : h; })
            .Distinct().ToList();
        // "internal" is returned when every host is an IP, so the sign command still gets at least
        // one --domain.
        return domains.Count > 0 ? domains : ["internal"];
    }
}
