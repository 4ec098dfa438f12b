namespace WelteLio.Shared.Hosts;

public static partial class StorageLayout
{
    /// <summary>
    /// Brings every storage root of the configuration to the owners Plan gives: the planned directories
    /// that are missing are made, the ones owned otherwise are chowned. On the canonical root, once the
    /// service user's home is no longer the root itself (<paramref name="moved"/>; null reads it from
    /// `/etc/passwd`), the root becomes root's and not writable by its group or others. A storage root
    /// that does not exist is skipped. Returns what was changed, one line each; a failure goes to
    /// <paramref name="warn"/> and the rest carries on.
    /// </summary>
    public static async Task<IReadOnlyList<string>> EnsureAsync(bool? moved = null, Action<string>? warn = null)
    {
        var changes = new List<string>();
        // The owners and modes below are POSIX ones.
        if (OperatingSystem.IsWindows())
        {
            return changes;
        }

        warn ??= _ => { };
        var units = await WelteLioUnits.ListAsync();

        // Each configuration is read once, however many times it is asked for, so an unreadable one
        // is reported once.
        var configs = new Dictionary<string, string?>(StringComparer.Ordinal);
        string? ReadConfig(string path)
        {
            if (!configs.TryGetValue(path, out var text))
            {
                configs[path] = text = ReadConfigFile(path, warn);
            }

            return text;
        }

        var rootOwned = HostOwnership.RootOwned(units, path => ReadConfig(path) ?? "");
        var homeMoved = moved ?? !HomeIsStorageRoot();

        foreach (var storage in StoragePaths(units, path => path is null ? null : ReadConfig(path)))
        {
            // A missing storage root is not created here, the canonical one included.
            if (!Directory.Exists(storage))
            {
                continue;
            }

            // While the service user's home is the root itself, the root stays the service user's:
            // it is neither chowned nor chmodded here, in either direction.
            if (homeMoved && storage == SystemdSandbox.DefaultStoragePath)
            {
                await EnsureRootAsync(storage, changes, warn);
            }

            foreach (var (path, owner) in Plan(storage, rootOwned))
            {
                await EnsureDirectoryAsync(path, owner, changes, warn);
            }
        }

        return changes;
    }

    /// <summary>
    /// The canonical root made `root:root`, and 0755 when its group or others may write to it or others
    /// may not pass through it (the services, no longer its owner, reach their directories through it).
    /// </summary>
    private static async Task EnsureRootAsync(string storage, List<string> changes, Action<string> warn)
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        if (await OwnerOfAsync(storage) != HostOwnership.RootOwner
            && await ChownAsync(storage, HostOwnership.RootOwner, warn))
        {
            changes.Add($"chown {HostOwnership.RootOwner} {storage}");
        }

        try
        {
            var mode = File.GetUnixFileMode(storage);
            // 0751 is left as it is, while 0775, 0777 and 0700 become 0755.
            if ((mode & (UnixFileMode.GroupWrite | UnixFileMode.OtherWrite)) != 0
                || (mode & UnixFileMode.OtherExecute) == 0)
            {
                File.SetUnixFileMode(storage, Mode0755);
                changes.Add($"chmod {RootPathChain.Octal(Mode0755)} {storage}");
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            warn($"chmod {RootPathChain.Octal(Mode0755)} {storage}: {e.Message}");
        }
    }

    /// <summary>
    /// One planned directory: made when missing (root's entries 0755, the others owner-only), then chowned
    /// to <paramref name="owner"/> unless it is already its. An existing one keeps its mode.
    /// </summary>
    private static async Task EnsureDirectoryAsync(string path, string owner, List<string> changes, Action<string> warn)
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        // A file or a symlink in the directory's place is not replaced; only its owner is seen to
        // (chown -h changes the link itself).
        if (!Directory.Exists(path) && !File.Exists(path) && new FileInfo(path).LinkTarget is null)
        {
            var mode = RootDirectories.Any(name => Path.Combine(SystemdSandbox.DefaultStoragePath, name) == path)
                ? Mode0755
                : Mode0700;
            try
            {
                Directory.CreateDirectory(path, mode);
                changes.Add($"mkdir {path}");
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                warn($"mkdir {path}: {e.Message}");
                return;
            }
        }

        if (await OwnerOfAsync(path) == owner)
        {
            return;
        }

        if (await ChownAsync(path, owner, warn))
        {
            changes.Add($"chown {owner} {path}");
        }
    }

    /// <summary>
    /// The path's `user:group` by name, as chown takes it (`stat` without -L, so a symlink's own); null
    /// when stat fails.
    /// </summary>
    private static async Task<string?> OwnerOfAsync(string path)
    {
        var result = await HostProcess.RunAsync("stat", ["-c", "%U:%G", "--", path], timeout: TimeSpan.FromSeconds(30));
        return result.Success ? result.StandardOutput.Trim() : null;
    }

    /// <summary>Whether the service user's home is still the canonical storage root itself.</summary>
    private static bool HomeIsStorageRoot()
    {
        try
        {
            // Without the account, or with a line that isn't one, nothing lives in the root as a home.
            var line = WelteLio.Shared.Hosts.ServiceUserHome.PasswdLine();
            return line is not null
                   && WelteLio.Shared.Hosts.ServiceUserHome.ParsePasswd(line).Home is { } home
                   && Path.TrimEndingDirectorySeparator(home) == WelteLio.Shared.Hosts.ServiceUserHome.OldHome;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // An unreadable passwd keeps the root as it is.
            return true;
        }
    }

    /// <summary>A configuration's text (ReadIfExists); one that can't be read is reported and counts as absent.</summary>
    private static string? ReadConfigFile(string path, Action<string> warn)
    {
        try
        {
            return ReadIfExists(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            warn($"{path}: {e.Message} - its storage path is not taken into account");
            return null;
        }
    }
}
