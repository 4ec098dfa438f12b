namespace WelteLio.CLI.Commands;

using System.CommandLine;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Http;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Models.Sentinel;

/// <summary>
/// Bootstraps a fresh machine in two passes.
///
/// First pass: installs Sentinel and either uses a given Registry (--use-registry) or stands up a
/// local Registry that mirrors an upstream one. The upstream is reached with a token it already
/// takes (--upstream-token) or with a pull token minted after an Identity sign-in. Then this host's
/// Sentinel intermediate CA key is created (or reused) and its CSR written, to be signed on the
/// admin machine that holds the root bundle.
///
/// Second pass (--intermediate with the signed bundle): the intermediate is checked against this
/// host's key and the bundle's root, Sentinel's config is written, its service is started on TLS,
/// and a first administrator token is minted for the CLI.
///
/// Sentinel needs a Valkey: either a given --valkey-endpoint, which must answer a PING, or its
/// own managed one.
/// </summary>
public class BootstrapCommand : BaseCommand
{
    private static readonly TimeSpan HealthCheckTimeout = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan ValkeyCheckTimeout = TimeSpan.FromSeconds(3);

    private const string ClientId = "weltelio-cli";
    private const string RegistryServiceName = "registry";
    private const string RegistryModuleName = "registry";
    private const string SentinelServiceName = "sentinel";
    private const string SentinelModuleName = "sentinel";
    private const string LocalRegistryUrl = "http://localhost:5384";
    private const string DefaultSentinelBind = "127.0.0.1:5385";
    private const string IntermediateCsrFile = "sentinel-intermediate.csr";
    private const string IntermediatePublicKeyFile = "intermediate.pub";

    private readonly Option<string> _intermediate;
    private readonly Option<string> _bind;
    private readonly Option<string> _upstreamToken;
    private readonly Option<string> _useRegistry;
    private readonly Option<string> _registryToken;
    private readonly Option<string[]> _hosts;

    public BootstrapCommand() : base("bootstrap", "Bootstrap a fresh machine: stand up a local Registry from an upstream one")
    {
        _intermediate = new Option<string>("--intermediate")
        {
            Description = "The signed intermediate (`weltelio ca sign-intermediate` wrote it): install it and start Sentinel",
        };

        _bind = new Option<string>("--bind")
        {
            Description = "The address Sentinel listens on (its private IP in production, never 0.0.0.0 by accident)",
            DefaultValueFactory = _ => DefaultSentinelBind,
        };

        _upstreamToken = new Option<string>("--upstream-token")
        {
            Description = "A token the upstream Registry already takes (a read token, or a pull token minted earlier): no Identity sign-in for one - a start from zero has no Identity yet",
        };

        _useRegistry = new Option<string>("--use-registry")
        {
            Description = "Use this Registry instead of starting a local one (another host's, reached over TLS)",
        };

        _registryToken = new Option<string>("--registry-token")
        {
            Description = "The read token of the Registry --use-registry names",
        };

        _hosts = new Option<string[]>("--host")
        {
            Description = "Sentinel's names, internal and external (repeat it); the first is the one the CLI uses",
            Arity = ArgumentArity.ZeroOrMore,
            AllowMultipleArgumentsPerToken = false,
        };

        Add(new RegistryUrlOption());
        Add(new IdentityUrlOption());
        Add(new CustomerOption());
        Add(new ValkeyEndpointOption());
        Add(_intermediate);
        Add(_bind);
        Add(_hosts);
        Add(_upstreamToken);
        Add(_useRegistry);
        Add(_registryToken);
    }

