using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// How Valkey is sought on this machine: a managed one of its own, or an outside one given by
/// <see cref="ConfiguredHost"/> and the password and user settings next to it.
/// </summary>
public class ManagedValkeyConfiguration
{
    /// <summary>Whether a Valkey of its own is used; left unset, the other settings decide.</summary>
    [ConfigurationValue("valkey:managed")]
    public bool? Managed { get; set; }

    /// <summary>
    /// Whether the Valkey is shared; a shared one is never managed.
    /// </summary>
    [ConfigurationValue("valkey:shared")]
    public bool Shared { get; set; }

    /// <summary>
    /// Where an outside Valkey listens.
    /// </summary>
    [ConfigurationValue("valkey:host")]
    public string? ConfiguredHost { get; set; }

    /// <summary>
    /// The password of an outside Valkey.
    /// </summary>
    [ConfigurationValue("valkey:password")]
    public string? ConfiguredPassword { get; set; }

    /// <summary>
    /// The Valkey user name of an outside Valkey.
    /// </summary>
    [ConfigurationValue("valkey:user")]
    public string? ConfiguredUser { get; set; }

    /// <summary>
    /// The port of a managed one.
    /// </summary>
    [ConfigurationValue("valkey:managedPort")]
    public int? ManagedPort { get; set; }

    /// <summary>
    /// False when <see cref="Shared"/> is set; otherwise <see cref="Managed"/>, or, when that is
    /// unset, whether no outside host, password or user is configured.
    /// </summary>
    public bool IsManaged => !Shared && (Managed ?? (ConfiguredHost == null
        && ConfiguredPassword == null && ConfiguredUser == null));
}
