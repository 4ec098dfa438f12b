using System.Text.RegularExpressions;
using WelteLio.Shared.Hosts.Hardening;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Hosts;

namespace WelteLio.Shared.Hosts.Maintenance;

/// <summary>
/// What a maintenance order may name and remove - the safety floor that holds regardless of what a
/// signature says.
/// </summary>
public static class OrderGuards
{
    /// <summary>
    /// At least two characters, lower-case only, first one alphanumeric, so an option like "-y"
    /// can't pass as a package name.
    /// </summary>
    private static readonly Regex PackageName = new("^[a-z0-9][a-z0-9+.-]{1,99}$");
    /// <summary>
    /// Only full unit file names with a service, socket or timer suffix match; slashes can't
    /// appear, and ".." is rejected separately in IsUnitName.
    /// </summary>
    private static readonly Regex UnitName = new(@"^[A-Za-z0-9][A-Za-z0-9:_.@-]{0,200}\.(service|socket|timer)$");
    private static readonly string[] UnitSuffixes = [".service", ".socket", ".timer"];
    /// <summary>
    /// The regex allows dots, so IsRunnerName still refuses "..".
    /// </summary>
    private static readonly Regex RunnerName = new("^[A-Za-z0-9][A-Za-z0-9_.-]{0,63}$");

    /// <summary>Every package name an ecosystem process needs to run on a maintained host.</summary>
    public static readonly IReadOnlySet<string> ProtectedPackages = new HashSet<string>(StringComparer.Ordinal)
    {
        "openssh-server", "openssh-client", "openssh-sftp-server", "ssh", "sshd", "sudo",
        "systemd", "systemd-sysv", "libsystemd0", "init", "apt", "dpkg", "base-files", "libc6",
        "dbus", "ca-certificates", "nftables", "iptables",
        // rootless Docker: the runtime the containers run under.
        "uidmap", "rootlesskit", "slirp4netns", "dbus-user-session", "fuse-overlayfs",
    }.Concat(HardeningProfile.Packages).ToHashSet(StringComparer.Ordinal);

    /// <summary>
    /// Package families kept by prefix: the kernels, Docker, .NET and the ecosystem's own packages.
    /// </summary>
    public static readonly IReadOnlyList<string> ProtectedPackagePrefixes =
        ["linux-image-", "linux-signed-image-", "linux-generic", "docker", "containerd", "dotnet-", "aspnetcore-", "weltelio"];

    /// <summary>Whether <paramref name="name"/> names a Debian package.</summary>
    public static bool IsPackageName(string name) => PackageName.IsMatch(name);

    /// <summary>Whether <paramref name="name"/> names a systemd service, socket or timer unit: a full unit file name, not a path.</summary>
    public static bool IsUnitName(string name) => UnitName.IsMatch(name) && !name.Contains("..", StringComparison.Ordinal);

    /// <summary>Whether <paramref name="name"/> names a WelteLio runner.</summary>
    public static bool IsRunnerName(string name) => RunnerName.IsMatch(name) && !name.Contains("..", StringComparison.Ordinal);

    /// <summary>A unit name with its type appended: "ssh" and "nginx.service" both name a service.</summary>
    public static string WithSuffix(string name) =>
        UnitSuffixes.Any(s => name.EndsWith(s, StringComparison.Ordinal)) || name.Contains('.') ? name : name + ".service";

    /// <summary>
    /// Why a package an order would remove must be refused - or <c>null</c> when it may go.
    /// </summary>
    public static string? ProtectedPackage(string package)
    {
        // Trimmed and lower-cased so "Sudo " matches the same rule as "sudo".
        var name = package.Trim().ToLowerInvariant();
        // Reasons go from most to least specific; a name in several sets reports the first reason
        // that matches.
        if (name is "openssh-server" or "openssh-client" or "openssh-sftp-server" or "ssh" or "sshd" or "sudo")
            return "it is the way into the host";
        if (name.StartsWith("linux-image-", StringComparison.Ordinal) || name.StartsWith("linux-signed-image-", StringComparison.Ordinal) ||
            name.StartsWith("linux-generic", StringComparison.Ordinal))
            return "a kernel is removed by apt's autoremove after an update, not by an order";
        if (name.StartsWith("docker", StringComparison.Ordinal) || name.StartsWith("containerd", StringComparison.Ordinal) ||
            name is "uidmap" or "rootlesskit" or "slirp4netns" or "dbus-user-session" or "fuse-overlayfs")
            return "rootless Docker needs it - WelteLio's containers run there";
        if (name.StartsWith("dotnet-", StringComparison.Ordinal) || name.StartsWith("aspnetcore-", StringComparison.Ordinal) || name.StartsWith("weltelio", StringComparison.Ordinal))
            return "WelteLio runs on it";
        if (HardeningProfile.Packages.Contains(name) || name is "nftables" or "iptables")
            return "the hardening profile keeps the host with it (firewall, updates, audit)";
        // Anything left in the set, such as systemd or libc6, gets the generic reason.
        return ProtectedPackages.Contains(name) ? "the host installs, boots and runs its services with it" : null;
    }

