using System.CommandLine;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Models.Registry;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Registry;

/// <summary>
/// `weltelio registry init`: a start from zero - no Identity, no Registry - for a host that will run the
/// Registry itself (Plan-bootstrap.md). The mirror joins the chain: with a token given, or by signing in at the
/// upstream's Identity with the CLI client and minting a pull token there, and serves its modules from a
/// loopback Registry this host runs (plan/Decision-Service-Installation.md).
/// </summary>
public class RegistryInitCommand : BaseCommand
{
    // The CLI's public client at the upstream's Identity.
    private const string ClientId = "weltelio-cli";
    private const string ServiceName = "registry";
    private const string ModuleName = "registry";

    /// <summary>
    /// Required: the mirror's image, and later its content, come from here. It is normalized before
    /// any use.
    /// </summary>
    private readonly Option<string> _upstream = new("--upstream") { Description = "The Registry this one mirrors, e.g. https://registry.example", Required = true };
    private readonly Option<string> _upstreamToken = new("--upstream-token") { Description = "A token the upstream Registry already takes (a read token, or a pull token minted earlier): no Identity sign-in for one - a start from zero has no Identity yet" };
    /// <summary>
    /// Null means no expiry is sent. The value is ignored when --upstream-token is given.
    /// </summary>
    private readonly Option<int?> _pullTokenDays = new("--pull-token-days") { Description = "Without --upstream-token: how many days the minted pull token is valid (default: until revoked). The mirror stops pulling once it expires - nothing renews it" };

    public RegistryInitCommand() : base("init", "Start a local Registry on this host that mirrors an upstream one")
    {
        Add(_upstream);
        Add(_upstreamToken);
        Add(_pullTokenDays);
        Add(new IdentityUrlOption { Description = "Without --upstream-token: the upstream's Identity, to have a pull token minted" });
        Add(new CustomerOption());
    }

    protected override async Task ExecuteAsync()
    {
        IHttpClientFactory httpClientFactory = GetRequiredService<IHttpClientFactory>();
        IStorageService storageService = GetRequiredService<IStorageService>();
        IRegistryConfigService registryConfig = GetRequiredService<IRegistryConfigService>();
        ICliConfigService cliConfigService = GetRequiredService<ICliConfigService>();
        IServiceService serviceService = GetRequiredService<IServiceService>();

        // A start from zero: this host must not run a Registry yet.
        if ((await serviceService.GetServicesAsync()).Any(s => s.Name == ServiceName))
            throw new UserErrorException("This host has a Registry already (service 'registry'): `weltelio module update registry` updates it, `weltelio service delete registry` removes it to start over.");

        string upstreamUrl = SetupSteps.NormalizeUrl(ParseResult.GetValue(_upstream)!);

        // The upstream's token and the module archives this host will run come over https, as for `registry use`.
        if (!upstreamUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new UserErrorException($"The upstream Registry must be reached over https: '{upstreamUrl}' is not an https address.");

        string? upstreamToken = ParseResult.GetValue(_upstreamToken);

        if (upstreamToken is not null)
        {
            // Already in hand: no Identity sign-in, so init also runs against the site's very first Registry,
            // which has no Identity yet to sign in at.
            await SetupSteps.EnsureRegistryTakesAsync(httpClientFactory.CreateClient(), upstreamUrl, upstreamToken);

            LogMessage.AsInfo($"Using the token given for {upstreamUrl} (no Identity sign-in).");
        }
        else
        {
            // Only the Identity URL falls back to the CLI config; the customer has to be given
            // every time.
            string? identityUrl = GetValue<string, IdentityUrlOption>() ?? cliConfigService.Load().IdentityUrl;
            string? customer = GetValue<string, CustomerOption>();

            if (string.IsNullOrWhiteSpace(identityUrl) || string.IsNullOrWhiteSpace(customer))
                throw new UserErrorException("Without --upstream-token, a pull token is minted for this host: that needs --identity-url (the upstream's Identity) and --customer (who the install is for).");

            // The customer goes out trimmed, so stray whitespace from the shell never reaches the
            // upstream.
            upstreamToken = await MintPullTokenAsync(httpClientFactory, upstreamUrl, SetupSteps.NormalizeUrl(identityUrl), customer.Trim(), ParseResult.GetValue(_pullTokenDays));
        }

        // The image comes from the upstream (which the token is good for). The mirror's own files go on top
        // afterwards: its config, the units.
        await SetupSteps.InstallFromAsync(
            new InstallerServices(httpClientFactory, storageService, registryConfig, GetRequiredService<IModuleManifestService>(), cliConfigService),
            upstreamUrl, upstreamToken,
            [ModuleName]);

        // The local tokens: the CLI's local registry.token takes the read one.
        string localReadToken = SetupSteps.GenerateToken();
        string localWriteToken = SetupSteps.GenerateToken();

        DirectoryInfo configDirectory = storageService.GetConfigDirectory();

        // Does nothing if the directory exists. It is needed before the first write on a fresh
        // host.
        Directory.CreateDirectory(configDirectory.FullName);

        // plain HTTP: this host - and a CLI SSH'd into it - speaks loopback, so there is nothing to certify;
        // tokens ride a local connection only.
        string registryConfigPath = Path.Combine(configDirectory.FullName, "registry.yaml");

        string configYaml = BuildConfigYaml(localReadToken, localWriteToken, upstreamUrl, upstreamToken, cliConfigService.Load().TrustedReleaseKeys);

        // The file holds both local tokens and the upstream token, so it is written owner-only.
        OwnerOnlyFile.WriteAllText(registryConfigPath, configYaml);

        // Because the file is owner-only, its owner decides who can read it. It is handed to
        // weltelio:weltelio once written.
        await storageService.FixOwnershipAsync(registryConfigPath, "weltelio:weltelio", true);

        // The token and URL are saved before the service starts. If starting or the health wait
        // fails, the CLI already points at localhost:5384.
        registryConfig.SaveRegistryToken(localReadToken);

        CliConfig cliConfig = cliConfigService.Load();

        cliConfig.RegistryUrl = "http://localhost:5384";

        cliConfigService.Save(cliConfig);

        const string localRegistry = "http://localhost:5384";

        LogMessage.AsInfo("Starting the local Registry ...");

        await serviceService.CreateServiceAsync(ServiceName, ModuleName, registryConfigPath, false, false);
        await serviceService.EnableServiceAsync(ServiceName);
        await serviceService.StartServiceAsync(ServiceName);
        // The success message is logged only after this wait returns.
        await SetupSteps.WaitForHealthyAsync(httpClientFactory.CreateClient(), localRegistry);

        LogMessage.AsSuccess($"The local Registry is up at {localRegistry}, mirroring {upstreamUrl} in the background; the CLI uses it.");
        LogMessage.AsInfo("Next, for Sentinel on this host: weltelio sentinel init --host sentinel.internal --bind <private ip>:5385");
    }

    /// <summary>
    /// Signs in at the upstream's Identity and has the upstream Registry mint a pull token for this install.
    /// </summary>
    private async Task<string> MintPullTokenAsync(IHttpClientFactory httpClientFactory, string upstreamUrl, string identityUrl, string customer, int? expiresInDays)
    {
        LogMessage.AsInfo($"Signing in to {identityUrl} ...");

        // The access token from this sign-in is what the upstream Registry sees as Bearer below.
        IdentityTokens upstreamLogin = await GetRequiredService<IIdentityAuthService>().LoginAsync(identityUrl, ClientId, CancellationToken.None);

        LogMessage.AsSuccess("Signed in.");
        LogMessage.AsInfo($"Requesting a pull token from {upstreamUrl} ...");

        using HttpRequestMessage request = new(HttpMethod.Post, upstreamUrl + "/api/tokens/pull")
        {
            Content = JsonContent.Create(new PullTokenRequest { Customer = customer, ExpiresInDays = expiresInDays })
        };

        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", upstreamLogin.AccessToken);

        using HttpResponseMessage response = await httpClientFactory.CreateClient().SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
            string error = await response.Content.ReadAsStringAsync();

            // The status code and the raw body are both put in the message, so the upstream's
            // reason reaches the user.
            throw new SystemErrorException($"Failed to mint a pull token from '{upstreamUrl}': {(int)response.StatusCode} {error}");
        }

        PullTokenResponse pullToken = await response.Content.ReadFromJsonAsync<PullTokenResponse>()
            ?? throw new SystemErrorException("Registry returned an empty response when minting a pull token.");

        // A null ExpiresAt means the token is valid until revoked. Otherwise the date is shown,
        // because the mirror stops pulling after it.
        LogMessage.AsSuccess(pullToken.ExpiresAt is { } expiresAt
            ? $"Minted pull token for install {pullToken.InstallId}, valid until {expiresAt:yyyy-MM-dd}."
            : $"Minted pull token for install {pullToken.InstallId} (valid until revoked).");

        return pullToken.Token;
    }

