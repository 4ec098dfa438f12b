using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Registry;

/// <summary>A module the Registry serves, with its versions.</summary>
public class ModuleInfo
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("versions")]
    public List<ModuleVersionInfo> Versions { get; set; } = [];
}

/// <summary>One version of a module, with an archive per architecture.</summary>
public class ModuleVersionInfo
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("isPrerelease")]
    public bool IsPrerelease { get; set; }

    [JsonPropertyName("artifacts")]
    public List<ModuleArtifact> Artifacts { get; set; } = [];
}

/// <summary>One archive of a module version: for a runtime identifier, or for any when none is named.</summary>
public class ModuleArtifact
{
    [JsonPropertyName("architecture")]
    public string? Architecture { get; set; }

    /// <summary>The archive's SHA-256, in hex.</summary>
    [JsonPropertyName("sha256Hash")]
    public string Sha256Hash { get; set; } = string.Empty;
}
