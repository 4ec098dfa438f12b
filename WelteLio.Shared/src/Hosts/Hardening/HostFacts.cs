using System.Collections.Generic;
using System.IO;

namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>
/// One file for the theme to install: an absolute root-run path, its content, and the octal mode.
/// The theme decides a file's role through a <c>// @Hardening: owner=, perm=</c> header.
/// </summary>
public sealed record HardeningFile(string Path, string Content, UnixFileMode Mode = UnixFileMode.OtherRead | UnixFileMode.GroupRead | UnixFileMode.UserWrite | UnixFileMode.UserRead);

/// <summary>
/// A port reachable only from the listed allow-list entries under EVERY restriction (not "any"). The
/// sources are bare tokens, with no rule vocabulary: nftables takes bare IPs and CIDRs directly, and
/// firewalld wraps each in the <c>rule family="ipv4" source address=…</c> it needs.
/// </summary>
public sealed record RestrictedPort(int Port, IReadOnlyList<string> Sources);

/// <summary>
/// One inbound allow rule on the host: a protocol (<c>tcp</c>/<c>udp</c>, or <see cref="AnyProtocol"/>)
/// and the ports and sources it applies to. The sources are bare tokens, shared by the firewalld and
/// nftables backends.
/// </summary>
public sealed record FirewallRule(string Protocol, IReadOnlyList<string> Ports, IReadOnlyList<string> Sources, string Comment)
{
    /// <summary>The protocol matching packets of any protocol.</summary>
    public const string AnyProtocol = "any";
}

/// <summary>
/// What hosting declares about one node, the typed input to the whole hardening module. It arrives as a
/// gRPC message, a configuration section, or a health payload.
/// </summary>
public sealed record HostFacts(
    IReadOnlyList<int> SshPorts,
    bool KeyLoginSetUp,
    IReadOnlyList<string> SshUsers,
    IReadOnlyList<int> WelteLioPorts,
    IReadOnlyList<int> ExtraPorts,
    IReadOnlyList<string>? SshguardAllow = null)
{
    /// <summary>
    /// Sources allowed the same SSH+SFTP reachability as <see cref="SshPorts"/>, but no longer
    /// anywhere sshguard will ban them: for the fleet's own management CIDR, which an operator watches
    /// themselves and which cannot tell an abusive burst from its own routine. The value is a bare
    /// address or <c>x.x.x.x/n</c>; <c>a.b.c.d/32</c> is <c>a.b.c.d</c>. Empty keeps today's
    /// seven-evidence warning-only tier. Declared by hosting, as <see cref="ExtraPorts"/> is.
    /// </summary>
    public IReadOnlyList<string> SshguardAllow { get; init; } = SshguardAllow ?? System.Array.Empty<string>();

    /// <summary>
    /// The underlay / overlay prefixes moving between this node and its peers. IPsec, sshd, the DNS
    /// listener, and the firewall backend restrict to exactly this set, so nothing underlay-specific
    /// leaks through. Empty for a standalone node.
    /// </summary>
    public IReadOnlyList<string> PrivateNetworks { get; init; } = System.Array.Empty<string>();

    /// <summary>The TCP ports reachable only from <see cref="PrivateNetworks"/>.</summary>
    public IReadOnlyList<int> PrivatePorts { get; init; } = System.Array.Empty<int>();

    /// <summary>The UDP ports reachable only from <see cref="PrivateNetworks"/>.</summary>
    public IReadOnlyList<int> PrivateUdpPorts { get; init; } = System.Array.Empty<int>();

    /// <summary>
    /// Ports reachable only from the listed allow-list entries under every restriction, eBPF included.
    /// A healthcheck or metrics exporter, public, but not to the whole internet. Empty for a fleet that
    /// declares none, which keeps today's firewall exactly.
    /// </summary>
    public IReadOnlyList<RestrictedPort> RestrictedPorts { get; init; } = System.Array.Empty<RestrictedPort>();

    /// <summary>
    /// What this node is, and whether the address that recognised it is settled. The responder uses
    /// the result for hardening only, never for credentials, routes, signing keys, matching, or trust.
    /// </summary>
    public HostRole Role { get; init; }

    /// <summary>How the role was settled, for a bootstrap log and an operator inspecting a box.</summary>
    public string RoleDetectedBy { get; init; }

    /// <summary>
    /// The public address every other cluster node is known by. The leader, routers, and mesh add these
    /// as IPsec peers. Empty for a standalone node.
    /// </summary>
    public IReadOnlyList<string> Peers { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// The cloud's load-balancer address ranges, which reach a mid node's healthcheck port. Hosting
    /// learns them from provisioning and sends them, or takes them from a default table. Empty for a
    /// standalone node.
    /// </summary>
    public IReadOnlyList<string> LoadBalancers { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// The pod and service CIDRs the CNI allocates from. A cluster node refuses source spoofing from
    /// these prefixes, and a router's traffic to them is what egress NAT exempts.
    /// </summary>
    public IReadOnlyList<string> PodNetworks { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Destination NAT from one port to another, applied before the RPKI gate, IPsec inspection, or
    /// connection tracking see a packet, and inbound only: host-originated traffic is not rewritten.
    /// </summary>
    public IReadOnlyList<ForwardedPort> ForwardedPorts { get; init; }

    /// <summary>
    /// Egress fenced to the caller-supplied host addresses for one unprivileged account. The firewall
    /// surface is peer isolation, RPKI exemption, and sshguard allow-listing.
    /// </summary>
    public ContainerEgressFacts? ContainerEgress { get; init; }
}

/// <summary>
/// Egress fenced to some hosts for one account, by uid. nftables scripts it with <c>meta skuid</c>;
/// firewalld cannot, so it stays best-effort there.
/// </summary>
public sealed record ContainerEgressFacts(int Uid, IReadOnlyList<string> HostAddresses);
