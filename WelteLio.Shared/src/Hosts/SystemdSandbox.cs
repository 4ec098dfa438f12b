using System.Text;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// The drop-in that sandboxes a module's systemd service. Each sandboxed service gets a drop-in that states
/// the sandboxing directives and opens only the paths the service needs.
/// </summary>
public static class SystemdSandbox
{
    public const string DropInFileName = "10-sandbox.conf";

    /// <summary>The default <c>storage.path</c>, for a configuration that has not named one.</summary>
    public const string DefaultStoragePath = "/var/lib/weltelio";
    public const string ModulesPath = "/var/lib/weltelio/modules";

    /// <summary>Lynis's log and report, which Warden's sandbox may write.</summary>
    public static readonly IReadOnlyList<string> LynisFiles = ["/var/log/lynis.log", "/var/log/lynis-report.dat"];

    /// <summary>Modules that run without the sandbox.</summary>
    private static readonly HashSet<string> Unconfined = new(StringComparer.OrdinalIgnoreCase) { "Runner" };

    /// <summary>Modules that run rootless Docker under the service user.</summary>
    private static readonly HashSet<string> UsesDocker =
        new(StringComparer.OrdinalIgnoreCase) { "Sentinel", "Identity", "Memory", "Auditor", "Code", "Gateway", "Valkey" };

    /// <summary>The drop-in directory for a systemd service.</summary>
    public static string DropInDirectory(string systemdServiceName) => $"/etc/systemd/system/{systemdServiceName}.service.d";

    /// <summary>
    /// Whether the module's service gets the sandbox: any module but an unconfined one, and of the
    /// privileged ones only Warden.
    /// </summary>
    public static bool Applies(string module, bool privileged) =>
        !string.IsNullOrEmpty(module) && !Unconfined.Contains(module) && (!privileged || IsWarden(module));

