using System.IO;
using System.Threading.Tasks;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for storage operations.
/// </summary>
public interface IStorageService {
    /// <summary>
    /// Gets the data directory.
    /// </summary>
    DirectoryInfo GetDataDirectory();

    /// <summary>
    /// Gets the config directory.
    /// </summary>
    DirectoryInfo GetConfigDirectory();

    /// <summary>
    /// Gets the module directory.
    /// </summary>
    DirectoryInfo GetModuleDirectory();

    /// <summary>
    /// Gets the cache directory.
    /// </summary>
    DirectoryInfo GetCacheDirectory();

    /// <summary>
    /// Fixes file ownership to the specified user:group.
    /// </summary>
    /// <param name="path">Path to fix ownership for.</param>
    /// <param name="owner">Owner:group in format "user:group".</param>
    /// <param name="recursive">Whether to apply recursively.</param>
    Task FixOwnershipAsync(string path, string owner = "weltelio:weltelio", bool recursive = true);

    /// <summary>
    /// Fixes executable permissions for a file.
    /// </summary>
    /// <param name="path">Path to the file.</param>
    Task FixExecutablePermissionsAsync(string path);

    /// <summary>
    /// Fixes ownership of configuration files.
    /// Only fixes ownership if running as root (privileged).
    /// </summary>
    /// <param name="configPath">Path to configuration file.</param>
    /// <param name="privileged">Whether the service is running as privileged (null for automatic detection).</param>
    Task FixConfigOwnershipAsync(string configPath, bool? privileged = null);

    /// <summary>
    /// Secures module file permissions.
    /// </summary>
    Task SecureModulesAsync();
}
