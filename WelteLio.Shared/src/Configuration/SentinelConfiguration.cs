namespace WelteLio.Shared.Configuration;

/// <summary>Where a service reaches Sentinel (<c>sentinel:</c> in its configuration), as <c>service join</c> writes it.</summary>
public class SentinelConfiguration
{
    [ConfigurationValue("sentinel:url")]
    public string? Url { get; set; }

    [ConfigurationValue("sentinel:token")]
    public string? Token { get; set; }

    /// <summary>SHA-256 of Sentinel's root certificate, which its TLS chain must lead to.</summary>
    [ConfigurationValue("sentinel:caFingerprint")]
    public string? CaFingerprint { get; set; }

    /// <summary>Accepts Sentinel's certificate without a pinned root.</summary>
    [ConfigurationValue("sentinel:allowUnpinned")]
    public bool AllowUnpinned { get; set; }

    /// <summary>The older names of <see cref="Url"/> and <see cref="Token"/>, read from the same keys.</summary>
    [ConfigurationValue("sentinel:url")]
    public string? SentinelUrl { get; set; }

    [ConfigurationValue("sentinel:token")]
    public string? SentinelToken { get; set; }

    /// <summary>The <c>ip:port</c> the service listens on for Sentinel.</summary>
    [ConfigurationValue("sentinel:endpoint")]
    public string? SentinelEndpoint { get; set; }
}
