namespace WelteLio.Shared.Hosts;

/// <summary>
/// Warden's root-privileged counterpart, started by a systemd path unit.
///
/// The package operation itself is done by a second, root-privileged instance: a copy of Warden's own
/// module service plus two units.
/// </summary>
public static class WardenExecutorUnits
{
    /// <summary>Where each executor's root copy is kept.</summary>
    public const string LibexecDirectory = "/usr/local/libexec/weltelio";

    private const string UnitDirectory = "/etc/systemd/system";

    public static string UnitName(string serviceName) => $"weltelio-{serviceName}-executor";

    public static string CopyDirectory(string serviceName, string libexec = LibexecDirectory) =>
        Path.Combine(libexec, $"warden-{serviceName}-executor");

    public static bool IsWarden(string module) => string.Equals(module, "warden", StringComparison.OrdinalIgnoreCase);

    public static string RenderService(string serviceName, string executablePath, string workingDirectory, string configPath) =>
        $"""
[Unit]
Description=WelteLio Warden executor: {serviceName} (acts on verified maintenance policies)
After=network-online.target

[Service]
Type=oneshot
User=root
Group=root
WorkingDirectory={workingDirectory}
ExecStart={executablePath} --config {configPath} --execute
TimeoutStartSec=2h
# what apt, its hooks and needrestart don't need (warden W6) - to verify on a host before more is taken away. Not
# ProtectKernelModules=: a kernel update writes /usr/lib/modules
PrivateTmp=yes
ProtectHome=read-only
Environment=DOTNET_ROOT=/usr/share/dotnet
Environment=DOTNET_CLI_HOME=/root/.dotnet
Environment=PATH=/usr/share/dotnet:/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin
Environment=ASPNETCORE_ENVIRONMENT=Production

""";

    /// <summary>The path unit that starts the executor when Warden leaves a request under its storage path.</summary>
    public static string RenderPath(string serviceName, string storagePath) =>
        $"""
[Unit]
Description=WelteLio Warden executor: {serviceName} - watches for Warden's requests

[Path]
PathExistsGlob={storagePath}/warden/requests/*.json
Unit={UnitName(serviceName)}.service

[Install]
WantedBy=multi-user.target

""";

    /// <summary>
    /// The root copy of one module's service, made through <see cref="RootServiceCopies.Copy"/>.
    /// </summary>
    public static void Copy(string moduleDirectory, string target, Action<string>? warn = null) =>
        RootServiceCopies.Copy(moduleDirectory, target, warn);

    /// <summary>
    /// Whether a unit was written; <c>false</c> when the executor is already at work - its copy and units are
    /// then left as they are.
    /// </summary>
    public static async Task<bool> InstallAsync(string serviceName, string moduleDirectory, string executable,
        string configPath, Action<string> warn)
    {
        string unit = UnitName(serviceName);
        HostProcessResult state = await HostProcess.RunAsync("systemctl", $"is-active {unit}.service");
        // Any transitional state counts as at work, since rewriting its binaries or units mid-run
        // would change what the running executor sees.
        if ((state.StandardOutput.Trim() is "active" or "activating" or "reloading" or "deactivating"))
        {
            warn($"Warden's executor ({unit}) is at work: its copy and units stay as they are - run `weltelio host harden --apply` again once it is done.");
            return false;
        }
        string copy = CopyDirectory(serviceName);
        // The copy is made before the units are written, so ExecStart names an executable that is
        // already in place.
        Copy(moduleDirectory, copy, warn);
        // The storage path comes from Warden's own config when it states one, otherwise the default.
        string? config = File.Exists(configPath) ? await File.ReadAllTextAsync(configPath) : null;
        // With no config file, or one that states no storage path, requests are watched under
        // /var/lib/weltelio/warden/requests.
        string storage = SystemdSandbox.StoragePathOf(config) ?? "/var/lib/weltelio";
        await File.WriteAllTextAsync(Path.Combine(UnitDirectory, $"{unit}.service"),
            RenderService(serviceName, Path.Combine(copy, executable), copy, configPath));
        await File.WriteAllTextAsync(Path.Combine(UnitDirectory, $"{unit}.path"), RenderPath(serviceName, storage));
        return true;
    }

    /// <summary>
    /// The executable of a module's own service; <c>null</c> when the module has none.
    /// </summary>
    public static string? ExecutableOf(string moduleDirectory) => RootServiceCopies.ExecutableOf(moduleDirectory);

    /// <summary>
    /// Refreshes every installed Warden executor's copy and units from Warden's own module directory. A unit
    /// that cannot be refreshed (no <c>--config</c> found in it, no executable, or an executor already at work)
    /// is named through <paramref name="warn"/> and left as it is.
    /// </summary>
    public static async Task<IReadOnlyList<string>> RefreshAllAsync(Action<string> warn, string modulesPath = "/var/lib/weltelio/modules")
    {
        List<string> refreshed = new();
        // The null-forgiving Module is fine here because IsWarden compares through string.Equals,
        // which gives false for a null module.
        foreach (WelteLioUnit unit in (await WelteLioUnits.ListAsync()).Where(u => IsWarden(u.Module!)))
        {
            string moduleDirectory = Path.Combine(modulesPath, unit.Module!);
            // Without a config path the executable is not looked up, so both cases fall into the
            // same warning below.
            string? executable = unit.ConfigPath is null ? null : ExecutableOf(moduleDirectory);
            if (executable is null)
            {
                warn($"{unit.SystemdName}: no --config, or no executable in {moduleDirectory}/weltelio.module.json - its executor is left as it is.");
                continue;
            }
            try
            {
                // The unit's name, not its module, keys the executor, so two warden services get
                // separate executors and copies.
                if (await InstallAsync(unit.Name, moduleDirectory, executable, unit.ConfigPath!, warn)) refreshed.Add(unit.Name);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                warn($"Warden's executor for {unit.Name} could not be refreshed: {error.Message}");
            }
        }
        // systemd rereads units only when one was written; a run that changed nothing skips the
        // reload.
        if (refreshed.Count > 0) await HostProcess.RunAsync("systemctl", "daemon-reload");
        return refreshed;
    }

    /// <summary>Removes one service's own executor units and its root copy.</summary>
    public static void Remove(string serviceName)
    {
        string unit = UnitName(serviceName);
        // The path unit goes first so that, while the service file is removed, nothing is left
        // watching to start it.
        foreach (string file in new[] { $"{unit}.path", $"{unit}.service" })
        {
            string path = Path.Combine(UnitDirectory, file);
            if (File.Exists(path)) File.Delete(path);
        }
        string copy = CopyDirectory(serviceName);
        // Missing files or a missing copy are skipped, so removing twice does no harm.
        if (Directory.Exists(copy)) Directory.Delete(copy, recursive: true);
    }
}
