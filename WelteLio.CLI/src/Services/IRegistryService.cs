using System.Collections.Generic;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Releases;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for registry operations.
/// </summary>
public interface IRegistryService {
    /// <summary>
    /// Registry base URL — the module registry is the identity-gated Elixir
    /// surface, the single source of truth for the secure channel the CLI pins.
    /// </summary>
    string BaseUrl { get; }

    /// <summary>
    /// Gets all modules from the registry.
    /// </summary>
    /// <returns>List of modules.</returns>
    Task<List<ModuleInfo>> GetModulesAsync();

    /// <summary>
    /// Gets a specific module by name.
    /// </summary>
    /// <param name="moduleName">Name of the module.</param>
    /// <returns>Module information or null if not found.</returns>
    Task<ModuleInfo?> GetModuleAsync(string moduleName);

    /// <summary>
    /// Gets a specific version of a module.
    /// </summary>
    /// <param name="moduleName">Name of the module.</param>
    /// <param name="version">Version to get.</param>
    /// <returns>Module version information or null if not found.</returns>
    Task<ModuleVersionInfo?> GetModuleVersionAsync(string moduleName, string version);

    /// <summary>
    /// The authority's detached signature over a version's release manifest, or
    /// null when verification is not available.
    /// </summary>
    Task<SignedReleaseManifest?> GetReleaseSignatureAsync(string moduleName, string version);

    /// <summary>
    /// Downloads a module version.
    /// </summary>
    /// <param name="moduleName">Name of the module.</param>
    /// <param name="version">Version to download.</param>
    /// <param name="architecture">Target architecture.</param>
    /// <param name="expectedHash">Expected SHA256 hash for verification.</param>
    /// <returns>Path to downloaded file.</returns>
    Task<string> DownloadModuleVersionAsync(string moduleName, string version, string architecture, string expectedHash);
}