    private static string BuildConfigYaml(string localReadToken, string localWriteToken, string upstreamUrl, string upstreamToken, IReadOnlyList<string> trustedKeys)
    {
        // maxRequestBodySize is a byte count: 536870912 = 512 × 1024 × 1024, i.e. 512 MiB.
        return $"""
                # loopback only: plain HTTP for this host's CLI and nothing else (plan/Plan-host-maintenance.md) - a Registry
                # other hosts use gets TLS (http:cert:path) and an address of its own
                http:
                  endpoint: 127.0.0.1:5384
                  insecure: true
                  maxRequestBodySize: 536870912

                storage:
                  path: /var/lib/weltelio

                tokens:
                  read:
                    - "{localReadToken}"
                  write:
                    - "{localWriteToken}"

                upstream:
                  url: "{upstreamUrl}"
                  token: "{upstreamToken}"
                {TrustedKeysYaml(trustedKeys)}
                """;
    }

    /// <summary>
    /// Release signature keys from the global release config (CliConfig) - the mirror checks the archives it
    /// copies from upstream against these.
    /// </summary>
    private static string TrustedKeysYaml(IReadOnlyList<string> keys)
    {
        // With no keys, no release section is written at all.
        if (keys.Count == 0)
            return string.Empty;

        // The leading newline keeps "release:" off the line the template leaves for it.
        StringBuilder yaml = new("\nrelease:\n  trustedKeys:\n");

        foreach (string key in keys)
        {
            // Each key becomes a YAML literal block, with its lines indented six spaces under "-
            // |". For example, "A\r\nB\n" is trimmed to "A\r\nB", split into "A\r" and "B", and
            // written as "      A" and "      B".
            yaml.Append("    - |\n");

            foreach (string line in key.Trim().Split('\n'))
                yaml.Append("      ").Append(line.TrimEnd('\r')).Append('\n');
        }

        return yaml.ToString();
    }
}
