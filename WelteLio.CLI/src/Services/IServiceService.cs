using System.Collections.Generic;
using System.Threading.Tasks;
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for service management.
/// </summary>
public interface IServiceService {
    /// <summary>
    /// Gets all services.
    /// </summary>
    /// <returns>List of services.</returns>
    Task<IReadOnlyList<Service>> GetServicesAsync();

    /// <summary>
    /// Creates a new service.
    /// </summary>
    /// <param name="name">Service name.</param>
    /// <param name="module">Module name.</param>
    /// <param name="configPath">Configuration file path.</param>
    /// <param name="privileged">Whether to run as privileged.</param>
    /// <param name="allowNetBind">Whether to allow privileged port binding.</param>
    /// <returns>The created service.</returns>
    Task<Service> CreateServiceAsync(string name, string module, string? configPath = null, bool privileged = false, bool allowNetBind = false);

    /// <summary>
    /// Deletes a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task DeleteServiceAsync(string name);

    /// <summary>
    /// Enables a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task EnableServiceAsync(string name);

    /// <summary>
    /// Disables a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task DisableServiceAsync(string name);

    /// <summary>
    /// Starts a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task StartServiceAsync(string name);

    /// <summary>
    /// Stops a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task StopServiceAsync(string name);

    /// <summary>
    /// Restarts a service.
    /// </summary>
    /// <param name="name">Service name.</param>
    Task RestartServiceAsync(string name);

    /// <summary>
    /// Gets the systemd unit name for a service.
    /// </summary>
    /// <param name="serviceName">Service name.</param>
    /// <returns>The systemd unit name.</returns>
    string GetSystemdServiceName(string serviceName);
}
