using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Valkey;

namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>
/// Applies the hardening profile to the local host, takes it back or removes it.
/// </summary>
public sealed class HardeningApplier(Action<HardeningLog, string> log)
{
    const string AptArgs = "-o Dpkg::Use-Pty=0";
    const string ServiceUser = "weltelio";
    const string ContainerEgressService = "weltelio-container-egress.service";

    /// <summary>The container egress unit from before the rules went by uid: Gateway only.</summary>
    const string LegacyBrowserEgressService = "weltelio-browser-egress.service";

    /// <summary>
    /// The modules whose containers, started as the user weltelio, get the container egress rules.
    /// </summary>
    public static readonly IReadOnlyList<string> ContainerEgressModuleNames = ["Gateway", "Code"];

    /// <summary>The AdGuard listeners of the gateways: open, or restricted to their allow list.</summary>
    (IReadOnlyList<int> Open, IReadOnlyList<RestrictedPort> Restricted) AdGuardPorts(
        IEnumerable<WelteLioUnit> gateways)
    {
        var open = new List<int>();
        var restricted = new List<RestrictedPort>();
        foreach (var gateway in gateways)
        {
            var config = new TalaryonConfiguration();
            // A gateway without a config file, or whose file is gone, is read with the defaults of
            // GatewayAdGuardConfiguration.
            if (gateway.ConfigPath is { } file && File.Exists(file)) config.AddCommandLineArgs([$"--config={file}"]).AddYamlFile();
            var ip = config.Get<GatewayAdGuardConfiguration>();

            // No allow list: the port is open.
            if (ip.AllowFrom.Count == 0)
            {
                open.Add(ip.Port);
                continue;
            }

            // One bad entry rejects the whole list: the port goes into neither list and stays
            // closed, rather than opening to just part of its sources.
            var sources = AllowedSources(ip.AllowFrom);
            if (sources is null)
                log(HardeningLog.Warning,
                    $"  gateway:adguard:allowFrom of {gateway.Name} names something that is no address or " +
                    $"network (CIDR): {ip.Port} stays closed until it is fixed");
            else
                restricted.Add(new RestrictedPort(ip.Port, sources));
        }

        return (open, restricted);
    }

    /// <summary>
    /// The container egress modules the host runs: Gateway and Code, all kept on one
    /// permission, the uid of the user weltelio.
    /// </summary>
    public static IReadOnlyList<string> ContainerEgressModules(
        IEnumerable<WelteLioUnit> units) =>
        ContainerEgressModuleNames.Where(module =>
            units.Any(u => string.Equals(u.Module, module, StringComparison.OrdinalIgnoreCase))).ToList();

    /// <summary>The egress rules' facts: the uid and the host's addresses.</summary>
    static async Task<ContainerEgressFacts> ContainerEgressFactsAsync(IReadOnlyList<string> modules)
    {
        var id = await HostProcess.RunAsync("id", "-u weltelio");
        // The uid is parsed from the trimmed output of `id -u`. If the user doesn't exist or the
        // output isn't a number, apply stops, because the egress rules match on it.
        if (!id.Success || !int.TryParse(id.StandardOutput.Trim(), out var uid))
            throw new HardeningException(
                string.Join(" and ", modules) + " runs here, but the user weltelio has no uid - the egress " +
                "rules of its containers need it.");

        // This host's addresses, IPv6 link-locals aside, IPv4-mapped ones as IPv4.
        var own = HostNetwork.InterfaceAddresses()
            .Select(a => a.Address)
            .Where(a => !a.IsIPv6LinkLocal)
            .Select(a => a.IsIPv4MappedToIPv6 ? a.MapToIPv4() : a)
            .Select(a => a.ToString())
            .Distinct()
            .ToList();
        return new ContainerEgressFacts(uid, own);
    }

    /// <summary>
    /// The address of whoever runs this - from SSH_CONNECTION or SSH_CLIENT, or else `who -m'.
    /// null with neither (a local console).
    /// </summary>
    public static async Task<string?> SessionAddressAsync()
    {
        // sshd puts the client in SSH_CONNECTION (SSH_CLIENT from some wrappers); without
        // them `who -m --ips' names the client of the session's terminal.
        foreach (var variable in new[] { "SSH_CONNECTION", "SSH_CLIENT" })
            if (Environment.GetEnvironmentVariable(variable)?.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                is { Length: >= 1 } sshFields
                && HardeningProfile.SshguardAddress(sshFields[0]) is { } remote)
                return remote;
        var who = await HostProcess.RunAsync("who", "-m --ips");
        if (who.Success && who.StandardOutput.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                is { Length: > 0 } fields
            && HardeningProfile.SshguardAddress(
                fields[^1].Trim('(', ')')) is { } fromWho)
            return fromWho;
        return null;
    }

