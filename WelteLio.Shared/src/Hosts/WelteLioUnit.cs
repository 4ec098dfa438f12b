namespace WelteLio.Shared.Hosts;

/// <summary>
/// An installed service unit and the module it starts.
///
/// Privileged is whether the unit runs as root; AllowNetBind whether it may bind privileged ports.
/// </summary>
public sealed record WelteLioUnit(string Name, string Module, string? ConfigPath, bool Privileged, bool AllowNetBind)
{
    /// <summary>The unit's systemd name, without path or suffix.</summary>
    public string SystemdName => $"weltelio-{Name}";
}
