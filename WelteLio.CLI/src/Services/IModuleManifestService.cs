using System.Threading.Tasks;
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for managing module manifest.
/// </summary>
public interface IModuleManifestService {
    /// <summary>
    /// Loads the module manifest.
    /// </summary>
    /// <returns>The loaded manifest.</returns>
    ModuleManifest LoadManifest();

    /// <summary>
    /// Saves the module manifest.
    /// </summary>
    /// <param name="manifest">The manifest to save.</param>
    Task SaveManifestAsync(ModuleManifest manifest);

    /// <summary>
    /// Adds or updates a module in the manifest.
    /// </summary>
    /// <param name="name">Module name.</param>
    /// <param name="version">Module version.</param>
    /// <param name="sha256Hash">SHA256 hash for integrity verification.</param>
    Task AddOrUpdateModuleAsync(string name, string version, string? sha256Hash = null);

    /// <summary>
    /// Removes a module from the manifest.
    /// </summary>
    /// <param name="name">Module name.</param>
    Task RemoveModuleAsync(string name);

    /// <summary>
    /// Gets a module entry from the manifest.
    /// </summary>
    /// <param name="name">Module name.</param>
    /// <returns>The module entry or null if not found.</returns>
    ModuleManifestEntry? GetModule(string name);

    /// <summary>
    /// Gets the manifest file path.
    /// </summary>
    /// <returns>The path to the manifest file.</returns>
    string GetManifestPath();
}
