using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using WelteLio.CLI.Services;

namespace WelteLio.Tests;

/// <summary>
/// `registry init` as root, through the CLI: the upstream is a stand-in Registry in the test (https
/// on a free port, its certificate trusted by the CLI and, through a drop-in, by the service) holding
/// the stand-in Registry as module `registry` (its framework-dependent publish, see the test project, with a launcher), signed with the test's key. The daemonless
/// systemctl of .ci/run starts it as service `registry` on 127.0.0.1:5384, the address init fixes.
/// The test leaves no service, module, configuration or mirrored copy behind.
/// </summary>
[Collection(Name)]
public sealed class RegistryInitTests : IAsyncLifetime
{
    public const string Name = "registry-init";
    private const string Token = "registry-init-upstream-token";
    private const string Module = "/var/lib/weltelio/modules/registry";
    private const string Config = "/etc/weltelio/registry.yaml";
    private const string Unit = "/etc/systemd/system/weltelio-registry.service";
    private const string DropIn = Unit + ".d";
    private const string Mirrored = "/var/lib/weltelio/registry-storage/registry";

    private readonly string _folder = Directory.CreateTempSubdirectory("weltelio-registry-init-").FullName;
    private readonly ECDsa _releaseKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly Cli _cli = new();
    private WebApplication? _upstream;
    private string _upstreamUrl = "";

    public async Task InitializeAsync()
    {
        var data = Path.Combine(_folder, "data");
        RegistrySetup.AddPublishedModule(data, "registry", "Registry (stand-in)", "RegistryStandIn.dll", _releaseKey);
        _upstream = RegistrySetup.BuildHttps(_folder, data, Token);
        await _upstream.StartAsync();
        _upstreamUrl = _upstream.Urls.Single();

        RegistrySetup.TrustReleaseKey(_cli, _releaseKey);
        _cli.Variables["SSL_CERT_FILE"] = Path.Combine(_folder, "tls.crt");
        // The service (user weltelio) can't read the test's own folder: the certificate goes beside the drop-in.
        Directory.CreateDirectory(DropIn);
        File.Copy(Path.Combine(_folder, "tls.crt"), Path.Combine(DropIn, "upstream.crt"));
        File.WriteAllText(Path.Combine(DropIn, "upstream-tls.conf"), $"[Service]\nEnvironment=SSL_CERT_FILE={DropIn}/upstream.crt\n");
    }

    public async Task DisposeAsync()
    {
        if (File.Exists(Unit)) _cli.Run("service", "delete", "registry", "-y");
        if (Directory.Exists(Module)) _cli.Run("module", "remove", "registry", "-y");
        File.Delete(Config);
        if (Directory.Exists(DropIn)) Directory.Delete(DropIn, true);
        if (Directory.Exists(Mirrored)) Directory.Delete(Mirrored, true);
        File.Delete($"/var/lib/weltelio/cache/registry-1.0.0-{RidHelper.CurrentRid()}.tar.gz");
        File.Delete("/var/log/journal/weltelio-registry.service.log");
        _cli.Dispose();
        if (_upstream is not null) await _upstream.DisposeAsync();
        _releaseKey.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void InitStartsTheLocalRegistryAsAServiceAndPointsTheCliAtIt()
    {
        // The upstream's token and archives travel over https only.
        var (plain, _, plainError) = _cli.Run("registry", "init", "--upstream", "http://127.0.0.1:1", "--upstream-token", Token);
        Assert.Equal(1, plain);
        Assert.Contains("The upstream Registry must be reached over https", plainError);

        var output = Ok("registry", "init", "--upstream", _upstreamUrl, "--upstream-token", Token);

        Assert.Contains("Installed registry 1.0.0.", output);
        Assert.Contains("The local Registry is up at http://localhost:5384", output);
        Assert.Contains($"ExecStart={Module}/registry --config {Config}", File.ReadAllText(Unit));
        Assert.Contains($"url: \"{_upstreamUrl}\"", File.ReadAllText(Config));
        Assert.Contains("Registry URL: http://localhost:5384", Ok("config", "show"));

        // The local Registry answers with its own read token, mirroring the upstream's module into its storage.
        Assert.Matches(@"\| registry +\| 1\.0\.0 ", Ok("module", "list", "--available"));
        Assert.True(File.Exists(Path.Combine(Mirrored, "1.0.0", RidHelper.CurrentRid() + ".tar.gz")));
    }

    private string Ok(params string[] args)
    {
        var (code, output, error) = _cli.Run(args);
        Assert.True(code == 0, $"weltelio {string.Join(' ', args)}: {output}{error}");
        return output;
    }
}

/// <summary>
/// The registry init test runs alone: it installs and removes a module (the shared manifest) and
/// runs a service the `--all` verbs would reach.
/// </summary>
[CollectionDefinition(RegistryInitTests.Name, DisableParallelization = true)]
public sealed class RegistryInitTestsCollection;
