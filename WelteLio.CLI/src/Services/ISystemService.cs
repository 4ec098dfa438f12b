using System.Threading.Tasks;
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for systemd operations.
/// </summary>
public interface ISystemService {
    /// <summary>
    /// Installs a service unit file.
    /// </summary>
    /// <param name="service">Service to install.</param>
    Task InstallAsync(Service service);

    /// <summary>
    /// Enables a systemd service.
    /// </summary>
    /// <param name="service">Service to enable.</param>
    Task EnableAsync(Service service);

    /// <summary>
    /// Disables a systemd service.
    /// </summary>
    /// <param name="service">Service to disable.</param>
    Task DisableAsync(Service service);

    /// <summary>
    /// Uninstalls a service unit file.
    /// </summary>
    /// <param name="service">Service to uninstall.</param>
    Task UninstallAsync(Service service);
}
