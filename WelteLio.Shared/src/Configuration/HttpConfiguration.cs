using System.Net;

namespace WelteLio.Shared.Configuration;

/// <summary>A service's HTTP listeners (<c>http:</c> in its configuration) and who may reach them.</summary>
public class HttpConfiguration
{
    /// <summary>The public listeners, <c>ip:port</c> each.</summary>
    [ConfigurationValue("http:endpoint")]
    public List<string> Endpoint { get; set; } = [];

    /// <summary>The listeners for the platform's own services, <c>ip:port</c> each.</summary>
    [ConfigurationValue("http:internalEndpoint")]
    public List<string> InternalEndpoint { get; set; } = [];

    /// <summary>The addresses or networks (CIDR) that may connect; empty, every source may.</summary>
    [ConfigurationValue("http:allowFrom")]
    public List<string> AllowFrom { get; set; } = [];

    public IReadOnlyList<IPEndPoint> Listeners => Endpoint.Select(IPEndPoint.Parse).ToList();

    public IReadOnlyList<IPEndPoint> InternalListeners => InternalEndpoint.Select(IPEndPoint.Parse).ToList();

    /// <summary>Plain HTTP on the public listeners, without TLS (loopback-only services).</summary>
    [ConfigurationValue("http:insecure")]
    public bool IsInsecure { get; set; }

    [ConfigurationValue("http:maxRequestBodySize")]
    public long MaxRequestBodySize { get; set; } = 1024 * 1024;

    /// <summary>A PEM certificate the public listeners present instead of the service certificate.</summary>
    [ConfigurationValue("http:cert:path")]
    public string? CertificatePath { get; set; }

    /// <summary>The PEM key of <see cref="CertificatePath"/>.</summary>
    [ConfigurationValue("http:cert:key")]
    public string? CertificateKey { get; set; }

    /// <summary>Whether the public listeners ask for client certificates (<see cref="Configuration.ClientCertificates"/>); empty, the default.</summary>
    [ConfigurationValue("http:cert:clients")]
    public string? ClientCertificates { get; set; }

    public ClientCertificates ClientCertificateMode =>
        ClientCertificatesMode.Parse(ClientCertificates ?? string.Empty, Configuration.ClientCertificates.NoCertificate);

    /// <summary>The proxies (addresses or CIDR networks) whose X-Forwarded-* headers are believed.</summary>
    [ConfigurationValue("http:trustedProxies")]
    public List<string> TrustedProxies { get; set; } = [];

    /// <summary>Rate limiting as configured; null when unset, so an app's default can apply.</summary>
    [ConfigurationValue("http:rateLimiting")]
    public bool? RateLimitingSetting { get; set; }

    public bool RateLimitingEnabled => RateLimitingSetting ?? false;

    /// <summary>Requests each client may make per window.</summary>
    [ConfigurationValue("http:rateLimit")]
    public int RateLimit { get; set; } = 100;

    [ConfigurationValue("http:rateLimitWindowSeconds")]
    public int RateLimitWindowSeconds { get; set; } = 60;

    /// <summary>Requests over the limit that wait for the next window.</summary>
    [ConfigurationValue("http:queueLimit")]
    public int QueueLimit { get; set; } = 2;

    /// <summary>The path prefixes that are rate limited; empty, every path.</summary>
    [ConfigurationValue("http:rateLimitPaths")]
    public List<string> RateLimitPaths { get; set; } = [];

    [ConfigurationValue("http:rateLimitExemptLoopback")]
    public bool RateLimitExemptLoopback { get; set; }

    /// <summary>Extra sources of the content security policy's directives.</summary>
    [ConfigurationValue("http:csp:scriptSources")]
    public List<string> ScriptSources { get; set; } = [];

    [ConfigurationValue("http:csp:styleSources")]
    public List<string> StyleSources { get; set; } = [];

    [ConfigurationValue("http:csp:fontSources")]
    public List<string> FontSources { get; set; } = [];

    [ConfigurationValue("http:csp:connectSources")]
    public List<string> ConnectSources { get; set; } = [];
}

/// <summary>A service's gRPC listeners (<c>grpc:</c> in its configuration) and who may reach them.</summary>
public class GrpcConfiguration
{
    /// <summary>The listeners, <c>ip:port</c> each.</summary>
    [ConfigurationValue("grpc:endpoint")]
    public List<string> Endpoint { get; set; } = [];

    /// <summary>The addresses or networks (CIDR) that may connect; empty, every source may.</summary>
    [ConfigurationValue("grpc:allowFrom")]
    public List<string> AllowFrom { get; set; } = [];

    public IReadOnlyList<IPEndPoint> Listeners => Endpoint.Select(IPEndPoint.Parse).ToList();

    /// <summary>A token callers present instead of a Sentinel service token; with one, the gRPC listeners run without TLS (standalone).</summary>
    [ConfigurationValue("grpc:staticToken")]
    public string? StaticToken { get; set; }

    [ConfigurationValue("grpc:cert:clients")]
    public string? ClientCertificates { get; set; }

    /// <summary>Whether the gRPC listeners ask for client certificates; by default they accept one.</summary>
    public ClientCertificates ClientCertificateMode =>
        ClientCertificatesMode.Parse(ClientCertificates ?? string.Empty, Configuration.ClientCertificates.Optional);
}

/// <summary>Settings every service shares.</summary>
public class GlobalConfiguration
{
    /// <summary>Where the service keeps its data.</summary>
    [ConfigurationValue("storage:path")]
    public string StoragePath { get; set; } = "/var/lib/weltelio";

    /// <summary>The port the service's main API listens on.</summary>
    [ConfigurationValue("port")]
    public int Port { get; set; }

    /// <summary>The PEM certificate and key of the service's own HTTPS listener.</summary>
    [ConfigurationValue("cert:path")]
    public string? CertificatePath { get; set; }

    [ConfigurationValue("cert:key")]
    public string? CertificateKey { get; set; }
}
