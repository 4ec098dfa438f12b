using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelteLio.CLI.Services.Hardening;

/// <summary>
/// The artefacts `weltelio host harden` puts on the machine, rendered from the read-only facts: SSH server
/// hardening, kernel sysctls, the nftables ruleset with its systemd unit, unattended security updates,
/// needrestart in unattended mode, the audit rules, the coredump and log limits.
///
/// <para>The firewall files are part of this profile and can be left out of a render on their own
/// (<see cref="Render"/> with <c>firewall: false</c>). The firewall ruleset is replaced as a whole and only
/// filters input.</para>
/// </summary>
public static class HardeningProfile
{
	/// <summary>The generation marker carried by every file this profile owns.</summary>
	public const int Version = 1;

	/// <summary>The marker written into every file this profile owns (also the header of the firewall file).</summary>
	public const string Marker = "# WelteLio hardening profile v1 (weltelio host harden) - plan/Plan-host-maintenance.md";

	/// <summary>The prefix every generation of the marker carries, for telling this profile's files from somebody else's.</summary>
	public const string MarkerPrefix = "# WelteLio hardening profile";

	/// <summary>The drop-in file holding the SSH hardening.</summary>
	public const string SshDropIn = "/etc/ssh/sshd_config.d/10-weltelio.conf";

	/// <summary>The sysctl file.</summary>
	public const string SysctlFile = "/etc/sysctl.d/90-weltelio.conf";

	/// <summary>The nftables ruleset the firewall unit loads.</summary>
	public const string FirewallFile = "/etc/weltelio/firewall.nft";

	/// <summary>The systemd unit that loads the firewall, so the firewall comes back up with the host.</summary>
	public const string FirewallUnit = "/etc/systemd/system/weltelio-firewall.service";

	/// <summary>The apt periodic configuration for unattended security updates.</summary>
	public const string AutoUpgradesFile = "/etc/apt/apt.conf.d/52weltelio-unattended-upgrades";

	/// <summary>The needrestart configuration for unattended mode.</summary>
	public const string NeedrestartFile = "/etc/needrestart/conf.d/90-weltelio.conf";

	/// <summary>The audit ruleset.</summary>
	public const string AuditRulesFile = "/etc/audit/rules.d/90-weltelio.rules";

	/// <summary>The coredump limits.</summary>
	public const string CoredumpFile = "/etc/systemd/coredump.conf.d/90-weltelio.conf";

	/// <summary>The process resource limits.</summary>
	public const string LimitsFile = "/etc/security/limits.d/90-weltelio.conf";

	/// <summary>
	/// The apt packages this profile turns on together: security updates on their own, the unattended-upgrade dialog
	/// needrestart would otherwise put up interactively, the firewall, auditing, SSH brute-force banning and the
	/// audit tool `host harden --report` runs.
	/// </summary>
	public static readonly IReadOnlyList<string> Packages =
	[
		"unattended-upgrades",
		"needrestart",
		"nftables",
		"auditd",
		"sshguard",
		"lynis"
	];

	/// <summary>Whether a file that already exists is one this profile wrote before (whatever its generation).</summary>
	/// <remarks>Written against the whole content, not a caller-supplied set of known contents, because files from
	/// different `--port` / `--firewall` runs differ: comparing against this run's render would treat a narrower regeneration as somebody else's file.</remarks>
	public static bool IsOwn(string content)
		=> content.Contains(MarkerPrefix, System.StringComparison.Ordinal);

	/// <summary>The whole profile for one host, every file with its permissions.</summary>
	public static IReadOnlyList<HardeningFile> Render(HostFacts facts, bool firewall = true)
		=> All(facts).Where(f => firewall || !IsFirewallFile(f.Path)).ToList();

	/// <summary>Whether a path is one of the firewall files, so turning the firewall off leaves them alone.</summary>
	public static bool IsFirewallFile(string path)
		=> path == FirewallFile || path == FirewallUnit;

