/*
 * Manages a service's systemd unit. Install writes a unit file under /etc/systemd/system that runs
 * the module's executable from the modules directory with the service's own configuration from the
 * config directory, then reloads systemd and enables the unit. Enable, disable and uninstall reach
 * the same unit through one shared naming rule, so a change to that name must be made there alone.
 * Directories come from the injected storage service, and every systemctl call goes through
 * ProcessRunner.
 */
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

public class SystemService : ISystemService
{
    private readonly IStorageService _storageService;

    public SystemService(IStorageService storageService)
    {
        _storageService = storageService;
    }

    private string GetServiceName(Service service)
    {
        // The unit name contains spaces, for example "WelteLio - mal-1". Every systemctl call uses
        // this same name.
        return $"WelteLio - {service.Name}";
    }

    /// <summary>
    /// The executable sits in a directory named after the module and has the module's name; with
    /// the storage service's modules directory, module mal gives /var/lib/weltelio/modules/mal/mal.
    /// </summary>
    private string GetModulePath(Service service)
    {
        return Path.Combine(_storageService.GetModuleDirectory().FullName, service.Module ?? string.Empty, service.Module ?? string.Empty);
    }

    /// <summary>
    /// Configuration is per service, not per module: service mal-1 reads mal-1.yaml in the config
    /// directory.
    /// </summary>
    private string GetConfigPath(Service service)
    {
        return Path.Combine(_storageService.GetConfigDirectory().FullName, $"{service.Name}.yaml");
    }

    public async Task InstallAsync(Service service)
    {
        var serviceName = GetServiceName(service);
        var modulePath = GetModulePath(service);
        var configPath = GetConfigPath(service);

        // The paths are quoted so any spaces in them survive systemd's argument splitting; the
        // module name is passed as the executable's first argument.
        var execStart = $"\"{modulePath}\" \"{service.Module}\" --config \"{configPath}\"";

        var unitFile = $"""
                        [Unit]
                        Description=WelteLio Service - {service.Name}
                        After=network.target

                        [Service]
                        Type=simple
                        ExecStart={execStart}
                        Restart=on-failure
                        User=weltelio
                        Group=weltelio

                        [Install]
                        WantedBy=multi-user.target

                        """;

        // For service mal-1 this writes "/etc/systemd/system/WelteLio - mal-1.service".
        await File.WriteAllTextAsync($"/etc/systemd/system/{serviceName}.service", unitFile);

        // daemon-reload comes before enable so that systemd sees the new or changed unit file.
        await ProcessRunner.RunAsync("systemctl", "daemon-reload");
        await ProcessRunner.RunAsync("systemctl", $"enable \"{serviceName}\"");
    }

    public async Task EnableAsync(Service service)
    {
        var serviceName = GetServiceName(service);
        await ProcessRunner.RunAsync("systemctl", $"enable \"{serviceName}\"");
    }

    public async Task DisableAsync(Service service)
    {
        var serviceName = GetServiceName(service);
        await ProcessRunner.RunAsync("systemctl", $"disable \"{serviceName}\"");
    }

    public async Task UninstallAsync(Service service)
    {
        var serviceName = GetServiceName(service);
        
        // The unit is disabled first and then stopped, so it is neither started at boot nor left
        // running once its file is gone.
        await ProcessRunner.RunAsync("systemctl", $"disable \"{serviceName}\"");
        await ProcessRunner.RunAsync("systemctl", $"stop \"{serviceName}\"");

        var unitFilePath = $"/etc/systemd/system/{serviceName}.service";
        if (File.Exists(unitFilePath))
        {
            File.Delete(unitFilePath);
        }

        // Reloading after the deletion makes systemd drop the removed unit.
        await ProcessRunner.RunAsync("systemctl", "daemon-reload");
    }
}
