using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <summary>
/// The resolver plan read from the running host's view of DNS: the interface it was read from,
/// its upstream servers, whether they came from DHCP, and whether resolv.conf is a link.
/// </summary>
public sealed record ResolvedPlan(string Interface, IReadOnlyList<System.Net.IPAddress> Servers, bool Dhcp, bool ResolvconfLink);
