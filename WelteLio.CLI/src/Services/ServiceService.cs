using System.Text.Json;
using WelteLio.CLI.Extensions;
using WelteLio.CLI.Models;
using WelteLio.Shared;
using WelteLio.Shared.Hosts;
using Logging = Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

public class ServiceService : IServiceService
{
    readonly IStorageService _storageService;
    readonly IModuleService _moduleService;

    public ServiceService(IStorageService storageService, IModuleService moduleService)
    {
        _storageService = storageService;
        _moduleService = moduleService;
    }

    public string GetSystemdServiceName(string serviceName)
    {
        return $"weltelio-{serviceName}";
    }

    string GetDefaultConfigPath(string serviceName)
    {
        var configDir = _storageService.GetConfigDirectory();
        return Path.Combine(configDir.FullName, $"{serviceName}.yaml");
    }

    // Service names end up as systemctl arguments, so nothing but unit-name characters may pass.
    static void EnsureSafeServiceName(string name)
    {
        // A null name passes this check; when one is rejected, the whole name is quoted back in
        // the message.
        if (name != null && name.Any(c => !(char.IsAsciiLetterOrDigit(c) || c is '-' or '_' or '.' or '@' or ':')))
            throw new Exceptions.UserErrorException($"'{name}' is not a valid service name.");
    }

    async Task<bool> CheckModuleInstalledAsync(string moduleName)
    {
        var modules = await _moduleService.GetInstalledModulesAsync();
        return modules.Any(m => m.Name == moduleName);
    }

    async Task<string> GetModuleExecutablePathAsync(string moduleName)
    {
        var moduleDir = Path.Combine(_storageService.GetModuleDirectory().FullName, moduleName);
        var moduleDefPath = Path.Combine(moduleDir, "weltelio.module.json");

        // The module definition must name an executable that exists inside the module directory;
        // each way that can fail throws its own exception.
        if (!File.Exists(moduleDefPath))
            throw new FileNotFoundException($"Module definition file 'weltelio.module.json' not found in module: {moduleName}");

        var json = await File.ReadAllTextAsync(moduleDefPath);
        var moduleDefinition = JsonSerializer.Deserialize<ModuleDefinition>(json);
        
        // A rooted executable would lead out of the module directory (and out of a privileged service's copy).
        if (moduleDefinition?.Executable == null || Path.IsPathRooted(moduleDefinition.Executable))
            throw new InvalidOperationException($"Module definition file 'weltelio.module.json' is missing or has invalid 'executable' field for module: {moduleName}");

        var executablePath = Path.Combine(moduleDir, moduleDefinition.Executable);

        if (!File.Exists(executablePath))
            throw new FileNotFoundException($"Executable '{moduleDefinition.Executable}' specified in weltelio.module.json not found in module: {moduleName}");
            
        return executablePath;
    }

    /// <summary>
    /// Lists the installed service units and reads, for each, the module it runs, the
    /// config it is bound to and whether it is active and enabled.
    /// </summary>
    public async Task<IReadOnlyList<WelteLio.CLI.Models.Service>> GetServicesAsync()
    {
        var services = new List<WelteLio.CLI.Models.Service>();

        try
        {
            var listArgs = "list-unit-files weltelio-*.service --type=service --no-pager --no-legend";
            var list = await ProcessRunner.RunAsync("systemctl", listArgs);

            // An exit code of 1 with no matching units means there are none, not a failure, and is
            // checked before Success so it is not logged as a warning.
            if (NoneListed(list.ExitCode, list.StandardOutput, list.StandardError))
                return services;

            if (!list.Success)
            {
                Logging.LogMessage.AsWarning(
                    $"systemctl exited with code {list.ExitCode}: {list.StandardError.Trim()}");
                return services;
            }

            foreach (var (serviceName, state) in ParseUnitFileList(list.StandardOutput))
            {
                var systemdServiceName = GetSystemdServiceName(serviceName);
                var parsed = await ParseServiceFileAsync(systemdServiceName);
                services.Add(new WelteLio.CLI.Models.Service
                {
                    Name = serviceName,
                    Module = parsed.Module,
                    ConfigPath = parsed.ConfigPath,
                    IsActive = await CheckServiceActiveAsync(systemdServiceName),
                    IsEnabled = state.StartsWith("enabled", StringComparison.OrdinalIgnoreCase)
                });
            }
        }
        catch (FileNotFoundException)
        {
            Logging.LogMessage.AsWarning("systemctl not found. System services cannot be listed.");
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Error listing systemd services: {ex.Message}");
        }

        return services;
    }