    protected override async Task ExecuteAsync()
    {
        // The endpoint is parsed before the two passes split, so a malformed --valkey-endpoint
        // fails both passes before anything is installed or written.
        var valkey = ParseValkeyEndpoint(GetValue<string, ValkeyEndpointOption>());

        var signedIntermediate = ParseResult.GetValue(_intermediate);
        if (signedIntermediate != null)
        {
            // Second pass: the signed intermediate is here - install it and start Sentinel.
            await StartSentinelAsync(signedIntermediate, valkey);
            return;
        }

        await EnsureValkeyAsync(valkey);

        var httpClientFactory = GetRequiredService<IHttpClientFactory>();
        var storageService = GetRequiredService<IStorageService>();
        var registryConfig = GetRequiredService<IRegistryConfigService>();
        var cliConfigService = GetRequiredService<ICliConfigService>();

        // --use-registry: no local Registry at all - the CLI talks to that one, over TLS, with no
        // Identity sign-in either.
        var externalRegistry = ParseResult.GetValue(_useRegistry);
        if (externalRegistry != null)
        {
            var registryUrl = NormalizeUrl(externalRegistry);
            if (!registryUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                throw new UserErrorException(
                    $"--use-registry needs https: module archives are code this host will run ({registryUrl}).");
            }

            // The token is checked against that Registry before anything is installed from it, so
            // a wrong token fails before any download.
            var registryToken = ParseResult.GetValue(_registryToken)
                ?? throw new UserErrorException("--use-registry needs --registry-token, the read token of that Registry.");
            await EnsureRegistryTakesAsync(httpClientFactory.CreateClient(), registryUrl, registryToken);

            await InstallFromAsync(httpClientFactory, storageService, registryUrl, registryToken,
                [SentinelModuleName]);

            // The token and URL are saved only after the install succeeded, so a failed install
            // leaves the CLI config as it was.
            registryConfig.SaveRegistryToken(registryToken);
            var cliConfig = cliConfigService.Load();
            cliConfig.RegistryUrl = registryUrl;
            cliConfigService.Save(cliConfig);

            LogMessage.AsSuccess($"The CLI uses the Registry at {registryUrl}.");
        }
        else
        {
            // 1 + 2. The upstream, and a pull token naming it. --upstream-token is the no-Identity door:
            // the upstream already takes that token, so this Registry mirrors it without an Identity
            // sign-in - a fresh network has no Identity at all.
            //
            // Otherwise sign in to Identity and ask the upstream to mint a pull token in that identity's
            // name. The access token is used once, here; what the local Registry holds from now on is
            // the pull token.
            var upstream = NormalizeUrl(Prompt("Upstream Registry URL", GetValue<string, RegistryUrlOption>()));
            var upstreamToken = ParseResult.GetValue(_upstreamToken);
            string pullToken;

            // A given upstream token is used as the pull token as it is, after the same reach
            // test, and no Identity is contacted.
            if (upstreamToken != null)
            {
                await EnsureRegistryTakesAsync(httpClientFactory.CreateClient(), upstream, upstreamToken);
                pullToken = upstreamToken;
                LogMessage.AsInfo($"Using the token given for {upstream} (no Identity sign-in).");
            }
            else
            {
                var identityUrl = NormalizeUrl(Prompt("Identity endpoint (for bootstrap authorization)", GetValue<string, IdentityUrlOption>()));
                var customer = Prompt("Customer (or project)", GetValue<string, CustomerOption>());

                LogMessage.AsInfo($"Signing in to {identityUrl} ...");
                var tokens = await GetRequiredService<IIdentityAuthService>().LoginAsync(identityUrl, ClientId, CancellationToken.None);
                LogMessage.AsSuccess("Signed in.");

                LogMessage.AsInfo($"Requesting a pull token from {upstream} ...");
                var pull = await RequestPullTokenAsync(httpClientFactory.CreateClient(), upstream, tokens.AccessToken, customer);
                pullToken = pull.Token;
                LogMessage.AsSuccess($"Minted pull token for install {pull.InstallId}.");
            }

            await InstallFromAsync(httpClientFactory, storageService, upstream, pullToken,
                [RegistryModuleName, SentinelModuleName]);

            // 3. Local read+write tokens + a config that points this Registry's service at the upstream.
            var localReadToken = GenerateToken();
            var localWriteToken = GenerateToken();

            var configDir = storageService.GetConfigDirectory();
            Directory.CreateDirectory(configDir.FullName);
            var registryConfigPath = Path.Combine(configDir.FullName, "registry.yaml");

            // The file holds the local tokens and the upstream pull token, hence the owner-only
            // write before handing it to the service user.
            OwnerOnlyFile.WriteAllText(registryConfigPath, BuildRegistryConfigYaml(localReadToken, localWriteToken, upstream, pullToken));
            await storageService.FixOwnershipAsync(registryConfigPath, "weltelio:weltelio");

            // 4. From now on this host talks to the local Registry (no Identity customer needed for later commands).
            registryConfig.SaveRegistryToken(localReadToken);
            var config = cliConfigService.Load();
            config.RegistryUrl = LocalRegistryUrl;
            cliConfigService.Save(config);

            // 5. Stand up the local Registry service and wait for it.
            LogMessage.AsInfo("Starting local Registry ...");
            var serviceService = GetRequiredService<IServiceService>();
            // The Registry is created, enabled and started only after its config file and
            // ownership are in place, since the service is pointed at that path.
            await serviceService.CreateServiceAsync(RegistryServiceName, RegistryModuleName, registryConfigPath,
                privileged: false, allowNetBind: false);
            // Enabled so it comes back after a reboot.
            await serviceService.EnableServiceAsync(RegistryServiceName);
            await serviceService.StartServiceAsync(RegistryServiceName);

            // The bootstrap only moves on to the CA key once the Registry answers /health, or it
            // fails after 30 s.
            await WaitForHealthyAsync(httpClientFactory.CreateClient(), LocalRegistryUrl, HealthCheckTimeout);
            LogMessage.AsSuccess($"Local Registry is up at {LocalRegistryUrl} and mirroring {upstream} in the background.");
        }

        // Sentinel's intermediate CA key stays on this host; its CSR is signed on the admin machine
        // that holds the root bundle.
        var caDir = Path.Combine(storageService.GetDataDirectory().FullName, "certs", "ca");
        Directory.CreateDirectory(caDir);

        var keyPath = Path.Combine(caDir, "intermediate.key");
        string csr;

        // This branch reuses the CSR kept beside the key instead of deriving a new one from the
        // key.
        if (!File.Exists(keyPath) && ProtectedKeyFile.IsProtected(keyPath))
        {
            // The key is already encrypted for Sentinel: the CSR kept beside it is the output again.
            var keptCsrPath = Path.Combine(caDir, IntermediateCsrFile);
            if (!File.Exists(keptCsrPath))
            {
                throw new UserErrorException(
                    $"The intermediate key at {keyPath} is encrypted for Sentinel already, and its CSR " +
                    $"({keptCsrPath}) is gone: sign the CSR this host wrote before.");
            }
            csr = await File.ReadAllTextAsync(keptCsrPath);
        }
        else
        {
            // A new intermediate key, or the one an earlier run already wrote: a re-run must not mint
            // a second key, so it yields a CSR for the same key. Its public half is written too.
            RSA key;
            if (File.Exists(keyPath))
            {
                key = RSA.Create();
                key.ImportFromPem(await File.ReadAllTextAsync(keyPath));
            }
            else
            {
                (key, _) = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA");
                // The private key is written before the CSR is made, so a run that fails after
                // this point still leaves the key, and the next run signs for that same key
                // instead of minting a second one.
                OwnerOnlyFile.WriteAllText(keyPath, key.ExportPkcs8PrivateKeyPem());
            }

            using (key)
            {
                var request = new CertificateRequest("CN=WelteLio Sentinel CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                csr = request.CreateSigningRequestPem();
                // The public half is what the second pass compares against the signed certificate,
                // so that pass can still check the key match from this file.
                await File.WriteAllTextAsync(Path.Combine(caDir, IntermediatePublicKeyFile), key.ExportSubjectPublicKeyInfoPem());
            }

            var keepCsrPath = Path.Combine(caDir, IntermediateCsrFile);
            await File.WriteAllTextAsync(keepCsrPath, csr);
            // Ownership is fixed on the parent "certs" directory rather than "ca" alone, so the
            // files just written under it are covered too.
            await storageService.FixOwnershipAsync(Path.GetDirectoryName(caDir)!, "weltelio:weltelio");
        }

        // A copy also goes to the current directory under the fixed file name, because the printed
        // sign-intermediate command refers to it by that relative name.
        var csrPath = Path.GetFullPath(IntermediateCsrFile);
        await File.WriteAllTextAsync(csrPath, csr);

        LogMessage.AsSuccess($"Local Registry is ready; Sentinel's intermediate CA key is at {keyPath} (it never leaves this host).");
        LogMessage.AsInfo($"Its CSR is at {csrPath}:");
        Console.WriteLine(csr);
        LogMessage.AsInfo("Sign it on the admin machine that holds the root bundle:");
        LogMessage.AsInfo("  weltelio ca sign-intermediate sentinel-intermediate.csr --bundle root-bundle.json --domain internal");
        LogMessage.AsInfo("then bring intermediate-bundle.json here and run:");
        LogMessage.AsInfo("  weltelio bootstrap --intermediate intermediate-bundle.json --bind <private ip>:5385 --host sentinel.internal");
    }

    /// <summary>
    /// Finishes the installation: checks the signed intermediate against this host's key and the
    /// bundle's root, writes Sentinel's config, starts its service and mints the CLI's first
    /// administrator token.
    /// </summary>
    private async Task StartSentinelAsync(string intermediateFile, (string Host, int Port)? valkey)
    {
        await EnsureValkeyAsync(valkey);

        var storageService = GetRequiredService<IStorageService>();
        if (GetRequiredService<IModuleManifestService>().GetModule(SentinelModuleName) is null)
        {
            // The first pass installs the Sentinel module, so without it there is no service to
            // configure.
            throw new UserErrorException("Sentinel isn't installed here yet: run `weltelio bootstrap` without --intermediate first.");
        }

        var bundle = IntermediateBundle.Read(intermediateFile);

        var caDir = Path.Combine(storageService.GetDataDirectory().FullName, "certs", "ca");
        var keyPath = Path.Combine(caDir, "intermediate.key");
        var publicKeyPath = Path.Combine(caDir, IntermediatePublicKeyFile);

        // This only fails when neither key file exists. Which key the certificate carries is
        // checked further down.
        if (!File.Exists(publicKeyPath) && !File.Exists(keyPath))
        {
            throw new UserErrorException($"No intermediate key at {keyPath}: the bundle was signed for another host's CSR.");
        }

        // The certificate must carry THIS host's own key (compare the public halves) and chain to
        // the root the bundle names.
        using var intermediateCertificate = X509Certificate2.CreateFromPem(bundle.IntermediateCertificatePem);
        using var rootCertificate = X509Certificate2.CreateFromPem(bundle.RootCertificatePem);
        using var key = RSA.Create();
        // The public key file is preferred; the private key file is only read when the public file
        // is absent. Either way, only the public half is compared below.
        key.ImportFromPem(await File.ReadAllTextAsync(File.Exists(publicKeyPath) ? publicKeyPath : keyPath));
        // The certificate's SubjectPublicKeyInfo bytes must equal this host's exactly. A
        // certificate signed for any other CSR fails here, before anything is written.
        if (!intermediateCertificate.PublicKey.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo()
                .AsSpan().SequenceEqual(key.ExportSubjectPublicKeyInfo()))
        {
            throw new UserErrorException("The signed intermediate isn't for this host's key: sign the CSR this host wrote.");
        }

        // Both fingerprints go through the CaFingerprint helpers, so differences in how the bundle
        // formats its fingerprint don't cause a false mismatch. The root must match the bundle's
        // fingerprint and also validate the intermediate's chain.
        if (CaFingerprint.Of(rootCertificate) != CaFingerprint.Normalize(bundle.RootFingerprint)
            || !CertificateChainValidator.ValidateAgainstCa(intermediateCertificate,
                   new X509Certificate2Collection(rootCertificate), expected: null, out _))
        {
            throw new UserErrorException("The intermediate doesn't chain to the root of the bundle.");
        }

        await File.WriteAllTextAsync(Path.Combine(caDir, "root.crt"), bundle.RootCertificatePem);
        await File.WriteAllTextAsync(Path.Combine(caDir, "intermediate.crt"), bundle.IntermediateCertificatePem);
        await storageService.FixOwnershipAsync(Path.GetDirectoryName(caDir)!, "weltelio:weltelio");

        // --bind is IP:port.
        var bind = ParseResult.GetValue(_bind)!;
        // Port 0 is rejected because the CLI's base URL below is built from this port, and
        // Sentinel has to listen on a known one.
        if (!IPEndPoint.TryParse(bind, out var bindEndPoint) || bindEndPoint.Port == 0)
        {
            throw new UserErrorException($"--bind '{bind}' isn't an IP:port.");
        }
        // Host names are trimmed, lowercased and stripped of empty entries. The first one left
        // becomes both Sentinel's primary "host" and the host in the CLI's URL.
        var hosts = (ParseResult.GetValue(_hosts) ?? [])
            .Select(h => h.Trim().ToLowerInvariant())
            .Where(h => h.Length > 0)
            .ToList();
        if (hosts.Count == 0)
        {
            hosts.Add(IPAddress.IsLoopback(bindEndPoint.Address) ? "localhost" : bindEndPoint.Address.ToString());
        }
        // This one-use token goes into the config only until the first administrator token is
        // minted.
        var rootToken = GenerateToken();

        var configDir = storageService.GetConfigDirectory();
        Directory.CreateDirectory(configDir.FullName);
        var sentinelConfigPath = Path.Combine(configDir.FullName, "sentinel.yaml");
        OwnerOnlyFile.WriteAllText(sentinelConfigPath, BuildSentinelConfigYaml(bind, hosts, rootToken, bundle.BreakGlassTokenHash, valkey));
        await storageService.FixOwnershipAsync(sentinelConfigPath, "weltelio:weltelio");

        LogMessage.AsInfo("Starting Sentinel ...");
        var serviceService = GetRequiredService<IServiceService>();
        // The service is only created when it's missing, so re-running the second pass reuses the
        // existing service.
        if ((await serviceService.GetServicesAsync()).All(s => s.Name != SentinelServiceName))
        {
            await serviceService.CreateServiceAsync(SentinelServiceName, SentinelModuleName, sentinelConfigPath,
                privileged: false, allowNetBind: false);
        }
        await serviceService.EnableServiceAsync(SentinelServiceName);
        // Restart rather than start, so a service that is already running picks up the config just
        // rewritten.
        await serviceService.RestartServiceAsync(SentinelServiceName);

        var baseUrl = $"https://{hosts[0]}:{bindEndPoint.Port}";
        // The handler pins TLS to the bundle's root fingerprint, so both the health poll and the
        // token request only trust a chain from that root.
        using var http = new HttpClient(PinnedRootHttpHandler.Create(() => bundle.RootFingerprint)) { Timeout = TimeSpan.FromSeconds(10) };
        await WaitForHealthyAsync(http, baseUrl, HealthCheckTimeout);

        // The static token in the config exists for this one request: minting the first
        // administrator token over the TLS listener.
        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/tokens/generate")
        {
            Content = JsonContent.Create(new AccessTokenRequest { Role = "user:admin", Expiration = TimeSpan.FromDays(30) }),
        };
        request.Headers.Add("X-Api-Token", rootToken);

        using var response = await http.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new SystemErrorException($"Sentinel didn't mint the first administrator token ({(int)response.StatusCode}).");
        }
        var minted = await response.Content.ReadFromJsonAsync<AccessToken>()
            ?? throw new SystemErrorException("Sentinel sent no administrator token.");

        // The config on disk forgets the static token again; the break-glass hash stays.
        OwnerOnlyFile.WriteAllText(sentinelConfigPath,
            BuildSentinelConfigYaml(bind, hosts, null, bundle.BreakGlassTokenHash, valkey));

        // The administrator token goes to the CLI's local token file.
        var credentialDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".weltelio");
        Directory.CreateDirectory(credentialDirectory);
        // The administrator token is written owner-only under the user's profile, not in the
        // config directory the service user owns.
        OwnerOnlyFile.WriteAllText(Path.Combine(credentialDirectory, "sentinel-local-token"), minted.TokenValue);

