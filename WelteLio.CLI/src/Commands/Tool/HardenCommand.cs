/*
 * Hardens a Debian host with systemd, or takes the hardening back with --remove. For a normal run
 * it gathers facts about the host: SSH ports from sshd -T, whether key login is set up, WelteLio
 * listener ports from /etc/weltelio, and the --allow-port values. It renders the profile's files
 * from those facts and prints each as new, changed or unchanged. Without --apply it stops there.
 * With --apply, ApplyAsync installs packages, writes the files, checks and reloads each subsystem,
 * sandboxes the services and writes a record. RunAsync only warns when a command fails, while
 * RunOrThrowAsync aborts the run.
 */
using System.CommandLine;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using WelteLio.CLI.Services.Hardening;
using WelteLio.Shared;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Models.Hosts;

namespace WelteLio.CLI.Commands.Tool;

/// <summary>
/// Hardens this Linux host: SSH key login, sshd_config, a small firewall, sysctl,
/// security updates that install themselves, needrestart, the audit log, sshguard and
/// a sandbox for every WelteLio service (plan/Plan-host-maintenance.md). Files it
/// replaces that were not written by the profile are backed up.
/// Run as root.
/// </summary>
public class HardenCommand : BaseCommand
{
    /// <summary>
    /// Goes ahead of every apt-get call; it tells dpkg not to use a pseudo-terminal, which suits
    /// output that ProcessRunner collects into StandardOutput and StandardError.
    /// </summary>
    private const string AptArgs = "-o Dpkg::Use-Pty=0";

    private readonly Option<bool> _apply;
    private readonly Option<bool> _remove;
    private readonly Option<string[]> _sshUsers;
    private readonly Option<int[]> _allowPorts;
    private readonly Option<bool> _restartServices;

    public HardenCommand() : base("harden", "Harden this host: SSH, kernel, firewall, security updates, audit, service sandboxes")
    {
        _apply = new Option<bool>("--apply") { Description = "Change the host (without it: show what would change)" };
        _remove = new Option<bool>("--remove") { Description = "Take the profile back: remove its files and its firewall table" };
        // With AllowMultipleArgumentsPerToken off, each user needs its own --ssh-user flag, e.g.
        // --ssh-user alice --ssh-user bob.
        _sshUsers = new Option<string[]>("--ssh-user")
        {
            Description = "The only users that may log in over SSH (repeat it); without it, every user with a key",
            Arity = ArgumentArity.ZeroOrMore,
            AllowMultipleArgumentsPerToken = false,
        };
        // The values parse as int, so a value that is not a number fails at parsing before
        // ExecuteAsync runs.
        _allowPorts = new Option<int[]>("--allow-port")
        {
            Description = "A further TCP port to open inbound (repeat it), e.g. 443 for Gateway",
            Arity = ArgumentArity.ZeroOrMore,
            AllowMultipleArgumentsPerToken = false,
        };
        _restartServices = new Option<bool>("--restart-services") { Description = "Restart WelteLio's services, so their sandbox takes effect now (otherwise: on their next restart)" };

        Add(_apply);
        Add(_remove);
        Add(_sshUsers);
        Add(_allowPorts);
        Add(_restartServices);
    }

