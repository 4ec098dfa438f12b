using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace WelteLio.CLI.Services;

/// <summary>
/// Systemd service hardening for a module on the host (plan/Plan-host-maintenance.md), written as a drop-in for the
/// module's unit. A drop-in takes effect on a service's next *start*; changing it does not restart a running one.
/// </summary>
public static class SystemdSandbox
{
    /// <summary>
    /// The file the settings are written to, inside the module's `name.service.d` directory.
    /// </summary>
    public const string DropInFileName = "10-sandbox.conf";

    /// <summary>
    /// The default storage path of a module. It is always writable; a `storage.path` named in `config.yml` is permitted
    /// in addition.
    /// </summary>
    public const string DefaultStoragePath = "/var/lib/weltelio";

    /// <summary>The directory holding the `name.service.d` drop-ins.</summary>
    public static string DropInDirectory(string systemdServiceName) => $"/etc/systemd/system/{systemdServiceName}.service.d";

    /// <summary>
    /// Whether a module takes the sandbox at all.
    /// </summary>
    /// <remarks>
    /// Runner runs the actions a playbook defines on the host, so sandboxing it would break playbooks, and it is never
    /// sandboxed. A privileged module is left alone as well, except Warden.
    /// </remarks>
    public static bool Applies(string module, bool privileged) =>
        !string.IsNullOrEmpty(module) && !Unconfined.Contains(module) && (!privileged || IsWarden(module));

