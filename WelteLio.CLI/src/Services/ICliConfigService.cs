using WelteLio.CLI.Models;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for CLI configuration.
/// </summary>
public interface ICliConfigService {
    /// <summary>
    /// Loads the CLI configuration.
    /// </summary>
    /// <returns>The loaded configuration.</returns>
    CliConfig Load();

    /// <summary>
    /// Saves the CLI configuration.
    /// </summary>
    /// <param name="config">The configuration to save.</param>
    void Save(CliConfig config);
}
