/*
 * Runs the CLI's registry and module commands against an https Registry server built in-process
 * over a temporary data folder. RegistryFixture is shared by the class and signs releases with its
 * own ECDSA P-256 key. It writes demo in two versions, plus three releases the CLI must refuse:
 * one with a swapped archive, one signed by another key and one with a corrupted signature. Each
 * ModuleTests instance gets a new CLI that trusts the server's certificate and that key. Installs
 * go to fixed paths under /var/lib/weltelio, so Dispose removes an installed demo and the fixture
 * deletes the cached demo archives.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using WelteLio.CLI.Services;

namespace WelteLio.Tests;

/// <summary>
/// The stand-in Registry (stubs/Registry) over https on a free port. Its data folder holds demo
/// 1.0.0 and 1.1.0 signed with a key of the test's own, and releases the CLI must refuse.
/// </summary>
public sealed class RegistryFixture : IAsyncLifetime
{
    /// <summary>
    /// The read token the server accepts. Any other token is answered with HTTP 401.
    /// </summary>
    public const string Token = "demo-read-token";

    private readonly string _folder = Directory.CreateTempSubdirectory("weltelio-registry-").FullName;
    /// <summary>
    /// The release key that NewCli makes the CLI trust. The key made for demo-untrusted is never
    /// trusted.
    /// </summary>
    private readonly ECDsa _releaseKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private WebApplication? _app;

    public string Url { get; private set; } = "";
    private string Data => Path.Combine(_folder, "data");
    private string Certificate => Path.Combine(_folder, "tls.crt");

    public async Task InitializeAsync()
    {
        AddRelease("demo", "1.0.0", _releaseKey);
        AddRelease("demo", "1.1.0", _releaseKey);

        // Signed, then its archive swapped for another.
        AddRelease("demo-altered", "1.0.0", _releaseKey);
        // The archive is overwritten after signing with one whose script prints 2.0.0, so it no
        // longer matches what the release names.
        WriteArchive(ArchivePath("demo-altered", "1.0.0"), "2.0.0");

        // This key signs a single release and is disposed straight away, and no CLI is ever told
        // to trust it.
        using (var stranger = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            AddRelease("demo-untrusted", "1.0.0", stranger);

        AddRelease("demo-broken", "1.0.0", _releaseKey);
        var release = Path.Combine(Data, "demo-broken", "1.0.0", Stubs.Registry.ModuleFolder.SignatureFile);
        var signed = JsonNode.Parse(File.ReadAllText(release))!;
        var signature = Convert.FromBase64String(signed["signature"]!.GetValue<string>());
        // Flipping the lowest bit of the last byte makes the signature fail verification, while
        // the file stays valid JSON and valid base64.
        signature[^1] ^= 1;
        signed["signature"] = Convert.ToBase64String(signature);
        File.WriteAllText(release, signed.ToJsonString());

        // TLS for 127.0.0.1; the CLI trusts it through SSL_CERT_FILE.
        _app = RegistrySetup.BuildHttps(_folder, Data, Token);
        await _app.StartAsync();
        // Read after StartAsync, so the URL carries the port that was actually bound.
        Url = _app.Urls.Single();
    }

    public async Task DisposeAsync()
    {
        if (_app is not null) await _app.DisposeAsync();
        _releaseKey.Dispose();
        // Demo archives cached under the shared cache folder outlive the temporary folder, so they
        // are deleted here. If no cache folder exists, there is nothing to delete.
        foreach (var cached in Directory.Exists(ModuleTests.Cache) ? Directory.GetFiles(ModuleTests.Cache, "demo-*.tar.gz") : [])
            File.Delete(cached);
        Directory.Delete(_folder, true);
    }

    /// <summary>A CLI that trusts the stand-in's certificate and the test's release key.</summary>
    public Cli NewCli()
    {
        var cli = new Cli();
        cli.Variables["SSL_CERT_FILE"] = Certificate;
        RegistrySetup.TrustReleaseKey(cli, _releaseKey);
        return cli;
    }

    /// <summary>
    /// Lowercase hex of the archive's SHA-256, which is the form stored in the manifest's sha256
    /// field.
    /// </summary>
    public string ArchiveHash(string module, string version) =>
        Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(ArchivePath(module, version))));

    /// <summary>
    /// Each version holds one archive per runtime identifier, named after the current one.
    /// </summary>
    private string ArchivePath(string module, string version) =>
        Path.Combine(Data, module, version, RidHelper.CurrentRid() + ".tar.gz");

    private void AddRelease(string module, string version, ECDsa key)
    {
        Directory.CreateDirectory(Path.Combine(Data, module, version));
        WriteArchive(ArchivePath(module, version), version);
        // Signing comes after the archive is written, so the signed release covers that archive.
        Stubs.Registry.ReleaseSigner.Sign(Data, module, version, key.ExportPkcs8PrivateKeyPem());
    }

    /// <summary>A module whose executable the archive doesn't mark as one: the install does.</summary>
    private static void WriteArchive(string path, string version) =>
        RegistrySetup.WriteArchive(path, [],
            ("weltelio.module.json", """{"name":"demo","executable":"demo"}"""),
            ("demo", $"#!/bin/sh\necho demo {version}\n"));
}

/// <summary>The module and registry jobs, as root, against the stand-in Registry.</summary>
public sealed class ModuleTests(RegistryFixture registry) : IClassFixture<RegistryFixture>, IDisposable
{
    public const string Modules = "/var/lib/weltelio/modules";
    public const string Cache = "/var/lib/weltelio/cache";
    private static readonly string Demo = Path.Combine(Modules, "demo");

    /// <summary>
    /// xUnit creates an instance per test, so each test gets its own CLI and home folder.
    /// </summary>
    private readonly Cli _cli = registry.NewCli();

    /// <summary>
    /// Removes demo if a test left it in the manifest or on disk, so the next test starts with
    /// nothing installed under Modules.
    /// </summary>
    public void Dispose()
    {
        // Only demo is ever installed here.
        if (Entry("demo") is not null || Directory.Exists(Demo))
            _cli.Run("module", "remove", "demo", "-y");
        _cli.Dispose();
    }

    [Fact]
    public void RegistryUseStoresTheUrlAndTokenItTakes()
    {
        // A wrong token is tried first. The server answers 401, the command exits 1, and no token
        // file is written.
        var (refused, _, error) = _cli.Run("registry", "use", registry.Url, "--token", "wrong");
        Assert.Equal(1, refused);
        Assert.Contains("refuses the token: HTTP 401", error);
        Assert.False(File.Exists(Path.Combine(_cli.Home, ".weltelio", "registry-local-token")));

        // The URL is given with a trailing slash, and registryUrl is expected to be stored without
        // it.
        var (code, _, _) = _cli.Run("registry", "use", registry.Url + "/", "--token", RegistryFixture.Token);

        Assert.Equal(0, code);
        Assert.Equal(RegistryFixture.Token, File.ReadAllText(Path.Combine(_cli.Home, ".weltelio", "registry-local-token")));
        var config = JsonNode.Parse(File.ReadAllText(Path.Combine(_cli.Home, ".weltelio", "cli.json")))!;
        Assert.Equal(registry.Url, config["registryUrl"]!.GetValue<string>());
        // Exactly one trusted release key is expected, the one NewCli added.
        Assert.Single(config["trustedReleaseKeys"]!.AsArray());
    }

    [Fact]
    public void ListAvailableShowsTheRegistrysNewestReleases()
    {
        UseRegistry();

        var (code, output, _) = _cli.Run("module", "list", "--available");

        Assert.Equal(0, code);
        // Only the newest demo, 1.1.0, is listed. demo-untrusted is listed as well, although
        // install refuses it.
        Assert.Matches(@"\| demo +\| 1\.1\.0 +\| +\|", output);
        Assert.Matches(@"\| demo-untrusted +\| 1\.0\.0 ", output);
    }

    [Fact]
    public void InstallPutsTheFilesTheManifestAndTheHashesInPlace()
    {
        UseRegistry();

        var (code, output, error) = _cli.Run("module", "install", "demo@1.0.0");

        Assert.True(code == 0, output + error);
        Assert.Equal("#!/bin/sh\necho demo 1.0.0\n", File.ReadAllText(Path.Combine(Demo, "demo")));
        // The archive doesn't mark the script as executable, so the execute bit here comes from
        // the install.
        Assert.True(new FileInfo(Path.Combine(Demo, "demo")).UnixFileMode.HasFlag(UnixFileMode.UserExecute));
        var entry = Entry("demo")!;
        Assert.Equal("1.0.0", entry["version"]!.GetValue<string>());
        // The manifest records the hash of the downloaded archive, which is checked against the
        // fixture's own file.
        Assert.Equal(registry.ArchiveHash("demo", "1.0.0"), entry["sha256"]!.GetValue<string>());
        var hashes = JsonNode.Parse(File.ReadAllText(Path.Combine(Demo, ".weltelio-files.json")))!;
        // .weltelio-files.json maps each installed file to the SHA-256 of its installed contents.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(Path.Combine(Demo, "demo")))),
            hashes["demo"]!.GetValue<string>());
    }

    [Fact]
    public void ListShowsTheInstalledModule()
    {
        UseRegistry();
        Assert.Equal(0, _cli.Run("module", "install", "demo@1.0.0").ExitCode);

        var (code, output, _) = _cli.Run("module", "list");

        Assert.Equal(0, code);
        Assert.Matches(@"\| demo +\| 1\.0\.0 +\|", output);
    }

    [Fact]
    public void UpdateMovesToTheNewerVersion()
    {
        UseRegistry();
        Assert.Equal(0, _cli.Run("module", "install", "demo@1.0.0").ExitCode);

        var (code, output, _) = _cli.Run("module", "update", "demo");

        Assert.Equal(0, code);
        Assert.Contains("demo 1.0.0 > 1.1.0", output);
        Assert.Equal("#!/bin/sh\necho demo 1.1.0\n", File.ReadAllText(Path.Combine(Demo, "demo")));
        Assert.Equal("1.1.0", Entry("demo")!["version"]!.GetValue<string>());
    }

    [Fact]
    public void RemoveDeletesTheFilesAndTheEntry()
    {
        UseRegistry();
        Assert.Equal(0, _cli.Run("module", "install", "demo@1.0.0").ExitCode);

        var (code, _, _) = _cli.Run("module", "remove", "demo", "-y");

        Assert.Equal(0, code);
        Assert.False(Directory.Exists(Demo));
        Assert.Null(Entry("demo"));
    }

    [Theory]
    [InlineData("demo-altered", "The release of demo-altered 1.0.0 doesn't name the archive the Registry offers")]
    [InlineData("demo-untrusted", "The release of demo-untrusted 1.0.0 is signed by no trusted key. Not installed.")]
    [InlineData("demo-broken", "The release of demo-broken 1.0.0 is signed by no trusted key. Not installed.")]
    public void AReleaseThatDoesNotVerifyIsRefusedAndNothingInstalled(string module, string message)
    {
        UseRegistry();

        var (code, _, error) = _cli.Run("module", "install", module);

        Assert.Equal(1, code);
        Assert.Contains(message, error);
        // A refused release leaves no module folder, no manifest entry and no cached archive. The
        // cache name would be, for example, demo-broken-1.0.0-<rid>.tar.gz.
        Assert.False(Directory.Exists(Path.Combine(Modules, module)));
        Assert.Null(Entry(module));
        Assert.False(File.Exists(Path.Combine(Cache, $"{module}-1.0.0-{RidHelper.CurrentRid()}.tar.gz")));
    }

    /// <summary>
    /// An upstream without the `registry` module: init stops at its install, before it sets anything
    /// up (the whole job is RegistryInitTests').
    /// </summary>
    [Fact]
    public void RegistryInitStopsBeforeSettingUpWhenTheUpstreamLacksTheRegistryModule()
    {
        // The fixture's Registry holds no module named registry, so init fails at installing it.
        var (code, output, error) = _cli.Run("registry", "init", "--upstream", registry.Url, "--upstream-token", RegistryFixture.Token);

        Assert.Equal(1, code);
        Assert.Contains($"Using the token given for {registry.Url}", output);
        Assert.Contains("Installing registry ...", output);
        Assert.Contains("Module 'registry' not found in Registry.", error);
        // The config holds no localhost:5384 address afterwards, so init wrote nothing there.
        Assert.DoesNotContain("localhost:5384", File.ReadAllText(Path.Combine(_cli.Home, ".weltelio", "cli.json")));
    }

    private void UseRegistry() =>
        Assert.Equal(0, _cli.Run("registry", "use", registry.Url, "--token", RegistryFixture.Token).ExitCode);

    private static JsonNode? Entry(string module)
    {
        var manifest = Path.Combine(Modules, "manifest.json");
        // Returns null when manifest.json is missing and also when it has no entry of that name.
        return File.Exists(manifest)
            ? JsonNode.Parse(File.ReadAllText(manifest))!["modules"]!.AsArray().FirstOrDefault(m => m!["name"]!.GetValue<string>() == module)
            : null;
    }
}