    // Warden takes the sandbox even when privileged, but keeps its capabilities and its view of /proc, and may write /var/log.
    private static bool IsWarden(string module) => string.Equals(module, "Warden", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The modules that never take the sandbox, matched case-insensitively.
    /// </summary>
    private static readonly HashSet<string> Unconfined = new(StringComparer.OrdinalIgnoreCase) { "Runner" };

    /// <summary>The modules that talk to a container manager and so need its rootless runtime directory.</summary>
    private static readonly HashSet<string> UsesDocker = new(StringComparer.OrdinalIgnoreCase) { "Sentinel", "Auditor", "Code", "Gateway" };

    /// <summary>
    /// Renders the contents of `10-sandbox.conf`.
    /// </summary>
    /// <param name="allowNetBind">Whether the module's own process keeps `CAP_NET_BIND_SERVICE`, so that it may listen on a
    /// port below 1024.</param>
    /// <param name="storagePaths">The paths the module's own process may *write* in addition to the system defaults.</param>
    public static string Render(string module, bool allowNetBind, IEnumerable<string> storagePaths)
    {
        // Blank entries are dropped and duplicates removed before the fixed paths are added. For
        // example, "/var/lib/weltelio" given twice becomes one entry.
        var writable = storagePaths.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToList();
        bool warden = IsWarden(module);
        if (warden) writable.Add("/var/log");
        // The leading "-" makes systemd ignore the path if it does not exist. %U expands to the
        // service user's UID.
        if (UsesDocker.Contains(module)) writable.Add("-/run/user/%U"); // a container manager's rootless runtime (plan/AGENT.md)

        var text = new StringBuilder();
        text.AppendLine("# Written by the WelteLio CLI (plan/Plan-host-maintenance.md). Remove the file and run");
        text.AppendLine("# `systemctl daemon-reload` to run the service without its sandbox, e.g. to find out whether it is the cause.");
        text.AppendLine("[Service]");
        text.AppendLine("NoNewPrivileges=yes");
        // With strict, the whole file system is read-only to the service except the ReadWritePaths
        // below, so every path the module writes must be in that list.
        text.AppendLine("ProtectSystem=strict");
        text.AppendLine($"ReadWritePaths={string.Join(' ', writable)}");
        text.AppendLine("ProtectHome=yes");
        text.AppendLine("PrivateTmp=yes");
        text.AppendLine("PrivateDevices=yes");
        // Files the module creates are readable and writable by its own user only.
        text.AppendLine("UMask=0077");
        text.AppendLine("ProtectKernelTunables=yes");
        text.AppendLine("ProtectKernelModules=yes");
        text.AppendLine("ProtectKernelLogs=yes");
        text.AppendLine("ProtectControlGroups=yes");
        text.AppendLine("ProtectClock=yes");
        text.AppendLine("ProtectHostname=yes");
        // Warden is left out, so it keeps its view of other processes in /proc.
        if (!warden) text.AppendLine("ProtectProc=invisible"); // recent systemd; hides other processes' /proc entries
        text.AppendLine("RestrictSUIDSGID=yes");
        text.AppendLine("RestrictRealtime=yes");
        text.AppendLine("RestrictNamespaces=yes");
        text.AppendLine("LockPersonality=yes");
        text.AppendLine("RemoveIPC=yes");
        text.AppendLine("RestrictAddressFamilies=AF_UNIX AF_INET AF_INET6 AF_NETLINK");
        // Warden gets no bounding set and so keeps its capabilities. For other modules an empty
        // value drops every capability, and allowNetBind keeps only the one for ports below 1024.
        if (!warden) text.AppendLine($"CapabilityBoundingSet={(allowNetBind ? "CAP_NET_BIND_SERVICE" : "")}");
        // The *native* ABI only, and the system calls an ordinary service needs.
        text.AppendLine("SystemCallArchitectures=native");
        text.AppendLine("SystemCallFilter=@system-service");
        // Minus the privileged ones.
        text.AppendLine("SystemCallFilter=~@privileged");
        // A denied call fails with EPERM rather than `SIGSYS`-killing .NET.
        text.AppendLine("SystemCallErrorNumber=EPERM");
        return text.ToString();
    }

    /// <summary>
    /// The `storage.path` a device's `config.yml` names, or `null` when it names none.
    /// </summary>
    public static string? StoragePathOf(string? configYaml)
    {
        // A null or empty config names no storage path.
        if (string.IsNullOrEmpty(configYaml)) return null;
        // Restricted to the `storage:` block. `webui:` carries an unrelated `path:` (a URL route, `/webui`), and an unanchored
        // match would mistake it for the data path.
        var match = System.Text.RegularExpressions.Regex.Match(configYaml,
            @"^storage:\s*\r?\n(?:[ \t]+.*\r?\n)*?[ \t]+path:[ \t]*[""']?([^""'\r\n#]+?)[""']?[ \t]*(?:#.*)?\r?$",
            System.Text.RegularExpressions.RegexOptions.Multiline);
        // Quotes, a trailing comment and surrounding blanks are not part of the value. For
        // example, `  path: "/data/x" # note` gives "/data/x".
        return match.Success ? match.Groups[1].Value.Trim() : null;
    }

    /// <summary>
    /// Writes the device's drop-in, or removes a previously written one, according to whether the module takes the sandbox.
    /// </summary>
    /// <param name="configPath">The device's own `config.yml`, read for its `storage.path`. A device whose config
    /// does not exist keeps `DefaultStoragePath` only.</param>
    /// <returns>Whether the drop-in is now in place.</returns>
    public static async Task<bool> WriteAsync(string systemdServiceName, string module, bool privileged, bool allowNetBind, string? configPath)
    {
        string directory = DropInDirectory(systemdServiceName);
        string file = Path.Combine(directory, DropInFileName);
        if (!Applies(module, privileged))
        {
            // A drop-in written earlier is removed, so a module that no longer takes the sandbox
            // runs unconfined on its next start. The directory is left in place.
            if (File.Exists(file)) File.Delete(file);
            return false;
        }
        // A config that is missing or names no path leaves only the default writable.
        string? configured = configPath != null && File.Exists(configPath) ? StoragePathOf(await File.ReadAllTextAsync(configPath)) : null;
        Directory.CreateDirectory(directory);
        // When no storage path is configured the default is passed twice; the Distinct in Render
        // collapses it, so the drop-in lists it once. The default is always writable, even when
        // another path is configured.
        await File.WriteAllTextAsync(file, Render(module, allowNetBind, new[] { DefaultStoragePath, configured ?? DefaultStoragePath }));
        return true;
    }
}