	/// <summary>
	/// Only the firewall ruleset and the audit rules are 0600, owner read and write only. Every
	/// other file is 0644. IsFirewallFile must name both firewall paths, or Render with firewall
	/// false would still write one of them.
	/// </summary>
	private static IReadOnlyList<HardeningFile> All(HostFacts facts) =>
	[
		new HardeningFile(SshDropIn, Ssh(facts), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(SysctlFile, Sysctl(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(FirewallFile, Firewall(facts), UnixFileMode.UserRead | UnixFileMode.UserWrite),
		new HardeningFile(FirewallUnit, FirewallService(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(AutoUpgradesFile, AutoUpgrades(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(NeedrestartFile, Needrestart(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(AuditRulesFile, AuditRules(), UnixFileMode.UserRead | UnixFileMode.UserWrite),
		new HardeningFile(CoredumpFile, Coredump(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead),
		new HardeningFile(LimitsFile, Limits(), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead)
	];

	/// <summary>
	/// The SSH hardening: key-only login once a key is set up (post-quantum `mlkem768x25519-sha256` first, then the curve and
	/// ChaCha20/GCM/ETM choices a current OpenSSH already defaults to, pinned so a distribution change cannot weaken
	/// the host), root by key only, every forwarding and tunnelling feature off, login attempts bounded, the
	/// login-audit log level.
	/// </summary>
	/// <remarks>`AllowUsers` is written only when the facts name SSH users, and then lists exactly those.</remarks>
	public static string Ssh(HostFacts facts)
	{
		var text = new StringBuilder();
		// The marker goes first in every file so IsOwn can find it. Changing MarkerPrefix would
		// make older files look like somebody else's.
		text.AppendLine(Marker);
		// Passwords are turned off only once a key login is set up, because this profile is applied over an SSH
		// session: turning them off on a host without a key would lock everybody out.
		if (facts.KeyLoginSetUp)
		{
			text.AppendLine("PasswordAuthentication no");
			text.AppendLine("KbdInteractiveAuthentication no");
		}
		else
		{
			// Writing these as comments in the drop-in tells an admin why passwords stay allowed,
			// and the file still carries the marker.
			text.AppendLine("# No SSH key is set up for any account: passwords stay allowed, or nobody could log in any more.");
			text.AppendLine("# Add a key to ~/.ssh/authorized_keys and run `weltelio host harden --apply` again.");
		}
		// prohibit-password still lets root log in by key, so with no key set up root stays
		// reachable by key only, never by password.
		text.AppendLine("PermitRootLogin prohibit-password");
		text.AppendLine("PermitEmptyPasswords no");
		text.AppendLine("PubkeyAuthentication yes");
		// This line follows the same condition as the password lines above. Without a key the
		// value is "publickey password", which sshd reads as needing both methods in turn, not
		// either one.
		text.AppendLine($"AuthenticationMethods publickey{(facts.KeyLoginSetUp ? string.Empty : " password")}");
		// With no users named, no AllowUsers line is written at all, so every account may log in.
		// An empty "AllowUsers" line would not mean the same thing.
		if (facts.SshUsers.Count > 0) text.AppendLine($"AllowUsers {string.Join(' ', facts.SshUsers)}");
		text.AppendLine("MaxAuthTries 3");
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
		// The order in these lists sets the preference. The post-quantum exchange comes first, and
		// any algorithm left out of a list is refused.
		text.AppendLine("KexAlgorithms mlkem768x25519-sha256,sntrup761x25519-sha512,curve25519-sha256,curve25519-sha256@libssh.org");
		text.AppendLine("Ciphers chacha20-poly1305@openssh.com,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
		text.AppendLine("MACs hmac-sha2-512-etm@openssh.com,hmac-sha2-256-etm@openssh.com");
		text.AppendLine("HostKeyAlgorithms ssh-ed25519,rsa-sha2-512,rsa-sha2-256");

		return text.ToString();
	}

	/// <summary>The sysctls this profile sets, every one of them turning on something off or tightening a default.</summary>
	/// <remarks>Overcommit, inotify, the network memory limits and `vm.swappiness` are left to the distribution.</remarks>
	public static string Sysctl()
	{
		string[] lines =
		[
			Marker,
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
		// Each line ends with a newline, including the last one. The array form keeps one setting
		// per line.
		return string.Join('\n', lines) + "\n";
	}

	/// <summary>
	/// The nftables ruleset. The table is created if missing, then dropped and written again, all in one transaction,
	/// so an existing table never produces a duplicate-name error and a failed load never leaves the old rules half
	/// replaced.
	/// </summary>
	/// <remarks>Input default-drop with loopback, established traffic, ICMP, the DHCP answers and the program's
	/// own and extra ports accepted, new SSH connections rate-limited (30/minute, burst 10), and a
	/// `limit rate 5/minute` log line for everything dropped (capped, so a scan does not fill the journal). Output is
	/// not filtered.</remarks>
	public static string Firewall(HostFacts facts)
	{
		// Distinct and Order make the set stable: SSH ports 22, 2222, 22 render as "{ 22, 2222 }",
		// so the same facts always give the same file. An empty input would render "{  }", which
		// nft rejects, which is why the workload rule is only written when it has ports.
		static string Set(IEnumerable<int> ports) => "{ " + string.Join(", ", ports.Distinct().Order()) + " }";

		// The program's own ports and any extra ones, minus the SSH ports accepted on their own rule: accepting them
		// keeps a running service reachable once the firewall is default-drop.
		var workload = facts.WelteLioPorts.Concat(facts.ExtraPorts).Except(facts.SshPorts).Distinct().ToList();

		var text = new StringBuilder();
		text.AppendLine("#!/usr/sbin/nft -f");
		text.AppendLine(Marker);
		text.AppendLine("# replaced as a whole: created if missing, then dropped and written again, in one transaction");
		text.AppendLine("table inet weltelio");
		// The empty "table" line just before this makes the delete succeed on a host that has no
		// weltelio table yet. Removing either line breaks the first load or leaves old rules merged
		// with new ones.
		text.AppendLine("delete table inet weltelio");
		text.AppendLine("table inet weltelio {");
		text.AppendLine("    chain input {");
		// With policy drop, anything that no rule below accepts is discarded. Order matters:
		// loopback and established traffic are accepted before the per-port rules.
		text.AppendLine("        type filter hook input priority filter; policy drop;");
		text.AppendLine("        iif lo accept");
		text.AppendLine("        ct state established,related accept");
		text.AppendLine("        ct state invalid drop");
		// This sits after the invalid-state drop, so malformed ICMP is dropped before this limit
		// is counted. Above 20 per second, ICMP falls through to the default drop.
		text.AppendLine("        meta l4proto { icmp, ipv6-icmp } limit rate 20/second accept");
		// DHCP answers: accepting the DHCP client port (68) and the DHCPv6 client port (546, from link-local sources
		// only) keeps a host with a leased address able to renew once input is default-drop.
		text.AppendLine("        udp dport 68 accept comment \"DHCP answers\"");
		// The link-local source match limits DHCPv6 answers to the local link. The IPv4 rule
		// matches only on port 68.
		text.AppendLine("        ip6 saddr fe80::/10 udp dport 546 accept comment \"DHCPv6 answers\"");
		// An empty SshPorts renders an empty set here, so callers must pass at least one SSH port.
		// The rate limit applies only to new connections, so an open session is carried by the
		// established rule above and is never throttled.
		text.AppendLine($"        tcp dport {Set(facts.SshPorts)} ct state new limit rate 30/minute burst 10 packets accept comment \"SSH\"");
		if (workload.Count > 0)
			text.AppendLine($"        tcp dport {Set(workload)} accept comment \"WelteLio\"");
		// This is the last rule, so it only sees packets that no accept matched. It logs at most
		// five a minute, then policy drop discards them.
		text.AppendLine("        limit rate 5/minute log prefix \"weltelio-firewall drop: \"");
		text.AppendLine("    }");
		text.AppendLine("}");

		return text.ToString();
	}

	/// <summary>The unit that keeps the firewall loaded across reboots.</summary>
	public static string FirewallService() =>
		Marker + "\n" +
		"[Unit]\n" +
		"Description=WelteLio host firewall (nftables table inet weltelio)\n" +
		"Wants=network-pre.target\n" +
		"Before=network-pre.target\n" +
		"\n" +
		"[Service]\n" +
		"Type=oneshot\n" +
		"RemainAfterExit=yes\n" +
		"ExecStart=/usr/sbin/nft -f /etc/weltelio/firewall.nft\n" +
		"ExecReload=/usr/sbin/nft -f /etc/weltelio/firewall.nft\n" +
		"ExecStop=/usr/sbin/nft delete table inet weltelio\n" +
		"\n" +
		"[Install]\n" +
		"WantedBy=multi-user.target\n";

	/// <summary>Unattended security updates: package lists refreshed daily, updates installed, the package cache cleaned weekly, unused dependencies removed, no automatic reboot.</summary>
	public static string AutoUpgrades() =>
		Marker + "\n" +
		"APT::Periodic::Update-Package-Lists \"1\";\n" +
		"APT::Periodic::Unattended-Upgrade \"1\";\n" +
		"APT::Periodic::AutocleanInterval \"7\";\n" +
		"Unattended-Upgrade::Remove-Unused-Dependencies \"true\";\n" +
		"Unattended-Upgrade::Remove-New-Unused-Dependencies \"true\";\n" +
		"Unattended-Upgrade::Automatic-Reboot \"false\";\n";

	/// <summary>needrestart's unattended mode (restart what an update left behind, automatically, without the interactive dialog).</summary>
	public static string Needrestart() =>
		Marker + "\n" +
		"$nrconf{restart} = 'a';\n";

	/// <summary>
	/// The audit ruleset: the account and group files, sudo and su, the SSH configuration, login records, clock
	/// changes, commands run as root by logged-in users, and every write under /etc/weltelio, the module directory
	/// and the systemd units. Written as rules.d content.
	/// </summary>
	public static string AuditRules()
	{
		string[] lines =
		[
			Marker,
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
		// Each line ends with a newline, including the last one. The two syscall rules only cover
		// 64-bit calls because they use arch=b64.
		return string.Join('\n', lines) + "\n";
	}

	/// <summary>
	/// Coredumps disabled (systemd-coredump stores nothing and every core limit is 0), so a service crash cannot
	/// write process memory to disk.
	/// </summary>
	public static string Coredump() =>
		Marker + "\n" +
		"[Coredump]\n" +
		"Storage=none\n" +
		"ProcessSizeMax=0\n";

	/// <summary>Core dumps off for every process (the limits.conf spelling of the coredump setting above).</summary>
	public static string Limits() =>
		Marker + "\n" +
		"* hard core 0\n";
}
