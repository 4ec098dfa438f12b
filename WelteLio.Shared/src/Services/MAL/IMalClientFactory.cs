namespace WelteLio.Shared.Services.MAL;

/// <summary>
/// Factory for creating MAL client instances with non-generic options
/// </summary>
public interface IMalClientFactory
{
    /// <summary>
    /// Creates a MAL client from discovered service info (non-generic)
    /// </summary>
    /// <param name="endpoint">MAL endpoint URL</param>
    /// <param name="token">JWT token for authentication</param>
    /// <param name="defaultModel">Default model (optional, uses MAL service's configured model if not specified)</param>
    /// <returns>Configured MAL client</returns>
    IMalClient CreateClient(string endpoint, string token, string? defaultModel = null);
}