    /// <summary>
    /// The platform and root checks come before anything else, so neither the dry run nor --remove
    /// runs on an unsupported host.
    /// </summary>
    protected override async Task ExecuteAsync()
    {
        // The apt-get binary and the /run/systemd/system directory are taken as the signs of a
        // Debian host booted with systemd.
        if (!OperatingSystem.IsLinux()
            || !File.Exists("/usr/bin/apt-get")
            || !Directory.Exists("/run/systemd/system"))
        {
            throw new UserErrorException("harden supports Debian hosts with systemd only.");
        }

        if (!Environment.IsPrivilegedProcess)
        {
            throw new UserErrorException("harden must be run as root.");
        }

        // --remove wins over --apply and skips gathering facts entirely.
        if (ParseResult.GetValue(_remove))
        {
            await RemoveAsync();
            return;
        }

        var facts = await GatherFactsAsync();
        var files = HardeningProfile.Render(facts);

        LogMessage.AsInfo("Hardening profile v1:");
        // Passwords are switched off only when an account that may log in has a key, so a host
        // with no such keys keeps password login rather than locking every admin out.
        LogMessage.AsInfo("  SSH on port " + string.Join(", ", facts.SshPorts) + ", " + (facts.KeyLoginSetUp ? "keys only" : "passwords stay allowed: no SSH key is set up for any account") + (facts.SshUsers.Count > 0 ? ", only " + string.Join(", ", facts.SshUsers) : ""));
        // The separator is added only when at least one port follows. For example, WelteLio port
        // 8080 plus --allow-port 443 and 8080 prints ", 443, 8080" after DHCP.
        LogMessage.AsInfo("  Inbound open: SSH, ICMP, DHCP" + ((facts.WelteLioPorts.Count + facts.ExtraPorts.Count) > 0 ? ", " : "") + string.Join(", ", facts.WelteLioPorts.Concat(facts.ExtraPorts).Distinct().Order()));

        // Ports that are listening but not in the SSH, WelteLio or --allow-port sets will become
        // unreachable from outside once the firewall loads; listing them here lets the admin open
        // one before applying.
        var closedNow = HostNetwork.ListeningPorts().Except(facts.SshPorts).Except(facts.WelteLioPorts).Except(facts.ExtraPorts).Order().ToList();
        // Example: listening on 22, 25 and 8080, with SSH on 22 and WelteLio on 8080, leaves 25 in
        // the warning.
        if (closedNow.Count > 0)
        {
            LogMessage.AsWarning("  Listening now and closed from outside by the firewall: " + string.Join(", ", closedNow) + " (open one with --allow-port <port>)");
        }

        foreach (var file in files)
        {
            // The comparison is exact text equality, so any difference at all, even in line
            // endings, shows as changed.
            var state = !File.Exists(file.Path) ? "new" : await File.ReadAllTextAsync(file.Path) == file.Content ? "unchanged" : "changed";
            LogMessage.AsInfo($"  {state,-9} {file.Path}");
        }

        // This is the dry-run exit: up to here the host has only been read.
        if (!ParseResult.GetValue(_apply))
        {
            LogMessage.AsInfo("Nothing changed. Run again with --apply to change the host.");
            return;
        }

        await ApplyAsync(facts, files);
    }

    /// <summary>
    /// sshd -T prints the effective configuration one lowercase "key value" pair per line. The
    /// multiline regex therefore picks up every "port N" line.
    /// </summary>
    private async Task<HostFacts> GatherFactsAsync()
    {
        var result = await ProcessRunner.RunAsync("sshd", "-T");
        var sshPorts = new List<int>();
        foreach (Match match in Regex.Matches(result.StandardOutput, @"^port (\d+)$", RegexOptions.Multiline))
        {
            sshPorts.Add(int.Parse(match.Groups[1].Value));
        }

        // If sshd prints no port line, for example because the command failed, the standard port
        // 22 is assumed so the firewall still opens SSH.
        if (sshPorts.Count == 0)
        {
            sshPorts.Add(22);
        }

        var sshUsers = ParseResult.GetValue(_sshUsers) ?? Array.Empty<string>();

        // With --ssh-user given, key login counts as set up when at least one of the named users
        // has a key, by HardeningApplier.UserHasKey. Otherwise any account with a key found by
        // KeyLoginSetUp counts.
        return new HostFacts(
            sshPorts.Distinct().ToList(),
            sshUsers.Length > 0 ? sshUsers.Any(WelteLio.Shared.Hosts.Hardening.HardeningApplier.UserHasKey) : KeyLoginSetUp(),
            sshUsers,
            WelteLioPorts(),
            ParseResult.GetValue(_allowPorts) ?? Array.Empty<int>());
    }

    /// <summary>
    /// Whether an SSH key is set up for any account - only then are passwords switched
    /// off, so admins are not locked out.
    /// </summary>
    private static bool KeyLoginSetUp()
    {
        // Only root's file and the authorized_keys file of each directory directly under /home are
        // looked at.
        var authorizedKeysFiles = new List<string> { "/root/.ssh/authorized_keys" };

        if (Directory.Exists("/home"))
        {
            authorizedKeysFiles.AddRange(
                Directory.GetDirectories("/home")
                         .Select(home => Path.Combine(home, ".ssh", "authorized_keys")));
        }

        // A line counts when it holds a known key type at its start or after whitespace, so a key
        // line with leading options such as from="..." also counts. One matching line in one file
        // is enough.
        return authorizedKeysFiles
            .Where(File.Exists)
            .Any(path => File.ReadLines(path)
                             .Any(line => Regex.IsMatch(line, @"(^|\s)(ssh-(ed25519|rsa)|ecdsa-sha2-|sk-(ssh-ed25519|ecdsa-sha2-))")));
    }

