/*
 * Sets up a host for `sentinel init` and `sentinel activate` and runs both end to end through the
 * CLI. The fixture is built once for the class. It publishes a signed Sentinel module into an
 * https Registry of the test, starts redis-server on a free loopback port and makes
 * sentinel.internal resolve to 127.0.0.1. Its NewCli hands each test a CLI that trusts that
 * Registry's certificate and release key. Each test points the CLI's config at RegistryUrl, then
 * runs init, and sometimes `ca init`, `ca sign` and activate, against fixed paths under
 * /var/lib/weltelio and /etc. Dispose removes those paths after every test, so the next test
 * starts bare.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;

namespace WelteLio.Tests;

/// <summary>
/// What `sentinel init` and `sentinel activate` need on this host: the stand-in Sentinel as module
/// `sentinel` (its framework-dependent publish, see the test project, with a launcher) signed in a
/// stand-in Registry over https on a free port; a Valkey (Debian's redis-server) on another; and
/// `sentinel.internal` resolving to 127.0.0.1 through an /etc/hosts line while the tests run.
/// </summary>
public sealed class SentinelSetupFixture : IAsyncLifetime
{
    /// <summary>
    /// One value with two uses: it is the Registry's access token, and through
    /// WELTELIO_REGISTRY_APIKEY it is the key that every CLI from NewCli sends to that Registry.
    /// </summary>
    public const string Token = "sentinel-setup-token";
    /// <summary>
    /// Matched as a whole line. DisposeAsync removes only lines exactly equal to this one, and only
    /// if InitializeAsync added it.
    /// </summary>
    private const string HostsLine = "127.0.0.1 sentinel.internal";

    private readonly string _folder = Directory.CreateTempSubdirectory("weltelio-sentinel-setup-").FullName;
    private readonly ECDsa _releaseKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private WebApplication? _registry;
    private Process? _valkey;
    /// <summary>
    /// Set only when this fixture appended the line, so an entry that was already in /etc/hosts
    /// before the run is left in place on dispose.
    /// </summary>
    private bool _addedHostsLine;

    public string RegistryUrl { get; private set; } = "";
    /// <summary>
    /// Picked once, before redis-server starts. The port given to redis-server, init's
    /// --valkey-endpoint and the valkeyPort check in sentinel-setup.json therefore all agree.
    /// </summary>
    public int ValkeyPort { get; } = HostSetup.FreePort();
    /// <summary>
    /// Written by RegistrySetup.BuildHttps into the fixture's folder. It is the Registry's server
    /// certificate and also the file SSL_CERT_FILE points each CLI at.
    /// </summary>
    private string Certificate => Path.Combine(_folder, "tls.crt");

    public async Task InitializeAsync()
    {
        var data = Path.Combine(_folder, "data");
        // The module has to be in the data folder before the Registry is built on it. Its release
        // is signed with _releaseKey, which NewCli makes each CLI trust.
        RegistrySetup.AddPublishedModule(data, "sentinel", "Sentinel (stand-in)", "Sentinel.Standin.dll", _releaseKey);

        _registry = RegistrySetup.BuildHttps(_folder, data, Token);
        await _registry.StartAsync();
        // The Registry binds port 0, so its real URL is only known after it has started. Single
        // holds because one https URL was given.
        RegistryUrl = _registry.Urls.Single();

        // An empty --save and --daemonize no keep redis-server in the foreground as a child of
        // this process, with no snapshots written, so Kill in DisposeAsync is enough to end it.
        var valkey = new ProcessStartInfo("redis-server");
        foreach (var arg in new[] { "--port", ValkeyPort.ToString(), "--bind", "127.0.0.1", "--save", "", "--daemonize", "no", "--logfile", "/dev/null" })
            valkey.ArgumentList.Add(arg);
        _valkey = Process.Start(valkey)!;
        HostSetup.WaitForPort(_valkey, "redis-server", ValkeyPort);

        // Appends only when the exact line is missing, so a host that already has the entry
        // doesn't get a duplicate.
        if (!File.ReadAllLines("/etc/hosts").Contains(HostsLine))
        {
            var hosts = File.ReadAllText("/etc/hosts");
            File.AppendAllText("/etc/hosts", (hosts.Length == 0 || hosts.EndsWith('\n') ? "" : "\n") + HostsLine + "\n");
            _addedHostsLine = true;
        }
    }

    public async Task DisposeAsync()
    {
        // Rewrites the file without any line equal to HostsLine. WriteAllLines ends every kept
        // line with a newline.
        if (_addedHostsLine)
            File.WriteAllLines("/etc/hosts", File.ReadAllLines("/etc/hosts").Where(l => l != HostsLine));
        if (_valkey is not null)
        {
            // Kills redis-server and waits for it to exit before the Registry is disposed and the
            // folder deleted.
            _valkey.Kill();
            await _valkey.WaitForExitAsync();
            _valkey.Dispose();
        }
        if (_registry is not null) await _registry.DisposeAsync();
        _releaseKey.Dispose();
        // Removes the certificate, key and module data recursively. This comes after the Registry
        // that served from this folder has been disposed.
        Directory.Delete(_folder, true);
    }

    /// <summary>An admin's CLI on this host: it trusts the Registry's certificate and release key, and runs in its home folder.</summary>
    public Cli NewCli()
    {
        var cli = new Cli();
        // Because the CLI works in its home folder, the tests can use relative names for the CSR
        // that init writes there and for the bundles the `ca` commands read and write.
        cli.WorkingDirectory = cli.Home;
        cli.Variables["SSL_CERT_FILE"] = Certificate;
        // The Registry token and the CA passphrase reach the CLI through its environment, for the
        // install and for `ca init` and `ca sign`.
        cli.Variables["WELTELIO_REGISTRY_APIKEY"] = Token;
        cli.Variables["WELTELIO_CA_PASSPHRASE"] = "correct-horse-battery-staple";
        RegistrySetup.TrustReleaseKey(cli, _releaseKey);
        return cli;
    }
}

/// <summary>
/// `sentinel init` and `sentinel activate` as root, through the CLI, the daemonless systemctl of
/// .ci/run starting the `sentinel` service. Each test leaves no service, module or CA file behind.
/// </summary>
[Collection(Name)]
public sealed class SentinelSetupTests(SentinelSetupFixture setup) : IClassFixture<SentinelSetupFixture>, IDisposable
{
    /// <summary>
    /// The collection name, shared with SentinelSetupTestsCollection, which turns off parallel runs
    /// for these tests.
    /// </summary>
    public const string Name = "sentinel";
    private const string Module = "/var/lib/weltelio/modules/sentinel";
    private const string Ca = "/var/lib/weltelio/certs/ca";
    private const string Config = "/etc/weltelio/sentinel.yaml";
    private const string Unit = "/etc/systemd/system/weltelio-sentinel.service";

    /// <summary>
    /// Each test instance gets a new CLI from the fixture, already trusting its Registry's
    /// certificate and release key.
    /// </summary>
    private readonly Cli _cli = setup.NewCli();
    /// <summary>
    /// Sentinel's bind port for this test. The activate URL and the bind value in
    /// sentinel-setup.json are both checked against it.
    /// </summary>
    private readonly int _port = HostSetup.FreePort();

    public void Dispose()
    {
        // Deletes the service through the CLI while the module its ExecStart runs from is still
        // installed, then removes the module, the CA files, the config, the module's state file,
        // the cached archive and the journal log.
        if (File.Exists(Unit)) _cli.Run("service", "delete", "sentinel", "-y");
        if (Directory.Exists(Module)) _cli.Run("module", "remove", "sentinel", "-y");
        foreach (var file in new[]
                 {
                     "intermediate.key", "intermediate.pub", "sentinel-intermediate.csr", "sentinel-setup.json",
                     "root.crt", "intermediate.crt",
                 })
            File.Delete(Path.Combine(Ca, file));
        File.Delete(Config);
        File.Delete("/var/lib/weltelio/sentinel/standin-state.json");
        File.Delete($"/var/lib/weltelio/cache/sentinel-1.0.0-{RidHelper.CurrentRid()}.tar.gz");
        File.Delete("/var/log/journal/weltelio-sentinel.service.log");
        _cli.Dispose();
    }

    [Fact]
    public void InitInstallsSentinelAndWritesItsKeyAndCsr()
    {
        // Points the CLI at the fixture's Registry so that init can install the module from it.
        Ok("config", "set", "--registry-url", setup.RegistryUrl);

        var output = Init($"127.0.0.1:{setup.ValkeyPort}");

        Assert.Contains($"Valkey is reachable at 127.0.0.1:{setup.ValkeyPort}.", output);
        Assert.Contains("Installed sentinel 1.0.0.", output);
        Assert.Contains("weltelio ca sign sentinel-intermediate.csr --bundle root-bundle.json --domain internal", output);
        Assert.True(File.Exists(Path.Combine(Module, "Sentinel.Standin.dll")));
        Assert.True(File.Exists(Path.Combine(Ca, "intermediate.key")));
        // init leaves the CSR in two places, the CA folder and the working directory, which is the
        // CLI's home. The two copies must have the same text.
        Assert.Equal(File.ReadAllText(Path.Combine(Ca, "sentinel-intermediate.csr")),
            File.ReadAllText(Path.Combine(_cli.Home, "sentinel-intermediate.csr")));
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(Ca, "sentinel-setup.json")))!;
        // The bind address and the Valkey port given to init are kept in sentinel-setup.json in
        // the CA folder.
        Assert.Equal($"127.0.0.1:{_port}", settings["bind"]!.GetValue<string>());
        Assert.Equal(setup.ValkeyPort, settings["valkeyPort"]!.GetValue<int>());
    }

    [Fact]
    public void ActivateStartsSentinelAndGivesTheCliItsUrlFingerprintAndAdminToken()
    {
        Ok("config", "set", "--registry-url", setup.RegistryUrl);
        // The order matters. `ca init` makes root-bundle.json in the home folder; `ca sign` reads
        // it with --bundle and writes intermediate-bundle.json; activate then reads that file.
        Ok("ca", "init");
        Init($"127.0.0.1:{setup.ValkeyPort}");
        Ok("ca", "sign", "sentinel-intermediate.csr", "--bundle", "root-bundle.json", "--domain", "internal");

        var output = Ok("sentinel", "activate", "intermediate-bundle.json");

        // The root fingerprint comes from the same bundle activate was given. config show prints
        // it in normalized form, so the expected text also goes through CaFingerprint.Normalize.
        var fingerprint = IntermediateBundle.Read(Path.Combine(_cli.Home, "intermediate-bundle.json")).RootFingerprint;
        Assert.Contains($"Sentinel is up at https://sentinel.internal:{_port}", output);
        Assert.Contains($"ExecStart={Module}/sentinel --config {Config}", File.ReadAllText(Unit));
        // After activate, the config holds no staticToken, yet an admin token exists, as the token
        // list below shows.
        Assert.DoesNotContain("staticToken", File.ReadAllText(Config));
        var config = Ok("config", "show");
        Assert.Contains($"Sentinel URL: https://sentinel.internal:{_port}", config);
        Assert.Contains($"Sentinel CA root: {CaFingerprint.Normalize(fingerprint)}", config);
        Assert.Matches(@"\(role: user:admin, expires: [^,]+, status: valid\)", Ok("sentinel", "token", "list"));
    }

    [Fact]
    public void InitWithNoValkeyListeningFailsAndInstallsNothing()
    {
        Ok("config", "set", "--registry-url", setup.RegistryUrl);
        // A fresh free port with nothing started on it, so init finds no Valkey there.
        var port = HostSetup.FreePort();

        var (code, _, error) = _cli.Run("sentinel", "init", "--host", "sentinel.internal", "--bind", $"127.0.0.1:{_port}",
            "--valkey-endpoint", $"127.0.0.1:{port}");

        // The missing Valkey ends with exit code 2; the wrong-key activate below ends with 1.
        Assert.Equal(2, code);
        Assert.Contains($"Sentinel needs the Valkey at 127.0.0.1:{port}, but none responded.", error);
        // The Valkey check comes before any install: afterwards neither the module folder nor the
        // intermediate key exists.
        Assert.False(Directory.Exists(Module));
        Assert.False(File.Exists(Path.Combine(Ca, "intermediate.key")));
    }

    [Fact]
    public void ActivateRefusesABundleSignedForAnotherKeyAndStartsNothing()
    {
        Ok("config", "set", "--registry-url", setup.RegistryUrl);
        Ok("ca", "init");
        Init($"127.0.0.1:{setup.ValkeyPort}");
        // Builds a CSR from a new key and disposes the key at once. Signing it under this host's
        // root gives a valid bundle for a key other than the one init stored in the CA folder.
        var (key, csr) = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA");
        key.Dispose();
        File.WriteAllText(Path.Combine(_cli.Home, "other.csr"), csr);
        Ok("ca", "sign", "other.csr", "--bundle", "root-bundle.json", "--domain", "internal");

        var (code, _, error) = _cli.Run("sentinel", "activate", "intermediate-bundle.json");

        Assert.Equal(1, code);
        Assert.Contains("The signed intermediate isn't for this host's key: sign the CSR this host wrote.", error);
        // Activate refuses before it writes the intermediate certificate or creates the unit.
        Assert.False(File.Exists(Path.Combine(Ca, "intermediate.crt")));
        Assert.False(File.Exists(Unit));
    }

    /// <summary>
    /// sentinel.internal resolves to loopback through the fixture's hosts line. The bind address
    /// carries this test's port, and the Valkey endpoint is passed in by the caller.
    /// </summary>
    private string Init(string valkey) =>
        Ok("sentinel", "init", "--host", "sentinel.internal", "--bind", $"127.0.0.1:{_port}", "--valkey-endpoint", valkey);

    /// <summary>
    /// Returns stdout only. When the exit code isn't 0, it fails the test with the command line and
    /// both streams in the message.
    /// </summary>
    private string Ok(params string[] args)
    {
        var (code, output, error) = _cli.Run(args);
        Assert.True(code == 0, $"weltelio {string.Join(' ', args)}: {output}{error}");
        return output;
    }
}

/// <summary>
/// The Sentinel set-up tests run alone: they install and remove a module (the shared manifest) and
/// run a service the `--all` verbs would reach.
/// </summary>
[CollectionDefinition(SentinelSetupTests.Name, DisableParallelization = true)]
public sealed class SentinelSetupTestsCollection;
