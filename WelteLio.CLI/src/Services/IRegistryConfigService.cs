namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for registry configuration.
/// </summary>
public interface IRegistryConfigService {
    /// <summary>
    /// Gets the registry URL.
    /// </summary>
    string GetRegistryUrl();

    /// <summary>
    /// Gets the registry token.
    /// </summary>
    string GetRegistryToken();

    /// <summary>
    /// Saves the registry token.
    /// </summary>
    /// <param name="token">The token to save.</param>
    void SaveRegistryToken(string token);
}
