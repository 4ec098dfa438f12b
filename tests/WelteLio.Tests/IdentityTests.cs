/*
 * Runs the CLI's login, whoami and logout commands against an in-process Identity server that
 * IdentityStandIn builds and starts on a port the system picks, with a new server and a new CLI
 * home for each test. Login is a device flow. While the process is still running, the test reads
 * the user code from its standard output and then approves or denies it by posting to the server's
 * /device page. Only after that does it wait for the process to exit. Session state is checked
 * through files under .weltelio in the CLI's home. Tests that need expiry start the server with a
 * two-second token lifetime and poll the stored expiry time.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using WelteLio.Stubs.Identity;

namespace WelteLio.Tests;

/// <summary>login, whoami and logout against the Identity stand-in, started here on a free port.</summary>
public class IdentityTests
{
    [Fact]
    public async Task LoginPrintsTheCodeAndSignsInOnceItIsApproved()
    {
        // A new server per test keeps issued tokens and pending codes apart between tests.
        // Declarations are disposed in reverse order, so the CLI is disposed before this server is
        // stopped.
        await using var identity = await IdentityStandIn.StartAsync();
        using var cli = identity.ConfiguredCli();

        // Start hands back the running process without waiting, because login keeps polling until
        // the code is decided below.
        using var login = cli.Start("login");
        var userCode = await ReadUserCodeAsync(login);
        // The wait of 1.5 seconds is longer than the one-second poll interval the server is given,
        // so the next assert shows that login keeps polling an undecided code instead of exiting.
        await Task.Delay(1500);
        Assert.False(login.HasExited);
        await identity.DecideAsync(userCode, "approve");
        var (code, output, _) = await WaitAsync(login);

        Assert.Equal(0, code);
        Assert.Contains("Signed in successfully.", output);
        // An approved login leaves both the access token file and the refresh token file in the
        // session folder.
        Assert.True(File.Exists(SessionFile(cli, "identity-access-token")));
        Assert.True(File.Exists(SessionFile(cli, "identity-refresh-token")));
    }

    [Fact]
    public async Task WhoAmIShowsTheTokensClaims()
    {
        await using var identity = await IdentityStandIn.StartAsync();
        using var cli = identity.ConfiguredCli();
        await SignInAsync(cli, identity);

        var (code, output, _) = cli.Run("whoami");

        Assert.Equal(0, code);
        Assert.Contains("Subject: alice", output);
        Assert.Contains("Name: Alice Example", output);
        Assert.Contains("Permissions: admin, operator", output);
        Assert.Contains("Client ID: weltelio-cli", output);
        Assert.Contains("Refresh token: present", output);
    }

    [Fact]
    public async Task WhoAmIRefreshesAnExpiredAccessToken()
    {
        // A two-second token lifetime lets WaitUntilExpiredAsync wait out expiry in a few seconds.
        await using var identity = await IdentityStandIn.StartAsync(tokenLifetimeSeconds: 2);
        using var cli = identity.ConfiguredCli();
        await SignInAsync(cli, identity);
        // Both tokens are read before expiry so the test can tell afterwards whether whoami
        // replaced them.
        var accessToken = File.ReadAllText(SessionFile(cli, "identity-access-token"));
        var refreshToken = File.ReadAllText(SessionFile(cli, "identity-refresh-token"));
        await WaitUntilExpiredAsync(cli);

        var (code, output, _) = cli.Run("whoami");

        Assert.Equal(0, code);
        Assert.Contains("Subject: alice", output);
        Assert.Contains("Access token expires:", output);
        Assert.NotEqual(accessToken, File.ReadAllText(SessionFile(cli, "identity-access-token")));
        // The stand-in rotates refresh tokens, so a new one shows the refresh grant was used.
        Assert.NotEqual(refreshToken, File.ReadAllText(SessionFile(cli, "identity-refresh-token")));
    }

    [Fact]
    public async Task LogoutRemovesTheSessionAndWhoAmISaysNoOneIsSignedIn()
    {
        await using var identity = await IdentityStandIn.StartAsync();
        using var cli = identity.ConfiguredCli();
        await SignInAsync(cli, identity);

        var (code, output, _) = cli.Run("logout");

        Assert.Equal(0, code);
        Assert.Contains("Signed out.", output);
        // Logout deletes every identity-* session file except the refresh lock file, which is the
        // only one expected to remain.
        Assert.Equal(["identity-refresh.lock"],
            Directory.GetFiles(Path.Combine(cli.Home, ".weltelio"), "identity-*").Select(Path.GetFileName));
        Assert.Contains("Not signed in", cli.Run("whoami").Output);

        // A session whose access token file is gone is cleared all the same, its refresh token too.
        await SignInAsync(cli, identity);
        // With only the access token file deleted, logout must still find and remove the refresh
        // token file.
        File.Delete(SessionFile(cli, "identity-access-token"));
        Assert.Contains("Signed out.", cli.Run("logout").Output);
        Assert.False(File.Exists(SessionFile(cli, "identity-refresh-token")));
    }

    [Fact]
    public async Task LoginFailsWithItsOwnMessageWhereThereIsNoDiscoveryDocument()
    {
        await using var identity = await IdentityStandIn.StartAsync();
        using var cli = new Cli();
        // A plain Cli is pointed at a path the server doesn't serve, so discovery fails. The
        // expected exit code of 2 differs from the 1 of a denied login.
        cli.Run("config", "set", "--identity-url", identity.Url + "/no-identity-here");

        var (code, _, error) = cli.Run("login");

        Assert.Equal(2, code);
        Assert.Contains($"Could not reach Identity at '{identity.Url}/no-identity-here'", error);
        Assert.False(File.Exists(SessionFile(cli, "identity-access-token")));
    }

    [Fact]
    public async Task DeniedLoginEndsWithoutASession()
    {
        await using var identity = await IdentityStandIn.StartAsync();
        using var cli = identity.ConfiguredCli();

        using var login = cli.Start("login");
        await identity.DecideAsync(await ReadUserCodeAsync(login), "deny");
        var (code, _, error) = await WaitAsync(login);

        Assert.Equal(1, code);
        Assert.Contains("Login was denied.", error);
        Assert.False(File.Exists(SessionFile(cli, "identity-access-token")));
    }

    [Fact]
    public async Task WhoAmIWarnsAndKeepsTheSessionWhenTheRefreshIsRefused()
    {
        await using var identity = await IdentityStandIn.StartAsync(tokenLifetimeSeconds: 2);
        using var cli = identity.ConfiguredCli();
        await SignInAsync(cli, identity);
        var accessToken = File.ReadAllText(SessionFile(cli, "identity-access-token"));
        // Another client spends the stored refresh token first; the stand-in then refuses it.
        await identity.RefreshAsync(File.ReadAllText(SessionFile(cli, "identity-refresh-token")));
        // The wait starts only after the refresh token is spent, so the refresh attempt made by
        // whoami meets a token the server refuses.
        await WaitUntilExpiredAsync(cli);

        var (code, output, _) = cli.Run("whoami");

        Assert.Equal(0, code);
        Assert.Contains("Failed to refresh the Identity session", output);
        Assert.Contains("Access token expired:", output);
        // The unchanged access token file shows that a refused refresh leaves the stored session
        // as it was, while whoami still exits 0.
        Assert.Equal(accessToken, File.ReadAllText(SessionFile(cli, "identity-access-token")));
    }

    private static string SessionFile(Cli cli, string name) => Path.Combine(cli.Home, ".weltelio", name);

    /// <summary>
    /// Performs one approved login and fails the test with the CLI's combined output if it doesn't
    /// exit 0. It is internal, so other classes in the assembly can call it.
    /// </summary>
    internal static async Task SignInAsync(Cli cli, IdentityStandIn identity)
    {
        using var login = cli.Start("login");
        await identity.DecideAsync(await ReadUserCodeAsync(login), "approve");
        var (code, output, error) = await WaitAsync(login);
        Assert.True(code == 0, output + error);
    }

    /// <summary>The user code from the line login prints: in the verification URL, or on its own.</summary>
    private static async Task<string> ReadUserCodeAsync(Process login)
    {
        // One 30-second budget covers all the reads, so a login that never prints a code fails
        // instead of hanging.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // A null line means standard output closed without a matching line, which falls through to
        // the throw below.
        while (await login.StandardOutput.ReadLineAsync(timeout.Token) is { } line)
        {
            // Either form is accepted: "...user_code=ABCD-EFGH" and "enter code: ABCD-EFGH" both
            // capture ABCD-EFGH in group 1.
            var match = Regex.Match(line, @"(?:user_code=|enter code: )([A-Z]{4}-[A-Z]{4})");
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
        }
        throw new InvalidOperationException("login printed no user code: " + await login.StandardError.ReadToEndAsync());
    }

    private static async Task<(int ExitCode, string Output, string Error)> WaitAsync(Process process)
    {
        // Both streams start draining before the wait for exit. Waiting first could block for good
        // if the child filled a pipe buffer that no one reads.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        try
        {
            await process.WaitForExitAsync(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            // Kills the whole process tree so that a hung CLI doesn't outlive the test.
            process.Kill(true);
            throw new TimeoutException("weltelio did not end");
        }
        return (process.ExitCode, await output, await error);
    }

    private static async Task WaitUntilExpiredAsync(Cli cli)
    {
        // The loop ends only once UtcNow is strictly past the stored expiry, checked every 200 ms.
        var expiresAt = DateTimeOffset.Parse(File.ReadAllText(SessionFile(cli, "identity-expires-at")));
        while (DateTimeOffset.UtcNow <= expiresAt)
        {
            await Task.Delay(200);
        }
    }

    /// <summary>
    /// The Identity stand-in (<c>stubs/Identity</c>) on a free port of 127.0.0.1, polled once a second; over https
    /// with the certificate and key of <see cref="RegistrySetup.WriteTls"/> when they are given.
    /// </summary>
    internal sealed class IdentityStandIn : IAsyncDisposable
    {
        private readonly WebApplication _app;
        private readonly HttpClient _http = new(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator,
        });

        private IdentityStandIn(WebApplication app)
        {
            _app = app;
            // Single() needs exactly one bound URL. Read after StartAsync, it carries the port
            // that was actually bound instead of 0.
            Url = app.Urls.Single();
        }

        public string Url { get; }

        public static async Task<IdentityStandIn> StartAsync(int tokenLifetimeSeconds = 3600, (string Certificate, string Key)? tls = null)
        {
            // With tls given, Kestrel serves https using that certificate and key file; otherwise
            // it serves plain http. In both cases port 0 lets the system choose a free port.
            string[] https = tls is { } files
                ? ["--urls", "https://127.0.0.1:0", "--Kestrel:Certificates:Default:Path", files.Certificate, "--Kestrel:Certificates:Default:KeyPath", files.Key]
                : ["--urls", "http://127.0.0.1:0"];
            // Settings go to IdentityStub.Build as command-line arguments: a poll interval of one
            // second, the token lifetime in seconds, and logging cut down to warnings.
            var app = IdentityStub.Build([.. https, "--interval", "1",
                "--token-lifetime", tokenLifetimeSeconds.ToString(), "--Logging:LogLevel:Default", "Warning"]);
            await app.StartAsync();
            return new IdentityStandIn(app);
        }

        public Cli ConfiguredCli()
        {
            var cli = new Cli();
            // Points the new CLI's config at this server and asserts that the config command
            // succeeded before returning the CLI.
            Assert.Equal(0, cli.Run("config", "set", "--identity-url", Url).ExitCode);
            return cli;
        }

        /// <summary>What the person at the browser does on the verification page.</summary>
        public async Task DecideAsync(string userCode, string action)
        {
            // Sends the form the verification page would send: the user code, the claims the token
            // will carry (sub, name, and roles as a comma-separated list that whoami prints as
            // "admin, operator"), and the action, which is "approve" or "deny" in these tests.
            var response = await _http.PostAsync(Url + "/device", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["user_code"] = userCode,
                ["sub"] = "alice",
                ["name"] = "Alice Example",
                ["roles"] = "admin,operator",
                ["action"] = action,
            }));
            response.EnsureSuccessStatusCode();
        }

        public async Task RefreshAsync(string refreshToken)
        {
            // Makes the same refresh_token grant with the client id that whoami reports. Because
            // the server rotates refresh tokens, the copy the CLI stored is refused afterwards.
            var response = await _http.PostAsync(Url + "/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = "weltelio-cli",
            }));
            response.EnsureSuccessStatusCode();
        }

        public async ValueTask DisposeAsync()
        {
            _http.Dispose();
            // The HTTP client is released first, then the server is stopped and only after that
            // disposed.
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
