namespace WelteLio.Shared.Hosts;

// Who owns what on the host: the service account, or root.
//
//   HostOwnership.RootOwned(units, readConfig) - the paths root keeps. These are
//     the storage layout's root directories under /var/lib/weltelio and each
//     privileged unit's config file. A privileged Warden's storage directory is
//     added too: the one its JSON names, or /var/lib/weltelio's.
//
//   HostOwnership.OwnersUnder(dir, rootOwned, ownOnly, leftAlone) - what each
//     path under a directory is owned by. A directory holding nothing tracked
//     is one recursive sweep. ownOnly names paths the service owns on their own,
//     without a sweep. leftAlone names what isn't taken at all.
//
//   ChownArguments(path, owner, recursive) - the chown every walk issues,
//     with -h, so a symlink itself is changed and not what it points to.
//
//   SecureModulesAsync(modulesPath) - the install-time cleanup. It drops the
//     stale module env files (StaleEnvFiles), then gives root the tree and
//     revokes writes for group and other. Best effort: what fails is returned
//     as problems, and the gateway reports what is still writable
//     (WritableModulesAsync / WritableDeviation). An absent directory is
//     nothing to do.
public static class HostOwnership
{
    public const string ServiceOwner = "weltelio:weltelio";
    public const string RootOwner = "root:root";

    /// <summary>
    /// Root keeps the storage root directories and what privileged units name. Paths are trimmed of
    /// a trailing separator and made distinct, so "/a/" and "/a" count once.
    /// </summary>
    public static IReadOnlyList<string> RootOwned(IEnumerable<WelteLioUnit> units, Func<string, string> readConfig)
    {
        var paths = StorageLayout.RootDirectories
            .Select(name => Path.Combine("/var/lib/weltelio", name))
            .ToList();

        foreach (var unit in units)
        {
            if (unit.Privileged && unit.ConfigPath is { } configPath)
                paths.Add(configPath);

            if (unit.Privileged && string.Equals(unit.Module, "warden", StringComparison.OrdinalIgnoreCase))
            {
                // With no config path, or a config naming no storage path, the warden directory
                // falls under /var/lib/weltelio.
                var storage = (unit.ConfigPath is { } wardenConfig
                                  ? SystemdSandbox.StoragePathOf(readConfig(wardenConfig))
                                  : null)
                              ?? "/var/lib/weltelio";
                paths.Add(Path.Combine(storage, "warden"));
            }
        }

        // Trimming keeps the paths comparable with the FullName values OwnersUnder matches them
        // against, which carry no trailing separator.
        return paths
            .Select(path => Path.TrimEndingDirectorySeparator(path))
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Order follows an ordinal sort by name at each level, parent before children, so the chown
    /// list comes out the same on every run.
    /// </summary>
    public static IReadOnlyList<(string Path, string Owner, bool Recursive)> OwnersUnder(
        string root,
        IReadOnlyCollection<string> rootOwned,
        IReadOnlyCollection<string>? ownOnly = null,
        IReadOnlyCollection<string>? leftAlone = null)
    {
        ownOnly ??= [];
        leftAlone ??= [];
        var owners = new List<(string Path, string Owner, bool Recursive)>();

        void Visit(string directory)
        {
            List<FileSystemInfo> entries;
            try
            {
                entries = new DirectoryInfo(directory).EnumerateFileSystemInfos()
                    .OrderBy(entry => entry.Name, StringComparer.Ordinal)
                    .ToList();
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A directory that can't be listed contributes nothing; its entries keep whatever
                // owner they had.
                return;
            }

            foreach (var entry in entries)
            {
                var path = entry.FullName;
                // leftAlone wins over everything else, so a path in both leftAlone and rootOwned
                // is never touched.
                if (leftAlone.Contains(path))
                    continue;

                if (rootOwned.Contains(path))
                {
                    // A symlinked directory is changed on its own (-h) and never swept, so the
                    // sweep can't follow it out of the tree.
                    owners.Add((path, RootOwner, entry is DirectoryInfo && entry.LinkTarget is null));
                }
                else if (ownOnly.Contains(path))
                {
                    owners.Add((path, ServiceOwner, false));
                }
                else if (entry is DirectoryInfo && entry.LinkTarget is null
                         && rootOwned.Concat(leftAlone).Any(owned => IsBelow(owned, path)))
                {
                    owners.Add((path, ServiceOwner, false));
                    Visit(path);
                }
                else
                {
                    owners.Add((path, ServiceOwner, entry is DirectoryInfo && entry.LinkTarget is null));
                }
            }
        }

        Visit(root);
        return owners;
    }

    /// <summary>
    /// Example: ("/x", "root:root", true) gives -R -h root:root -- "/x". The "--" keeps a path
    /// starting with "-" from being read as an option.
    /// </summary>
    public static string ChownArguments(string path, string owner, bool recursive) =>
        $"{(recursive ? "-R " : "")}-h {owner} -- \"{path}\"";

    public static async Task<IReadOnlyList<string>> SecureModulesAsync(string modulesPath = "/var/lib/weltelio/modules")
    {
        var problems = new List<string>();
        if (!Directory.Exists(modulesPath))
            return problems;

        // The env files go first: while the tree is still the service's, the chown would otherwise
        // hand them to root and keep them.
        foreach (var file in StaleEnvFiles(modulesPath))
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                problems.Add(file + ": " + exception.Message);
            }
        }