        var cliConfigService = GetRequiredService<ICliConfigService>();
        var config = cliConfigService.Load();
        config.SentinelUrl = baseUrl;
        // The fingerprint is stored normalized, and the success message below shows its first 16
        // characters.
        config.SentinelCaFingerprint = CaFingerprint.Normalize(bundle.RootFingerprint);
        cliConfigService.Save(config);

        LogMessage.AsSuccess($"Sentinel is up at {baseUrl} (root {config.SentinelCaFingerprint[..16]}...).");
        LogMessage.AsInfo("  The CLI holds an administrator token for 30 days; sign in through Identity (`weltelio login`) once it runs,");
        LogMessage.AsInfo("  and use the break-glass token of the root bundle only when nothing else works.");
    }

    /// <summary>
    /// Reach test for the Valkey at --valkey-endpoint: a bounded TCP connect, then a RESP PING
    /// expecting +PONG back (not just a listening socket).
    /// </summary>
    private static async Task EnsureLocalValkeyAvailableAsync(string valkeyHost, int valkeyPort)
    {
        var failureMessage =
            $"Sentinel requires a local Valkey/Redis instance at {valkeyHost}:{valkeyPort}, but none " +
            "responded. Install and start Valkey on this machine first (or point --valkey-endpoint at " +
            "wherever it's listening locally), then re-run bootstrap - Sentinel is only ever configured " +
            "to reach it over loopback.";

        try
        {
            using var client = new TcpClient();
            var connect = client.ConnectAsync(valkeyHost, valkeyPort);
            // The connect is raced against a 3 s delay so an unanswered SYN can't stall bootstrap.
            // Connected is checked too, in case the race ends without a connection.
            if (await Task.WhenAny(connect, Task.Delay(ValkeyCheckTimeout)) != connect || !client.Connected)
            {
                throw new SystemErrorException(failureMessage);
            }

            await using var stream = client.GetStream();
            await stream.WriteAsync(Encoding.ASCII.GetBytes("PING\r\n"));

            var buffer = new byte[64];
            var read = stream.ReadAsync(buffer).AsTask();
            // The PING reply is bounded by the same 3 s timeout. A socket that accepts but never
            // answers counts as unreachable.
            if (await Task.WhenAny(read, Task.Delay(ValkeyCheckTimeout)) != read)
            {
                throw new SystemErrorException(failureMessage);
            }

            var response = Encoding.ASCII.GetString(buffer, 0, await read);
            // Only a RESP "+PONG" passes. Any other listener on the port, or an error reply such
            // as one demanding auth, fails the check.
            if (!response.StartsWith("+PONG", StringComparison.OrdinalIgnoreCase))
            {
                throw new SystemErrorException(failureMessage);
            }
        }
        catch (SystemErrorException)
        {
            throw;
        }
        catch (Exception ex)
        {
            throw new SystemErrorException(failureMessage, ex);
        }

        LogMessage.AsSuccess($"Local Valkey is reachable at {valkeyHost}:{valkeyPort}.");
    }

    /// <summary>
    /// Sentinel needs a Valkey: a given --valkey-endpoint is reach-tested; without one, Sentinel
    /// runs a Valkey of its own.
    /// </summary>
    private static async Task EnsureValkeyAsync((string Host, int Port)? valkey)
    {
        if (valkey is var (valkeyHost, valkeyPort))
        {
            await EnsureLocalValkeyAvailableAsync(valkeyHost, valkeyPort);
            return;
        }

        LogMessage.AsInfo($"Sentinel runs a Valkey of its own (rootless Docker for this user: weltelio tool install-docker, as root, if it isn't installed yet).");
    }

    /// <summary>--valkey-endpoint host:port, or nothing at all.</summary>
    private static (string Host, int Port)? ParseValkeyEndpoint(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        // The last colon splits host from port, so an IPv6 literal works, e.g. "[::1]:6379" splits
        // at index 5 into host "::1" (brackets trimmed) and port 6379. A leading or trailing
        // colon, as in ":6379" or "host:", is rejected.
        var colon = raw.LastIndexOf(':');
        if (colon <= 0 || colon == raw.Length - 1 || !int.TryParse(raw[(colon + 1)..], out var port))
        {
            throw new UserErrorException($"Invalid --valkey-endpoint '{raw}' - expected 'host:port', e.g. 127.0.0.1:6379.");
        }

        return (raw[..colon].Trim('[', ']'), port);
    }

    private async Task InstallFromAsync(IHttpClientFactory httpClientFactory, IStorageService storageService,
        string registryUrl, string token, IEnumerable<string> modules)
    {
        var registry = new RegistryService(httpClientFactory.CreateClient(), GetRequiredService<IRegistryConfigService>(),
            storageService, registryUrl, token);
        var installer = new ModuleService(storageService, registry, GetRequiredService<IModuleManifestService>(),
            ReleaseTrust.From(GetRequiredService<ICliConfigService>().Load()));

        foreach (var moduleName in modules)
        {
            LogMessage.AsInfo($"Installing {moduleName} ...");
            var installed = await installer.InstallModuleAsync(moduleName);
            LogMessage.AsSuccess($"Installed {moduleName} {installed.Version}.");
        }
    }

    /// <summary>Proves a Registry takes the given token (its module list answers).</summary>
    private static async Task EnsureRegistryTakesAsync(HttpClient httpClient, string registryUrl, string token)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, registryUrl + "/api/Modules");
        request.Headers.Add("X-Api-Token", token);

        HttpResponseMessage response;
        try
        {
            response = await httpClient.SendAsync(request);
        }
        catch (HttpRequestException ex)
        {
            throw new UserErrorException($"The Registry at {registryUrl} can't be reached: {ex.Message}");
        }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw new UserErrorException($"The Registry at {registryUrl} refuses the token: HTTP {(int)response.StatusCode}.");
            }
        }
    }

    /// <summary>Mints the pull token this Registry will use, presenting the Identity identity's access token.</summary>
    private static async Task<PullTokenResponse> RequestPullTokenAsync(HttpClient httpClient, string upstreamRegistryUrl, string identityAccessToken, string customer)
    {
        var request = new PullTokenRequest { Customer = customer };

        var httpRequest = new HttpRequestMessage(HttpMethod.Post, $"{upstreamRegistryUrl}/api/tokens/pull")
        {
            Content = JsonContent.Create(request),
        };
        httpRequest.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", identityAccessToken);

        var response = await httpClient.SendAsync(httpRequest);
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync();
            throw new SystemErrorException($"Failed to mint a pull token from '{upstreamRegistryUrl}': {(int)response.StatusCode} {body}");
        }

        return await response.Content.ReadFromJsonAsync<PullTokenResponse>()
            ?? throw new SystemErrorException("Registry returned an empty response when minting a pull token.");
    }

    private static async Task WaitForHealthyAsync(HttpClient httpClient, string baseUrl, TimeSpan timeout)
    {
        var deadline = DateTimeOffset.UtcNow + timeout;

        // The loop polls /health about once a second until the deadline. Both a failed status and
        // a thrown request count as "not yet".
        while (DateTimeOffset.UtcNow < deadline)
        {
            try
            {
                if ((await httpClient.GetAsync($"{baseUrl}/health")).IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch
            {
                // not up yet - keep polling until the deadline
            }

            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        throw new SystemErrorException($"Nothing became healthy at '{baseUrl}' within {timeout.TotalSeconds:F0}s.");
    }

    /// <summary>
    /// The local Registry's own config: loopback on plain HTTP for this host's CLI, its read and
    /// write tokens, and an upstream block pointing at the Registry it mirrors.
    /// </summary>
    private static string BuildRegistryConfigYaml(string localReadToken, string localWriteToken, string upstreamUrl, string upstreamToken)
    {
        // The raw string uses $$, so single braces are literal YAML and only {{...}} interpolates.
        // The body limit is 536870912 bytes (512 MiB).
        return $$"""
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
                - "{{localReadToken}}"
              write:
                - "{{localWriteToken}}"

            upstream:
              url: "{{upstreamUrl}}"
              token: "{{upstreamToken}}"
            """;
    }

    /// <summary>
    /// Sentinel's own config: its host names, the TLS endpoint, the one-use static token (when
    /// given) and the break-glass token hash, and either a pinned Valkey endpoint or a managed one.
    /// </summary>
    private static string BuildSentinelConfigYaml(string bind, IReadOnlyList<string> hosts, string? rootToken,
        string breakGlassHash, (string Host, int Port)? valkey)
    {
        var sb = new StringBuilder();
        // The first host is always written as "host", and any further names as a "hosts" list. The
        // caller guarantees there is at least one.
        sb.AppendLine($"host: {hosts[0]}");
        if (hosts.Count > 1)
        {
            sb.AppendLine("hosts:");
            foreach (var host in hosts.Skip(1))
            {
                sb.AppendLine($"  - {host}");
            }
        }
        sb.AppendLine();
        sb.AppendLine("# TLS only, with Sentinel's own certificate from its intermediate CA");
        sb.AppendLine("http:");
        sb.AppendLine($"  endpoint: {bind}");
        sb.AppendLine();
        sb.AppendLine("auth:");
        if (rootToken is not null)
        {
            sb.AppendLine($"  staticToken: \"{rootToken}\"   # one use: the first administrator token, removed right after");
        }
        sb.AppendLine($"  breakGlassTokenHash: {breakGlassHash}");
        sb.AppendLine();
        sb.AppendLine("valkey:");
        if (valkey is var (valkeyHost, valkeyPort))
        {
            sb.AppendLine($"  host: {valkeyHost}");
            sb.AppendLine($"  port: {valkeyPort}");
        }
        else
        {
            sb.AppendLine("  managed: true   # Sentinel's own container on 127.0.0.1, its password in the storage path");
        }

        return sb.ToString();
    }

    private static string GenerateToken()
    {
        // 32 random bytes become 64 lowercase hex characters, safe to put inside double-quoted
        // YAML.
        var bytes = RandomNumberGenerator.GetBytes(32);
        return Convert.ToHexString(bytes).ToLowerInvariant();
    }

    private static string Prompt(string label, string? providedValue)
    {
        // A value already given by an option is used without prompting. An empty answer at the
        // prompt is an error, not a default.
        if (!string.IsNullOrWhiteSpace(providedValue))
        {
            return providedValue.Trim();
        }

        Console.Write($"{label}: ");
        var input = Console.ReadLine();
        if (string.IsNullOrWhiteSpace(input))
        {
            throw new UserErrorException($"{label} is required.");
        }

        return input.Trim();
    }

    private static string NormalizeUrl(string url)
    {
        url = url.Trim();
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
            && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return "https://" + url;
        }

        return url;
    }
}
