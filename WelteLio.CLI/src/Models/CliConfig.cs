namespace WelteLio.CLI.Models;

/// <summary>
/// Settings the CLI stores for this installation.
/// </summary>
public class CliConfig
{
    public string? IdentityUrl { get; set; }
    public string? SentinelUrl { get; set; }
    /// <summary>
    /// Stored alongside SentinelUrl and compared against Sentinel's CA root.
    /// </summary>
    public string? SentinelCaFingerprint { get; set; }

    public string? RegistryUrl { get; set; }

    /// <summary>
    /// The maintenance root's fingerprint - what an enrolled Warden is pinned to.
    /// </summary>
    public string? MaintenanceRootFingerprint { get; set; }

    /// <summary>
    /// Whether modules from the registry may be unsigned. Off by default, for modules built but not signed with a
    /// <see cref="TrustedReleaseKeys"/> key.
    /// </summary>
    public bool AllowUnsignedModules { get; set; }

    /// <summary>
    /// Release key public parts this installation's modules may be signed with, as the registry serves them.
    /// Empty with <see cref="AllowUnsignedModules"/> off: no module installs at all.
    /// </summary>
    public List<string> TrustedReleaseKeys { get; set; } = [];
}