    /// <summary>Warden runs Lynis, which needs more of the system than the other modules.</summary>
    private static bool IsWarden(string module) => string.Equals(module, "Warden", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The drop-in's contents for <paramref name="module"/>: the storage paths are writable, the modules read-only.
    /// Warden may also write Lynis's files and keeps its process view and capabilities; the Docker modules may
    /// write <c>/run/user/N</c>, where their rootless Docker keeps its state, and read the service user's home.
    /// </summary>
    public static string Render(string module, bool allowNetBind, IEnumerable<string> storagePaths)
    {
        // WriteAsync passes the default root twice when the configuration names none, and Distinct
        // leaves one. Paths are compared as written, so `/x` and `/x/` both stay.
        var writable = storagePaths.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().ToList();
        var warden = IsWarden(module);
        if (warden)
        {
            // The `-` prefix makes systemd ignore a path that does not exist instead of failing
            // the start. CreateLynisFiles makes these beforehand.
            writable.AddRange(LynisFiles.Select(f => $"-{f}"));
        }
        if (UsesDocker.Contains(module))
        {
            // /run/user/N may not exist yet when the service starts, hence the `-`.
            writable.Add("-/run/user/%U");
        }

        var text = new StringBuilder();
        text.AppendLine("# Written by the WelteLio CLI (plan/Plan-host-maintenance.md). Remove the file and run");
        text.AppendLine("# `systemctl daemon-reload` to run the service without its sandbox, e.g. to find out whether it is the cause.");
        text.AppendLine("[Service]");
        text.AppendLine("NoNewPrivileges=yes");
        text.AppendLine("ProtectSystem=strict");
        // Under ProtectSystem=strict everything else is read-only. An empty list renders as
        // `ReadWritePaths=`, which opens nothing.
        text.AppendLine($"ReadWritePaths={string.Join(' ', writable)}");
        // The more specific path takes precedence, so the modules stay read-only beneath a
        // writable storage root.
        text.AppendLine($"ReadOnlyPaths={ModulesPath}");
        // The Docker modules' rootless Docker lives in the service user's home.
        if (UsesDocker.Contains(module))
        {
            // ProtectHome=yes would make /run/user inaccessible, which the /run/user opening above
            // sits under. Read-only keeps it reachable, and /home and /root are hidden separately.
            text.AppendLine("ProtectHome=read-only");
            text.AppendLine("InaccessiblePaths=-/home -/root");
        }
        else
        {
            text.AppendLine("ProtectHome=yes");
        }
        text.AppendLine("PrivateTmp=yes");
        text.AppendLine("PrivateDevices=yes");
        // New files come out 0600 and directories 0700.
        text.AppendLine("UMask=0077");
        text.AppendLine("ProtectKernelTunables=yes");
        text.AppendLine("ProtectKernelModules=yes");
        text.AppendLine("ProtectKernelLogs=yes");
        text.AppendLine("ProtectControlGroups=yes");
        text.AppendLine("ProtectClock=yes");
        text.AppendLine("ProtectHostname=yes");
        if (!warden)
        {
            // Lynis inspects other processes, so Warden keeps the full /proc view.
            text.AppendLine("ProtectProc=invisible");
        }
        text.AppendLine("RestrictSUIDSGID=yes");
        text.AppendLine("RestrictRealtime=yes");
        text.AppendLine("RestrictNamespaces=yes");
        text.AppendLine("LockPersonality=yes");
        text.AppendLine("RemoveIPC=yes");
        text.AppendLine("RestrictAddressFamilies=AF_UNIX AF_INET AF_INET6 AF_NETLINK");
        if (!warden)
        {
            // An empty bounding set drops every capability, and at most the bind capability is
            // kept. Warden keeps its full set.
            text.AppendLine($"CapabilityBoundingSet={(allowNetBind ? "CAP_NET_BIND_SERVICE" : "")}");
        }
        text.AppendLine("SystemCallArchitectures=native");
        text.AppendLine("SystemCallFilter=@system-service");
        // Applied in order: the system-service set is allowed, then the privileged calls are taken
        // out of it.
        text.AppendLine("SystemCallFilter=~@privileged");
        // A filtered call fails with EPERM instead of killing the process.
        text.AppendLine("SystemCallErrorNumber=EPERM");
        return text.ToString();
    }

    private static void CreateLynisFiles()
    {
        // Existing files are left alone, and none is made where their directory is missing.
        foreach (var file in LynisFiles.Where(f => !File.Exists(f) && Directory.Exists(Path.GetDirectoryName(f)!)))
        {
            try
            {
                OwnerOnlyFile.WriteAllText(file, "");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // The drop-in opens the file only when it exists.
            }
        }
    }

    /// <summary>
    /// The <c>storage.path</c> a module's configuration names in its <c>storage</c> section; null when it names none.
    /// </summary>
    public static string? StoragePathOf(string? configYaml)
    {
        if (string.IsNullOrEmpty(configYaml))
        {
            return null;
        }

        // This matches an indented `path:` under a top-level `storage:` line, with quotes and a
        // trailing comment dropped. `storage:\n  path: "/srv/data" # x` gives `/srv/data`.
        var match = Regex.Match(configYaml,
            @"^storage:\s*\r?\n(?:[ \t]+.*\r?\n)*?[ \t]+path:[ \t]*[""']?([^""'\r\n#]+?)[""']?[ \t]*(?:#.*)?\r?$",
            RegexOptions.Multiline);
        return match.Success ? match.Groups[1].Value.Trim() : null;
    }

    /// <summary>
    /// Writes the drop-in for <paramref name="systemdServiceName"/> with the default storage root and
    /// <paramref name="configPath"/>'s <c>storage.path</c> writable; when the sandbox does not apply, removes a
    /// drop-in left from before and returns false.
    /// </summary>
    public static async Task<bool> WriteAsync(string systemdServiceName, string module, bool privileged, bool allowNetBind,
                                             string? configPath)
    {
        var path = DropInDirectory(systemdServiceName);
        var file = Path.Combine(path, DropInFileName);
        // A drop-in left from before is removed, but its directory is kept.
        if (!Applies(module, privileged))
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            return false;
        }
        var existing = configPath is not null && File.Exists(configPath)
            ? StoragePathOf(await File.ReadAllTextAsync(configPath))
            : null;
        Directory.CreateDirectory(path);
        if (IsWarden(module))
        {
            CreateLynisFiles();
        }
        // The default root is always writable, plus the configured one when it differs.
        await File.WriteAllTextAsync(file, Render(module, allowNetBind,
            [DefaultStoragePath, existing ?? DefaultStoragePath]));
        return true;
    }
}
