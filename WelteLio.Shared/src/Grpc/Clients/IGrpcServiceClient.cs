namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Base interface for all gRPC service clients in the WelteLio ecosystem.
/// Implementations live in the client project that owns the endpoint and expose typed async methods over the gRPC channel obtained from the factory.
/// </summary>
public interface IGrpcServiceClient : IDisposable
{
    /// <summary>
    /// The type of service this client connects to (e.g., "WelteLio.Sql", "WelteLio.Configuration").
    /// </summary>
    string ServiceType { get; }

    /// <summary>
    /// The unique service ID of the service this client is connected to.
    /// </summary>
    string ServiceId { get; }

    /// <summary>
    /// The gRPC endpoint (e.g., "https://localhost:5002").
    /// </summary>
    string Endpoint { get; }

    /// <summary>
    /// Initializes the client with a factory reference and endpoint information.
    /// Called by GrpcClientFactory after creating the client instance.
    /// </summary>
    Task InitializeAsync(GrpcClientFactory factory, string endpoint, string serviceId, CancellationToken cancellationToken = default);
}
