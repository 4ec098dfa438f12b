/*
 * Runs the CLI's sentinel, service join, maintenance and status commands against a Sentinel hosted
 * inside the test process. SentinelFixture uses the CLI's own `ca init` and `ca sign` to make a
 * root and an intermediate, writes the files and config activate would, starts the server and
 * mints an admin token over a root-pinned connection. It also prepares a maintenance key and a
 * keyring of quorum 1. Each test issues tokens, orders or drafts through a CLI from NewCli and
 * checks the printed text; some register or report through SentinelClient. All tests share one
 * Sentinel, so assertions match on their own names and ids.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Http;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
using WelteLio.Stubs.Sentinel;

namespace WelteLio.Tests;

/// <summary>
/// The stand-in Sentinel on a free port of 127.0.0.1, serving with a certificate from an intermediate
/// signed by the CLI's own `ca sign` under a root of its `ca init`; configured as `sentinel activate`
/// leaves it. Also a maintenance root, a key of alice and a keyring of quorum 1, made by the CLI.
/// </summary>
public sealed class SentinelFixture : IAsyncLifetime
{
    /// <summary>
    /// Set on every process Run starts, as both the CA passphrase and the maintenance passphrase.
    /// </summary>
    private const string Passphrase = "correct-horse-battery-staple";

    private WebApplication? _app;

    /// <summary>
    /// The working directory of every Run. The CA, maintenance and order files the CLI writes land
    /// here, and the Sentinel's storage sits under it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("weltelio-sentinel-").FullName;
    public string Url { get; private set; } = string.Empty;
    public string Fingerprint { get; private set; } = string.Empty;
    /// <summary>
    /// Minted in InitializeAsync with the config's bootstrap token. NewCli writes it as the local
    /// token unless the caller passes another.
    /// </summary>
    public string AdminToken { get; private set; } = string.Empty;

    public async Task InitializeAsync()
    {
        // An administrator CLI used only through Run; its Home becomes HOME for each command the
        // fixture runs.
        using var admin = new Cli();
        Run(admin, "ca", "init");
        // The intermediate's key and CSR, as `sentinel init` makes them.
        var ca = Directory.CreateDirectory(Path.Combine(Folder, "storage", "certs", "ca")).FullName;
        // The Sentinel reads intermediate.key from storage/certs/ca. The CSR goes into Folder,
        // where `ca sign` finds it by relative name.
        var (key, csr) = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA");
        File.WriteAllText(Path.Combine(ca, "intermediate.key"), key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(Folder, "sentinel-intermediate.csr"), csr);
        // No --bundle is given here. The signed result is read back from intermediate-bundle.json
        // in Folder.
        Run(admin, "ca", "sign", "sentinel-intermediate.csr", "--domain", "internal");

        // What `sentinel activate` installs and writes.
        var bundle = IntermediateBundle.Read(Path.Combine(Folder, "intermediate-bundle.json"));
        File.WriteAllText(Path.Combine(ca, "root.crt"), bundle.RootCertificatePem);
        File.WriteAllText(Path.Combine(ca, "intermediate.crt"), bundle.IntermediateCertificatePem);
        // Picked before the config is written, because the Sentinel takes its endpoint from the
        // file and not from its arguments.
        var port = HostSetup.FreePort();
        // 32 random bytes as 64 lowercase hex characters, the same shape the token tests expect of
        // issued tokens.
        var bootstrap = Convert.ToHexStringLower(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        var config = Path.Combine(Folder, "sentinel.yaml");
        // The raw string strips indentation up to the closing quotes, which keeps the YAML
        // nesting. breakGlassTokenHash is copied from the signed bundle.
        File.WriteAllText(config, $"""
            host: 127.0.0.1

            http:
              endpoint: 127.0.0.1:{port}

            auth:
              staticToken: "{bootstrap}"   # one use: the first administrator token
              breakGlassTokenHash: {bundle.BreakGlassTokenHash}

            storage:
              path: {Path.Combine(Folder, "storage")}
            """);

        _app = SentinelStandin.Build(["--config", config]);
        await _app.StartAsync();
        // The server certificate comes from the fixture's own intermediate, so clients reach this
        // https URL by pinning the root through Fingerprint.
        Url = $"https://127.0.0.1:{port}";
        Fingerprint = bundle.RootFingerprint;

        // The first administrator token, minted with the bootstrap token as `sentinel activate` does.
        using var http = new HttpClient(PinnedRootHttpHandler.Create(() => Fingerprint));
        using var request = new HttpRequestMessage(HttpMethod.Post, Url + "/api/tokens/generate")
        {
            Content = JsonContent.Create(new AccessTokenRequest { Role = "user:admin" }),
        };
        // The bootstrap token goes in X-Api-Token. A non-success status makes
        // EnsureSuccessStatusCode throw, which fails InitializeAsync and so every test in the
        // class.
        request.Headers.Add("X-Api-Token", bootstrap);
        using var response = await http.SendAsync(request);
        AdminToken = (await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<AccessToken>())!.TokenValue;

        // Creates in Folder a maintenance root, a key pair and a keyring.json that holds the
        // public key with quorum 1. The publish tests hand that keyring.json to Sentinel.
        Run(admin, "maintenance", "init");
        Run(admin, "maintenance", "key", "new", "--name", "alice");
        Run(admin, "maintenance", "keyring", "add", "alice.pub.pem", "--name", "alice", "-y");
        Run(admin, "maintenance", "keyring", "quorum", "1");
    }

    public async Task DisposeAsync()
    {
        // Stops the Sentinel before its storage folder is deleted.
        if (_app is not null) await _app.DisposeAsync();
        Directory.Delete(Folder, true);
    }

    /// <summary>A user's CLI, configured for the stand-in and holding a token (the administrator's unless given).</summary>
    public Cli NewCli(string? fingerprint = null, string? token = null)
    {
        var cli = new Cli();
        // A fingerprint argument replaces the real root's, for the pinning test. If config set
        // fails, the calling test fails at once.
        Assert.Equal(0, cli.Run("config", "set", "--sentinel-url", Url, "--sentinel-ca-fingerprint", fingerprint ?? Fingerprint).ExitCode);
        // The token file is written directly, with no sign-in. The token argument lets a test act
        // with a token it just issued or with one Sentinel never issued.
        File.WriteAllText(Path.Combine(cli.Home, ".weltelio", "sentinel-local-token"), token ?? AdminToken);
        return cli;
    }

    /// <summary>
    /// Runs weltelio in the fixture's folder with the passphrases in its environment, for the
    /// file commands (`ca`, `maintenance init|key|keyring|order|sign`) that make what the jobs use.
    /// </summary>
    public string Run(Cli cli, params string[] args)
    {
        // Starts weltelio.dll from the test output under dotnet, with Folder as the working
        // directory and both passphrases in the environment.
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            WorkingDirectory = Folder,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "weltelio.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["HOME"] = cli.Home;
        start.Environment["WELTELIO_CA_PASSPHRASE"] = Passphrase;
        start.Environment["WELTELIO_MAINTENANCE_PASSPHRASE"] = Passphrase;

        using var process = Process.Start(start)!;
        // Standard input is closed at once, so a command that reads input gets end of file.
        process.StandardInput.Close();
        // Both streams are read asynchronously before the wait, so a full pipe buffer can't stall
        // the child while WaitForExit blocks.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        // Allows sixty seconds per command. A timeout fails the test with the command line.
        Assert.True(process.WaitForExit(60_000), "weltelio " + string.Join(' ', args) + " did not end");
        // On a non-zero exit, the test fails with stderr in the message; otherwise stdout is
        // returned.
        Assert.True(process.ExitCode == 0, $"weltelio {string.Join(' ', args)}: {error.Result}");
        return output.Result;
    }

    /// <summary>A new, unsigned order for <paramref name="host"/>; its file.</summary>
    public string Order(Cli cli, string host)
    {
        var file = Path.Combine(Folder, $"order-{host}.json");
        // Writes an unsigned order to order-{host}.json in Folder. The status tests match on its
        // action and reason, for example "lynis" and "audit db-3.internal".
        Run(cli, "maintenance", "order", "new", "--host", host, "--action", "lynis", "--reason", "audit " + host, "-o", file);
        return file;
    }

    /// <summary>Alice signs the document in <paramref name="file"/>; the file.</summary>
    public string Sign(Cli cli, string file)
    {
        // Signs the file in place and returns the same path, so the result of Order can be passed
        // straight through.
        Run(cli, "maintenance", "sign", file, "--key", "alice.key.pem", "-y");
        return file;
    }

    /// <summary>Shared's Sentinel client, as a service with this token calls Sentinel.</summary>
    public SentinelClient Client(string token) => new(
        Microsoft.Extensions.Options.Options.Create(new SentinelClientOptions { Url = Url, Token = token }),
        new PinnedClients(() => Fingerprint));

    /// <summary>
    /// Every client it creates, whatever the name, pins the root by the fingerprint the function
    /// returns at that moment.
    /// </summary>
    private sealed class PinnedClients(Func<string> fingerprint) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(PinnedRootHttpHandler.Create(fingerprint));
    }
}

/// <summary>
/// All tests share the fixture's Sentinel, so each uses its own service and host names, such as
/// code-1, mal-1 and app-1 to app-4.
/// </summary>
public class SentinelTests(SentinelFixture sentinel) : IClassFixture<SentinelFixture>
{
    /// <summary>
    /// The word characters after "Token Value: ". When the label is missing, the match fails and
    /// this returns an empty string.
    /// </summary>
    private static string TokenIn(string output) => Regex.Match(output, @"Token Value: (\w+)").Groups[1].Value;

    /// <summary>
    /// The enrollment string begins with tai1. and runs up to the next whitespace.
    /// </summary>
    private static string EnrollmentIn(string output) => Regex.Match(output, @"Enrollment string: (tai1\.\S+)").Groups[1].Value;

    /// <summary>
    /// The first eight characters, the form in which token list shows tokens and token delete takes
    /// them. It throws for a token shorter than eight.
    /// </summary>
    private static string Preview(string token) => token[..8];

    /// <summary>A service token for <paramref name="service"/> on <paramref name="host"/>, issued through the CLI.</summary>
    private static (string Token, string Enrollment) ServiceToken(Cli cli, string role, string service, string host)
    {
        // The exit code is checked here, with stderr as the message, so callers get both values or
        // the test has already failed.
        var (code, output, error) = cli.Run("sentinel", "token", "create", role, "--service", service, "--host", host);
        Assert.True(code == 0, error);
        return (TokenIn(output), EnrollmentIn(output));
    }

    [Fact]
    public void TokenCreateIssuesATokenSentinelAccepts()
    {
        using var cli = sentinel.NewCli();
        var (code, output, _) = cli.Run("sentinel", "token", "create", "user:admin", "--ttl", "2h");

        Assert.Equal(0, code);
        Assert.Contains("Role: user:admin", output);
        var token = TokenIn(output);
        Assert.Matches("^[0-9a-f]{64}$", token);

        // The new token is one Sentinel takes: a CLI holding only it lists the tokens.
        using var holder = sentinel.NewCli(token: token);
        var listed = holder.Run("sentinel", "token", "list");
        Assert.Contains(Preview(token) + "... (role: user:admin", listed.Output);
    }

    [Fact]
    public void TokenListShowsTheIssuedTokensAndFiltersByRole()
    {
        using var cli = sentinel.NewCli();
        var (token, _) = ServiceToken(cli, "service:code", "code-1", "code-1.internal");

        var all = cli.Run("sentinel", "token", "list");
        Assert.Equal(0, all.ExitCode);
        Assert.Contains($"{Preview(token)}... (role: service:code", all.Output);
        Assert.Contains("hosts: code-1.internal", all.Output);
        // The admin token's preview shows in the unfiltered list and must be missing from the
        // service:code list below.
        Assert.Contains(Preview(sentinel.AdminToken), all.Output);

        var byRole = cli.Run("sentinel", "token", "list", "--role", "service:code");
        Assert.Contains(Preview(token), byRole.Output);
        Assert.DoesNotContain(Preview(sentinel.AdminToken), byRole.Output);
    }

    [Fact]
    public void TokenDeleteRevokesTheToken()
    {
        using var cli = sentinel.NewCli();
        var token = TokenIn(cli.Run("sentinel", "token", "create", "user:admin").Output);

        // Delete is given the eight-character preview, not the whole token.
        var (code, output, _) = cli.Run("sentinel", "token", "delete", Preview(token), "-y");

        Assert.Equal(0, code);
        Assert.Contains("Token revoked successfully.", output);
        Assert.DoesNotContain(Preview(token), cli.Run("sentinel", "token", "list").Output);
        // Gone: a second revocation finds nothing.
        var again = cli.Run("sentinel", "token", "delete", Preview(token), "-y");
        // Deleting the same preview a second time exits with 1.
        Assert.Equal(1, again.ExitCode);
        Assert.Contains("Failed to revoke the token", again.Error);
    }

    [Fact]
    public void ServiceJoinChecksTheEnrollmentWithSentinelAndPrintsTheConfiguration()
    {
        using var cli = sentinel.NewCli();
        var (token, enrollment) = ServiceToken(cli, "service:mal", "mal-1", "mal-1.internal");

        var (code, output, _) = cli.Run("service", "join", "mal-1", sentinel.Url, enrollment, "--print");

        Assert.Equal(0, code);
        Assert.Contains("the token is a service:mal token for mal-1.internal", output);
        Assert.Contains($"url: {sentinel.Url}", output);
        Assert.Contains($"token: {token}", output);
        Assert.Contains($"caFingerprint: {sentinel.Fingerprint}", output);

        // Sentinel says whose token it is: another service's name is refused.
        var other = cli.Run("service", "join", "mal-2", sentinel.Url, enrollment, "--print");
        Assert.Equal(1, other.ExitCode);
        Assert.Contains("This token is for service 'mal-1', not 'mal-2'.", other.Error);
    }

    [Fact]
    public async Task SentinelServicesListsARegisteredService()
    {
        using var cli = sentinel.NewCli();
        var (token, _) = ServiceToken(cli, "service:registry", "registry-1", "registry-1.internal");
        // Registers with the service token through SentinelClient, as the service itself would.
        // The Id it returns is what `sentinel services` lists.
        var registered = await sentinel.Client(token).RegisterServiceAsync(new ServiceRegistrationRequest
        {
            Name = "registry-1",
            Type = nameof(ServiceType.Registry),
            Host = "registry-1.internal",
            Endpoints = [new ServiceEndpoint { Type = ServiceEndpointType.Http, Endpoint = "https://registry-1.internal:5384" }],
        });
        Assert.NotNull(registered);

        var (code, output, _) = cli.Run("sentinel", "services");

        Assert.Equal(0, code);
        Assert.Matches($@"\| registry-1 +\| {registered!.Id} +\| Registry +\| registry-1\.internal +\| http:https://registry-1\.internal:5384 +\| online", output);
        // Filtering on type Identity leaves out the Registry service.
        Assert.DoesNotContain("registry-1", cli.Run("sentinel", "services", "--type", "Identity").Output);
    }

    [Fact]
    public async Task SentinelHostsShowsTheWardensReports()
    {
        using var cli = sentinel.NewCli();
        var (token, _) = ServiceToken(cli, "service:warden", "warden-web-7", "web-7.internal");
        // web-7 reports 12 pending updates, 3 of them security, a required reboot and hardening
        // profile 2 with one deviation. The hosts table shows these as 3/12, required, 2 and 1.
        Assert.True(await sentinel.Client(token).ReportHostAsync(new HostReport
        {
            Host = "web-7.internal",
            Updates = new HostUpdates { Pending = 12, Security = 3 },
            RebootRequired = true,
            Hardening = new HostHardening { ProfileVersion = 2, Deviations = ["sshd: PasswordAuthentication yes"] },
        }));

        var (code, output, _) = cli.Run("sentinel", "hosts");

        Assert.Equal(0, code);
        Assert.Matches(@"\| web-7\.internal +\| [-0-9: ]+ \| 3/12 +\| required \| 2 +\| 1 +\|", output);
    }

    [Fact]
    public async Task SentinelRevokeEndsTheServicesTokensAndRegistration()
    {
        using var cli = sentinel.NewCli();
        var (token, enrollment) = ServiceToken(cli, "service:mcp", "mcp-1", "mcp-1.internal");
        // Registers an MCP service with only a name and a type.
        var registered = await sentinel.Client(token).RegisterServiceAsync(new ServiceRegistrationRequest { Name = "mcp-1", Type = nameof(ServiceType.MCP) });

        // Revoking by the registration Id removes the service from the list and ends its token:
        // the same enrollment then gets 401 at join.
        var (code, output, _) = cli.Run("sentinel", "revoke", registered!.Id, "-y");

        Assert.Equal(0, code);
        Assert.Contains($"Service {registered.Id} revoked", output);
        Assert.DoesNotContain(registered.Id, cli.Run("sentinel", "services").Output);
        var join = cli.Run("service", "join", "mcp-1", sentinel.Url, enrollment, "--print");
        Assert.Contains("Sentinel refused the token (401)", join.Error);
    }

    [Fact]
    public void MaintenancePublishHandsTheSignedKeyringToSentinel()
    {
        using var cli = sentinel.NewCli();

        // Publishes the fixture's keyring, one key with quorum 1, which status then reports.
        var (code, output, _) = cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json"));

        Assert.Equal(0, code);
        Assert.Contains("The keyring is published", output);
        // The keyring number depends on how many tests published before this one, so it is matched
        // with \d+.
        Assert.Matches(@"Keyring \d+: 1 key\(s\), quorum 1", cli.Run("maintenance", "status").Output);
    }

    [Fact]
    public async Task MaintenanceStatusShowsTheOrdersWithWhatTheirHostsReported()
    {
        using var cli = sentinel.NewCli();
        Assert.Equal(0, cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json")).ExitCode);
        var file = sentinel.Sign(cli, sentinel.Order(cli, "db-3.internal"));
        // Reads the signed order back to get its Id, which the warden's report then names.
        var order = SignedDocument.Parse(File.ReadAllText(file)).Read<MaintenanceOrder>();
        Assert.Equal(0, cli.Run("maintenance", "publish", file, "-y").ExitCode);
        var (warden, _) = ServiceToken(cli, "service:warden", "warden-db-3", "db-3.internal");
        // The db-3 warden reports the order as done with a message. Status shows the order's
        // reason and that message joined by " / ".
        await sentinel.Client(warden).ReportHostAsync(new HostReport
        {
            Host = "db-3.internal",
            Maintenance = new HostMaintenance { Orders = [new OrderOutcome { Id = order.Id, State = OrderOutcome.Done, Message = "hardening index 71" }] },
        });

        var (code, output, _) = cli.Run("maintenance", "status");

        Assert.Equal(0, code);
        Assert.Matches(@"Keyring \d+: 1 key\(s\), quorum 1", output);
        // The row starts with the first eight characters of the order Id.
        Assert.Matches($@"\| {order.Id[..8]} \| lynis +\| db-3\.internal +\| done +\|.*\| audit db-3\.internal / hardening index 71", output);
    }

    [Fact]
    public void MaintenanceDraftPushAndListShowTheDraftAndItsSignatures()
    {
        using var cli = sentinel.NewCli();
        Assert.Equal(0, cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json")).ExitCode);

        var file = sentinel.Order(cli, "app-1.internal");
        var unsigned = cli.Run("maintenance", "draft", "push", file);
        Assert.Equal(0, unsigned.ExitCode);
        // Pushing the unsigned order creates a draft with a 16-hex-digit id and none of the one
        // signature needed.
        var id = Regex.Match(unsigned.Output, @"Draft ([0-9a-f]{16}):").Groups[1].Value;
        Assert.Contains("0 of 1 administrator(s) needed", unsigned.Output);

        // Pushing the same file again after signing updates the draft with the same id, which then
        // reports 1 of 1 and the publish command.
        var signed = cli.Run("maintenance", "draft", "push", sentinel.Sign(cli, file));
        Assert.Contains($"Draft {id}:", signed.Output);
        Assert.Contains("signed with alice (ecdsa-p256, alice)", signed.Output);
        Assert.Contains($"1 of 1 administrator(s) needed - ready: weltelio maintenance draft publish {id}", signed.Output);

        var list = cli.Run("maintenance", "draft", "list", "-o", "json");
        Assert.Equal(0, list.ExitCode);
        // Other tests' drafts can be in the list too, so the row is picked by id.
        var draft = JsonDocument.Parse(list.Output).RootElement.EnumerateArray().Single(d => d.GetProperty("id").GetString() == id);
        Assert.True(draft.GetProperty("complete").GetBoolean());
    }

    [Fact]
    public void MaintenanceDraftPullWritesTheDocumentToSign()
    {
        using var cli = sentinel.NewCli();
        Assert.Equal(0, cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json")).ExitCode);
        var file = sentinel.Order(cli, "app-2.internal");
        var id = Regex.Match(cli.Run("maintenance", "draft", "push", file).Output, @"Draft ([0-9a-f]{16}):").Groups[1].Value;
        var pulled = Path.Combine(cli.Home, "pulled.json");

        var (code, output, _) = cli.Run("maintenance", "draft", "pull", id, "--out", pulled);

        Assert.Equal(0, code);
        Assert.Contains($"Written: {pulled}", output);
        // The pulled document has the same hash as the one that was pushed.
        Assert.Equal(SignedDocument.Parse(File.ReadAllText(file)).Hash(), SignedDocument.Parse(File.ReadAllText(pulled)).Hash());
        // An id of sixteen zeros gets Sentinel's not-found message.
        Assert.Contains("Sentinel has no draft 0000000000000000.", cli.Run("maintenance", "draft", "pull", "0000000000000000").Error);
    }

    [Fact]
    public void MaintenanceDraftPublishPublishesOnlyASignedDraft()
    {
        using var cli = sentinel.NewCli();
        Assert.Equal(0, cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json")).ExitCode);
        var file = sentinel.Order(cli, "app-3.internal");
        var id = Regex.Match(cli.Run("maintenance", "draft", "push", file).Output, @"Draft ([0-9a-f]{16}):").Groups[1].Value;

        var refused = cli.Run("maintenance", "draft", "publish", id, "-y");
        // Publishing a draft that has no signature is refused with a 409 and exit code 2.
        Assert.Equal(2, refused.ExitCode);
        Assert.Contains("Sentinel refused to publish it: 409:", refused.Error);

        // Signing and pushing again completes the draft; after that, publish succeeds and status
        // lists the order as open.
        cli.Run("maintenance", "draft", "push", sentinel.Sign(cli, file));
        var (code, output, _) = cli.Run("maintenance", "draft", "publish", id, "-y");

        Assert.Equal(0, code);
        Assert.Contains("is published: its hosts fetch it within a minute.", output);
        Assert.Matches(@"\| lynis +\| app-3\.internal +\| open", cli.Run("maintenance", "status").Output);
    }

    [Fact]
    public void MaintenanceDraftDiscardThrowsTheDraftAway()
    {
        using var cli = sentinel.NewCli();
        Assert.Equal(0, cli.Run("maintenance", "publish", Path.Combine(sentinel.Folder, "keyring.json")).ExitCode);
        var id = Regex.Match(cli.Run("maintenance", "draft", "push", sentinel.Order(cli, "app-4.internal")).Output,
            @"Draft ([0-9a-f]{16}):").Groups[1].Value;

        var (code, output, _) = cli.Run("maintenance", "draft", "discard", id, "-y");

        Assert.Equal(0, code);
        Assert.Contains($"Draft {id} discarded.", output);
        Assert.DoesNotContain(id, cli.Run("maintenance", "draft", "list").Output);
        // Discarding the same id a second time gets a 404.
        Assert.Contains("Sentinel didn't discard it: 404:", cli.Run("maintenance", "draft", "discard", id, "-y").Error);
    }

    [Fact]
    public void StatusCheckReachesSentinel()
    {
        using var cli = sentinel.NewCli();

        var (code, output, _) = cli.Run("status", "--check");

        Assert.Equal(0, code);
        Assert.Contains($"Sentinel {sentinel.Url}: reached at 127.0.0.1", output);
    }

    [Fact]
    public async Task ASignedInAdministratorIsTakenByTheRegistryAndSentinel()
    {
        // Identity over https, and a Registry with one module and a second Sentinel on the fixture's CA that take its users.
        var folder = Directory.CreateTempSubdirectory("weltelio-signed-in-").FullName;
        var tls = RegistrySetup.WriteTls(folder);
        await using var identity = await IdentityTests.IdentityStandIn.StartAsync(tls: tls);
        var data = Directory.CreateDirectory(Path.Combine(folder, "registry")).FullName;
        using var releaseKey = System.Security.Cryptography.ECDsa.Create(System.Security.Cryptography.ECCurve.NamedCurves.nistP256);
        RegistrySetup.AddPublishedModule(data, "sentinel", "Sentinel", "Sentinel.Standin.dll", releaseKey);
        var (registryPort, sentinelPort) = (HostSetup.FreePort(), HostSetup.FreePort());
        // The second Sentinel gets a copy of the fixture's CA files, so the fixture's Fingerprint
        // is the root the CLI pins for it.
        CopyDirectory(Path.Combine(sentinel.Folder, "storage", "certs", "ca"), Path.Combine(folder, "storage", "certs", "ca"));
        // Unlike the fixture's config, this one has no auth section, so this Sentinel has no
        // bootstrap token and takes users from --identity-url.
        File.WriteAllText(Path.Combine(folder, "sentinel.yaml"),
            $"host: 127.0.0.1\nhttp:\n  endpoint: 127.0.0.1:{sentinelPort}\nstorage:\n  path: {folder}/storage\n");
        // The CLI is never given the Registry's token, so module listing succeeds only by way of
        // the signed-in user.
        using var registry = new StandIn(tls.Certificate, registryPort, "registry-module/RegistryStandIn.dll", "--data", data,
            "--urls", $"https://127.0.0.1:{registryPort}", "--token", "a-token-the-user-lacks", "--cert", tls.Certificate, "--key", tls.Key,
            "--identity-url", identity.Url);
        using var second = new StandIn(tls.Certificate, sentinelPort, "sentinel-module/Sentinel.Standin.dll",
            "--config", Path.Combine(folder, "sentinel.yaml"), "--identity-url", identity.Url);
        using var cli = new Cli();
        cli.Variables["SSL_CERT_FILE"] = tls.Certificate;
        cli.Run("config", "set", "--identity-url", identity.Url, "--registry-url", $"https://127.0.0.1:{registryPort}",
            "--sentinel-url", $"https://127.0.0.1:{sentinelPort}", "--sentinel-ca-fingerprint", sentinel.Fingerprint);
        // After this sign-in, the Identity session is the CLI's only credential for the Registry
        // and the second Sentinel.
        await IdentityTests.SignInAsync(cli, identity);

        var modules = cli.Run("module", "list", "--available");
        var created = cli.Run("sentinel", "token", "create", "user:operator");
        var tokens = cli.Run("sentinel", "token", "list");

        Assert.True(modules.ExitCode == 0, modules.Error);
        Assert.Matches(@"\| sentinel +\| 1\.0\.0 ", modules.Output);
        Assert.True(created.ExitCode == 0, created.Error);
        Assert.Contains($"{Preview(TokenIn(created.Output))}... (role: user:operator", tokens.Output);
        Directory.Delete(folder, true);
    }

    private static void CopyDirectory(string from, string to)
    {
        // Copies only the top-level files. File.Copy throws if a target file already exists.
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
    }

    /// <summary>A stand-in program published beside the tests, run until disposed; started once it takes connections on its port.</summary>
    private sealed class StandIn : IDisposable
    {
        private readonly Process _process;

        public StandIn(string trusted, int port, string program, params string[] args)
        {
            // SSL_CERT_FILE makes the child process trust the shared test certificate.
            var start = new ProcessStartInfo("dotnet") { Environment = { ["SSL_CERT_FILE"] = trusted } };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
            foreach (var arg in args) start.ArgumentList.Add(arg);
            _process = Process.Start(start)!;
            HostSetup.WaitForPort(_process, program, port, seconds: 30);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree. The wait makes sure the process has exited
            // before its handle is released.
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }

    [Fact]
    public void AWrongRootFingerprintIsRefusedByThePinning()
    {
        // Flips each character: '0' becomes '1' and every other becomes '0', so the result has the
        // same length and differs at every position. For example, "a0:" becomes "010".
        var wrong = new string(sentinel.Fingerprint.Select(c => c == '0' ? '1' : '0').ToArray());
        using var cli = sentinel.NewCli(fingerprint: wrong);

        var (code, _, error) = cli.Run("sentinel", "token", "create", "user:admin");

        // A pin mismatch makes the TLS connection fail, and the CLI exits with 2 and its
        // connection message.
        Assert.Equal(2, code);
        Assert.Contains($"Failed to reach Sentinel at {sentinel.Url}: The SSL connection could not be established", error);
    }

    [Fact]
    public void AnUnknownTokenGetsTheProgramsOwnMessage()
    {
        // 64 'a' characters: a well-formed value that Sentinel never issued.
        using var cli = sentinel.NewCli(token: new string('a', 64));

        var create = cli.Run("sentinel", "token", "create", "user:admin");
        Assert.Equal(2, create.ExitCode);
        Assert.Contains("Sentinel rejected the token request (401 Unauthorized)", create.Error);

        var drafts = cli.Run("maintenance", "draft", "list");
        Assert.Equal(1, drafts.ExitCode);
        Assert.Contains("Sentinel didn't list the drafts: 401:", drafts.Error);

        // The lists end in the refusal, not in an empty list.
        foreach (var list in new[] { new[] { "sentinel", "token", "list" }, ["sentinel", "services"], ["sentinel", "hosts"] })
        {
            var (code, _, error) = cli.Run(list);
            Assert.NotEqual(0, code);
            Assert.Contains("401", error);
        }
    }
}
