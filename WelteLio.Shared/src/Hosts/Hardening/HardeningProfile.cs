using System.Net;
using System.Net.Sockets;
using System.Text;

namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>
/// The rendered hardening files and firewall rules for a host. No I/O: writing them is the caller's job.
/// </summary>
public static class HardeningProfile
{
    /// <summary>
    /// This has to change together with the "v2" in Marker and with Versions.
    /// </summary>
    public const int Version = 2;

    public const string Marker = MarkerPrefix + " v2 (weltelio host harden) - plan/Plan-host-maintenance.md";

    public const string MarkerPrefix = "# WelteLio hardening profile";

    /// <summary>Profile versions that version 2 still recognises and overwrites.</summary>
    public static readonly IReadOnlyCollection<int> Versions = [2];

    public const string SshDropIn = "/etc/ssh/sshd_config.d/10-weltelio.conf";

    public const string SysctlFile = "/etc/sysctl.d/90-weltelio.conf";

    public const string FirewallFile = "/etc/weltelio/firewall.nft";

    public const string FirewallUnit = "/etc/systemd/system/weltelio-firewall.service";

    public const string AutoUpgradesFile = "/etc/apt/apt.conf.d/52weltelio-unattended-upgrades";

    public const string NeedrestartFile = "/etc/needrestart/conf.d/90-weltelio.conf";

    public const string AuditRulesFile = "/etc/audit/rules.d/90-weltelio.rules";

    public const string CoredumpFile = "/etc/systemd/coredump.conf.d/90-weltelio.conf";

    public const string LimitsFile = "/etc/security/limits.d/90-weltelio.conf";

    public const string SshguardAllowFile = "/etc/weltelio/sshguard-whitelist";

    public const string SshguardDropIn = "/etc/systemd/system/sshguard.service.d/90-weltelio.conf";

    public const string ContainerEgressFile = "/etc/weltelio/container-egress.nft";

    public const string ContainerEgressUnit = "/etc/systemd/system/weltelio-container-egress.service";

    /// <summary>The nftables table owned by the container egress rules.</summary>
    public const string ContainerEgressTable = "weltelio_container_egress";

    /// <summary>The files and table of the earlier browser egress rules.</summary>
    public const string LegacyBrowserEgressFile = "/etc/weltelio/browser-egress.nft";

    public const string LegacyBrowserEgressUnit = "/etc/systemd/system/weltelio-browser-egress.service";

    public const string LegacyBrowserEgressTable = "weltelio_browser";

    /// <summary>The allow list the sshguard package reads itself; the drop-in keeps it in use.</summary>
    public const string SshguardPackageAllowFile = "/etc/sshguard/whitelist";

    /// <summary>The placeholder a profile carries when no Peer_URL is known.</summary>
    public const string PeerPlaceholder = "<node-ip>";

    /// <summary>The systemd-resolved stub resolver, which containers may still reach for names.</summary>
    public const string ResolverStub = "127.0.0.53";

    /// <summary>
    /// Whether a file on the host carries a hardening profile of this or an earlier version: the marker
    /// is "# WelteLio hardening profile v<n>", for every n we ever wrote.
    /// </summary>
    public static bool IsOwn(string content) => content.Contains(MarkerPrefix, StringComparison.Ordinal);

    /// <summary>
    /// Every file the profile is made of, for this host. A node never gets the firewall files, and no
    /// host gets them when the firewall is turned off.
    /// </summary>
    public static IReadOnlyList<HardeningFile> Render(HostFacts facts, bool firewall = true) =>
        All(facts).Where(f => firewall && facts.Role != HostRole.Node || !IsFirewallFile(f.Path)).ToList();

    public static bool IsFirewallFile(string path) => path is FirewallFile or FirewallUnit;

    const UnixFileMode DefaultMode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead;

