namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for Sentinel configuration.
/// </summary>
public interface ISentinelConfigService {
    /// <summary>
    /// Gets the Sentinel controller URL.
    /// </summary>
    string GetSentinelUrl();

    /// <summary>
    /// Gets the Sentinel core token (optional).
    /// </summary>
    string GetSentinelToken();

    /// <summary>
    /// True when the engaged configuration uses an interactive Kagami (WelteLio.Identity)
    /// session rather than a bootstrap core token.
    /// </summary>
    bool UsesIdentitySession();
}