    /// <summary>
    /// Whether the listing found no units at all - not that it failed. `systemctl
    /// list-unit-files` exits 1 without reporting an error when no unit matches the
    /// pattern, so an exit code of 1 with empty stderr and no parsed units means "none found".
    /// </summary>
    public static bool NoneListed(int exitCode, string? standardOutput, string? standardError)
    {
        if (exitCode != 1 || !string.IsNullOrWhiteSpace(standardError))
            return false;

        return ParseUnitFileList(standardOutput ?? "").Count == 0;
    }

    /// <summary>
    /// Parses `systemctl list-unit-files` output into the module's service units. Units
    /// that aren't real services are skipped.
    /// </summary>
    public static IReadOnlyList<(string Name, string State)> ParseUnitFileList(string output)
    {
        var found = new List<(string, string)>();
        foreach (var line in output.Split('\n'))
        {
            var parts = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            // Lines with fewer than two columns are skipped, along with units outside the
            // weltelio-*.service pattern and units WelteLioUnits does not count as services.
            if (parts.Length < 2 || !parts[0].StartsWith("weltelio-", StringComparison.Ordinal)
                || !parts[0].EndsWith(".service", StringComparison.Ordinal)
                || !WelteLioUnits.IsService(parts[0]))
                continue;

            // Strips the "weltelio-" prefix and the ".service" suffix, so "weltelio-web.service"
            // becomes "web"; a bare "weltelio-.service" yields an empty name and is dropped.
            var name = parts[0]["weltelio-".Length..^".service".Length];
            if (name.Length > 0)
                found.Add((name, parts[1]));
        }
        return found;
    }

