using System.Text.Json.Serialization;

namespace WelteLio.CLI.Models;

/// <summary>
/// Definition of a module to be deployed.
/// </summary>
public class ModuleDefinition
{
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("executable")]
    public string? Executable { get; set; }
}
