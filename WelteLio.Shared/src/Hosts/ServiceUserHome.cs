using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// Moves the service user's home out of the storage root itself into its own directory under it
/// (`/var/lib/weltelio/home`). Rootless Docker writes into `~/.local/share/docker`,
/// `~/.config/systemd/user` and `/run/user/<UID>` under this account, so its home is kept apart from the
/// modules and state in the storage root. What referred to the old home - the account's user units and
/// the system units' `DOTNET_CLI_HOME` - is re-pointed at the new one.
/// </summary>
public static partial class ServiceUserHome
{
    public const string User = "weltelio";
    public const string OldHome = "/var/lib/weltelio";
    /// <summary>
    /// The new home lies inside the old one. Only dot-entries move, so `home` is never moved into
    /// itself, and `/var/lib/weltelio/home/.config` no longer matches the old prefix, so re-pointing
    /// twice changes nothing.
    /// </summary>
    public const string NewHome = StorageLayout.ServiceUserHome;

    private const string LingerDirectory = "/var/lib/systemd/linger";

    /// <summary>
    /// The entries of the old home that are the account's own: its dot-entries (`.config`, `.local`, ...),
    /// in ordinal order. `.` and `..` are never listed.
    /// </summary>
    public static IReadOnlyList<string> EntriesToMove(string storageRoot)
    {
        if (!Directory.Exists(storageRoot))
        {
            return [];
        }

        return new DirectoryInfo(storageRoot)
            .EnumerateFileSystemInfos()
            .Select(e => e.Name)
            .Where(n => n.StartsWith('.') && n is not ("." or ".."))
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>The home directory and uid in a `/etc/passwd` line; null home when the line is not one.</summary>
    public static (string? Home, int? Uid) ParsePasswd(string line)
    {
        // A passwd line has seven colon-separated fields: the uid is the third, the home the
        // sixth. `weltelio:x:998:998::/var/lib/weltelio:/usr/sbin/nologin` gives
        // (`/var/lib/weltelio`, 998). Fewer fields or a non-numeric uid give (null, null).
        var fields = line.Trim().Split(':');
        return fields.Length >= 7 && int.TryParse(fields[2], out var uid)
            ? (fields[5], uid)
            : (null, null);
    }

    /// <summary>Every reference to one of the moved entries under the old home, re-pointed.</summary>
    public static string Retarget(string text, IEnumerable<string> movedNames) =>
        movedNames.Aggregate(text, (current, name) => Regex.Replace(
            current, Regex.Escape(OldHome) + "/" + Regex.Escape(name) + @"(?=/|\s|$|""|')",
            NewHome + "/" + name, RegexOptions.Multiline));

    /// <summary>
    /// Re-points `DOTNET_CLI_HOME` in a unit's text from `.dotnet` in the old home to `.dotnet` in the new one.
    /// </summary>
    public static string RetargetDotnetHome(string unitText) =>
        unitText.Replace(
            $"DOTNET_CLI_HOME={OldHome}/.dotnet",
            $"DOTNET_CLI_HOME={NewHome}/.dotnet",
            StringComparison.Ordinal);

    /// <summary>
    /// PIDs whose real or effective UID (the `Uid:` line of `/proc/<pid>/status`) is <paramref name="uid"/>.
    /// A process that exits mid-scan or cannot be read is skipped.
    /// </summary>
    public static IReadOnlyList<int> ProcessesOf(int uid, string proc = "/proc")
    {
        var pids = new List<int>();
        if (!Directory.Exists(proc))
        {
            return pids;
        }

        foreach (var entry in Directory.EnumerateDirectories(proc))
        {
            // Only numeric entries of /proc are processes, so `self` and the like are skipped.
            if (!int.TryParse(Path.GetFileName(entry), out var pid))
            {
                continue;
            }

            try
            {
                // The line reads `Uid:` then the real, effective, saved and filesystem uids, e.g.
                // `Uid:\t998\t998\t998\t998`. Only the real and effective ones are compared.
                var status = File.ReadLines(Path.Combine(entry, "status"))
                    .FirstOrDefault(l => l.StartsWith("Uid:", StringComparison.Ordinal));
                var fields = status?.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields is { Length: >= 3 } && (fields[1] == $"{uid}" || fields[2] == $"{uid}"))
                {
                    pids.Add(pid);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }

        return pids;
    }

    private static async Task<bool> IsActiveAsync(string unit)
    {
        var result = await HostProcess.RunAsync("systemctl", $"is-active {unit}");
        var state = result.StandardOutput.Trim();
        // Only the printed state counts, not the exit code. Starting and reloading units count as
        // running, while "failed", "inactive" or empty output count as not.
        return state is "active" or "activating" or "reloading";
    }

    private static async Task StartAsync(IEnumerable<string> services, string? manager)
    {
        if (manager is not null)
        {
            // The manager unit is started as named and before the services, which get `.service`
            // appended. Each start may take five minutes, and a failed start does not stop the
            // rest.
            await HostProcess.RunAsync("systemctl", $"start {manager}", timeout: TimeSpan.FromMinutes(5));
        }
        foreach (var service in services)
        {
            await HostProcess.RunAsync("systemctl", $"start {service}.service", timeout: TimeSpan.FromMinutes(5));
        }
    }

    /// <summary>
    /// Creates the new home (owner-only) when it does not exist and hands it to the service user;
    /// a failed `chown` is reported, not thrown.
    /// </summary>
    private static async Task EnsureHomeDirectoryAsync(Action<string> warn)
    {
        // The mode-taking CreateDirectory overload is not supported on Windows.
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        if (!Directory.Exists(NewHome))
        {
            // The owner-only mode applies only when the directory is made here. An existing one
            // keeps its mode.
            Directory.CreateDirectory(NewHome,
                UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead);
        }

        // Runs whether or not the directory was just made, so a home created earlier as root is
        // handed over too.
        var chown = await HostProcess.RunAsync(
            "chown", HostOwnership.ChownArguments(NewHome, $"{User}:{User}", false));
        if (!chown.Success)
        {
            warn($"  chown {NewHome}: {chown.StandardError.Trim().Split('\n')[0]}");
        }
    }

    /// <summary>
    /// Re-points the service user's systemd user units under `~/.config/systemd/user` - symlinks and
    /// files alike - at the moved entries.
    /// </summary>
    private static async Task RetargetUserUnitsAsync(IReadOnlyCollection<string> moved)
    {
        // Units are read at their new place, so they are found only once `.config` has moved.
        var units = Path.Combine(NewHome, ".config", "systemd", "user");
        if (moved.Count == 0 || !Directory.Exists(units))
        {
            return;
        }

        foreach (var unit in Directory.EnumerateFileSystemEntries(units, "*", SearchOption.AllDirectories))
        {
            var info = new FileInfo(unit);

            // The link is checked first so that its own target path is rewritten. Reading and
            // writing through it would change the file it points to instead.
            if (info.LinkTarget is { } link)
            {
                // Only an old-home path followed by `/`, whitespace, a quote or a line end
                // matches, so `.local` leaves `.localrc` alone. `/var/lib/weltelio/.config/x`
                // becomes `/var/lib/weltelio/home/.config/x`.
                var rewritten = Retarget(link, moved);
                if (rewritten == link)
                {
                    continue;
                }
                // A symlink's target cannot be changed in place, so the link is replaced.
                File.Delete(unit);
                File.CreateSymbolicLink(unit, rewritten);
                // The new link belongs to the process that made it, so it is given back to the
                // service user.
                await HostProcess.RunAsync("chown", HostOwnership.ChownArguments(unit, $"{User}:{User}", false));
                continue;
            }

            // A FileInfo for a directory reports Exists false, so only regular files are read.
            if (info.Exists)
            {
                var text = File.ReadAllText(unit);
                var rewritten = Retarget(text, moved);
                if (rewritten != text)
                {
                    File.WriteAllText(unit, rewritten);
                }
            }
        }
    }

    /// <summary>
    /// Re-points the system units' `DOTNET_CLI_HOME` (RetargetDotnetHome) and reloads systemd when one of
    /// them changed.
    /// </summary>
    private static async Task RetargetServiceUnitsAsync()
    {
        if (!Directory.Exists("/etc/systemd/system"))
        {
            return;
        }

        var changed = false;
        // Only top-level files named as WelteLioUnit.SystemdName produces them are read. Drop-in
        // directories are not searched.
        foreach (var file in Directory.GetFiles("/etc/systemd/system", "weltelio-*.service"))
        {
            var text = await File.ReadAllTextAsync(file);
            var rewritten = RetargetDotnetHome(text);
            if (rewritten == text)
            {
                continue;
            }
            await File.WriteAllTextAsync(file, rewritten);
            changed = true;
        }

        // systemd keeps the unit text it loaded until a daemon-reload.
        if (changed)
        {
            await HostProcess.RunAsync("systemctl", "daemon-reload");
        }
    }
}