        // chown runs before chmod, and each runs even when the other fails, so each failure is
        // reported on its own.
        foreach (var (program, arguments) in new[]
                 {
                     ("chown", ChownArguments(modulesPath, RootOwner, recursive: true)),
                     ("chmod", "-R go-w -- \"" + modulesPath + "\"")
                 })
        {
            var result = await HostProcess.RunAsync(program, arguments);
            if (!result.Success)
                problems.Add($"{program} {modulesPath}: {FirstLine(result.StandardError)}");
        }

        return problems;
    }

    // The .env file left in a module's own directory, one per module at most.
    public static IReadOnlyList<string> StaleEnvFiles(string modulesPath)
    {
        if (!Directory.Exists(modulesPath))
            return new List<string>();

        return Directory.GetDirectories(modulesPath)
            .Select(directory => Path.Combine(directory, ".env"))
            .Where(File.Exists)
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    // find's arguments for every entry under the modules directory, symlinks
    // aside, that isn't root's alone: another owner or group, or a group or
    // other write bit.
    public static string WritableFindArguments(string modulesPath = "/var/lib/weltelio/modules") =>
        "\"" + modulesPath + "\" ! -type l ( ! -user root -o ! -group root -o -perm /022 ) -print";

    public static string? WritableDeviation(string findOutput, string modulesPath = "/var/lib/weltelio/modules")
    {
        // An empty find output, or one of blank lines only, means nothing deviates and gives null.
        var entries = findOutput.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (entries.Length == 0)
            return null;

        return $"modules writable by the service user: {entries.Length} entr{(entries.Length == 1 ? "y" : "ies")} under {modulesPath} "
               + $"not root's alone (first: {entries[0]}) - weltelio host fix-permissions";
    }

    public static async Task<string?> WritableModulesAsync(string modulesPath = "/var/lib/weltelio/modules")
    {
        if (!Directory.Exists(modulesPath))
            return null;

        // find runs as a separate process with a two-minute limit. Past it, RunAsync throws
        // TimeoutException, not a null deviation.
        var result = await HostProcess.RunAsync("find", WritableFindArguments(modulesPath), timeout: TimeSpan.FromMinutes(2));
        return WritableDeviation(result.StandardOutput, modulesPath);
    }

    private static bool IsBelow(string path, string directory) =>
        path.StartsWith(Path.TrimEndingDirectorySeparator(directory) + "/", StringComparison.Ordinal);

    private static string FirstLine(string text) =>
        text.Trim().Split('\n')[0].Trim();
}