    static IReadOnlyList<HardeningFile> All(HostFacts facts)
    {
        // Without egress facts the container egress files are left out entirely, not rendered
        // empty.
        var egress = facts.ContainerEgress is null ? Array.Empty<HardeningFile>() : [
            new HardeningFile(ContainerEgressFile, ContainerEgress(facts.ContainerEgress),
                UnixFileMode.UserRead | UnixFileMode.UserWrite),
            new HardeningFile(ContainerEgressUnit, ContainerEgressService(facts.ContainerEgress.Uid), DefaultMode)];
        return
        [
            ..egress,
            new HardeningFile(SshDropIn, Ssh(facts), DefaultMode),
            new HardeningFile(SysctlFile, Sysctl(facts.Role), DefaultMode),
            new HardeningFile(FirewallFile, Firewall(facts), UnixFileMode.UserRead | UnixFileMode.UserWrite),
            new HardeningFile(FirewallUnit, FirewallService(), DefaultMode),
            new HardeningFile(AutoUpgradesFile, AutoUpgrades(), DefaultMode),
            new HardeningFile(NeedrestartFile, Needrestart(facts.Role), DefaultMode),
            new HardeningFile(AuditRulesFile, AuditRules(facts.Role), UnixFileMode.UserRead | UnixFileMode.UserWrite),
            new HardeningFile(CoredumpFile, Coredump(), DefaultMode),
            new HardeningFile(LimitsFile, Limits(), DefaultMode),
            new HardeningFile(SshguardAllowFile, SshguardAllow(facts), DefaultMode),
            new HardeningFile(SshguardDropIn, SshguardService(), DefaultMode)
        ];
    }

