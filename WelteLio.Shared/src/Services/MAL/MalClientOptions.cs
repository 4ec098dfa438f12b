using Bellemex.Toolbox;

namespace WelteLio.Shared.Services.MAL;

/// <summary>
/// Configuration options for gRPC MAL service client
/// </summary>
public class MalClientOptions : BellemexOptions<MalClientOptions>
{
    /// <summary>
    /// gRPC endpoint URI (e.g., "http://localhost:5000")
    /// </summary>
    public string Endpoint { get; set; }
    /// <summary>
    /// Authentication token for secure gRPC communication
    /// </summary>
    public string Token { get; set; }
    /// <summary>
    /// Request timeout in seconds (default: 30 seconds)
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = 30;
    /// <summary>
    /// Default model identifier for AI requests
    /// </summary>
    public string DefaultModel { get; set; }
}
