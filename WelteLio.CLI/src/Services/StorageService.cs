using Bellemex.Toolbox.Logging;
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <summary>
/// Fixed host paths under /var/lib/weltelio and /etc/weltelio, plus ownership helpers.
/// </summary>
public class StorageService : IStorageService
{
    public DirectoryInfo GetDataDirectory()
    {
        return new DirectoryInfo("/var/lib/weltelio");
    }

    public DirectoryInfo GetConfigDirectory()
    {
        return new DirectoryInfo("/etc/weltelio");
    }

    public DirectoryInfo GetModuleDirectory()
    {
        // The modules directory is /var/lib/weltelio/modules.
        return new DirectoryInfo(Path.Combine(GetDataDirectory().FullName, "modules"));
    }

    public DirectoryInfo GetCacheDirectory()
    {
        return new DirectoryInfo(Path.Combine(GetDataDirectory().FullName, "cache"));
    }

    /// <summary>
    /// Failures are only logged, never thrown, so the caller continues even when chown fails.
    /// </summary>
    public async Task FixOwnershipAsync(string path, string owner = "weltelio:weltelio", bool recursive = true)
    {
        try
        {
            var result = await ProcessRunner.RunAsync("chown", HostOwnership.ChownArguments(path, owner, recursive));

            // A non-zero exit is logged as a warning, while an exception is logged as info.
            if (!result.Success)
            {
                LogMessage.AsWarning($"Failed to fix ownership for {path}: {result.StandardError.Trim()}");
            }
        }
        catch (Exception ex)
        {
            // chown may not be available on all systems, so we log and continue
            LogMessage.AsInfo($"Could not fix ownership (chown may not be available): {ex.Message}");
        }
    }

    /// <summary>
    /// A configuration used by a privileged unit is owned by root:root. Every other configuration
    /// is owned by weltelio:weltelio.
    /// </summary>
    public async Task FixConfigOwnershipAsync(string configPath, bool? privileged = null)
    {
        // Unless given, whether a privileged service uses this configuration, as the installed units record it.
        privileged ??= (await WelteLioUnits.ListAsync()).Any(u => u.Privileged && u.ConfigPath == configPath);

        // Only the file itself is changed, not what is inside its directory.
        await FixOwnershipAsync(configPath, privileged.Value ? "root:root" : "weltelio:weltelio", recursive: false);
    }

    /// <summary>
    /// Each reason HostOwnership reports is logged as a warning, and nothing is thrown.
    /// </summary>
    public async Task SecureModulesAsync()
    {
        try
        {
            foreach (string reason in await HostOwnership.SecureModulesAsync(GetModuleDirectory().FullName))
            {
                LogMessage.AsWarning($"Modules not secured: {reason}");
            }
        }
        catch (Exception ex)
        {
            // chown may not be available on all systems, so we log and continue
            LogMessage.AsWarning($"Could not make the modules root's (chown may not be available): {ex.Message}");
        }
    }

    /// <summary>
    /// The path is quoted so that a space in it stays part of one chmod argument.
    /// </summary>
    public async Task FixExecutablePermissionsAsync(string path)
    {
        try
        {
            var result = await ProcessRunner.RunAsync("chmod", $"+x \"{path}\"");

            if (!result.Success)
            {
                LogMessage.AsWarning($"Failed to set executable permissions for {path}: {result.StandardError.Trim()}");
            }
        }
        catch (Exception ex)
        {
            // chmod may not be available on all systems, so we log and continue
            LogMessage.AsInfo($"Could not set executable permissions (chmod may not be available): {ex.Message}");
        }
    }
}
