using Bellemex.Toolbox;

namespace WelteLio.Shared.Configuration;

/// <summary>
/// Configuration options for configuration services.
/// </summary>
public class ConfigurationServiceOptions : BellemexOptions<ConfigurationServiceOptions>
{
    /// <summary>
    /// Gets or sets the YAML file path containing configuration settings.
    /// </summary>
    public string? YamlFilePath { get; set; }

    /// <summary>
    /// Gets or sets the command line arguments for configuration.
    /// </summary>
    public string[]? Args { get; set; }
}
