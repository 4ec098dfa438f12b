/*
 * Activates a Sentinel host that `sentinel init` has already prepared. It checks a signed
 * intermediate bundle: the certificate must carry this host's key, and it must chain to the
 * bundle's root, whose fingerprint must match the one the bundle declares. Only then are both
 * certificates written. It writes sentinel.yaml with a one-time static token, creates the sentinel
 * service if missing, restarts it and waits for health over a client pinned to the bundle's root.
 * That token mints a 30-day administrator token, after which the config is rewritten without the
 * static token and the CLI config records the URL and root fingerprint.
 */
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Http;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>
/// Installs the signed intermediate, writes the final Sentinel configuration, and starts Sentinel.
/// </summary>
public class SentinelActivateCommand : BaseCommand
{
    /// <summary>
    /// Positional path to the bundle file, read back through ParseResult in ExecuteAsync.
    /// </summary>
    private readonly System.CommandLine.Argument<string> _bundle;

    /// <summary>
    /// Creates a new instance of the <see cref="SentinelActivateCommand"/> class.
    /// </summary>
    public SentinelActivateCommand() : base("activate", "Install the signed intermediate and start Sentinel")
    {
        _bundle = new System.CommandLine.Argument<string>("intermediate-bundle")
        {
            Description = "The signed intermediate (`weltelio ca sign` wrote it on the admin machine)"
        };
        Add(_bundle);
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync()
    {
        var storage = GetRequiredService<IStorageService>();
        var setup = SentinelSetup.Load(storage);
        var manifestService = GetRequiredService<IModuleManifestService>();

        // Both the saved setup and a manifest entry for the "sentinel" module must exist; either
        // one missing is treated as init never having run.
        if (setup is null || manifestService.GetModule("sentinel") is null)
        {
            throw new UserErrorException("Sentinel isn't set up on this host yet: run `weltelio sentinel init` first.");
        }

        (string host, int port)? valkey = setup.ValkeyHost is { } valkeyHost && setup.ValkeyPort is { } valkeyPort
            ? (valkeyHost, valkeyPort)
            : null;
        // valkey is set only when both host and port were saved, and it is checked before any file
        // is written here.
        if (valkey is not null)
        {
            await SentinelInitCommand.EnsureValkeyAnswersAsync(valkey.Value.host, valkey.Value.port);
        }

        var bundle = IntermediateBundle.Read(ParseResult.GetValue(_bundle)!);

        // The private key that makes the intermediate useful stays in the storage path; activation
        // refuses if there is no such key here (the bundle was signed for a different host).
        var caDirectory = SentinelSetup.CaDirectory(storage);
        var keyPath = Path.Combine(caDirectory, "intermediate.key");
        var publicPath = Path.Combine(caDirectory, "intermediate.pub");
        // Either file is enough, because the public half alone suffices for the key comparison, so
        // activation refuses only when both are absent.
        if (!File.Exists(publicPath) && !File.Exists(keyPath))
        {
            throw new UserErrorException($"No intermediate key at {keyPath}: the bundle was signed for another host's CSR.");
        }

        // The signed bundle must validate before anything is installed: the chain to the root
        // and the key match with this host's CSR.
        using var intermediate = X509Certificate2.CreateFromPem(bundle.IntermediateCertificatePem.AsSpan());
        using var root = X509Certificate2.CreateFromPem(bundle.RootCertificatePem.AsSpan());
        using RSA ourKey = RSA.Create();
        // Prefers intermediate.pub; with only intermediate.key, the private key is imported and
        // its public half is what gets exported below.
        ourKey.ImportFromPem(await File.ReadAllTextAsync(File.Exists(publicPath) ? publicPath : keyPath));

        // The full SubjectPublicKeyInfo bytes, compared byte for byte.
        var intermediateKey = intermediate.PublicKey.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo();
        // Comparing the whole SubjectPublicKeyInfo matches the algorithm identifier and exponent
        // as well as the modulus.
        if (!intermediateKey.SequenceEqual(ourKey.ExportSubjectPublicKeyInfo()))
        {
            throw new UserErrorException("The signed intermediate isn't for this host's key: sign the CSR this host wrote.");
        }
        // Two separate conditions: the root's computed fingerprint must equal the bundle's
        // declared one after normalizing, and the intermediate must validate against a collection
        // holding only that root.
        if (CaFingerprint.Of(root) != CaFingerprint.Normalize(bundle.RootFingerprint) ||
            !CertificateChainValidator.ValidateAgainstCa(intermediate, new X509Certificate2Collection(root), null, out _))
        {
            throw new UserErrorException("The intermediate doesn't chain to the root of the bundle.");
        }

        // Certificates are written only after every check above passed, so a rejected bundle
        // leaves the CA directory untouched.
        await File.WriteAllTextAsync(Path.Combine(caDirectory, "root.crt"), bundle.RootCertificatePem);
        await File.WriteAllTextAsync(Path.Combine(caDirectory, "intermediate.crt"), bundle.IntermediateCertificatePem);
        // Ownership goes recursively to weltelio:weltelio on the parent of the CA directory, which
        // also covers the existing key files.
        await storage.FixOwnershipAsync(Path.GetDirectoryName(caDirectory)!, "weltelio:weltelio", recursive: true);

        // The first administrator token is minted once Sentinel answers; until then the
        // configuration holds a one-time static token.
        var httpsPort = System.Net.IPEndPoint.Parse(setup.Bind).Port;
        // A fresh token on every run; it goes into the first config render and into the
        // X-Api-Token header of the mint request.
        var rootToken = SetupSteps.GenerateToken();
        var configDirectory = storage.GetConfigDirectory();
        Directory.CreateDirectory(configDirectory.FullName);
        var configPath = Path.Combine(configDirectory.FullName, "sentinel.yaml");
        // First render, with staticToken present; the second render below drops it.
        OwnerOnlyFile.WriteAllText(configPath, BuildConfigYaml(setup, rootToken, bundle.BreakGlassTokenHash, valkey));
        await storage.FixOwnershipAsync(configPath, "weltelio:weltelio", recursive: true);

        LogMessage.AsInfo("Starting Sentinel ...");
        var serviceService = GetRequiredService<IServiceService>();
        var services = await serviceService.GetServicesAsync();
        // The service is created only when none is named "sentinel"; a rerun reuses it and just
        // enables and restarts it.
        if (services.All(s => s.Name != "sentinel"))
        {
            await serviceService.CreateServiceAsync(
                "sentinel", "sentinel", configPath, privileged: false, allowNetBind: false);
        }

        await serviceService.EnableServiceAsync("sentinel");
        // Restart rather than start, so a Sentinel that is already running reloads the new config
        // and certificates.
        await serviceService.RestartServiceAsync("sentinel");

        // The CLI pins the bundle's root while it bootstraps (nothing else is trusted yet).
        var baseUrl = $"https://{setup.Hosts[0]}:{httpsPort}";
        // The URL uses Hosts[0], the same host the config puts first, and TLS is accepted by the
        // bundle's root fingerprint; the 10-second timeout applies per request.
        using var client = new HttpClient(PinnedRootHttpHandler.Create(() => bundle.RootFingerprint))
        {
            Timeout = TimeSpan.FromSeconds(10)
        };
        // The mint request waits for health, since the static token is only useful once Sentinel
        // serves.
        await SetupSteps.WaitForHealthyAsync(client, baseUrl);

        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/api/tokens/generate")
        {
            Content = JsonContent.Create(new AccessTokenRequest
            {
                Role = "user:admin",
                Expiration = TimeSpan.FromDays(30)
            })
        };
        request.Headers.Add("X-Api-Token", rootToken);
        using var response = await client.SendAsync(request);
        // A failure throws before the rewrite, so the config keeps the static token and a rerun
        // generates a new one.
        if (!response.IsSuccessStatusCode)
        {
            throw new SystemErrorException($"Sentinel didn't mint the first administrator token ({(int)response.StatusCode}).");
        }
        // A null JSON body also throws, so token is never null below.
        var token = await response.Content.ReadFromJsonAsync<AccessToken>() ??
            throw new SystemErrorException("Sentinel sent no administrator token.");

        // The static bootstrap token leaves the config; the durable credential is the 30-day
        // administrator token.
        OwnerOnlyFile.WriteAllText(configPath, BuildConfigYaml(setup, null, bundle.BreakGlassTokenHash, valkey));

        // The .weltelio folder in the profile of the user running the command, not the service
        // account.
        var homeDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio");
        Directory.CreateDirectory(homeDirectory);
        OwnerOnlyFile.WriteAllText(Path.Combine(homeDirectory, "sentinel-local-token"), token.TokenValue);

        var cliConfigService = GetRequiredService<ICliConfigService>();
        var configCli = cliConfigService.Load();
        configCli.SentinelUrl = baseUrl;
        // Stored normalized, the same form CaFingerprint.Normalize produced in the chain check.
        configCli.SentinelCaFingerprint = CaFingerprint.Normalize(bundle.RootFingerprint);
        cliConfigService.Save(configCli);

        // Shows only the first 16 characters of the normalized fingerprint.
        LogMessage.AsSuccess($"Sentinel is up at {baseUrl} (root {configCli.SentinelCaFingerprint[..16]}...).");
        LogMessage.AsInfo("  The CLI holds an administrator token for 30 days; sign in through Identity (`weltelio login`) once it runs,");
        LogMessage.AsInfo("  and use the break-glass token of the root bundle only when nothing else works.");
    }

    /// <summary>
    /// Renders the Sentinel configuration. The bootstrap token is present only until the first
    /// administrator token has been minted.
    /// </summary>
    private static string BuildConfigYaml(
        SentinelSetup setup,
        string? rootToken,
        string breakGlassHash,
        (string host, int port)? valkey)
    {
        // Hosts[0] is always written as host; for Hosts ["a","b","c"] this yields "host: a", then
        // "hosts:" with "- b" and "- c", while a single host yields no hosts section.
        var yaml = new System.Text.StringBuilder();
        yaml.AppendLine($"host: {setup.Hosts[0]}");
        if (setup.Hosts.Count > 1)
        {
            yaml.AppendLine("hosts:");
            foreach (var additionalHost in setup.Hosts.Skip(1))
            {
                yaml.AppendLine($"  - {additionalHost}");
            }
        }
        yaml.AppendLine();
        yaml.AppendLine("# TLS only, with Sentinel's own certificate from its intermediate CA");
        yaml.AppendLine("http:");
        yaml.AppendLine($"  endpoint: {setup.Bind}");
        yaml.AppendLine();
        yaml.AppendLine("auth:");
        // A null rootToken omits the staticToken line entirely, which is how the post-mint render
        // removes it.
        if (rootToken is not null)
        {
            yaml.AppendLine($"  staticToken: \"{rootToken}\"   # one use: the first administrator token, removed right after");
        }
        yaml.AppendLine($"  breakGlassTokenHash: {breakGlassHash}");
        yaml.AppendLine();
        yaml.AppendLine("valkey:");
        // With no saved Valkey host and port, the config asks for managed: true instead.
        if (valkey is not null)
        {
            yaml.AppendLine($"  host: {valkey.Value.host}");
            yaml.AppendLine($"  port: {valkey.Value.port}");
        }
        else
        {
            yaml.AppendLine("  managed: true   # Sentinel's own container on 127.0.0.1, its password in the storage path");
        }
        return yaml.ToString();
    }
}