    /// <summary>
    /// The non-loopback listener ports of this WelteLio installation, read from the
    /// configuration files in /etc/weltelio: the HTTP listeners, the internal ones and
    /// the gRPC ones.
    /// </summary>
    private static IReadOnlyList<int> WelteLioPorts()
    {
        var ports = new List<int>();

        // Without a configuration directory no WelteLio ports are opened, only SSH, ICMP, DHCP and
        // --allow-port ports.
        if (!Directory.Exists("/etc/weltelio"))
        {
            return ports;
        }

        // Each YAML file is read on its own. A file that fails to load or bind is reported and
        // skipped, and the rest still count.
        foreach (var path in Directory.GetFiles("/etc/weltelio", "*.yaml"))
        {
            try
            {
                var configuration = new WelteLio.Shared.Configuration.TalaryonConfiguration();
                // The configuration is loaded the same way a service started with --config=<path>
                // would load it.
                configuration.AddCommandLineArgs(new[] { "--config=" + path }).AddYamlFile();

                var http = configuration.Get<HttpConfiguration>();
                var grpc = configuration.Get<GrpcConfiguration>();

                ports.AddRange(
                    http.Listeners.Concat(http.InternalListeners).Concat(grpc.Listeners)
                        .Where(l => !System.Net.IPAddress.IsLoopback(l.Address))
                        .Select(l => l.Port));
            }
            catch (Exception ex)
            {
                LogMessage.AsWarning("  Could not read the listeners of " + path + ": " + ex.Message);
            }
        }

        return ports.Distinct().ToList();
    }