    /// <summary>The firewalls another deployment left: they'd filter the traffic and void the rules' outcome.</summary>
    public static async Task<IReadOnlyList<string>> OtherFirewallsAsync()
    {
        var firewalld = (await HostProcess.RunAsync("systemctl", "is-active firewalld")).StandardOutput.Trim()
            == "active";
        var nftables = (await HostProcess.RunAsync("systemctl", "is-enabled nftables")).StandardOutput.Trim()
            == "enabled";
        return OtherFirewalls.Detect(
            File.Exists("/etc/ufw/ufw.conf") ? await File.ReadAllTextAsync("/etc/ufw/ufw.conf") : null,
            firewalld, nftables,
            File.Exists("/etc/nftables.conf") ? await File.ReadAllTextAsync("/etc/nftables.conf") : null);
    }

    /// <summary>Whether docker runs on this host.</summary>
    public static async Task<bool> RootfulDockerAsync() =>
        RootfulDocker.IsRunning((await HostProcess.RunAsync(
            "systemctl", "is-active docker.service docker.socket")).StandardOutput);

    public async Task<HostFacts> GatherFactsAsync(
        IReadOnlyList<string> sshUsers,
        IReadOnlyList<int> extraPorts,
        IReadOnlyList<string>? sshguardAllow = null,
        IReadOnlyList<string>? privateNetworks = null,
        HostRole? role = null,
        IReadOnlyList<string>? peers = null,
        IReadOnlyList<string>? loadBalancers = null)
    {
        // The peer networks: a bare address means a host, anything else a network in CIDR notation.
        var flagged = AllowedSources(peers ?? []) ?? throw new HardeningException(
            "--peer takes a node's address (or a network in CIDR notation): " +
            string.Join(", ", peers ?? []));

        // Behind a load balancer the backend sees the balancer's address, not the client's:
        // the public HTTP and gRPC listeners accept what the balancer forwards.
        var forwarded = AllowedSources(loadBalancers ?? []) ?? throw new HardeningException(
            "--load-balancer takes an address (or a network in CIDR notation): " +
            string.Join(", ", loadBalancers ?? []));
        // The node is only detected when no role was passed. A given role always wins, and
        // RoleDetectedBy then stays null.
        var node = role is null ? await KubernetesNode.DetectAsync() : null;
        role ??= node is null ? default(HostRole) : HostRole.Node;
        var networks = new List<string>();
        foreach (var text in privateNetworks ?? [])
        {
            var normalized = HostNetwork.NormalizeCidr(text);
            if (normalized is null || !ValkeyServer.IsPrivate(IPAddress.Parse(normalized.Split('/')[0])))
                throw new HardeningException(
                    $"'{text}' is no private network in CIDR notation, e.g. 10.0.0.0/16.");
            networks.Add(normalized);
        }
        // None given: every private network on the host's own interfaces.
        if (privateNetworks is null or { Count: 0 }) networks.AddRange(HostNetwork.PrivateNetworks());

        var allowed = new List<string>();
        foreach (var text in sshguardAllow ?? [])
            allowed.Add(HardeningProfile.SshguardAddress(text)
                ?? throw new HardeningException(
                    $"'{text}' is no address or network for sshguard."));
        // The listeners sshd actually has: extra Port directives included.
        var listeners = new List<int>();
        var effective = await HostProcess.RunAsync("sshd", "-T");
        // `sshd -T` prints one "port N" line per listener. The Multiline anchors match each line
        // on its own.
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions
            .Regex.Matches(effective.StandardOutput, @"^port (\d+)$",
                System.Text.RegularExpressions.RegexOptions.Multiline))
            listeners.Add(int.Parse(m.Groups[1].Value));
        // If `sshd -T` fails or prints no port, 22 is assumed, so the SSH port is never left out
        // of the firewall.
        if (listeners.Count == 0) listeners.Add(22);
        var ports = WelteLioPorts();
        var private_ = PrivatePorts();
        var units = await WelteLioUnits.ListAsync();
        var candidates = units
            .Where(u => string.Equals(u.Module, "Gateway", StringComparison.OrdinalIgnoreCase))
            .ToList();
        var containerModules = ContainerEgressModules(units);
        var aghPorts = AdGuardPorts(candidates);
        var facts = new HostFacts(
            listeners.Distinct().ToList(),
            // With --ssh-user only those accounts log in: passwords go only when one of them has a key.
            sshUsers.Count > 0 ? sshUsers.Any(UserHasKey) : KeyLoginSetUp(),
            sshUsers,
            ports.Open, extraPorts, allowed.Distinct().ToList())
        {
            PrivateNetworks = networks.Distinct().ToList(),
            PrivatePorts = private_.Tcp.Concat(aghPorts.Open).Distinct().ToList(),
            RestrictedPorts = ports.Restricted.Concat(aghPorts.Restricted).Distinct().ToList(),
        };

