// Stand-in for the product's Sentinel server, which can't be had here. It serves the HTTPS API the
// CLI calls (tokens, services, host reports, maintenance documents and drafts) with a certificate
// it issues itself from Sentinel's intermediate CA, and keeps what it is sent in a file under its
// storage path. Started as `Sentinel.Standin --config <sentinel.yaml>` (the file `sentinel activate`
// writes), with `--identity-url <url>` to take the access tokens of users signed in at that Identity.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Identity;

namespace WelteLio.Stubs.Sentinel;

public static class SentinelStandin
{
    public static async Task<int> Main(string[] args)
    {
        WebApplication app;
        try
        {
            app = Build(args);
        }
        catch (StandinSetupException e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }

        await app.RunAsync();
        return 0;
    }

    /// <summary>The stand-in, configured from <c>--config &lt;sentinel.yaml&gt;</c> and ready to start.</summary>
    public static WebApplication Build(string[] args)
    {
        var configuration = new TalaryonConfiguration().AddCommandLineArgs(args);
        var configPath = configuration.GetConfigFilePath();
        if (string.IsNullOrEmpty(configPath) || !File.Exists(configPath))
            throw new StandinSetupException("Give the Sentinel configuration: --config <sentinel.yaml> (`weltelio sentinel activate` writes it).");
        configuration.AddYamlFile();

        var settings = new StandinSettings(configuration);
        var listeners = configuration.Get<HttpConfiguration>().Listeners;
        if (listeners.Count == 0)
            throw new StandinSetupException($"{configPath} names no http:endpoint to listen on.");

        var https = ServingCertificate.Issue(settings);
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [] });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            foreach (var listener in listeners)
                kestrel.Listen(listener, options => options.UseHttps(https));
        });

        var state = new SentinelState(Path.Combine(settings.StoragePath, "sentinel", "standin-state.json"));
        var app = builder.Build();
        var identity = string.IsNullOrWhiteSpace(settings.IdentityUrl) ? null : new IdentityJwtValidator(settings.IdentityUrl, new HttpClient());
        Api.Map(app, settings, state, identity);
        return app;
    }
}

/// <summary>What the stand-in reads of <c>sentinel.yaml</c>.</summary>
public sealed class StandinSettings
{
    public StandinSettings(TalaryonConfiguration configuration)
    {
        var host = configuration.GetValue<string>("host");
        if (string.IsNullOrWhiteSpace(host))
            throw new StandinSetupException("The configuration names no host: Sentinel's certificate needs its name.");
        Hosts = [host, .. configuration.GetValue<List<string>>("hosts") ?? []];
        StaticToken = configuration.GetValue<string>("auth:staticToken");
        BreakGlassTokenHash = configuration.GetValue<string>("auth:breakGlassTokenHash");
        StoragePath = configuration.Get<GlobalConfiguration>().StoragePath;
        IdentityUrl = configuration.GetValue<string>("identity-url");
    }

    /// <summary>The Identity whose signed-in users are taken (<c>--identity-url</c>), if any.</summary>
    public string? IdentityUrl { get; }

    /// <summary>Sentinel's names, the first the one the CLI uses.</summary>
    public IReadOnlyList<string> Hosts { get; }

    /// <summary>The one-time bootstrap token, while the configuration carries it.</summary>
    public string? StaticToken { get; }

    /// <summary>SHA-256 hex of the root bundle's break-glass token.</summary>
    public string? BreakGlassTokenHash { get; }

    public string StoragePath { get; }

    /// <summary>Whether a host is one of Sentinel's own (an order there may need the keyring's quorum).</summary>
    public bool RunsSentinel(string host) => Hosts.Contains(host.Trim(), StringComparer.OrdinalIgnoreCase);

    /// <summary>Where Sentinel's intermediate CA lives (as `sentinel init` and `sentinel activate` leave it).</summary>
    public string CaDirectory => Path.Combine(StoragePath, "certs", "ca");

    /// <summary>Sentinel's root and intermediate, PEM: what a client pinned to the root checks the handshake with.</summary>
    public string CaChainPem => File.ReadAllText(Path.Combine(CaDirectory, "intermediate.crt")).TrimEnd() + "\n" +
                                File.ReadAllText(Path.Combine(CaDirectory, "root.crt")).TrimEnd() + "\n";
}

/// <summary>Sentinel's serving certificate, issued at start from its intermediate CA for its host names.</summary>
public static class ServingCertificate
{
    public static HttpsConnectionAdapterOptions Issue(StandinSettings settings)
    {
        var intermediatePath = Path.Combine(settings.CaDirectory, "intermediate.crt");
        var rootPath = Path.Combine(settings.CaDirectory, "root.crt");
        var keyPath = Path.Combine(settings.CaDirectory, "intermediate.key");
        if (!File.Exists(intermediatePath) || !File.Exists(rootPath) || !ProtectedKeyFile.Exists(keyPath))
            throw new StandinSetupException($"No signed intermediate CA in {settings.CaDirectory}: `weltelio sentinel init`, `ca sign` and `sentinel activate` put it there.");

        var intermediate = X509Certificate2.CreateFromPem(File.ReadAllText(intermediatePath));
        using var intermediateKey = RSA.Create();
        intermediateKey.ImportFromPem(ProtectedKeyFile.ReadAllText(keyPath));
        if (!intermediateKey.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(intermediate.PublicKey.ExportSubjectPublicKeyInfo()))
            throw new StandinSetupException($"{intermediatePath} isn't the certificate of {keyPath}.");

        // The intermediate's Name Constraints decide which names it may sign.
        if (CaBuilder.Refuses(intermediate, settings.Hosts) is { } refusal)
            throw new StandinSetupException(refusal + ".");

        var key = RSA.Create(2048);
        // The names go into the SAN only: a CN that reads as a host name would be checked against the
        // intermediate's Name Constraints too.
        var request = new CertificateRequest("CN=WelteLio Sentinel", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        foreach (var host in settings.Hosts)
        {
            if (IPAddress.TryParse(host.Trim('[', ']'), out var address)) names.AddIpAddress(address);
            else names.AddDnsName(host);
        }
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(intermediate, true, false));

        var now = DateTimeOffset.UtcNow;
        var notAfter = now.AddDays(90) < intermediate.NotAfter ? now.AddDays(90) : new DateTimeOffset(intermediate.NotAfter.ToUniversalTime());
        using var issuer = intermediate.CopyWithPrivateKey(intermediateKey);
        using var issued = request.Create(issuer, now.AddMinutes(-5), notAfter, RandomNumberGenerator.GetBytes(16));

        // The handshake carries the intermediate; TLS leaves the root out, so a client pinned to it
        // fetches it from /ca.crt.
        return new HttpsConnectionAdapterOptions
        {
            ServerCertificate = issued.CopyWithPrivateKey(key),
            ServerCertificateChain = [intermediate],
        };
    }
}

/// <summary>A configuration the stand-in can't start with; its message says why.</summary>
public sealed class StandinSetupException(string message) : Exception(message);