    /// <summary>
    /// Runs the steps in a fixed order: packages, files, SSH, kernel, firewall, updates, audit,
    /// sshguard, sandboxes, record.
    /// </summary>
    private async Task ApplyAsync(HostFacts facts, IReadOnlyList<HardeningFile> files)
    {
        LogMessage.AsInfo("Installing " + string.Join(", ", HardeningProfile.Packages) + " ...");
        // Both apt-get steps throw on failure, so a failed install stops the run before any
        // profile file is written.
        await RunOrThrowAsync("apt-get", AptArgs + " update -qq", "apt-get update");
        await RunOrThrowAsync("apt-get", AptArgs + " install -y -qq " + string.Join(' ', HardeningProfile.Packages), "apt-get install");

        // Holds each path's content from before this run, null when the file did not exist, so a
        // rejected SSH drop-in can be put back exactly.
        var previous = new Dictionary<string, string?>();

        foreach (var file in files)
        {
            previous[file.Path] = File.Exists(file.Path) ? await File.ReadAllTextAsync(file.Path) : null;

            Directory.CreateDirectory(Path.GetDirectoryName(file.Path)!);

            // back up a file that was not written by a hardening profile
            var before = previous[file.Path];

            // A file that already carries the profile's marker comes from an earlier run and is
            // not copied. This keeps the first backup, which holds the admin's own version, from
            // being overwritten by profile output on a second run.
            if (before != null && !before.Contains("# WelteLio hardening profile v1 (weltelio tool harden) - plan/Plan-host-maintenance.md"))
            {
                File.Copy(file.Path, file.Path + ".weltelio-backup", overwrite: true);
            }

            await File.WriteAllTextAsync(file.Path, file.Content);
            // SetUnixFileMode is only supported on Unix; the guard satisfies the platform check,
            // since ExecuteAsync has already required Linux.
            if (OperatingSystem.IsLinux())
            {
                File.SetUnixFileMode(file.Path, file.Mode);
            }
        }

        // check the SSH settings before reloading: a syntax error in them would lock the host out
        var sshd = await ProcessRunner.RunAsync("sshd", "-t");
        if (!sshd.Success)
        {
            // Only the SSH drop-in is rolled back, because it is what sshd -t checks. The other
            // files written above stay in place when the exception leaves.
            Restore("/etc/ssh/sshd_config.d/10-weltelio.conf", previous["/etc/ssh/sshd_config.d/10-weltelio.conf"]);
            throw new SystemErrorException("sshd refuses the SSH settings, they were taken back: " + sshd.StandardError.Trim());
        }

        // reload keeps the current sessions
        await RunAsync("systemctl", "reload ssh", "reloading sshd");

        // The check runs against the effective configuration, because sshd takes the first value
        // it reads for a setting, so an earlier drop-in can override 10-weltelio.conf.
        var effective = (await ProcessRunner.RunAsync("sshd", "-T")).StandardOutput;
        // sshd -T prints setting names in lowercase, hence the lowercase search. When no key login
        // is set up, passwords are meant to stay allowed, so there is nothing to check.
        if (facts.KeyLoginSetUp && !effective.Contains("passwordauthentication no"))
        {
            LogMessage.AsWarning("  sshd still allows passwords: another file in /etc/ssh/sshd_config.d is read before 10-weltelio.conf");
        }

        LogMessage.AsSuccess("  SSH hardened");

        // the kernel settings (containers may reject some of them)
        var sysctl = await ProcessRunner.RunAsync("sysctl", "-q -p /etc/sysctl.d/90-weltelio.conf");
        // A sysctl failure only warns, so the run continues with the firewall.
        if (sysctl.Success)
        {
            LogMessage.AsSuccess("  Kernel settings applied");
        }
        else
        {
            LogMessage.AsWarning("  Some kernel settings could not be applied here (a container?); they apply at the next boot");
        }

        // the firewall: refuse rules the firewall cannot load
        var nft = await ProcessRunner.RunAsync("nft", "-c -f /etc/weltelio/firewall.nft");

        // nft -c only parses and checks the rules without loading them. Throwing here leaves SSH
        // and kernel settings applied but the firewall untouched.
        if (!nft.Success)
        {
            throw new SystemErrorException("nft refuses the firewall rules: " + nft.StandardError.Trim());
        }

        // The firewall unit file was just written, so systemd must reread its units before it can
        // enable and restart it.
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");
        await RunOrThrowAsync("systemctl", "enable weltelio-firewall.service", "enabling the firewall");
        await RunOrThrowAsync("systemctl", "restart weltelio-firewall.service", "loading the firewall");
        LogMessage.AsSuccess("  Firewall loaded (table inet weltelio)");

        // security updates that install themselves
        await RunAsync("systemctl", "enable --now unattended-upgrades.service", "enabling unattended-upgrades");
        await RunAsync("systemctl", "enable --now apt-daily.timer apt-daily-upgrade.timer", "enabling the apt timers");
        LogMessage.AsSuccess("  Security updates unattended, services restarted after library updates (needrestart)");

        // auditd is enabled only when the rules loaded, and otherwise the run goes on with a
        // warning.
        if ((await ProcessRunner.RunAsync("augenrules", "--load")).Success)
        {
            await RunAsync("systemctl", "enable --now auditd.service", "enabling auditd");
            LogMessage.AsSuccess("  Audit rules loaded");
        }
        else
        {
            LogMessage.AsWarning("  The audit rules could not be loaded here (no kernel audit, e.g. in a container); they apply at the next boot");
        }

        await RunAsync("systemctl", "enable --now sshguard.service", "enabling sshguard");
        LogMessage.AsSuccess("  sshguard blocks addresses that keep failing to log in");

        await SandboxServicesAsync();

        // Each file is recorded with the SHA-256 of its UTF-8 content as lowercase hex, i.e. a
        // hash of exactly what was written.
        var record = new HardeningRecord
        {
            ProfileVersion = 1,
            AppliedAt = DateTimeOffset.UtcNow,
            Files = files
                    .Select(f => new HardeningRecordFile { Path = f.Path, Sha256 = Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(f.Content))) })
                    .ToList(),
        };

        // Written last, so the record only exists after a run that got past every step that can
        // throw.
        await File.WriteAllTextAsync("/etc/weltelio/hardening.json", JsonSerializer.Serialize(record));

        LogMessage.AsSuccess("Hardening profile v1 applied.");
    }

    /// <summary>
    /// For each WelteLio service, reads its systemd unit and asks SystemdSandbox.WriteAsync to
    /// write a sandbox. Whether the service runs as root and binds network ports is passed along.
    /// Services for which WriteAsync returns true are collected for the message and the optional
    /// restart.
    /// </summary>
    private async Task SandboxServicesAsync()
    {
        var serviceService = GetRequiredService<IServiceService>();
        var sandboxed = new List<string>();

        foreach (var service in await serviceService.GetServicesAsync())
        {
            var systemdName = serviceService.GetSystemdServiceName(service.Name);
            var path = $"/etc/systemd/system/{systemdName}.service";

            // A missing unit file reads as empty text, so it counts as neither running as root nor
            // binding privileged ports.
            var unit = File.Exists(path) ? await File.ReadAllTextAsync(path) : "";
            // Both flags are plain ordinal substring tests on the whole unit text.
            var runsAsRoot = unit.Contains("User=root", StringComparison.Ordinal);
            var bindsNetwork = unit.Contains("CAP_NET_BIND_SERVICE", StringComparison.Ordinal);

            if (await WelteLio.Shared.Hosts.SystemdSandbox.WriteAsync(systemdName, service.Module, runsAsRoot, bindsNetwork, service.ConfigPath))
            {
                sandboxed.Add(service.Name);
            }
        }

        // Runs even when no service was sandboxed, so systemd picks up any unit files written in
        // the loop.
        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");

        if (sandboxed.Count == 0)
        {
            return;
        }

        // Without --restart-services the sandbox files are in place but systemd applies them only
        // when each service next starts.
        if (ParseResult.GetValue(_restartServices))
        {
            foreach (var name in sandboxed)
            {
                await serviceService.RestartServiceAsync(name);
            }

            LogMessage.AsSuccess("  Sandboxed and restarted: " + string.Join(", ", sandboxed));
        }
        else
        {
            LogMessage.AsSuccess("  Sandboxed: " + string.Join(", ", sandboxed) + " - in effect from their next restart (or --restart-services)");
        }
    }

    /// <summary>
    /// Stops and disables the firewall, deletes each profile file that carries the marker, moves
    /// any backup back and deletes the record. It then reloads systemd, sshd and the audit rules.
    /// Every command here only warns on failure, so removal goes as far as it can.
    /// </summary>
    private async Task RemoveAsync()
    {
        await RunAsync("systemctl", "disable --now weltelio-firewall.service", "stopping the firewall");

        foreach (var path in new[] {
            "/etc/ssh/sshd_config.d/10-weltelio.conf",
            "/etc/sysctl.d/90-weltelio.conf",
            "/etc/weltelio/firewall.nft",
            "/etc/systemd/system/weltelio-firewall.service",
            "/etc/apt/apt.conf.d/52weltelio-unattended-upgrades",
            "/etc/needrestart/conf.d/90-weltelio.conf",
            "/etc/audit/rules.d/90-weltelio.rules",
            "/etc/systemd/coredump.conf.d/90-weltelio.conf",
            "/etc/security/limits.d/90-weltelio.conf",
        })
        {
            // A file without the marker is left alone, so an admin's own file at the same path is
            // not deleted.
            if (File.Exists(path)
                && (await File.ReadAllTextAsync(path)).Contains("# WelteLio hardening profile v1 (weltelio tool harden) - plan/Plan-host-maintenance.md"))
            {
                File.Delete(path);
            }

            // The backup is moved over whatever is at the path, whether the profile file was just
            // deleted or not.
            if (File.Exists(path + ".weltelio-backup"))
            {
                File.Move(path + ".weltelio-backup", path, overwrite: true);
            }
        }

        if (File.Exists("/etc/weltelio/hardening.json"))
        {
            File.Delete("/etc/weltelio/hardening.json");
        }

        await RunAsync("systemctl", "daemon-reload", "systemctl daemon-reload");

        // sshd is reloaded only when its configuration passes sshd -t, so a broken configuration
        // is not loaded by the reload.
        if ((await ProcessRunner.RunAsync("sshd", "-t")).Success)
        {
            await RunAsync("systemctl", "reload ssh", "reloading sshd");
        }

        await RunAsync("augenrules", "--load", "reloading the audit rules");

        LogMessage.AsSuccess("The hardening profile is removed (the service sandboxes stay: remove their 10-sandbox.conf to drop one).");
    }

    /// <summary>
    /// A null content means the file did not exist before the run, so putting it back means
    /// deleting it.
    /// </summary>
    private static void Restore(string path, string? content)
    {
        if (content == null)
        {
            File.Delete(path);
        }
        else
        {
            File.WriteAllText(path, content);
        }
    }

    /// <summary>
    /// Keeps debconf from prompting during package installs. It is passed to every command started
    /// through RunAsync and RunOrThrowAsync, but not to the direct ProcessRunner calls.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Noninteractive = new Dictionary<string, string> { ["DEBIAN_FRONTEND"] = "noninteractive" };

    /// <summary>
    /// For steps the profile can go on without: a failure is logged as a warning with the command's
    /// trimmed standard error.
    /// </summary>
    private static async Task RunAsync(string fileName, string arguments, string description)
    {
        var result = await ProcessRunner.RunAsync(fileName, arguments, Noninteractive);

        if (!result.Success)
        {
            LogMessage.AsWarning("  " + description + ": " + result.StandardError.Trim());
        }
    }

    /// <summary>
    /// For steps the rest depends on: a failure throws SystemErrorException with the description
    /// and the trimmed standard error, ending the run.
    /// </summary>
    private static async Task RunOrThrowAsync(string fileName, string arguments, string description)
    {
        var result = await ProcessRunner.RunAsync(fileName, arguments, Noninteractive);

        if (!result.Success)
        {
            throw new SystemErrorException(description + " failed: " + result.StandardError.Trim());
        }
    }
}
