namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>
/// The state a host-hardening apply recorded before it changed anything: file contents, a record, and
/// whether the firewall was active.
/// </summary>
public sealed record HardeningSnapshot(
    IReadOnlyDictionary<string, string> Files,
    string Record,
    bool FirewallWasActive);

/// <summary>
/// Reports a failed host-hardening step.
/// </summary>
public sealed class HardeningException(string message) : Exception(message);
