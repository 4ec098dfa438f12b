using System.Collections.Generic;
using System.Threading.Tasks;
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for module management.
/// </summary>
public interface IModuleService {
    /// <summary>
    /// Gets all registry modules.
    /// </summary>
    /// <returns>List of registry modules.</returns>
    Task<IReadOnlyList<Module>> GetModulesAsync();

    /// <summary>
    /// Gets registry modules including pre-releases.
    /// </summary>
    /// <param name="includePrerelease">Include pre-release versions.</param>
    /// <returns>List of registry modules.</returns>
    Task<IReadOnlyList<Module>> GetModulesAsync(bool includePrerelease);

    /// <summary>
    /// Gets installed modules.
    /// </summary>
    /// <returns>List of installed modules.</returns>
    Task<IReadOnlyList<Module>> GetInstalledModulesAsync();

    /// <summary>
    /// Installs a module.
    /// </summary>
    /// <param name="name">Module name.</param>
    /// <param name="version">Optional version to install. If null, installs latest.</param>
    /// <returns>The installed module.</returns>
    Task<Module> InstallModuleAsync(string name, string? version = null);

    /// <summary>
    /// Updates a module.
    /// </summary>
    /// <param name="name">Module name.</param>
    /// <param name="includePrerelease">Whether to allow updating to prerelease versions. Defaults to false.</param>
    /// <param name="version">Specific version to update to. If null, updates to latest.</param>
    /// <param name="allowDowngrade">Whether to allow downgrading to the specified version.</param>
    /// <returns>The module update result.</returns>
    Task<ModuleUpdateResult> UpdateModuleAsync(string name, bool includePrerelease = false, string? version = null, bool allowDowngrade = false);

    /// <summary>
    /// Updates all installed modules.
    /// </summary>
    /// <param name="includePrerelease">Whether to allow updating to prerelease versions. Defaults to false.</param>
    /// <param name="version">Specific version to update to. If null, updates to latest.</param>
    /// <param name="allowDowngrade">Whether to allow downgrading to the specified version.</param>
    /// <returns>The list of updated modules.</returns>
    Task<IReadOnlyList<string>> UpdateAllModulesAsync(bool includePrerelease = false, string? version = null, bool allowDowngrade = false);

    /// <summary>
    /// Deletes a module.
    /// </summary>
    /// <param name="name">Module name.</param>
    Task DeleteModuleAsync(string name);

    /// <summary>
    /// Deletes a specific module version.
    /// </summary>
    /// <param name="name">Module name.</param>
    /// <param name="version">Version to delete.</param>
    Task DeleteModuleAsync(string name, string version);
}