    /// <summary>
    /// The SSH settings. Refuses nothing it cannot know: a box without any key yet keeps passwords, since
    /// the alternative is to lock everybody out.
    /// </summary>
    public static string Ssh(HostFacts facts)
    {
        var text = new StringBuilder();
        text.AppendLine(Marker);
        // The password lines are only written once a key login exists, so hardening never locks
        // out a box that has no key yet.
        if (facts.KeyLoginSetUp)
        {
            text.AppendLine("PasswordAuthentication no");
            text.AppendLine("KbdInteractiveAuthentication no");
        }
        else
        {
            text.AppendLine("# No SSH key is set up for any account: passwords stay allowed, or nobody could log in any more.");
            text.AppendLine("# Add a key to ~/.ssh/authorized_keys and run `weltelio host harden --apply` again.");
        }
        text.AppendLine("PermitRootLogin prohibit-password");
        text.AppendLine("PermitEmptyPasswords no");
        text.AppendLine("PubkeyAuthentication yes");
        // With a key set up only keys log in; without one, a password stays an alternative.
        text.AppendLine("AuthenticationMethods publickey" + (facts.KeyLoginSetUp ? "" : " password"));
        // AllowUsers is left out when the list is empty; an empty AllowUsers would not be valid,
        // and leaving it out keeps every account allowed.
        if (facts.SshUsers.Count > 0) text.AppendLine($"AllowUsers {string.Join(' ', facts.SshUsers)}");
        text.AppendLine("MaxAuthTries 6");
        text.AppendLine("MaxSessions 4");
        text.AppendLine("LoginGraceTime 30");
        text.AppendLine("ClientAliveInterval 300");
        text.AppendLine("ClientAliveCountMax 2");
        text.AppendLine("X11Forwarding no");
        text.AppendLine("AllowAgentForwarding no");
        text.AppendLine("AllowTcpForwarding no");
        text.AppendLine("AllowStreamLocalForwarding no");
        text.AppendLine("PermitTunnel no");
        text.AppendLine("PermitUserEnvironment no");
        text.AppendLine("IgnoreRhosts yes");
        text.AppendLine("HostbasedAuthentication no");
        text.AppendLine("LogLevel VERBOSE");
        // OpenSSH 10 (Ubuntu 26 and later) dropped the NIST curves and DSA outright, and ships the
        // post-quantum hybrids itself: listing only the modern ones keeps the same servers answering on
        // both OpenSSH eras.
        text.AppendLine("KexAlgorithms mlkem768x25519-sha256,sntrup761x25519-sha512,curve25519-sha256,curve25519-sha256@libssh.org");
        text.AppendLine("Ciphers chacha20-poly1305@openssh.com,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
        // ssh-rsa is refused here: its SHA-1 signature scheme stopped upstream years ago, and CentOS 10
        // rejects it (OpenSSH 9.9)
        text.AppendLine("MACs hmac-sha2-512-etm@openssh.com,hmac-sha2-256-etm@openssh.com");
        text.AppendLine("HostKeyAlgorithms ssh-ed25519,rsa-sha2-512,rsa-sha2-256");
        return text.ToString();
    }

    /// <summary>
    /// The kernel parameters. Deliberately the conventional subset: nothing here changes how a node
    /// really forwards or connects (no bridge-nf-call, no source routing, no ip_forward), and
    /// kernel.modules_disabled is left alone (it would break installing kernel modules).
    /// </summary>
    public static string Sysctl(HostRole role = HostRole.Ecosystem) =>
        $"{Marker}\n{string.Join('\n', SysctlLines().Where(line => role != HostRole.Node || !line.Contains(".rp_filter", StringComparison.Ordinal)))}\n";

    static IEnumerable<string> SysctlLines() =>
    [
        "kernel.kptr_restrict = 2",
        "kernel.dmesg_restrict = 1",
        "kernel.unprivileged_bpf_disabled = 1",
        "net.core.bpf_jit_harden = 2",
        "kernel.yama.ptrace_scope = 1",
        "kernel.kexec_load_disabled = 1",
        "kernel.sysrq = 0",
        "kernel.perf_event_paranoid = 3",
        "fs.suid_dumpable = 0",
        "fs.protected_hardlinks = 1",
        "fs.protected_symlinks = 1",
        "fs.protected_fifos = 2",
        "fs.protected_regular = 2",
        "net.ipv4.tcp_syncookies = 1",
        "net.ipv4.conf.all.rp_filter = 1",
        "net.ipv4.conf.default.rp_filter = 1",
        "net.ipv4.conf.all.accept_redirects = 0",
        "net.ipv4.conf.default.accept_redirects = 0",
        "net.ipv4.conf.all.secure_redirects = 0",
        "net.ipv4.conf.default.secure_redirects = 0",
        "net.ipv4.conf.all.send_redirects = 0",
        "net.ipv4.conf.default.send_redirects = 0",
        "net.ipv4.conf.all.accept_source_route = 0",
        "net.ipv4.conf.default.accept_source_route = 0",
        "net.ipv4.conf.all.log_martians = 1",
        "net.ipv4.icmp_echo_ignore_broadcasts = 1",
        "net.ipv4.icmp_ignore_bogus_error_responses = 1",
        "net.ipv6.conf.all.accept_redirects = 0",
        "net.ipv6.conf.default.accept_redirects = 0",
        "net.ipv6.conf.all.accept_source_route = 0",
        "net.ipv6.conf.default.accept_source_route = 0"
    ];

    /// <summary>
    /// The firewall table. Nobody can reach anything but SSH, the host's ports (WelteLioPorts minus
    /// PrivatePorts, plus the allowed extra ports) from anywhere, PrivatePorts only from the private
    /// networks, and restricted ports only from their sources. Loopback, established traffic, ICMP and
    /// DHCP answers pass; invalid packets are dropped.
    /// </summary>
    public static string Firewall(HostFacts facts)
    {
        // Duplicates are dropped and ports sorted so the same facts always render the same text;
        // for example ports 443, 80, 443 become "{ 80, 443 }".
        string Set(IEnumerable<int> ports) => "{ " + string.Join(", ", ports.Distinct().Order()) + " }";
        // SSH ports are taken out because they get their own rate-limited rule below; a port
        // listed in both would otherwise also be accepted without the limit. Example: WelteLio 22,
        // 80, 5432 with private 5432, extra 8443 and SSH 22 gives 80, 8443.
        var open = facts.WelteLioPorts.Except(facts.PrivatePorts).Concat(facts.ExtraPorts).Except(facts.SshPorts).Distinct().ToList();
        var tcpPrivate = facts.PrivatePorts.Except(facts.SshPorts).Distinct().ToList();
        // 68 and 546 are left out because the DHCP rules below already accept them, from any
        // source.
        var udpPrivate = facts.PrivateUdpPorts.Except(new[] { 68, 546 }).Distinct().ToList();
        var text = new StringBuilder();
        text.AppendLine("#!/usr/sbin/nft -f");
        text.AppendLine(Marker);
        // The bare "table" line creates the table if it is missing, so the "delete" that follows
        // never fails on a first run. All of this loads as one nft transaction, so there is never
        // a moment with no rules.
        text.AppendLine("# replaced as a whole: created if missing, then dropped and written again, in one transaction");
        text.AppendLine("table inet weltelio");
        text.AppendLine("delete table inet weltelio");
        text.AppendLine("table inet weltelio {");
        text.AppendLine("    chain input {");
        // With policy drop, anything that no accept rule below matches is refused.
        text.AppendLine("        type filter hook input priority filter; policy drop;");
        text.AppendLine("        iif lo accept");
        // Replies to the host's own connections are accepted before any port rule, so outgoing
        // traffic keeps working under the drop policy.
        text.AppendLine("        ct state established,related accept");
        // Invalid packets are dropped before the port rules can accept them.
        text.AppendLine("        ct state invalid drop");
        // ICMPv4 and ICMPv6 in one rule
        text.AppendLine("        meta l4proto { icmp, ipv6-icmp } limit rate 20/second accept");
        // DHCPv4 answers are accepted from any source, because the server address is not known in
        // advance.
        text.AppendLine("        udp dport 68 accept comment \"DHCP answers\"");
        // DHCPv6 answers come from link-local addresses only, so the rule is limited to fe80::/10.
        text.AppendLine("        ip6 saddr fe80::/10 udp dport 546 accept comment \"DHCPv6 answers\"");
        // netfilter executes every chain bound to this hook, even when this chain has already accepted a
        // packet. Here connection establishment is rate-limited before netavark's ACCEPT chain later
        // admits published services and proxy return traffic.
        text.AppendLine($"        tcp dport {Set(facts.SshPorts)} ct state new limit rate 30/minute burst 10 packets accept comment \"SSH\"");
        if (open.Count > 0) text.AppendLine($"        tcp dport {Set(open)} accept comment \"WelteLio\"");
        if (tcpPrivate.Count > 0)
            foreach (var (family, networks) in PrivateNetworksByFamily(facts.PrivateNetworks))
                text.AppendLine($"        {family} saddr {{ {string.Join(", ", networks)} }} tcp dport {Set(tcpPrivate)} accept comment \"WelteLio private\"");
        if (udpPrivate.Count > 0)
            foreach (var (family, networks) in PrivateNetworksByFamily(facts.PrivateNetworks))
                text.AppendLine($"        {family} saddr {{ {string.Join(", ", networks)} }} udp dport {Set(udpPrivate)} accept comment \"WelteLio private\"");
        foreach (var (family, sources, ports) in RestrictedRules(facts))
            text.AppendLine($"        {family} saddr {{ {string.Join(", ", sources)} }} tcp dport {Set(ports)} accept comment \"WelteLio restricted\"");
        // This is the last rule, so it only sees packets about to fall to the drop policy. The
        // rate limit keeps a scan from flooding the log.
        text.AppendLine("        limit rate 5/minute log prefix \"weltelio-firewall drop: \"");
        text.AppendLine("    }");
        text.AppendLine("}");
        return text.ToString();
    }

    /// <summary>Private networks grouped for nftables' family-specific set syntax.</summary>
    public static IEnumerable<(string Family, IReadOnlyList<string> Networks)> PrivateNetworksByFamily(
        IEnumerable<string> networks)
    {
        // The family is told apart by the colon alone: anything holding ':' is taken as IPv6,
        // everything else as IPv4. An empty input yields no groups at all.
        var unique = networks.Distinct().ToList();
        var ipv4 = unique.Where(n => !n.Contains(':')).ToList();
        var ipv6 = unique.Where(n => n.Contains(':')).ToList();
        if (ipv4.Count > 0) yield return ("ip", ipv4);
        if (ipv6.Count > 0) yield return ("ip6", ipv6);
    }

    /// <summary>One nftables accept line for every restricted port that is not open anyway, per source
    /// group: ports sharing the same source list become one rule.</summary>
    public static IEnumerable<(string Family, IReadOnlyList<string> Sources, IReadOnlyList<int> Ports)> RestrictedRules(HostFacts facts)
    {
        // SSH ports count as open here. They are reachable from anywhere already, so a
        // source-limited rule for them would add nothing.
        var open = new HashSet<int>([.. facts.WelteLioPorts.Except(facts.PrivatePorts), .. facts.ExtraPorts, .. facts.SshPorts]);
        var byGroup = facts.RestrictedPorts.Where(r => !open.Contains(r.Port))
            .GroupBy(r => string.Join(",", r.Sources.Concat(facts.PrivateNetworks).Distinct().Order(StringComparer.Ordinal)), StringComparer.Ordinal);
        // Groups are ordered by key so the rendered rules come out in a stable order.
        foreach (var d in byGroup.OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            var ports = d.Select(r => r.Port).Distinct().Order().ToList();
            // The key is split back into addresses. RemoveEmptyEntries means a port with no
            // sources and no private networks yields no rule.
            foreach (var (family, networks) in PrivateNetworksByFamily(d.Key.Split(',', StringSplitOptions.RemoveEmptyEntries)))
                yield return (family, networks, ports);
        }
    }

    /// <summary>
    /// One text line per nftables rule, spelling out the same rule for operators who add it by
    /// hand.
    /// </summary>
    public static IReadOnlyList<string> RestrictedPortRules(HostFacts facts) =>
        RestrictedRules(facts).Select(r => $"allow TCP {string.Join(", ", r.Ports)} from {string.Join(", ", r.Sources)} only (nftables: {r.Family} saddr {{ {string.Join(", ", r.Sources)} }} tcp dport {{ {string.Join(", ", r.Ports)} }} accept)").ToList();

    public static IReadOnlyList<string> PrivatePortRules(HostFacts facts)
    {
        IEnumerable<string> Rules(string protocol, IReadOnlyList<int> privatePorts)
        {
            // With no private ports there is nothing to allow, whatever networks are known.
            if (privatePorts.Count == 0) return [];
            var ports = string.Join(", ", privatePorts.Distinct().Order());
            return PrivateNetworksByFamily(facts.PrivateNetworks).Select(n =>
                $"allow {protocol} {ports} from {string.Join(", ", n.Networks)} only " +
                $"(nftables: {n.Family} saddr {{ {string.Join(", ", n.Networks)} }} {protocol.ToLowerInvariant()} dport {{ {ports} }} accept)");
        }
        var rules = new List<string>();
        rules.AddRange(Rules("TCP", facts.PrivatePorts));
        rules.AddRange(Rules("UDP", facts.PrivateUdpPorts));
        return rules;
    }

    /// <summary>
    /// The nftables input rules a node needs that are not the base open/private ones, spelled out as one
    /// allow line for every finding of `weltelio host harden` so the user can add the same with their
    /// own firewall tool (plan/Plan-host-maintenance.md): WelteLio's own pod ports, the
    /// --allow-port ones, every Peer_URL node's RKE2 ports (plus the pod network), and the foreign
    /// load balancers' hops into this node.
    /// </summary>
    public static IReadOnlyList<FirewallRule> NodeRules(HostFacts facts)
    {
        var rules = new List<FirewallRule>();
        // Extra ports are left out here. They are added further down as "allowed", after the ports
        // that lead to pods are taken out.
        var tcpOpen = facts.WelteLioPorts.Except(facts.PrivatePorts).Except(facts.SshPorts).Distinct().Order().ToList();
        if (tcpOpen.Count > 0) rules.Add(new FirewallRule("tcp", tcpOpen.Select(p => p.ToString()).ToList(), [], "WelteLio"));
        foreach (var restricted in RestrictedRules(facts))
            rules.Add(new FirewallRule("tcp", restricted.Ports.Select(p => p.ToString()).ToList(), restricted.Sources, "WelteLio restricted"));
        // With no Peer_URL known, the rules carry the placeholder so the operator sees where a
        // node address belongs, instead of a rule open to any source.
        var peers = facts.Peers.Count > 0 ? facts.Peers : new[] { PeerPlaceholder };
        rules.Add(new FirewallRule("tcp", KubernetesNode.Rke2TcpPorts, peers, "RKE2"));
        rules.Add(new FirewallRule("udp", KubernetesNode.Rke2UdpPorts, peers, "RKE2 Canal VXLAN"));
        if (facts.PodNetworks.Count > 0) rules.Add(new FirewallRule("any", [], facts.PodNetworks, "RKE2 pods"));
        if (facts.LoadBalancers.Count > 0) rules.Add(new FirewallRule("tcp", KubernetesNode.LoadBalancedPorts, facts.LoadBalancers, "RKE2 load balancer"));
        // Null means the forwarded ports could not be read. Here it is treated like "none", and
        // ForwardedPortsNotes reports it separately.
        var forwarded = facts.ForwardedPorts ?? Array.Empty<ForwardedPort>();
        // A TCP extra port that already leads to a pod gets no rule. ForwardedPortsNotes explains
        // it instead.
        var extra = facts.ExtraPorts.Except(facts.SshPorts).Except(tcpOpen).Order().Where(port => !forwarded.Any(f => f.Protocol == "tcp" && f.Port == port)).ToList();
        if (extra.Count > 0) rules.Add(new FirewallRule("tcp", extra.Select(p => p.ToString()).ToList(), [], "allowed"));
        // The Traefik ports are only listed when no hostPort forward exists.
        if (!forwarded.Any(f => f.Kind == "hostPort")) rules.Add(new FirewallRule("tcp", KubernetesNode.IngressPorts, [], "Traefik"));
        return rules;
    }

    /// <summary>The ports rewritten to pods before the input chain, which these rules cannot narrow.</summary>
    public static IReadOnlyList<string> ForwardedPortsNotes(HostFacts facts)
    {
        string PortList(IEnumerable<ForwardedPort> ports) => string.Join(", ", ports.Select(p => $"{p.Port}/{p.Protocol}"));
        var forwarded = facts.ForwardedPorts;
        // Null and empty mean different things: null is "could not read", empty is "nothing is
        // forwarded".
        if (forwarded is null)
            return ["Which ports lead to pods (hostPorts, NodePorts) couldn't be read (iptables-save -t nat): they pass these rules either way"];
        if (forwarded.Count == 0) return [];
        var notes = new List<string>();
        // Groups are by kind, for example "hostPorts 80/tcp, 443/tcp; NodePorts 30080/tcp".
        var summary = string.Join("; ", forwarded.GroupBy(f => f.Kind).Select(g => $"{g.Key}s {PortList(g)}"));
        notes.Add($"Open to everyone past these rules - rewritten to a pod before the input chain: {summary}. Narrow them in front of the host (the provider's firewall) or with a Calico GlobalNetworkPolicy (preDNAT) on host endpoints");
        var extra = facts.ExtraPorts.Where(port => forwarded.Any(f => f.Protocol == "tcp" && f.Port == port)).Distinct().Order().ToList();
        if (extra.Count > 0) notes.Add($"--allow-port {string.Join(", ", extra)}: leads to a pod - no rule for it, it is open already");
        return notes;
    }

    /// <summary>The commands that give a node's remaining input rules on an ufw firewall.</summary>
    public static IReadOnlyList<string> UfwCommands(FirewallRule rule)
    {
        // ufw writes port ranges with a colon, so "30000-32767" becomes "30000:32767".
        var ports = string.Join(',', rule.Ports.Select(p => p.Replace('-', ':')));
        // A rule with no sources becomes a single "from any" command. A rule with no ports allows
        // everything from each source.
        return (rule.Sources.Count == 0 ? new[] { "any" } : rule.Sources.ToArray())
            .Select(source => rule.Ports.Count == 0 ? $"ufw allow from {source} comment '{rule.Comment}'" : $"ufw allow proto {rule.Protocol} from {source} to any port {ports} comment '{rule.Comment}'")
            .ToList();
    }

    /// <summary>The nftables accept lines for one of the rules above, one per address family of its
    /// sources.</summary>
    public static IReadOnlyList<string> NftLines(FirewallRule rule)
    {
        // A rule without ports accepts every protocol from its sources, as the pod network rule
        // needs.
        var accept = rule.Ports.Count == 0 ? $"accept comment \"{rule.Comment}\"" : $"{rule.Protocol} dport {{ {string.Join(", ", rule.Ports)} }} accept comment \"{rule.Comment}\"";
        // A rule without sources gets one line with no address match. Otherwise there is one line
        // per address family, since nftables sets cannot mix IPv4 and IPv6.
        return rule.Sources.Count == 0 ? [accept] : PrivateNetworksByFamily(rule.Sources).Select(n => $"{n.Family} saddr {{ {string.Join(", ", n.Networks)} }} {accept}").ToList();
    }

    /// <summary>
    /// The output rules for the containers of one user: anything in that user's systemd cgroup may reach
    /// the systemd-resolved stub for names, but no private or special-purpose range and none of the
    /// host's own addresses.
    /// </summary>
    public static string ContainerEgress(ContainerEgressFacts egress)
    {
        // This is the systemd unit cgroup of the user's service manager. Level 3 matches the third
        // path component, so every process under that user's user@ service is caught.
        var slice = $"user.slice/user-{egress.Uid}.slice/user@{egress.Uid}.service";
        var hostIpv4 = egress.HostAddresses.Where(a => !a.Contains(':')).ToList();
        var hostIpv6 = egress.HostAddresses.Where(a => a.Contains(':')).ToList();
        var text = new StringBuilder();
        text.AppendLine("#!/usr/sbin/nft -f");
        text.AppendLine(Marker);
        text.AppendLine("# replaced as a whole: created if missing, then dropped and written again, in one transaction");
        text.AppendLine($"table inet {ContainerEgressTable}");
        text.AppendLine($"delete table inet {ContainerEgressTable}");
        text.AppendLine($"table inet {ContainerEgressTable} {{");
        text.AppendLine("    chain output {");
        text.AppendLine("        type filter hook output priority filter; policy accept;");
        // Established traffic is accepted first, so replies on connections that are already
        // allowed never reach the drops below.
        text.AppendLine("        ct state established,related accept");
        // The systemd-resolved stub stays reachable for name resolution.
        text.AppendLine($"        socket cgroupv2 level 3 \"{slice}\" ip daddr {ResolverStub} meta l4proto {{ udp, tcp }} th dport 53 accept comment \"dockerd: names through systemd-resolved\"");
        // The host's own addresses join the refused ranges, so containers cannot reach host
        // services through a public address either.
        text.AppendLine($"        socket cgroupv2 level 3 \"{slice}\" ip daddr {{ {string.Join(", ", ContainerRefusedIpv4.Concat(hostIpv4))} }} counter drop comment \"containers: no private ranges\"");
        text.AppendLine($"        socket cgroupv2 level 3 \"{slice}\" ip6 daddr {{ {string.Join(", ", ContainerRefusedIpv6.Concat(hostIpv6))} }} counter drop comment \"containers: no private ranges\"");
        text.AppendLine("    }");
        text.AppendLine("}");
        return text.ToString();
    }

    /// <summary>
    /// The unit starts after the user's service manager, because the cgroup path named in the rules
    /// has to exist when nft loads the file.
    /// </summary>
    public static string ContainerEgressService(int uid) =>
        $"""
        {Marker}
        [Unit]
        Description=WelteLio container egress rules (nftables table inet {ContainerEgressTable})
        Wants=user@{uid}.service
        After=user@{uid}.service

        [Service]
        Type=oneshot
        RemainAfterExit=yes
        ExecStart=/usr/sbin/nft -f {ContainerEgressFile}
        ExecReload=/usr/sbin/nft -f {ContainerEgressFile}
        ExecStop=/usr/sbin/nft delete table inet {ContainerEgressTable}

        [Install]
        WantedBy=multi-user.target
        """ + "\n";

    /// <summary>
    /// The unit is ordered before network-pre.target, so the table is in place before interfaces
    /// come up.
    /// </summary>
    public static string FirewallService() =>
        $"""
        {Marker}
        [Unit]
        Description=WelteLio host firewall (nftables table inet weltelio)
        Wants=network-pre.target
        Before=network-pre.target

        [Service]
        Type=oneshot
        RemainAfterExit=yes
        ExecStart=/usr/sbin/nft -f /etc/weltelio/firewall.nft
        ExecReload=/usr/sbin/nft -f /etc/weltelio/firewall.nft
        ExecStop=/usr/sbin/nft delete table inet weltelio

        [Install]
        WantedBy=multi-user.target
        """ + "\n";

    public static string AutoUpgrades() =>
        $"""
        {Marker}
        APT::Periodic::Update-Package-Lists "1";
        APT::Periodic::Unattended-Upgrade "1";
        APT::Periodic::AutocleanInterval "7";
        Unattended-Upgrade::Remove-Unused-Dependencies "true";
        Unattended-Upgrade::Remove-New-Unused-Dependencies "true";
        Unattended-Upgrade::Automatic-Reboot "false";
        """ + "\n";

    /// <summary>
    /// needrestart's restart mode: 'a' restarts the affected services automatically; a node gets 'l',
    /// which only lists them, so its restarts stay with the operator.
    /// </summary>
    public static string Needrestart(HostRole role = HostRole.Ecosystem) =>
        $"{Marker}\n$nrconf{{restart}} = '{(role == HostRole.Node ? "l" : "a")}';\n";

    /// <summary>
    /// The audit rules: the user-database files, sudo, SSH, logins, the system time and commands run as
    /// root - plus the WelteLio directories and the systemd units. A node also watches reads of RKE2's
    /// admin configuration.
    /// </summary>
    public static string AuditRules(HostRole role = HostRole.Ecosystem) =>
        $"{Marker}\n" + string.Join('\n', AuditRuleLines()
            .Concat(role == HostRole.Node ? ["-w /etc/rancher/rke2/rke2.yaml -p r -k rke2-admin"] : Array.Empty<string>())) + "\n";

    static IEnumerable<string> AuditRuleLines() =>
    [
        "-w /etc/passwd -p wa -k identity",
        "-w /etc/shadow -p wa -k identity",
        "-w /etc/group -p wa -k identity",
        "-w /etc/gshadow -p wa -k identity",
        "-w /etc/sudoers -p wa -k privilege",
        "-w /etc/sudoers.d/ -p wa -k privilege",
        "-w /etc/ssh/sshd_config -p wa -k sshd",
        "-w /etc/ssh/sshd_config.d/ -p wa -k sshd",
        "-w /var/log/lastlog -p wa -k logins",
        "-w /var/run/faillock/ -p wa -k logins",
        "-a always,exit -F arch=b64 -S adjtimex,settimeofday,clock_settime -k time",
        "-a always,exit -F arch=b64 -S execve -F euid=0 -F auid>=1000 -F auid!=unset -k root-commands",
        "-w /usr/bin/sudo -p x -k privilege",
        "-w /usr/bin/su -p x -k privilege",
        "-w /etc/weltelio/ -p wa -k weltelio-config",
        "-w /var/lib/weltelio/modules/ -p wa -k weltelio-modules",
        "-w /etc/systemd/system/ -p wa -k systemd-units"
    ];

    /// <summary>
    /// No dump is stored and the size limit is zero, so a crash writes nothing to disk.
    /// </summary>
    public static string Coredump() =>
        $"{Marker}\n[Coredump]\nStorage=none\nProcessSizeMax=0\n";

    /// <summary>
    /// The hard limit stops any user from raising the core size again.
    /// </summary>
    public static string Limits() =>
        $"{Marker}\n* hard core 0\n";

    /// <summary>
    /// The allow list as sshguard reads it: loopback, then the given addresses one per line.
    /// </summary>
    public static string SshguardAllow(HostFacts facts) =>
        $$"""
        {{Marker}}
        # never blocked by sshguard (weltelio host harden --sshguard-allow)
        127.0.0.0/8
        ::1/128
        {{string.Concat(facts.SshguardAllow.Select(address => address + "\n"))}}
        """;

    /// <summary>
    /// The drop-in points the daemon at the package's own allow list and at our separate file, so
    /// `--sshguard-allow` never has to edit the file the package keeps.
    /// </summary>
    public static string SshguardService() =>
        $"{Marker}\n[Service]\nExecStart=\nExecStart=/usr/sbin/sshguard -w /etc/sshguard/whitelist -w /etc/weltelio/sshguard-whitelist\n";

    /// <summary>
    /// A --sshguard-allow value as one canonical address or canonical network, or null: nothing with
    /// host bits set. The canonical text is what nftables and Debian's sshguard both expect; v4 and
    /// v6 alike.
    /// </summary>
    public static string? SshguardAddress(string text)
    {
        // Surrounding whitespace is trimmed, so a value pasted with spaces still parses.
        text = text.Trim();
        if (text.Contains('/'))
        {
            // A non-canonical network (10.0.0.1/24) would otherwise be written as its base address, quietly
            // changing which addresses the rule allows - reject it instead of rewriting it.
            if (!IPNetwork.TryParse(text, out var network)
                || !IPAddress.TryParse(text[..text.IndexOf('/')], out var stated)
                || !stated.Equals(network.BaseAddress)) return null;
            // The network is written in its canonical text. This is what nftables and sshguard
            // expect.
            return network.ToString();
        }
        if (!IPAddress.TryParse(text, out var address) || address.AddressFamily is not (AddressFamily.InterNetwork or AddressFamily.InterNetworkV6)) return null;
        return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
    }

    /// <summary>The host files the profile manages, for an undo that has lost its restore list.</summary>
    public static readonly IReadOnlyList<string> AllPaths =
    [
        SshDropIn, SysctlFile, FirewallFile, FirewallUnit, AutoUpgradesFile, NeedrestartFile, AuditRulesFile,
        CoredumpFile, LimitsFile, SshguardAllowFile, SshguardDropIn, ContainerEgressFile,
        ContainerEgressUnit, LegacyBrowserEgressFile, LegacyBrowserEgressUnit
    ];

    /// <summary>The packages the profile relies on.</summary>
    public static readonly IReadOnlyList<string> Packages =
    [
        "unattended-upgrades", "needrestart", "nftables", "auditd", "sshguard", "lynis"
    ];

    /// <summary>
    /// The IPv4 ranges containers may not reach: this network, private, shared, loopback, link-local,
    /// special-purpose, benchmark, multicast and reserved ones.
    /// </summary>
    public static readonly IReadOnlyList<string> ContainerRefusedIpv4 =
    [
        "0.0.0.0/8", "10.0.0.0/8", "100.64.0.0/10", "127.0.0.0/8", "169.254.0.0/16",
        "172.16.0.0/12", "192.0.0.0/24", "192.168.0.0/16", "198.18.0.0/15", "224.0.0.0/3"
    ];

    /// <summary>The IPv6 side of <see cref="ContainerRefusedIpv4"/>.</summary>
    public static readonly IReadOnlyList<string> ContainerRefusedIpv6 =
    [
        "::/127", "::ffff:0:0/96", "64:ff9b::/96", "fc00::/7", "fe80::/10", "ff00::/8"
    ];
}
