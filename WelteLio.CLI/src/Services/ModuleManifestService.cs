/*
 * Keeps the list of installed modules in a manifest.json inside the storage service's module
 * directory, and holds one in-memory copy of it for as long as the service lives. LoadManifest
 * reads the file once and then hands back the same cached object on every later call. GetModule,
 * AddOrUpdateModuleAsync and RemoveModuleAsync all go through LoadManifest, so the two write
 * methods change that cached object in place and then write it out through SaveManifestAsync. A
 * missing, unreadable or null file yields a fresh empty manifest rather than an error. Once the
 * cache is filled, changes made to the file by another process are not picked up.
 */
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using WelteLio.CLI.Models;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

/// <summary>
/// Manages the local module manifest file (manifest.json) that tracks
/// installed modules and their versions.
/// </summary>
public class ModuleManifestService : IModuleManifestService
{
    private readonly IStorageService _storageService;
    /// <summary>
    /// Filled by the first LoadManifest and replaced by each SaveManifestAsync; it is null only
    /// until one of them has run.
    /// </summary>
    private ModuleManifest? _cachedManifest;

    public ModuleManifestService(IStorageService storageService)
    {
        _storageService = storageService;
    }

    public string GetManifestPath()
    {
        return Path.Combine(_storageService.GetModuleDirectory().FullName, "manifest.json");
    }

    public ModuleManifest LoadManifest()
    {
        var manifestPath = GetManifestPath();

        if (_cachedManifest != null)
            return _cachedManifest;

        // Ensure the module directory exists
        var moduleDir = _storageService.GetModuleDirectory();
        // The directory is created even on a plain read, so a first load on a new machine leaves
        // it in place for the later save.
        if (!moduleDir.Exists)
        {
            moduleDir.Create();
        }

        if (!File.Exists(manifestPath))
        {
            // Return an empty manifest if the file doesn't exist yet
            _cachedManifest = new ModuleManifest();
            return _cachedManifest;
        }

        try
        {
            var json = File.ReadAllText(manifestPath);
            // Deserialize returns null for a file holding the JSON literal null, and the next
            // check turns that into an empty manifest.
            _cachedManifest = JsonSerializer.Deserialize<ModuleManifest>(json);

            if (_cachedManifest == null)
            {
                _cachedManifest = new ModuleManifest();
            }

            // Ensure Modules list is initialized
            if (_cachedManifest.Modules == null)
            {
                // Callers such as the foreach over Modules in ModuleService rely on this list
                // never being null, even when the file sets it to null.
                _cachedManifest.Modules = new List<ModuleManifestEntry>();
            }

            return _cachedManifest;
        }
        catch (Exception ex)
        {
            // Any read or parse failure, including malformed JSON, is logged and replaced by an
            // empty manifest, and the next save overwrites the bad file with it.
            LogMessage.AsWarning($"Could not load module manifest: {ex.Message}. Creating a new one.");
            _cachedManifest = new ModuleManifest();
            return _cachedManifest;
        }
    }

    public async Task SaveManifestAsync(ModuleManifest manifest)
    {
        var manifestPath = GetManifestPath();
        var moduleDir = _storageService.GetModuleDirectory();

        if (!moduleDir.Exists)
        {
            moduleDir.Create();
        }

        var options = new JsonSerializerOptions { WriteIndented = true };
        var json = JsonSerializer.Serialize(manifest, options);

        await File.WriteAllTextAsync(manifestPath, json);
        await _storageService.FixOwnershipAsync(manifestPath);
        // The saved object becomes the cache, so the caller's own instance is what later loads
        // return.
        _cachedManifest = manifest;
    }

    public async Task AddOrUpdateModuleAsync(string name, string version, string? sha256Hash = null)
    {
        var manifest = LoadManifest();
        manifest.AddOrUpdateModule(name, version, sha256Hash);
        await SaveManifestAsync(manifest);
    }

    public async Task RemoveModuleAsync(string name)
    {
        var manifest = LoadManifest();
        manifest.RemoveModule(name);
        await SaveManifestAsync(manifest);
    }

    public ModuleManifestEntry? GetModule(string name)
    {
        var manifest = LoadManifest();
        return manifest.GetModule(name);
    }
}
