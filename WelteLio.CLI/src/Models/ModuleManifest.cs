using System.Text.Json.Serialization;

namespace WelteLio.CLI.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

/// <summary>
/// Represents a module entry in the installed modules manifest
/// </summary>
public class ModuleManifestEntry
{
    /// <summary>
    /// The name of the installed module
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
    
    /// <summary>
    /// The version of the installed module
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;
    
    /// <summary>
    /// When the module was installed
    /// </summary>
    [JsonPropertyName("installedAt")]
    public DateTime InstalledAt { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// The SHA256 hash of the downloaded module file
    /// </summary>
    [JsonPropertyName("sha256")]
    public string? Sha256Hash { get; set; }
}

/// <summary>
/// Represents the installed modules manifest file
/// </summary>
public class ModuleManifest
{
    /// <summary>
    /// The manifest version for compatibility checking
    /// </summary>
    [JsonPropertyName("version")]
    public string ManifestVersion { get; set; } = "1.0";
    
    /// <summary>
    /// When this manifest was last updated
    /// </summary>
    [JsonPropertyName("updatedAt")]
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    
    /// <summary>
    /// The list of installed modules
    /// </summary>
    [JsonPropertyName("modules")]
    public List<ModuleManifestEntry> Modules { get; set; } = new();
    
    /// <summary>
    /// Adds or updates a module in the manifest
    /// </summary>
    public void AddOrUpdateModule(string name, string version, string? sha256Hash = null)
    {
        // Names compare ordinally and case-sensitively, so "Foo" and "foo" are separate entries;
        // with duplicates only the first match is updated.
        var existingModule = Modules.FirstOrDefault(m => m.Name == name);
        
        if (existingModule != null)
        {
            existingModule.Version = version;
            // The hash is always overwritten, so passing null clears a hash stored earlier.
            existingModule.Sha256Hash = sha256Hash;
            // A reinstall of an existing module counts as a fresh install time.
            existingModule.InstalledAt = DateTime.UtcNow;
        }
        else
        {
            Modules.Add(new ModuleManifestEntry
            {
                Name = name,
                Version = version,
                Sha256Hash = sha256Hash,
                InstalledAt = DateTime.UtcNow
            });
        }
        
        // UpdatedAt is stamped on every call, even when the version and hash did not change.
        UpdatedAt = DateTime.UtcNow;
    }
    
    /// <summary>
    /// Removes a module from the manifest
    /// </summary>
    public void RemoveModule(string name)
    {
        // Removes every entry with the name; an unknown name removes nothing but still bumps
        // UpdatedAt.
        Modules.RemoveAll(m => m.Name == name);
        UpdatedAt = DateTime.UtcNow;
    }
    
    /// <summary>
    /// Gets a module entry by name
    /// </summary>
    public ModuleManifestEntry? GetModule(string name)
    {
        // Null when the name is absent; with duplicates, the first entry wins.
        return Modules.FirstOrDefault(m => m.Name == name);
    }
}