        if (containerModules.Count > 0)
            facts = facts with { ContainerEgress = await ContainerEgressFactsAsync(containerModules) };

        facts = facts with
        {
            PrivateUdpPorts = private_.Udp,
            Role = role.Value,
            RoleDetectedBy = node,
            Peers = flagged,
            LoadBalancers = forwarded,
            PodNetworks = role == HostRole.Node ? KubernetesNode.PodNetworks() : [],

            ForwardedPorts = role == HostRole.Node ? await KubernetesNode.ForwardedPortsAsync() : null,
        };
        return facts;
    }

    /// <summary>Whether an authorized_keys file of root or a user under /home holds a key.</summary>
    static bool KeyLoginSetUp()
    {
        var files = new List<string> { "/root/.ssh/authorized_keys" };
        if (Directory.Exists("/home"))
            files.AddRange(Directory.GetDirectories("/home")
                .Select(home => Path.Combine(home, ".ssh", "authorized_keys")));
        return files.Any(HoldsKey);
    }

    /// <summary>Whether the account's authorized_keys, under its home in /etc/passwd, holds a key.</summary>
    public static bool UserHasKey(string user)
    {
        var entry = File.ReadLines("/etc/passwd").Select(l => l.Split(':')).FirstOrDefault(f => f.Length > 5 && f[0] == user);
        return entry != null && HoldsKey(Path.Combine(entry[5], ".ssh", "authorized_keys"));
    }

    /// <summary>Whether an authorized_keys file is there and holds a key.</summary>
    static bool HoldsKey(string path) =>
        // A key counts only if a line has a known key type, such as ssh-ed25519, ssh-rsa,
        // ecdsa-sha2-, or the sk- security-key forms. Comments, blank lines and options alone
        // don't count.
        File.Exists(path) && File.ReadLines(path).Any(line =>
            Regex.IsMatch(line, @"(^|\s)(ssh-(ed25519|rsa)|ecdsa-sha2-|sk-(ssh-ed25519|ecdsa-sha2-))"));

    /// <summary>
    /// The services' listeners from the files under /etc/weltelio: non-loopback ones open
    /// to the world, restricted ones open only to their allow list.
    /// </summary>
    (IReadOnlyList<int> Open, IReadOnlyList<RestrictedPort> Restricted) WelteLioPorts()
    {
        var open = new List<int>();
        var restricted = new List<RestrictedPort>();
        void Add(IEnumerable<IPEndPoint> listeners, IReadOnlyList<string> allowFrom, string key, string file)
        {
            // Loopback is reachable without the internet and needs no port.
            var ports = listeners.Where(l => !IPAddress.IsLoopback(l.Address)).Select(l => l.Port).ToList();
            // No allow list: the ports stay open.
            if (allowFrom.Count == 0)
            {
                open.AddRange(ports);
                return;
            }

            var sources = AllowedSources(allowFrom);
            // An entry that is no address or network: those ports stay closed until it is fixed.
            if (sources is null)
            {
                log(HardeningLog.Warning, $"  {key} in {file} names something that is no address or " +
                    $"network (CIDR): {string.Join(", ", ports)} stays closed until it is fixed");
                return;
            }

            restricted.AddRange(ports.Select(port => new RestrictedPort(port, sources)));
        }

        if (!Directory.Exists("/etc/weltelio")) return (open, restricted);
        foreach (var file in Directory.GetFiles("/etc/weltelio", "*.yaml"))
        {
            try
            {
                var config = new TalaryonConfiguration();
                config.AddCommandLineArgs([$"--config={file}"]).AddYamlFile();
                var http = config.Get<HttpConfiguration>();
                var grpc = config.Get<GrpcConfiguration>();
                // HTTP's public and internal listeners share one allow list, http:allowFrom.
                Add([.. http.Listeners, .. http.InternalListeners], http.AllowFrom,
                    "http:allowFrom", file);
                Add(grpc.Listeners, grpc.AllowFrom, "grpc:allowFrom", file);
            }
            catch (Exception ex)
            {
                log(HardeningLog.Warning, $"  Could not read the listeners of {file}: {ex.Message}");
            }
        }

        return ([.. open.Distinct()], [.. restricted.Distinct()]);
    }

    /// <summary>
    /// The allow-list entries in nftables-addressable form: a bare IP becomes its own
    /// network; null if an entry is no address or network.
    /// </summary>
    public static IReadOnlyList<string>? AllowedSources(IEnumerable<string> allowFrom)
    {
        var sources = new List<string>();
        foreach (var entry in allowFrom)
        {
            var value = entry.Trim();
            if (!value.Contains('/') && IPAddress.TryParse(value, out var address))
                value += address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                    ? "/32" : "/128";
            // A network the kernel rewrites (172.16.0.1/16 is 172.16.0.0/16): the verdict
            // here must be what nftables stores and reports back.
            var normalized = HostNetwork.NormalizeCidr(value);
            if (normalized is null) return null;
            sources.Add(normalized);
        }

        // An empty allowFrom gives an empty list, not null.
        return sources.Distinct().ToList();
    }

    /// <summary>
    /// The private listeners found in the files under /etc/weltelio: Valkey's over TCP,
    /// DNS's over TCP and UDP.
    /// </summary>
    (IReadOnlyList<int> Tcp, IReadOnlyList<int> Udp) PrivatePorts()
    {
        var tcp = new List<int>();
        var udp = new List<int>();
        if (!Directory.Exists("/etc/weltelio")) return (tcp, udp);

        foreach (var file in Directory.GetFiles("/etc/weltelio", "*.yaml"))
        {
            try
            {
                var config = new TalaryonConfiguration();
                config.AddCommandLineArgs([$"--config={file}"]).AddYamlFile();
                // Valkey's private port follows valkey:listen; DNS's follows dns:listen.
                var listen = config.Get<ValkeyServerConfiguration>().Listen;
                // An invalid valkey:listen is skipped with no warning, while an invalid dns:listen
                // is reported below.
                if (listen is { Length: > 0 } && ValkeyServer.TryParseListen(listen,
                        out var endpoint, out _))
                    tcp.Add(endpoint.Port);
                var dns = config.Get<DnsConfiguration>().Listen;
                if (dns is { Length: > 0 })
                {
                    if (DnsConfiguration.TryParseListen(dns, out var probe, out var error))
                    {
                        // The DNS port over both transports.
                        tcp.Add(probe.Port);
                        udp.Add(probe.Port);
                    }
                    else log(HardeningLog.Warning, $"  {error} ({file}): its port stays closed");
                }
            }
            catch (Exception ex)
            {
                log(HardeningLog.Warning, $"  Could not read the private listeners of {file}: {ex.Message}");
            }
        }

        return ([.. tcp.Distinct()], [.. udp.Distinct()]);
    }

    /// <summary>
    /// Installs the packages, writes the profile's files and applies them: SSH first (checked
    /// before it's reloaded), then the kernel settings, the firewall, the containers' egress
    /// rules, updates, audit, sshguard and the service sandboxes. <paramref name="keepFirewall"/>
    /// leaves whatever firewall the host runs; the profile's own table is left out. Returns what
    /// was there before, for <see cref="RollbackAsync"/>.
    /// </summary>
    public async Task<HardeningSnapshot> ApplyAsync(HostFacts facts, bool keepFirewall,
        bool restartServices)
    {
        // A node's traffic rides the wireguard addresses and the pod bridge: dropping it
        // would cut the node out of its own cluster.
        keepFirewall |= facts.Role == HostRole.Node;
        var files = HardeningProfile.Render(facts, !keepFirewall);
        // The snapshot is taken before anything is installed or written, so it holds the host's
        // files as they were. RollbackAsync restores from it.
        var snapshot = await SnapshotAsync();

        log(HardeningLog.Info, $"Installing {string.Join(", ", HardeningProfile.Packages)} ...");
        // Any failure in apt-get update or install stops apply before a single file is written.
        await RunOrThrowAsync("apt-get", $"{AptArgs} update -qq", "apt-get update");
        await RunOrThrowAsync("apt-get",
            $"{AptArgs} install -y -qq {string.Join(' ', HardeningProfile.Packages)}",
            "apt-get install");

        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.Path)!);
            // A foreign config that belonged to the host before gets set aside once; our
            // own files are rewritten wholesale.
            var before = snapshot.Files[file.Path];
            // Only a file that was on the host before this run and isn't the profile's own is
            // backed up. The overwrite means a second apply replaces the backup with whatever
            // foreign file is there now. Files already written by the profile are never backed up,
            // so the host's original config survives repeated runs.
            if (before is not null && !HardeningProfile.IsOwn(before))
                File.Copy(file.Path, file.Path + ".weltelio-backup", overwrite: true);
            await File.WriteAllTextAsync(file.Path, file.Content);
            File.SetUnixFileMode(file.Path, file.Mode);
        }

        // sshd is reloaded, never restarted: validated before it's reloaded, taken back if it refuses.
        var test = await HostProcess.RunAsync("sshd", "-t");
        if (!test.Success)
        {
            // Only the SSH drop-in is put back; the other files written above stay. The snapshot
            // holds null if the drop-in didn't exist, and Restore then deletes it, so sshd is
            // never reloaded with a config that `sshd -t` rejected.
            Restore("/etc/ssh/sshd_config.d/10-weltelio.conf",
                snapshot.Files["/etc/ssh/sshd_config.d/10-weltelio.conf"]);
            throw new HardeningException("sshd refuses the SSH settings, they were taken back: "
                + test.StandardError.Trim());
        }
        // A reload keeps the running sshd and its open sessions, so the session that runs this
        // isn't dropped even if the new settings would refuse it.
        await RunAsync("systemctl", "reload ssh", "reloading sshd");

        // The settings written are not necessarily what is in effect: the first value sshd
        // reads wins, so a file read before 10-weltelio.conf overrides it.
        var effective = (await HostProcess.RunAsync("sshd", "-T")).StandardOutput;
        // The check is a plain substring of `sshd -T` output, which prints lowercase keys and
        // values. It warns only when a key login exists, since without one passwords may be the
        // only way in.
        if (facts.KeyLoginSetUp && !effective.Contains("passwordauthentication no"))
            log(HardeningLog.Warning, "  sshd still allows passwords: another file in /etc/ssh/sshd_config.d "
                + "is read before 10-weltelio.conf");
        log(HardeningLog.Success, "  SSH hardened");

        // Kernel settings a container doesn't allow are only reported: they apply at the next boot.
        if ((await HostProcess.RunAsync("sysctl", "-q -p /etc/sysctl.d/90-weltelio.conf")).Success)
            log(HardeningLog.Success, "  Kernel settings applied");
        else
            log(HardeningLog.Warning,
                "  Some kernel settings could not be applied here (a container?); they apply at the next boot");

        if (keepFirewall)
        {
            // The profile's own table and unit go - the host's own firewall is left standing.
            await RemoveFirewallAsync();
            log(HardeningLog.Success, "  Firewall left to the one there is (no table inet weltelio)");
        }
        else
        {
            // `nft -c` only checks the ruleset. Refusing here stops before the unit loads it, so a
            // broken file never replaces the table that is running now.
            var check = await HostProcess.RunAsync("nft", "-c -f /etc/weltelio/firewall.nft");
            if (!check.Success)
                throw new HardeningException(
                    "nft refuses the firewall rules: " + check.StandardError.Trim());
            await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
            await RunOrThrowAsync("systemctl", "enable weltelio-firewall.service", "enabling the firewall");
            await RunOrThrowAsync("systemctl", "restart weltelio-firewall.service", "loading the firewall");
            log(HardeningLog.Success, "  Firewall loaded (table inet weltelio)");
        }

        // ContainerEgress is set by GatherFactsAsync only when a Gateway or Code unit runs here.
        // On other hosts this whole step, including the user manager start, is skipped.
        if (facts.ContainerEgress is { } egress)
        {
            // The user's systemd manager is started before the egress rules are loaded.
            await RunOrThrowAsync("systemctl", $"start user@{egress.Uid}.service",
                "starting the user's systemd manager");
            var checkEgress = await HostProcess.RunAsync("nft",
                "-c -f /etc/weltelio/container-egress.nft");
            if (!checkEgress.Success)
                throw new HardeningException(
                    "nft refuses the containers' egress rules: " + checkEgress.StandardError.Trim());
            await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
            await RunOrThrowAsync("systemctl", "enable weltelio-container-egress.service",
                "enabling the containers' egress rules");
            await RunOrThrowAsync("systemctl", "restart weltelio-container-egress.service",
                "loading the containers' egress rules");
            log(HardeningLog.Success,
                "  Containers (Gateway browser, Code sandboxes): no connections to private, loopback or " +
                "link-local ranges, nor to this host (table inet weltelio_container_egress)");
        }

        // A host that ran the browser's egress table from before: the table is replaced, the
        // old unit and table don't outlive the new ones.
        await RemoveLegacyBrowserEgressAsync();

        await RunAsync("systemctl", "enable --now unattended-upgrades.service", "enabling unattended-upgrades");
        await RunAsync("systemctl", "enable --now apt-daily.timer apt-daily-upgrade.timer",
            "enabling the apt timers");
        log(HardeningLog.Success, facts.Role == HostRole.Node
            ? "  Security updates unattended; needrestart lists services on old libraries, restarts none (that waits for a drain)"
            : "  Security updates unattended, services restarted after library updates (needrestart)");

        // Without kernel audit (e.g. in a container) the rules can't be loaded: the rule
        // files stay installed and apply at the next boot.
        var auditLoaded = (await HostProcess.RunAsync("augenrules", "--load")).Success;
        if (auditLoaded)
        {
            await RunAsync("systemctl", "enable --now auditd.service", "enabling auditd");
            log(HardeningLog.Success, "  Audit rules loaded");
        }
        else
            log(HardeningLog.Warning,
                "  The audit rules could not be loaded here (no kernel audit, e.g. in a container); they " +
                "apply at the next boot");

        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
        await RunAsync("systemctl", "enable sshguard.service", "enabling sshguard");
        await RunAsync("systemctl", "restart sshguard.service", "starting sshguard");
        // A sshguard that doesn't start with the profile's drop-in gets it taken back.
        var sshguardUp = (await HostProcess.RunAsync("systemctl", "is-active sshguard.service")).StandardOutput.Trim();
        if (sshguardUp != "active")
        {
            var dropIn = "/etc/systemd/system/sshguard.service.d/90-weltelio.conf";
            var dropInBefore = snapshot.Files[dropIn];
            // A foreign drop-in that was there before is put back. Otherwise the file is deleted,
            // and that includes an older copy of the profile's own drop-in, which would fail the
            // same way.
            Restore(dropIn, dropInBefore is not null && !HardeningProfile.IsOwn(dropInBefore) ? dropInBefore : null);
            await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
            await RunAsync("systemctl", "restart sshguard.service", "starting sshguard");
            log(HardeningLog.Warning,
                "  sshguard didn't start with the profile's whitelist (is /etc/sshguard/whitelist there?): "
                + "it runs without it - the addresses below are not spared");
        }
        log(HardeningLog.Success, "  sshguard blocks addresses that keep failing to log in"
            + (facts.SshguardAllow.Count > 0
                ? ", never " + string.Join(", ", facts.SshguardAllow) : ""));

        await SandboxServicesAsync(restartServices);

        // Everything the profile put on the host.
        var record = new HardeningRecord
        {
            ProfileVersion = 2,
            AppliedAt = DateTimeOffset.UtcNow,
            Firewall = !keepFirewall,
            SshUsers = facts.SshUsers.ToList(),
            AllowPorts = facts.ExtraPorts.ToList(),
            SshguardAllow = facts.SshguardAllow.ToList(),
            Files = files
                .Select(f => new HardeningRecordFile
                {
                    Path = f.Path,
                    Sha256 = Convert.ToHexStringLower(
                        SHA256.HashData(Encoding.UTF8.GetBytes(f.Content))),
                })
                .ToList(),
        };
        Directory.CreateDirectory(Path.GetDirectoryName("/etc/weltelio/hardening.json")!);
        await File.WriteAllTextAsync("/etc/weltelio/hardening.json",
            JsonSerializer.Serialize(record));

        log(HardeningLog.Success, $"Hardening profile v{2} applied.");
        return snapshot;
    }

    /// <summary>Takes the last <see cref="ApplyAsync"/> back: the host as it was.</summary>
    public async Task RollbackAsync(HardeningSnapshot snapshot)
    {
        // An egress unit the host didn't have before is stopped first.
        if (snapshot.Files.GetValueOrDefault("/etc/systemd/system/weltelio-container-egress.service")
            is null && File.Exists("/etc/systemd/system/weltelio-container-egress.service"))
            await RunAsync("systemctl", "disable --now weltelio-container-egress.service",
                "stopping the containers' egress rules");

        foreach (var (path, content) in snapshot.Files)
            Restore(path, content);
        // A null record means there was no hardening.json before, and Restore then deletes the new
        // one.
        Restore("/etc/weltelio/hardening.json", snapshot.Record);
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");

        // A host that ran the browser's old egress unit before gets it back.
        if (snapshot.Files.GetValueOrDefault("/etc/systemd/system/weltelio-browser-egress.service") is not null)
        {
            await RunAsync("systemctl", "enable weltelio-browser-egress.service",
                "enabling the browser's old egress rules");
            await RunAsync("systemctl", "restart weltelio-browser-egress.service",
                "loading the browser's old egress rules");
        }

        await RunAsync("systemctl", "try-restart sshguard.service", "restarting sshguard");

        // sshd is reloaded only if the restored config passes the test. A broken restored config
        // leaves the running daemon as it is.
        if ((await HostProcess.RunAsync("sshd", "-t")).Success)
            await RunAsync("systemctl", "reload ssh", "reloading sshd");
        // The firewall is reloaded only if it was active before and its ruleset is back on disk.
        // In every other case it is disabled and stopped.
        if (snapshot.FirewallWasActive && File.Exists("/etc/weltelio/firewall.nft"))
            await RunAsync("systemctl", "restart weltelio-firewall.service",
                "loading the firewall as it was");
        else
            await RunAsync("systemctl", "disable --now weltelio-firewall.service", "stopping the firewall");

        await RunAsync("augenrules", "--load", "reloading the audit rules");

        log(HardeningLog.Warning, "The hardening profile was taken back: the host is as it was before.");
    }

    /// <summary>
    /// Removes the Gateway-only egress rules of earlier profiles: the unit is stopped, the
    /// table dropped and the profile's own files deleted; files that aren't the profile's stay.
    /// </summary>
    async Task RemoveLegacyBrowserEgressAsync()
    {
        // The unit stops before its table is dropped.
        if (File.Exists("/etc/systemd/system/weltelio-browser-egress.service"))
            await RunAsync("systemctl", "disable --now weltelio-browser-egress.service",
                "stopping the browser's old egress rules");
        if ((await HostProcess.RunAsync("nft", "list table inet weltelio_browser")).Success)
            await RunAsync("nft", "delete table inet weltelio_browser",
                "dropping the browser's old egress table");
        var deletedFile = false;
        foreach (var path in new[]
        {
            "/etc/weltelio/browser-egress.nft",
            "/etc/systemd/system/weltelio-browser-egress.service",
        })
        {
            // Only the profile's own files are deleted. The daemon-reload and the log below run
            // only when something was actually deleted.
            if (!File.Exists(path) || !HardeningProfile.IsOwn(await File.ReadAllTextAsync(path))) continue;
            File.Delete(path);
            deletedFile = true;
        }
        if (!deletedFile) return;
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
        log(HardeningLog.Info, "  The Gateway-only egress table (inet weltelio_browser) is replaced by " +
            "inet weltelio_container_egress");
    }

    /// <summary>Takes the profile off the host; the service sandboxes stay.</summary>
    public async Task RemoveAsync()
    {
        await RunAsync("systemctl", "disable --now weltelio-firewall.service", "stopping the firewall");
        if (File.Exists("/etc/systemd/system/weltelio-container-egress.service"))
            await RunAsync("systemctl", "disable --now weltelio-container-egress.service",
                "stopping the containers' egress rules");
        await RemoveLegacyBrowserEgressAsync();

        foreach (var path in HardeningProfile.AllPaths)
        {
            // The service sandboxes aren't among these paths: they stay in effect.
            if (File.Exists(path) && HardeningProfile.IsOwn(await File.ReadAllTextAsync(path)))
                File.Delete(path);
            // A file the host had before the profile is put back in its place.
            if (File.Exists(path + ".weltelio-backup"))
                File.Move(path + ".weltelio-backup", path, overwrite: true);
        }
        if (File.Exists("/etc/weltelio/hardening.json")) File.Delete("/etc/weltelio/hardening.json");
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
        await RunAsync("systemctl", "try-restart sshguard.service", "restarting sshguard");
        if ((await HostProcess.RunAsync("sshd", "-t")).Success)
            await RunAsync("systemctl", "reload ssh", "reloading sshd");
        await RunAsync("augenrules", "--load", "reloading the audit rules");
        log(HardeningLog.Success, "The hardening profile is removed (the service sandboxes stay: "
            + "remove their 10-sandbox.conf to drop one).");
    }

    /// <summary>Every file the profile writes, with the content it holds now.</summary>
    static async Task<HardeningSnapshot> SnapshotAsync()
    {
        var files = new Dictionary<string, string?>();
        foreach (var path in HardeningProfile.AllPaths)
            files[path] = File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        var record = File.Exists("/etc/weltelio/hardening.json")
            ? await File.ReadAllTextAsync("/etc/weltelio/hardening.json")
            : null;
        var firewallActive = (await HostProcess.RunAsync("systemctl", "is-active weltelio-firewall.service"))
            .StandardOutput.Trim() == "active";
        return new HardeningSnapshot(files, record, firewallActive);
    }

    /// <summary>Takes the profile's firewall off: its unit, its table and its own files.</summary>
    async Task RemoveFirewallAsync()
    {
        // A host that never had the profile's firewall gets no systemctl calls at all.
        if (!File.Exists("/etc/systemd/system/weltelio-firewall.service")
            && !File.Exists("/etc/weltelio/firewall.nft")) return;
        // Stopping the unit drops the running table.
        await RunAsync("systemctl", "disable --now weltelio-firewall.service", "stopping the firewall");
        foreach (var path in new[] { "/etc/weltelio/firewall.nft", "/etc/systemd/system/weltelio-firewall.service" })
            if (File.Exists(path) && HardeningProfile.IsOwn(await File.ReadAllTextAsync(path)))
                File.Delete(path);
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
    }

    /// <summary>Writes a sandbox per unit, restarts the running ones and says what's in effect.</summary>
    async Task SandboxServicesAsync(bool restart)
    {
        var units = await WelteLioUnits.ListAsync();
        await SecureRootOwnedAsync(units);
        var sandboxed = new List<string>();
        foreach (var unit in units)
        {
            // A unit counts as sandboxed only when WriteAsync reports that it wrote a sandbox.
            // Only those are restarted.
            if (await SystemdSandbox.WriteAsync(unit.SystemdName, unit.Module, unit.Privileged,
                    unit.AllowNetBind, unit.ConfigPath))
                sandboxed.Add(unit.Name);
        }
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
        if (sandboxed.Count == 0) return;
        if (restart)
        {
            foreach (var name in sandboxed)
                await RunAsync("systemctl", "restart weltelio-" + name + ".service", "restarting " + name);
            log(HardeningLog.Success, "  Sandboxed and restarted: " + string.Join(", ", sandboxed));
        }
        else
        {
            log(HardeningLog.Success, "  Sandboxed: " + string.Join(", ", sandboxed)
                + " - in effect from their next restart");
        }
    }

    /// <summary>
    /// Makes the modules and the files the services must not change root's, and reports
    /// what could not be.
    /// </summary>
    async Task SecureRootOwnedAsync(IReadOnlyList<WelteLioUnit> units)
    {
        // The modules first.
        var problems = (await HostOwnership.SecureModulesAsync(
            "/var/lib/weltelio/modules")).ToList();
        foreach (var path in HostOwnership.RootOwned(units, p => File.Exists(p) ? File.ReadAllText(p) : null))
        {
            // The modules were settled in the pass above.
            if (path == "/var/lib/weltelio/modules") continue;
            // Only what exists.
            if (!File.Exists(path) && !Directory.Exists(path)) continue;
            var result = await HostProcess.RunAsync("chown", HostOwnership.ChownArguments(
                path, "root:root", Directory.Exists(path)));
            // Only the first line of chown's error is kept, one per path.
            if (!result.Success) problems.Add(path + ": " + result.StandardError.Trim().Split('\n')[0]);
        }

        if (problems.Count == 0)
            log(HardeningLog.Success, "  Modules, Warden's storage and the configurations of root's services: root's, read-only to the services");
        else
            foreach (var problem in problems) log(HardeningLog.Warning, "  Not made root's: " + problem);
    }

    /// <summary>
    /// A null content means the file did not exist, so it is deleted. Otherwise the file is written
    /// back, and its directory is recreated if it has gone.
    /// </summary>
    static void Restore(string path, string? content)
    {
        if (content is null)
        {
            if (File.Exists(path)) File.Delete(path);
        }
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, content);
        }
    }

    async Task RunAsync(string program, string arguments, string description)
    {
        // Failures are only logged; steps that must not fail go through RunOrThrowAsync.
        var result = await HostProcess.RunAsync(program, arguments, HostProcess.Noninteractive);
        if (!result.Success)
            log(HardeningLog.Warning, "  " + description + ": " + result.StandardError.Trim());
    }

    static async Task RunOrThrowAsync(string program, string arguments, string description)
    {
        var result = await HostProcess.RunAsync(program, arguments, HostProcess.Noninteractive);
        if (!result.Success)
            throw new HardeningException(description + " failed: " + result.StandardError.Trim());
    }
}