    /// <summary>
    /// The packages a test simulation says would be removed: every "Remv" line, the architecture
    /// some of them carry cut off - "libpam-modules:amd64".
    /// </summary>
    public static IReadOnlyList<string> SimulatedRemovals(string simulationOutput) =>
        Regex.Matches(simulationOutput, @"^Remv (\S+)", RegexOptions.Multiline)
             .Select(m => m.Groups[1].Value.Split(':')[0]).Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// Why a systemd unit a proposal names must be refused - or <c>null</c> when a runner may act on
    /// it. Two sets: the host itself, and what WelteLio runs on or over it.
    /// </summary>
    public static string? ProtectedUnit(string unit)
    {
        var name = unit.Trim();
        // Only one type suffix is meant to be stripped; "ssh.service" becomes "ssh".
        foreach (var suffix in UnitSuffixes)
            if (name.EndsWith(suffix, StringComparison.Ordinal)) name = name[..^suffix.Length];
        // The instance after '@' is dropped, so "getty@tty1" and "serial-getty@ttyS0" match their
        // templates; lower-casing keeps "SSH" from slipping past.
        var canonical = name.Split('@')[0].ToLowerInvariant();
        if (canonical is "ssh" or "sshd" or "openssh-server" or "sshguard")
            return "it is the way into the host";
        if (canonical.StartsWith("weltelio", StringComparison.Ordinal))
            return "it is WelteLio's: a service is restarted with restart-service, the firewall and Warden's executor are the policy's";
        if (canonical.StartsWith("systemd-", StringComparison.Ordinal) || canonical is "systemd" or "rsyslog" or "dbus" or "init" or "cron" or "dbus-broker" or "polkit" or "getty" or "serial-getty")
            return "systemd and the host's base run with it";
        if (canonical is "nftables" or "netfilter-persistent" or "ufw" or "firewalld" or "iptables" or "ip6tables")
            return "it is the firewall's";
        if (canonical is "unattended-upgrades" or "apt-daily" or "apt-daily-upgrade" or "auditd" or "docker" or "networking" or "containerd" or "network-manager" or "networkmanager" or "user")
            return "the host stays reachable, maintained and audited with it";
        return null;
    }

    /// <summary>Whether a module name is Sentinel's.</summary>
    public static bool IsSentinel(string? module) => string.Equals(module, "Sentinel", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether a module name is Runner's.</summary>
    public static bool IsRunner(string? module) => string.Equals(module, "Runner", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Which hosts the reports show running Sentinel - a host with a service of Sentinel's module -
    /// matched case-insensitively against the names an order is addressed to.
    /// </summary>
    public static Func<string, bool> RunsSentinel(IEnumerable<HostReport> reports)
    {
        // The host set ignores case, matching how order host names are looked up.
        var hosts = reports.Where(r => r.Services.Any(s => IsSentinel(s.Module))).Select(r => r.Host).ToHashSet(StringComparer.OrdinalIgnoreCase);
        return hosts.Contains;
    }

    /// <summary>
    /// The ports sshd takes connections on, read from its own configuration test (<c>sshd -T</c>):
    /// one "port N" line each. 22 when the test names none.
    /// </summary>
    public static IReadOnlyList<int> SshPorts(string? sshdTestOutput)
    {
        var ports = Regex.Matches(sshdTestOutput ?? "", @"^port (\d+)\s*$", RegexOptions.Multiline)
                         .Select(m => int.TryParse(m.Groups[1].Value, out var p) ? p : 0)
                         .Where(p => p is >= 1 and <= 65535).Distinct().ToList();
        // With no valid port line, sshd's default of 22 is assumed, so the list is never empty.
        return ports.Count > 0 ? ports : [22];
    }
}
