namespace WelteLio.Shared.Hosts;

/// <summary>
/// The storage root's layout and who owns what in it (plan/Plan-root-owned-data.md): the directories root
/// keeps, the ones the services keep their data in, and the service user's home.
/// </summary>
public static partial class StorageLayout
{
    /// <summary>The name of the service user's home under the storage root.</summary>
    public const string HomeName = "home";

    /// <summary>The service user's home, where Docker keeps its per-user state.</summary>
    public const string ServiceUserHome = "/var/lib/weltelio/home";

    private const UnixFileMode Mode0755 = UnixFileMode.OtherExecute | UnixFileMode.OtherRead
                                          | UnixFileMode.GroupExecute | UnixFileMode.GroupRead
                                          | UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead;
    private const UnixFileMode Mode0700 = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;

    /// <summary>The entries under the canonical storage root that are root's.</summary>
    public static readonly IReadOnlyList<string> RootDirectories = ["modules", "cache"];

    /// <summary>
    /// The directories the services keep their data in: root's when listed as such (Plan), else the
    /// service user's.
    /// </summary>
    public static readonly IReadOnlyList<string> ServiceDirectories =
    [
        "certs", "services", "dataprotection-keys", "sentinel", "identity", "memory", "valkey",
        "auditor", "gateway", "vault", "code", "registry-storage", "warden"
    ];

    /// <summary>Entries under the storage root whose owner is left as it is.</summary>
    public static readonly IReadOnlyList<string> LeftAsTheyAre =
        [HomeName, "auditor/timescaledb"];

    /// <summary>
    /// The desired owner of the directories under <paramref name="storage"/>: on the canonical root its root
    /// entries `root:root` and the service user's home the service user's; the service directories
    /// `root:root` when listed in <paramref name="rootOwned"/>, else the service user's.
    /// </summary>
    public static IReadOnlyList<(string Path, string Owner)> Plan(
        string storage,
        IReadOnlyCollection<string> rootOwned)
    {
        // The trailing separator is dropped so that `/var/lib/weltelio/` counts as the canonical
        // root.
        storage = Path.TrimEndingDirectorySeparator(storage);
        var plan = new List<(string, string)>();
        var canonical = storage == SystemdSandbox.DefaultStoragePath;

        // Root's entries and the home are planned only on the canonical root. Any other root gets
        // only the service directories.
        if (canonical)
        {
            plan.AddRange(RootDirectories.Select(name => (Path.Combine(storage, name), "root:root")));
            // The service user's home is its own.
            plan.Add((ServiceUserHome, "weltelio:weltelio"));
        }

        // `rootOwned` is matched against full paths, not names: for storage `/srv/s` the entry
        // must be `/srv/s/certs`. The owner strings match ServiceUserHome.User.
        plan.AddRange(ServiceDirectories.Select(name => Path.Combine(storage, name))
            .Select(path => (path, rootOwned.Contains(path) ? "root:root" : "weltelio:weltelio")));
        return plan;
    }

    /// <summary>
    /// The storage roots in the configuration - each module's `storage.path` and the default - once each, slash-normalised.
    /// The default is where a module whose configuration names none puts its data.
    /// </summary>
    public static IReadOnlyList<string> StoragePaths(
        IEnumerable<WelteLioUnit> units,
        Func<string?, string?> readConfig) =>
        new[] { SystemdSandbox.DefaultStoragePath }
            .Concat(units.Select(u => (u.ConfigPath is { } configPath
                ? SystemdSandbox.StoragePathOf(readConfig(configPath))
                : null) ?? SystemdSandbox.DefaultStoragePath))
            .Select(Path.TrimEndingDirectorySeparator)
            .Distinct()
            .ToList();

    /// <summary>
    /// Moves the service user's home, brings the storage root to its owners and refreshes the copies of the
    /// services root runs; returns whether the home has moved.
    /// </summary>
    public static async Task<bool> ApplyAsync(Action<string> info, Action<string> warn)
    {
        // The home moves first. While it is the storage root itself, that root cannot become
        // root's, so whether it moved is passed on to EnsureAsync.
        var moved = await WelteLio.Shared.Hosts.ServiceUserHome.MoveAsync(info, warn);
        foreach (var line in await EnsureAsync(moved, warn))
        {
            info($"  {line}");
        }

        if (!moved)
        {
            warn("  /var/lib/weltelio stays the service user's until its home has moved (see above).");
        }

        const string copies = "/usr/local/libexec/weltelio";
        var restarted = await RootServiceCopies.RefreshAllAsync(warn, null, SystemdSandbox.ModulesPath, copies);
        if (restarted.Count > 0)
        {
            info($"  Run as root from their copy in {copies}: {string.Join(", ", restarted)} - from their next restart");
        }

        return moved;
    }

    private static async Task<bool> ChownAsync(string path, string owner, Action<string> warn)
    {
        var result = await HostProcess.RunAsync("chown", HostOwnership.ChownArguments(path, owner, false));
        if (result is { Success: false })
        {
            // Only the first line of chown's error is shown. The caller gets false and goes on.
            warn($"chown {owner} {path}: {result.StandardError.Trim().Split('\n')[0]}");
        }

        return result.Success;
    }

    /// <summary>
    /// What is wrong with the storage root's owner or mode; null when it is root's and not writable by its
    /// group or others.
    /// </summary>
    public static string? RootDeviation(string storage, PathEntry? entry)
    {
        // With no stat result there is nothing to report.
        if (entry is null)
        {
            return null;
        }

        // The owner is checked before the mode, and only the first deviation is returned. Once the
        // owner is fixed, a mode deviation can still show.
        if (entry.Uid != 0)
        {
            return $"{storage} belongs to uid {entry.Uid}, not root: a process of that user outside a sandbox (rootless Docker's) can "
                   + "rename modules and what root starts from it - weltelio host fix-permissions";
        }

        // Only group and other write bits count: 0775 is reported, 0755 passes.
        if ((entry.Mode & (UnixFileMode.OtherWrite | UnixFileMode.GroupWrite)) != 0)
        {
            return $"{storage} is writable by its group or others ({RootPathChain.Octal(entry.Mode)}) - weltelio host fix-permissions";
        }

        return null;
    }

    /// <summary>
    /// A storage root that does not exist reports no deviation.
    /// </summary>
    public static async Task<string?> RootDeviationAsync(string storage = "/var/lib/weltelio") =>
        Directory.Exists(storage)
            ? RootDeviation(storage, await RootPathChain.StatAsync(storage))
            : null;

    /// <summary>
    /// Creates the named directories under <paramref name="storage"/> that a service keeps its data in.
    /// A storage root that does not exist is skipped.
    /// </summary>
    public static void RequireForService(string storage, params string[] names)
    {
        // A missing storage root is not created here.
        if (!Directory.Exists(storage))
        {
            return;
        }

        foreach (var name in names)
        {
            var path = Path.Combine(storage, name);
            // An existing directory is left as it is, owner and mode included.
            if (Directory.Exists(path))
            {
                continue;
            }

            try
            {
                OwnerOnlyFile.CreateDirectory(path);
            }
            catch (UnauthorizedAccessException)
            {
                // Only a denied create is reworded. Other failures pass through unchanged, and
                // directories made before the failing one remain.
                throw new InvalidOperationException($"{path} is missing, and the services may not make directories in {storage} (it is root's): "
                                                    + "`weltelio host fix-permissions` makes the ones they keep their data in (plan/Plan-root-owned-data.md).");
            }
        }
    }

    /// <summary>The file's text, or null when it does not exist.</summary>
    internal static string? ReadIfExists(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        return File.ReadAllText(path);
    }
}
