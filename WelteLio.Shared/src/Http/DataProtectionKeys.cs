namespace WelteLio.Shared.Http;

using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

/// <summary>
/// Keeps data-protection keys in a folder under the data directory, so they
/// outlive the container. ASP.NET Core's default location depends on the user
/// profile, so keys already written there are copied over once.
/// </summary>
public static class DataProtectionKeys
{
    /// <summary>Returns whether the keys were pointed at the storage path (false when it can't be written to).</summary>
    public static bool ConfigureDataProtectionKeys(this IServiceCollection services, string storagePath, ILogger logger)
    {
        var keysPath = DirectoryFor(storagePath);
        try
        {
            // Migration runs first because the target folder's existence is one of its checks. Any
            // IO or permission failure here, including from CreateDirectory, leaves keys at the
            // default location.
            var migrated = AdoptDefaultKeys(keysPath, DefaultLocations());
            // Creates the folder even when nothing was copied, so an unwritable path fails here
            // rather than at first key write.
            Directory.CreateDirectory(keysPath);
            if (migrated > 0)
            {
                logger.LogInformation("Copied {Count} Data Protection key(s) from the default location to {Directory}", migrated, keysPath);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "Data Protection keys can't be kept in {Directory}; using ASP.NET Core's default location", keysPath);

            return false;
        }

        // Reached only when the folder exists and could be created.
        services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(keysPath));
        return true;
    }

    /// <summary>The key folder under a data directory.</summary>
    public static string DirectoryFor(string storagePath) =>
        Path.Combine(storagePath, "dataprotection-keys");

    /// <summary>ASP.NET Core's default key locations, in lookup order (<c>$HOME/.aspnet/DataProtection-Keys</c>, then <c>%LOCALAPPDATA%/ASP.NET/DataProtection-Keys</c>).</summary>
    public static IEnumerable<string> DefaultLocations()
    {
        var home = Environment.GetEnvironmentVariable("HOME");
        if (!string.IsNullOrEmpty(home))
        {
            yield return Path.Combine(home, ".aspnet", "DataProtection-Keys");
        }

        var localAppData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
        if (!string.IsNullOrEmpty(localAppData))
        {
            yield return Path.Combine(localAppData, "ASP.NET", "DataProtection-Keys");
        }
    }

    /// <summary>Copies key files from a previous default location into the target folder, once -- leaving the target alone when it already has keys, so a container restart doesn't wipe out what it rotated. Returns how many files were copied.</summary>
    public static int AdoptDefaultKeys(string target, IEnumerable<string> sources)
    {
        // A key already in the target means it was adopted before or rotated since, so the
        // defaults are never copied over it.
        if (Directory.Exists(target) && Directory.EnumerateFiles(target, "key-*.xml").Any())
        {
            return 0;
        }

        foreach (var source in sources)
        {
            // Compares full paths so a relative target that resolves to this default location is
            // not copied onto itself.
            if (!Directory.Exists(source) || Path.GetFullPath(source) == Path.GetFullPath(target))
            {
                continue;
            }

            // Materialised so the target is created only when this source actually holds keys.
            var files = Directory.EnumerateFiles(source, "key-*.xml").ToList();
            if (files.Count == 0)
            {
                continue;
            }

            Directory.CreateDirectory(target);
            var copied = 0;
            foreach (var file in files)
            {
                var destination = Path.Combine(target, Path.GetFileName(file));
                // Existing files are kept; File.Copy without overwrite would throw on them.
                if (!File.Exists(destination))
                {
                    File.Copy(file, destination);
                    copied++;
                }
            }

            // Only the first source with keys is adopted: with 2 keys under HOME and 3 under
            // LOCALAPPDATA, 2 are copied.
            return copied;
        }

        return 0;
    }
}
