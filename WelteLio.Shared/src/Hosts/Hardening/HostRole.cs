namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>The platform of a WelteLio host — the axis along which the hardening steps specialize.</summary>
public enum HostRole
{
    /// <summary>The ecosystem host footprint.</summary>
    Ecosystem,

    /// <summary>The node footprint.</summary>
    Node
}
