using Microsoft.Extensions.Logging;
using WelteLio.Shared.Services.Memory;

namespace WelteLio.Shared.Services.Memory;

/// <summary>
/// Factory for creating Memory clients
/// </summary>
public class MemoryClientFactory : IMemoryClientFactory
{
    private readonly ILogger<MemoryClientFactory> _logger;

    /// <summary>
    /// The logger is optional; when it is omitted the factory still works and creation is simply
    /// not logged.
    /// </summary>
    public MemoryClientFactory(ILogger<MemoryClientFactory>? logger = null)
    {
        _logger = logger!;
    }

    public IMemoryClient CreateClient(string endpoint, string token)
    {
        // IsNullOrEmpty rejects null and "" but lets whitespace-only values through to the client.
        if (string.IsNullOrEmpty(endpoint))
            throw new ArgumentException("Endpoint is required", nameof(endpoint));

        if (string.IsNullOrEmpty(token))
            throw new ArgumentException("Token is required", nameof(token));

        // Message size limits are not set here, so each client gets the 104857600-byte (100 MB)
        // defaults.
        var options = new MemoryClientOptions
        {
            Endpoint = endpoint,
            Token = token
        };

        var client = new MemoryClient(options);
        // The logger may be null because the constructor accepts no logger and stores it with a
        // null-forgiving operator, so the null-conditional call is required here.
        _logger?.LogInformation("Created Memory client for endpoint: {Endpoint}", endpoint);
        return client;
    }
}

/// <summary>
/// Options for configuring the Memory client
/// </summary>
public class MemoryClientOptions
{
    /// <summary>
    /// The Memory service endpoint URL (e.g., https://localhost:5381)
    /// </summary>
    public string Endpoint { get; set; } = "https://localhost:5381";

    /// <summary>
    /// Authentication token
    /// </summary>
    public string Token { get; set; } = string.Empty;

    /// <summary>
    /// Maximum message size for gRPC (default 100MB)
    /// </summary>
    public int MaxReceiveMessageSize { get; set; } = 104857600;

    /// <summary>
    /// Maximum send message size for gRPC (default 100MB)
    /// </summary>
    public int MaxSendMessageSize { get; set; } = 104857600;
}
