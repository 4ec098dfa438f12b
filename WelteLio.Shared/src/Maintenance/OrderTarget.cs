namespace WelteLio.Shared.Maintenance;

/// <summary>
/// What an order takes aim at: the parameters every channel composes the
/// same way, taken from the order in one place.
/// Parameters absent where the Kind takes none.
/// </summary>
public sealed record OrderTarget(string? Package = null, string? Unit = null, int? Port = null, string? Runner = null, int? Minutes = null)
{
    /// <summary>The target an order names.</summary>
    public static OrderTarget Of(MaintenanceOrder order) => new(order.Package, order.Unit, order.Port, order.Runner, order.Minutes);
}