    /// <summary>
    /// Reads a service file into the module it runs and the config it is bound to.
    /// </summary>
    async Task<(string? Module, string? ConfigPath)> ParseServiceFileAsync(string systemdServiceName)
    {
        var serviceFilePath = $"/etc/systemd/system/{systemdServiceName}.service";
        try
        {
            if (File.Exists(serviceFilePath))
            {
                var lines = await File.ReadAllLinesAsync(serviceFilePath);
                var module = WelteLioUnits.ModuleOf(string.Join('\n', lines));
                string? configPath = null;

                foreach (var line in lines)
                {
                    var t = line.Trim();
                    // Only the first ExecStart line that carries a config path is used. The value
                    // is split on single spaces, so a quoted path containing spaces comes back cut
                    // off.
                    if (t.StartsWith("ExecStart=") && configPath == null)
                    {
                        var execStart = t["ExecStart=".Length..].Trim();
                        var parts = execStart.Split([' '], StringSplitOptions.RemoveEmptyEntries);

                        // Stopping at Length - 1 guarantees a value follows "--config"; a trailing
                        // "--config" with nothing after it is ignored.
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            if (parts[i] == "--config" && i + 1 < parts.Length)
                            {
                                configPath = parts[i + 1];
                                break;
                            }
                        }
                    }
                }

                return (module, configPath);
            }
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Could not parse service file {serviceFilePath}: {ex.Message}");
        }
        return (null, null);
    }

    async Task<bool> CheckServiceActiveAsync(string systemdServiceName)
    {
        try
        {
            var result = await ProcessRunner.RunAsync("systemctl", $"is-active {systemdServiceName}.service");
            // Both `activating` and `active` are acceptable states
            if (result.Success)
            {
                var status = result.StandardOutput.Trim();
                return status.Equals("active", StringComparison.OrdinalIgnoreCase) ||
                       status.Equals("activating", StringComparison.OrdinalIgnoreCase);
            }
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Could not check service status: {ex.Message}");
        }

        return false;
    }

    public async Task<WelteLio.CLI.Models.Service> CreateServiceAsync(string name, string module, string? configPath = null, bool privileged = false, bool allowNetBind = false)
    {
        EnsureSafeServiceName(name);

        // The name check runs on the full unit name, because names that belong to the hardening
        // firewall or to Warden's executors are not counted as services.
        if (!WelteLioUnits.IsService($"{GetSystemdServiceName(name)}.service"))
            throw new Exceptions.UserErrorException(
                $"'{name}' is taken: the hardening profile's firewall and Warden's executors have such names.");

        if (!await CheckModuleInstalledAsync(module))
            throw new InvalidOperationException($"Module '{module}' is not installed. Please install it first.");

        var executablePath = await GetModuleExecutablePathAsync(module);
        var actualConfigPath = configPath ?? GetDefaultConfigPath(name);

        var systemdServiceName = GetSystemdServiceName(name);
        var serviceFilePath = $"/etc/systemd/system/{systemdServiceName}.service";

        // Create config directory and file if not provided
        var configDir = _storageService.GetConfigDirectory();
        if (!configDir.Exists)
            configDir.Create();

        // An existing config is kept as it is and only has its permissions restricted; a new one
        // is written owner-only from the start.
        if (!File.Exists(actualConfigPath))
        {
            // A new config starts from this machine's own private interface addresses.
            OwnerOnlyFile.WriteAllText(actualConfigPath, StartingConfig.For(module, name, HostNetwork.PrivateAddresses(HostNetwork.InterfaceAddresses())));
        }
        else
        {
            OwnerOnlyFile.Restrict(actualConfigPath);
        }

        await _storageService.FixOwnershipAsync(
            configDir.FullName,
            owner: "root:root",
            recursive: false
        );

        await _storageService.FixConfigOwnershipAsync(actualConfigPath, privileged);

        // A privileged service runs from its own copy of the module, not from the module directory.
        var moduleDirectory = Path.GetDirectoryName(executablePath)!;
        var serviceWorkingDir = moduleDirectory;

        if (privileged)
        {
            // The privileged copy is made before the unit is rendered, so ExecStart and the
            // working directory point at the copy, with the same relative path to the executable
            // as inside the module.
            var copy = RootServiceCopies.CopyDirectory(name, "/usr/local/libexec/weltelio");
            RootServiceCopies.Copy(moduleDirectory, copy, Logging.LogMessage.AsWarning);
            executablePath = Path.Combine(copy, Path.GetRelativePath(moduleDirectory, executablePath));
            serviceWorkingDir = copy;

            Logging.LogMessage.AsInfo($"Runs as root from its copy: {copy}");
        }

        var serviceFileContent =
            WelteLioUnits.RenderService(name, module, executablePath, serviceWorkingDir, actualConfigPath, privileged, allowNetBind);

        // Check if running as root
        var isRunningAsRoot = Environment.GetEnvironmentVariable("USER") == "root" ||
                              Environment.GetEnvironmentVariable("LOGNAME") == "root" ||
                              Environment.IsPrivilegedProcess;

        if (!isRunningAsRoot)
        {
            Logging.LogMessage.AsWarning(
                "Not running as root. Service file created but systemctl commands may fail.");
        }

        // Write service file
        await File.WriteAllTextAsync(serviceFilePath, serviceFileContent);

        // Containment drop-in for the service unit.
        if (await WelteLio.Shared.Hosts.SystemdSandbox.WriteAsync(systemdServiceName, module, privileged, allowNetBind, actualConfigPath))
            Logging.LogMessage.AsInfo(
                $"Sandboxed {name}: {WelteLio.Shared.Hosts.SystemdSandbox.DropInDirectory(systemdServiceName)}/10-sandbox.conf");

        // A Warden module gets its executor unit beside the service.
        var executor = WardenExecutorUnits.IsWarden(module) && await WardenExecutorUnits.InstallAsync(name, moduleDirectory, Path.GetFileName(executablePath), actualConfigPath, Logging.LogMessage.AsWarning);

        // Make sure the storage layout is in place and report what was changed.
        if (OperatingSystem.IsLinux())
        {
            var notes = await StorageLayout.EnsureAsync(warn: Logging.LogMessage.AsWarning);
            foreach (var note in notes)
                Logging.LogMessage.AsInfo(note);
        }

        // Reload systemd to ensure it detects the new service file
        try
        {
            await ProcessRunner.RunAsync("systemctl", "daemon-reload");
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Could not reload systemd daemon: {ex.Message}");
        }

        // Enable and start the executor's path unit.
        if (executor)
        {
            // The executor's path unit is enabled only after daemon-reload, so systemd already
            // knows the new units when it is enabled. The service itself is left disabled and
            // stopped.
            await ProcessRunner.RunAsync("systemctl", $"enable --now {ExecutorUnitName(name)}.path");
            Logging.LogMessage.AsInfo(
                $"Warden's executor: {ExecutorUnitName(name)}.service, started by {ExecutorUnitName(name)}.path " +
                "when Warden asks it to act on a verified policy.");
        }

        if (privileged)
        {
            Logging.LogMessage.AsWarning("Service created with ROOT privileges. Use with caution!");
        }
        else if (allowNetBind)
        {
            Logging.LogMessage.AsInfo("Service created with CAP_NET_BIND_SERVICE capability for privileged port binding.");
        }

        return new WelteLio.CLI.Models.Service
        {
            Name = name,
            Module = module,
            ConfigPath = actualConfigPath,
            IsActive = false,
            IsEnabled = false
        };
    }

    // Name of the Warden executor unit that belongs to a service.
    string ExecutorUnitName(string name) => WardenExecutorUnits.UnitName(name);

    public async Task DeleteServiceAsync(string name)
    {
        EnsureSafeServiceName(name);

        var systemdServiceName = GetSystemdServiceName(name);
        var serviceFilePath = $"/etc/systemd/system/{systemdServiceName}.service";

        // The executor goes first: a .path left behind would re-arm a deleted unit.
        if (File.Exists($"/etc/systemd/system/{ExecutorUnitName(name)}.path"))
        {
            await ProcessRunner.RunAsync("systemctl", $"disable --now {ExecutorUnitName(name)}.path");
            WardenExecutorUnits.Remove(name);
        }

        // Stop and disable service
        await StopServiceAsync(name);
        await DisableServiceAsync(name);

        // Remove service file
        try
        {
            // The containment drop-in directory is not removed together with the service file.
            var dropInDirectory = WelteLio.Shared.Hosts.SystemdSandbox.DropInDirectory(systemdServiceName);
            if (Directory.Exists(dropInDirectory))
                Directory.Delete(dropInDirectory, recursive: true);

            if (File.Exists(serviceFilePath))
                File.Delete(serviceFilePath);

            // A privileged service runs from its own copy, which goes with it.
            RootServiceCopies.Remove(name, "/usr/local/libexec/weltelio");
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Could not delete service file: {ex.Message}");
        }

        // Reload systemd
        try
        {
            await ProcessRunner.RunAsync("systemctl", "daemon-reload");
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsWarning($"Could not reload systemd daemon: {ex.Message}");
        }
    }

    public Task EnableServiceAsync(string name)
        => RunSystemctlVerbAsync("enable", name, "enable");

    public Task DisableServiceAsync(string name)
        => RunSystemctlVerbAsync("disable", name, "disable");

    public Task StartServiceAsync(string name)
        => RunSystemctlVerbAsync("start", name, "start");

    public Task StopServiceAsync(string name)
        => RunSystemctlVerbAsync("stop", name, "stop");

    public Task RestartServiceAsync(string name)
        => RunSystemctlVerbAsync("restart", name, "restart");

    async Task RunSystemctlVerbAsync(string verb, string name, string failureVerb)
    {
        EnsureSafeServiceName(name);

        var systemdServiceName = GetSystemdServiceName(name);

        try
        {
            var result = await ProcessRunner.RunAsync("systemctl", $"{verb} {systemdServiceName}.service");

            // A non-zero exit is turned into an exception that carries systemctl's stderr; it is
            // logged as an error and rethrown, so callers see every failure.
            if (!result.Success)
                throw new Exception($"Failed to {failureVerb} service: {result.StandardError}");
        }
        catch (Exception ex)
        {
            Logging.LogMessage.AsError($"Could not {failureVerb} service: {ex.Message}");
            throw;
        }
    }
}
